using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Call a subprogram residing in RAM.
    /// </summary>
    /// <seealso cref="PRINOZO.FCP.Protocols.SSI.Wired.Commands.ICallSubprogramCommand" />
    public class WirelessCallSubprogramCommand : ICallSubprogramCommand
    {
        /// <summary>
        /// Slave command executor.
        /// </summary>
        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;

        /// <summary>
        /// The logger.
        /// </summary>
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Calls the subprogram.
        /// </summary>
        /// <param name="address">The address.</param>
        public void CallSubprogram(ushort address)
        {
            // Blocks the caller until the async call completes.
            CallSubprogramAsync(address).AwaitSynchronously();
        }

        /// <summary>
        /// Asynchronously calls the subprogram.
        /// </summary>
        /// <param name="address">The address.</param>
        public async Task CallSubprogramAsync(ushort address)
        {
            // The address is sent big-endian after the code; for example 0x1234 becomes { 0x07,
            // 0x12, 0x34 }.
            byte[] command = { 0x07, address.HighByte(), address.LowByte() };
            // No status response is requested, so write-error status is not checked for this call.
            await _connection.ExecuteSlaveCommandAsync(command, false).ConfigureAwait(false);
            _logger.Debug("Call Subprogram at {0}", address);
        }
    }
}
