/*
 * Connection-status command contract that returns the immediate return code together with the
 * status events gathered during the transaction.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap
{
    public interface IGetConnectionsStatusCommand : IAsynchronousCommand<ConnectionStatusEvent>
    {
        Task<(int returnCode, IReadOnlyCollection<ConnectionStatusEvent> connectionsStatuses)> ReadConnectionStatusesAsync(CancellationToken cancellationToken = default);
    }
}
