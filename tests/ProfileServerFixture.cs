using System;
using System.IO;

namespace BrinoNex.Tests
{
    /// <summary>
    /// The profile-server stand-in on 127.0.0.1, with the address settings pointed at it.
    /// </summary>
    public sealed class ProfileServerFixture : IDisposable
    {
        public ProfileServerFixture()
        {
            Server = new HpsServer.HpsServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"));
            Server.Start();
            Environment.SetEnvironmentVariable("BRINONEX_PROFILE_SERVER", Server.BaseUrl);
            Environment.SetEnvironmentVariable("BRINONEX_CONNECTIVITY_PROBE", Server.ProbeUrl);
        }

        public HpsServer.HpsServer Server { get; }

        /// <summary>
        /// These credentials and the token must match users in seed.json.
        /// </summary>
        public const string Email = "demo@example.com";
        public const string Password = "demo-password";
        public const string FbToken = "demo-fb-token";

        public void Dispose()
        {
            // The variables are cleared before the server stops, so nothing is left pointing at a
            // closed port.
            Environment.SetEnvironmentVariable("BRINONEX_PROFILE_SERVER", null);
            Environment.SetEnvironmentVariable("BRINONEX_CONNECTIVITY_PROBE", null);
            Server.Dispose();
        }
    }
}
