using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeGetPackageInformationCommand for PICCOLO using a piccolo factory.
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeGetPackageInformationCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.GetPackageInfoV1a instead.")]
    public class DeviceFirmwareUpgradeGetPackageInformationCommand : IDeviceFirmwareUpgradeGetPackageInformationCommand
    {
        /// <summary>
        /// The factory is still required and used to build the command, even though the code and
        /// bit index below do not read from it.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeGetPackageInformationCommandFactory _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeGetPackageInformationCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeGetPackageInformationCommand(
            IDeviceFirmwareUpgradeGetPackageInformationCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // Null dependencies are rejected here, at construction, not at the first read.
            _commandFactory = commandFactory.ThrowIfNull(nameof(commandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(commandProcessor));
        }

        /// <summary>
        /// Gets the command code.
        /// </summary>
        /// <value>
        /// The command code.
        /// </value>
        public byte CommandCode => 5;

        /// <inheritdoc />
        public int CapabilityBitIndex => 5;

        /// <summary>
        /// Reads C2 LIS Device Firmware Upgrade (DFU) Version Code and Description (if available)
        /// The DFU package version is a string that may contain arbitrary characters.
        /// The description is a null-terminated string.
        /// </summary> 
        /// <returns>Package information containing the version code and the description</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DeviceFirmwareUpgradePackageInformation> ReadDeviceFirmwareUpgradePackageInformationAsync()
        {
            // Each call sends a new request; the version and description are decoded by the
            // factory.
            var command = _commandFactory.CreateCommand();
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
