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
    /// <seealso cref="IDeviceFirmwareUpgradeGetStatusCommandV1a" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetStatusV1a instead.")]
    public class DeviceFirmwareUpgradeGetStatusCommandV1a :
        IDeviceFirmwareUpgradeGetStatusCommandV1a,
        ICanDecodeResponse<DeviceFirmwareUpgradeStatus>
    {
        /// <summary>
        /// Same shape as the non-V1a status command but bound to the V1a factory, so the encoding
        /// and decoding follow that factory.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeGetStatusCommandFactoryV1a _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeGetStatusCommandV1a"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeGetStatusCommandV1a(
            IDeviceFirmwareUpgradeGetStatusCommandFactoryV1a commandFactory,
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
            // Both decoding and the split into remainingBytes come from the V1a factory.
            return _commandFactory.DecodeResponse(responseFromAid, out remainingBytes);
        }

        /// <summary>
        /// Gets DFU status, which includes state, last operation, and last operation result
        /// </summary>
        /// <returns>DFU status, which includes state, last operation, and last operation result</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DeviceFirmwareUpgradeStatus> GetDeviceFirmwareUpgradeStatusAsync()
        {
            // Each call builds a new V1a request and returns the processor's task without awaiting
            // it.
            var command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
