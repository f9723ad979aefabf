using System;
using Google.Protobuf;
using RalmeRo;
using Grpc.Core;

namespace ipc_client_server_csharp
{
    /// <summary>
    /// Delegate for message handling from a client.
    /// </summary>
    /// <param name="apoId">The identification of client.</param>
    /// <param name="message">The client's message.</param>
    /// <returns>Returns the response message for this client.</returns>
    public delegate Message MessageHandlerDelegate(string apoId, Message message);

    /// <summary>
    /// Delegate for message handling from a client.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <param name="message">The client's message.</param>
    /// <returns>Returns the response message for this client.</returns>
    public delegate Message ServerMessageHandlerDelegate(ServerCallContext context, Message message);
}
