using System;

namespace BrinoNex.Common.SolutionEnvironment
{
    /// <summary>
    /// The outside addresses the code names. Each is read from one environment variable, with the
    /// code's value as the default, so tests and tries can point it at a stand-in on this machine.
    /// </summary>
    public static class AddressSettings
    {
        public static string ProfileServer => Read("BRINONEX_PROFILE_SERVER", "https://profiles-service.example/v0");

        public static string ConnectivityProbe => Read("BRINONEX_CONNECTIVITY_PROBE", "http://clients3.google.com/generate_204");

        /// <summary>The loopback port the APOs reach the program on.</summary>
        public static int ApoPort => int.Parse(Read("BRINONEX_APO_PORT", "50051"));

        private static string Read(string name, string codeDefault)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? codeDefault : value;
        }
    }
}
