/*
 * Immutable answer of an RPC handler, created only through Success, which has data and no error,
 * or Fail, which has an error and no data. RPCManager copies its code, payload and error into the
 * response it sends back.
 */
using Google.Protobuf;
using Telriria.Programmer.Core.RPC.Model;

namespace Telriria.Programmer.Core.RPC;

/// <summary>What a registered method answers: a status, the reply message and an error.</summary>
internal sealed class RpcResponseStatus
{
    private RpcResponseStatus(RpcStatusCode statusCode, IMessage data, ErrorMessage errorMessage)
    {
        StatusCode = statusCode;
        Data = data;
        ErrorMessage = errorMessage;
    }

    public RpcStatusCode StatusCode { get; }

    public IMessage Data { get; }

    public ErrorMessage ErrorMessage { get; }

    public static RpcResponseStatus Success(IMessage data = null) => new RpcResponseStatus(RpcStatusCode.Success, data, null);

    public static RpcResponseStatus Fail(RpcStatusCode statusCode, ErrorMessage errorMessage = null) => new RpcResponseStatus(statusCode, null, errorMessage);
}
