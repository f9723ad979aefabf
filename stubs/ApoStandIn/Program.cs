// Runs the APO stand-in from a command line: ApoStandIn.exe [port] [apo id] [interval ms].
using System;
using System.Threading;

namespace ApoStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 50051;
            var apoId = args.Length > 1 ? args[1] : "apo-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var interval = TimeSpan.FromMilliseconds(args.Length > 2 ? int.Parse(args[2]) : 1000);
            using (var apo = new ApoStandIn(apoId, port))
            {
                Console.WriteLine($"{apoId}: messaging 127.0.0.1:{port} every {interval.TotalMilliseconds} ms");
                apo.Start(interval);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
