using Grpc.Core;
using ipc_client_server_csharp;
using RalmeRo;
using Xunit;

namespace BrinoNex.Tests
{
    public class IpcServerTests
    {
        [Fact]
        public void HandleMessageReachesTheHandlerWithTheApoIdAndAnswersItsReply()
        {
            string seenApoId = null;
            var server = new IpcServer(0, (apoId, message) =>
            {
                seenApoId = apoId;
                var reply = new Message { ApoId = apoId, Enabled = true };
                reply.Parameters.Add(new DspParameter { Channel = 1, Name = "/fbcomp/outputgain", Value = 3.5f });
                return reply;
            });
            server.Start();
            var channel = new Channel("127.0.0.1", server.Port, ChannelCredentials.Insecure);
            try
            {
                var client = new ApoServiceV2.ApoServiceV2Client(channel);
                var answer = client.HandleMessage(new Message { ApoId = "apo-1" });

                Assert.Equal("apo-1", seenApoId);
                Assert.True(answer.Enabled);
                var parameter = Assert.Single(answer.Parameters);
                Assert.Equal(1, parameter.Channel);
                Assert.Equal(3.5f, parameter.Value);
            }
            finally
            {
                channel.ShutdownAsync().Wait();
                server.Stop();
            }
        }
    }
}
