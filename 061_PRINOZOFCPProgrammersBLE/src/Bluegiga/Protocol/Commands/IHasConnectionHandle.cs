/*
 * Exposes the connection handle that a command is directed at.
 */
namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands
{
    public interface IHasConnectionHandle
    {
        int ConnectionHandle { get; }
    }
}
