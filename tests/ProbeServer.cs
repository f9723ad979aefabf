using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BrinoNex.Tests
{
    /// <summary>A connectivity probe on 127.0.0.1 answering 204, like the real one.</summary>
    public sealed class ProbeServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public ProbeServer()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            Url = $"http://127.0.0.1:{port}/generate_204";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = listener.GetContext();
                        context.Response.StatusCode = 204;
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public string Url { get; }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
