/*
 * Runs slave commands over the wireless link using the 0xC2 framing inherited from
 * WirelessProcessSlaveCommand. It then loads any status reply into the shared status buffer and
 * checks for a write error. General-purpose buffer exchanges skip that framing and go straight to
 * the inherited connection.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;

namespace PRINOZO.FCP.Protocols.SSI.Wireless.Commands
{
    /// <summary>
    /// Implementation of <see cref="ICanExecuteSlaveCommand"/> for Wireless SSI connection
    /// </summary>
    public class WirelessControlStructureCommandExecution : WirelessProcessSlaveCommand, ICanExecuteSlaveCommand, IGeneralPurposeBufferExchange
    {
        /// <summary>
        /// Expected status after sending a Slave Command
        /// </summary>
        [NeedsDependency]
        private readonly IStatusBuffer _status;

        /// <summary>
        /// The write error occurred status.
        /// </summary>
        [NeedsDependency]
        private readonly IHasWriteErrorOccurredStatus _hasWriteErrorOccurredStatus;

        /// <inheritdoc />
        public void ExecuteSlaveCommand(byte[] formattedSlaveCommand, bool expectResponse = true) => ExecuteSlaveCommandAsync(formattedSlaveCommand, expectResponse).AwaitSynchronously();

        /// <inheritdoc />
        public async Task ExecuteSlaveCommandAsync(byte[] formattedSlaveCommand, bool expectResponse = true)
        {
            formattedSlaveCommand.ThrowIfNull(nameof(formattedSlaveCommand));
            var statusBufferLength = _status.Length;

            // When a response is expected, the requested reply size is the status buffer length;
            // otherwise zero bytes are requested.
            var resultSize = expectResponse ? statusBufferLength : 0;
            var response = await ProcessSlaveCommandAsync(formattedSlaveCommand, resultSize).ConfigureAwait(false);

            // A reply that is null or has any other length is ignored. The status buffer then
            // keeps its previous state, and no write error check runs.
            if (expectResponse && response != null && response.Length == statusBufferLength)
            {
                _status.SetBufferState(response);
                _hasWriteErrorOccurredStatus.ThrowIfWriteErrorOccurred();
            }
        }

        /// <inheritdoc />
        public byte[] ExchangeFromGeneralPurposeBuffer(byte[] formattedCommand, int resultSize) => ExchangeFromGeneralPurposeBufferAsync(formattedCommand, resultSize).AwaitSynchronously();

        /// <inheritdoc />
        public Task<byte[]> ExchangeFromGeneralPurposeBufferAsync(byte[] formattedCommand, int resultSize)
        {
            formattedCommand.ThrowIfNull(nameof(formattedCommand));
            // The command is sent as is, without the 0xC2 header that slave commands get.
            return DeviceExchangeConnection.ExchangeDataAsync(formattedCommand, resultSize);
        }
    }
}
