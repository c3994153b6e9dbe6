using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IReadDeviceFirmwareUpgradeCapabilitiesCommand for PICCOLO using a piccolo factory.
    /// </summary>
    /// <seealso cref="IReadDeviceFirmwareUpgradeCapabilitiesCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetCapabilitiesV1 instead.")]
    public class ReadDeviceFirmwareUpgradeCapabilitiesCommand : IReadDeviceFirmwareUpgradeCapabilitiesCommand
    {
        /// <summary>
        /// Stateless apart from its dependencies.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory _commandFactory;


        /// <summary>
        /// Initializes a new instance of the <see cref="ReadDeviceFirmwareUpgradeCapabilitiesCommand" /> class.
        /// </summary>
        /// <param name="commandProcessor">The FCP command processor that will be used to execute this command.</param>
        /// <param name="commandFactory">The command factory.</param>
        public ReadDeviceFirmwareUpgradeCapabilitiesCommand(
            IReadDeviceFirmwareUpgradeCapabilitiesCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // Checks run in the reverse order of the parameters, so when both are null the error
            // names commandProcessor.
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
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
        /// Requests the supported device firmware update command codes from the AID.
        /// </summary>
        /// <returns>Collection of supported device firmware update command codes.</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<ISet<int>> ReadSupportedCommandCodesAsync()
        {
            // No arguments; every call asks the device again and returns the raw set of supported
            // codes.
            var command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
