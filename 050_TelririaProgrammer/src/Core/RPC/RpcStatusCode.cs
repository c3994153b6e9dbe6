namespace Telriria.Programmer.Core.RPC;

/// <summary>Outcome of a remote call, as the reply carries it; 0 is success.</summary>
internal enum RpcStatusCode
{
    Success = 0,
    /// <summary>The peer has no handler for the event.</summary>
    ApplicationError,
    /// <summary>The handler refused the call with an error message.</summary>
    SpecificApplicationError,
    RemoteHandlerThrowed,
    /// <summary>The peer has no method of that name.</summary>
    MethodNotFound,
    /// <summary>No reply came before the transport's deadline.</summary>
    DeadlineExceeded,
    /// <summary>The call could not be sent.</summary>
    TransportError,
    /// <summary>The transport went away before the reply came.</summary>
    Disconnected
}
