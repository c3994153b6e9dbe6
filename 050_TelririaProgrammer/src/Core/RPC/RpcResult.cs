using Google.Protobuf;
using Telriria.Programmer.Core.RPC.Model;

namespace Telriria.Programmer.Core.RPC;

/// <summary>The result of a remote call: the peer's reply, or the local reason there is none.</summary>
internal sealed class RpcResult
{
    private readonly ByteString _data;
    private readonly ErrorMessage _error;

    internal RpcResult(RpcStatusCode statusCode)
    {
        StatusCode = statusCode;
        _data = ByteString.Empty;
    }

    internal RpcResult(RemoteProcedureCall reply)
    {
        StatusCode = (RpcStatusCode)reply.StatusCode;
        _data = reply.Data;
        _error = reply.Error;
    }

    public RpcStatusCode StatusCode { get; }

    public bool IsOk => StatusCode == RpcStatusCode.Success;

    /// <summary>The error the peer's handler answered with, or null.</summary>
    public ErrorMessage GetErrorMessage() => _error;

    /// <summary>The reply message; null when the call failed.</summary>
    public T GetData<T>() where T : class, IMessage, new()
    {
        if (!IsOk)
        {
            return null;
        }

        var data = new T();
        data.MergeFrom(_data);
        return data;
    }
}
