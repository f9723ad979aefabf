using System.Threading.Tasks;
using Grpc.Core;
using RalmeRo;

namespace ipc_client_server_csharp
{
    /// <summary>
    /// Hosts ApoServiceV2 on a loopback port and hands each APO's message to the handler, answering
    /// with the reply it returns.
    /// </summary>
    public class IpcServer : ApoServiceV2.ApoServiceV2Base
    {
        private readonly MessageHandlerDelegate messageHandler;
        private readonly Server server;

        /// <summary>
        /// Port 0 lets the system choose a free port; Port tells which one after Start.
        /// </summary>
        public IpcServer(int port, MessageHandlerDelegate messageHandler)
        {
            this.messageHandler = messageHandler;
            server = new Server
            {
                Services = { ApoServiceV2.BindService(this) },
                Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) }
            };
        }

        public int Port
        {
            get
            {
                foreach (var port in server.Ports)
                {
                    return port.BoundPort;
                }
                return 0;
            }
        }

        public void Start()
        {
            server.Start();
        }

        public void Stop()
        {
            server.ShutdownAsync().Wait();
        }

        public override Task<Message> HandleMessage(Message request, ServerCallContext context)
        {
            return Task.FromResult(messageHandler(request.ApoId, request));
        }
    }
}
