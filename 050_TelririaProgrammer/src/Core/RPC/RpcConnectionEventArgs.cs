/*
 * Carries the remote peer id of a transport connection that RPCManager re-raises.
 */
namespace Telriria.Programmer.Core.RPC;

internal sealed class RpcConnectionEventArgs : EventArgs
{
    public string PeerID { get; init; }
}
