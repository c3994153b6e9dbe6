using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeGetPackageCapabilitiesCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeGetPackageCapabilitiesCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageCapabilitiesV1 instead.")]
    public class DeviceFirmwareUpgradeGetPackageCapabilitiesCommand : IDeviceFirmwareUpgradeGetPackageCapabilitiesCommand
    {
        /// <summary>
        /// Stateless apart from its dependencies; each call sends a new request.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeGetPackageCapabilitiesCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeGetPackageCapabilitiesCommand(
            IDeviceFirmwareUpgradeGetPackageCapabilitiesCommandFactory commandFactory,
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
        /// Returns a list of device capabilities indicating the command codes that are supported for the Device Firmware Upgrade command
        /// </summary>
        /// <returns>DeviceFirmwareUpgradePackageCapabilities containing command codes supported for the DFU command</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<ISet<int>> GetPackageCapabilitiesAsync()
        {
            // The request takes no arguments, so every call builds the same command and asks the
            // device again; nothing is cached.
            var command = _commandFactory.CreateCommand();
            // The result is a set of integers as decoded by the factory, not mapped to any enum
            // here.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
