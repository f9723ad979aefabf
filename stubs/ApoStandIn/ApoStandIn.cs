// Stand-in for the APO, the audio-processing plug-in inside the Windows audio engine, which can't
// be had here: a gRPC client of ApoServiceV2 that messages the program with its apo id, applies the
// parameters it gets back to its own table and prints them.
using System;
using System.Collections.Generic;
using System.Threading;
using Grpc.Core;
using RalmeRo;

namespace ApoStandIn
{
    public class ApoStandIn : IDisposable
    {
        private readonly Channel channel;
        private readonly ApoServiceV2.ApoServiceV2Client client;
        private Timer timer;

        public ApoStandIn(string apoId, int port)
        {
            ApoId = apoId;
            channel = new Channel("127.0.0.1", port, ChannelCredentials.Insecure);
            client = new ApoServiceV2.ApoServiceV2Client(channel);
        }

        public string ApoId { get; }
        public bool Enabled { get; private set; }
        public Dictionary<string, float> Left { get; } = new Dictionary<string, float>();
        public Dictionary<string, float> Right { get; } = new Dictionary<string, float>();

        /// <summary>Sends one message and applies the reply.</summary>
        public void MessageOnce()
        {
            var reply = client.HandleMessage(new Message { ApoId = ApoId, Enabled = Enabled }, deadline: DateTime.UtcNow.AddSeconds(5));
            lock (Left)
            {
                if (Enabled != reply.Enabled)
                {
                    Console.WriteLine($"{ApoId}: processing {(reply.Enabled ? "enabled" : "disabled")}");
                }
                Enabled = reply.Enabled;
                foreach (var parameter in reply.Parameters)
                {
                    (parameter.Channel == 0 ? Left : Right)[parameter.Name] = parameter.Value;
                    Console.WriteLine($"{ApoId}: {(parameter.Channel == 0 ? "left" : "right")} {parameter.Name} = {parameter.Value}");
                }
            }
        }

        /// <summary>Messages the program on an interval until disposed; a failed call is printed.</summary>
        public void Start(TimeSpan interval)
        {
            timer = new Timer(_ =>
            {
                try
                {
                    MessageOnce();
                }
                catch (RpcException e)
                {
                    Console.WriteLine($"{ApoId}: {e.Status.StatusCode} {e.Status.Detail}");
                }
            }, null, TimeSpan.Zero, interval);
        }

        public void Dispose()
        {
            timer?.Dispose();
            channel.ShutdownAsync().Wait();
        }
    }
}
