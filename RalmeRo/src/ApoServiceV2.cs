#pragma warning disable 0414, 1591
#region Designer generated code

using grpc = global::Grpc.Core;

namespace RalmeRo {
  /// <summary>
  ///Example Service: Define your service, request and response messages.
  /// </summary>
  public static class ApoServiceV2
  {
    /// <summary>
    /// Client and server must agree on this name: it forms the call path
    /// "/ralmero.ApoServiceV2/HandleMessage", so renaming it breaks calls to peers built from the
    /// old contract.
    /// </summary>
    static readonly string __ServiceName = "ralmero.ApoServiceV2";

    /// <summary>
    /// One marshaller serves both request and response, since both are Message: it writes protobuf
    /// bytes and parses them back with the generated parser.
    /// </summary>
    static readonly grpc::Marshaller<global::RalmeRo.Message> __Marshaller_ralmero_Message = grpc::Marshallers.Create((arg) => global::Google.Protobuf.MessageExtensions.ToByteArray(arg), global::RalmeRo.Message.Parser.ParseFrom);

    static readonly grpc::Method<global::RalmeRo.Message, global::RalmeRo.Message> __Method_HandleMessage = new grpc::Method<global::RalmeRo.Message, global::RalmeRo.Message>(
        grpc::MethodType.Unary,
        __ServiceName,
        "HandleMessage",
        __Marshaller_ralmero_Message,
        __Marshaller_ralmero_Message);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Index 0 holds only while this is the first service declared in the descriptor file.
      get { return global::RalmeRo.ApoIpcEvoReflection.Descriptor.Services[0]; }
    }

    /// <summary>Base class for server-side implementations of ApoServiceV2</summary>
    public abstract class ApoServiceV2Base
    {
      public virtual global::System.Threading.Tasks.Task<global::RalmeRo.Message> HandleMessage(global::RalmeRo.Message request, grpc::ServerCallContext context)
      {
        // Unless overridden, every call reaches the client as an RpcException with status
        // Unimplemented.
        throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
      }

    }

    /// <summary>Client for ApoServiceV2</summary>
    public class ApoServiceV2Client : grpc::ClientBase<ApoServiceV2Client>
    {
      /// <summary>Creates a new client for ApoServiceV2</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      public ApoServiceV2Client(grpc::Channel channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for ApoServiceV2 that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      public ApoServiceV2Client(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      protected ApoServiceV2Client() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      protected ApoServiceV2Client(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      public virtual global::RalmeRo.Message HandleMessage(global::RalmeRo.Message request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        // A null deadline means the call never times out, and the default token is never
        // cancelled.
        return HandleMessage(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual global::RalmeRo.Message HandleMessage(global::RalmeRo.Message request, grpc::CallOptions options)
      {
        // A null host sends the call to the channel's own target.
        return CallInvoker.BlockingUnaryCall(__Method_HandleMessage, null, options, request);
      }
      public virtual grpc::AsyncUnaryCall<global::RalmeRo.Message> HandleMessageAsync(global::RalmeRo.Message request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return HandleMessageAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      public virtual grpc::AsyncUnaryCall<global::RalmeRo.Message> HandleMessageAsync(global::RalmeRo.Message request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_HandleMessage, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      protected override ApoServiceV2Client NewInstance(ClientBaseConfiguration configuration)
      {
        // ClientBase calls this to build configured copies of the client, which is why the
        // protected configuration constructor must remain.
        return new ApoServiceV2Client(configuration);
      }
    }

    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    public static grpc::ServerServiceDefinition BindService(ApoServiceV2Base serviceImpl)
    {
      // The server's only route is HandleMessage, dispatched virtually to the override in
      // serviceImpl.
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_HandleMessage, serviceImpl.HandleMessage).Build();
    }

  }
}
#endregion

#pragma warning restore 0414, 1591
