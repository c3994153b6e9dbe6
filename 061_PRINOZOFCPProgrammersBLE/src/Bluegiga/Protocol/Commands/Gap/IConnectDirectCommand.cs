/*
 * Connect command contract: the returned task yields the reserved connection handle, plus a second
 * task that completes when that connection's status event arrives.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.CommandIds;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public interface IConnectDirectCommand : IBluegigaRequestWithImmediateResponse
    {
        Task<(int connectionHandle, Task<ConnectionStatusEvent> connectionStatusReceived)> ReserveConnectionHandleAndWaitForConnectionStatusAsync(CancellationToken cancellationToken = default);
    }
}
