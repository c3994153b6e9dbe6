using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeGetStatusCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeGetStatusCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1 instead.")]
    public class DeviceFirmwareUpgradeGetStatusCommand :
        IDeviceFirmwareUpgradeGetStatusCommand,
        ICanDecodeResponse<DeviceFirmwareUpgradeStatus>
    {
        /// <summary>
        /// Besides sending the request, this class also exposes response decoding through
        /// ICanDecodeResponse.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeGetStatusCommandFactory _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeGetStatusCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeGetStatusCommand(
            IDeviceFirmwareUpgradeGetStatusCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // Null dependencies are rejected at construction.
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }

        /// <summary>
        /// Gets the command code.
        /// </summary>
        /// <value>
        /// The command code.
        /// </value>
        public byte CommandCode => _commandFactory.CommandCode;

        /// <inheritdoc />
        public int CapabilityBitIndex => _commandFactory.CapabilityBitIndex;

        /// <summary>
        /// Decodes the response.
        /// </summary>
        /// <param name="responseFromAid">The response.</param>
        /// <param name="remainingBytes">The remaining bytes of the command.</param>
        /// <returns>
        /// RemainderOfCommand containing the response object and the remaining bytes of the command.
        /// </returns>
        public DeviceFirmwareUpgradeStatus DecodeResponse(
            ArraySegment<byte> responseFromAid,
            out ArraySegment<byte> remainingBytes)
        {
            // Decoding is delegated wholly to the factory, which also sets how many bytes are
            // consumed and returned in remainingBytes.
            return _commandFactory.DecodeResponse(responseFromAid, out remainingBytes);
        }

        /// <summary>
        /// Gets DFU status, which includes state, last operation, and last operation result
        /// </summary>
        /// <returns>DFU status, which includes state, last operation, and last operation result</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DeviceFirmwareUpgradeStatus> GetDeviceFirmwareUpgradeStatusAsync()
        {
            // Each call sends a new status request; nothing is cached between calls.
            var command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
