using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.HashNvmBlockV1 instead.")]
    public class DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand :
        IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand
    {
        /// <summary>
        /// Holds only its two dependencies, so one instance can be shared for repeated checksum
        /// requests.
        /// </summary>
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory _commandFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The IPiccoloCommandProcessor implementation to execute the command.</param>
        public DeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommand(
            IDeviceFirmwareUpgradeGetNonvolatileMemoryBlockChecksumCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // A null factory or processor throws here, at construction, not at the first request.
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
        /// Gets device nonvolatile memory block checksum.
        /// </summary>
        /// <param name="memorySpaceIdentifier">Target memory space identifier: 0=FCP program memory, 1=data memory</param>
        /// <param name="countOfBytesToChecksum">Count of bytes to checksum</param>
        /// <param name="startAddressInTargetMemorySpace">Start address in target memory space</param>
        /// <returns>Computed checksum for block.</returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<uint> GetNonvolatileMemoryBlockChecksumAsync(
            int memorySpaceIdentifier,
            uint countOfBytesToChecksum,
            uint startAddressInTargetMemorySpace)
        {
            // Arguments pass through unchanged; the memory space value, byte count and start
            // address are not validated in this class, so out-of-range values reach the factory as
            // given.
            var command = _commandFactory.CreateCommand(
                memorySpaceIdentifier,
                countOfBytesToChecksum,
                startAddressInTargetMemorySpace);

            // The returned checksum is whatever the factory decodes from the device reply.
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
