// Runs the profile-server stand-in from a command line: HpsServer.exe [port] [seed file].
using System;
using System.IO;
using System.Threading;

namespace HpsServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");
            using (var server = new HpsServer(seed, port))
            {
                server.Start();
                Console.WriteLine("Profile server stand-in: set BRINONEX_PROFILE_SERVER=" + server.BaseUrl +
                    " and BRINONEX_CONNECTIVITY_PROBE=" + server.ProbeUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
