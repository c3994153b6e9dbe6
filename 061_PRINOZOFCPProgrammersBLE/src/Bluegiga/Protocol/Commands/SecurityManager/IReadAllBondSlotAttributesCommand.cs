/*
 * Contract for reading bond slot status. It runs as an asynchronous command yielding
 * BondStatusEvent results and also takes an immediate response.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager
{
    internal interface IReadAllBondSlotAttributesCommand : IAsynchronousCommand<BondStatusEvent>, IBluegigaRequestWithImmediateResponse
    {
        /// <summary>
        /// Gathers the received bond status events into a read-only collection and can be
        /// cancelled.
        /// </summary>
        public Task<IReadOnlyCollection<BondStatusEvent>> ReadBondStatusesAsync(
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
