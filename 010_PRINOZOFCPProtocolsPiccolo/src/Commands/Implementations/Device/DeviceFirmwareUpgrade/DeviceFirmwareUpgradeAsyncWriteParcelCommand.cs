using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    /// Specializes IDeviceFirmwareUpgradeAsyncWriteParcelCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeAsyncWriteParcelCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelAsyncV1 instead.")]
    public class DeviceFirmwareUpgradeAsyncWriteParcelCommand : IDeviceFirmwareUpgradeAsyncWriteParcelCommand
    {
        /// <summary>
        /// The factory builds and decodes the command; this class only pairs it with the processor.
        /// Both are fixed at construction and never replaced.
        /// </summary>
        private readonly IDeviceFirmwareUpgradeAsyncWriteParcelCommandFactory _commandFactory;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeAsyncWriteParcelCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The command processor.</param>
        public DeviceFirmwareUpgradeAsyncWriteParcelCommand(
            IDeviceFirmwareUpgradeAsyncWriteParcelCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // Null checks run here so a missing dependency fails when the object is built rather
            // than on the first send.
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
        /// Starts downloading parcels to the device with parameters from the ParcelType enum.
        /// </summary>
        /// <param name="parcelType">Request mass data see DfuParcelTypes for valid values</param>
        /// <param name="sequenceNumber">Sequence number 0-1023</param>
        /// <param name="data">mass data</param>
        /// <returns>
        /// device-dependent error codes derived from DfuErrors, 0 == no error
        /// </returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DfuErrors> TransferParcelAndStartWriteAsync(
            DfuParcelTypes parcelType,
            int sequenceNumber,
            IReadOnlyCollection<byte> data)
        {
            // Each call builds a fresh command, so no state is kept between parcels. Sequence
            // number range and data length are left to the factory.
            var command = _commandFactory.CreateCommand(parcelType, sequenceNumber, data);
            // The task is returned without awaiting, so an error reply surfaces as a faulted task
            // to the caller rather than being thrown from this frame.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Starts downloading parcels to the device with parameters from the ParcelType enum.
        /// </summary>
        /// <param name="parcel">a device firmware update parcel</param>
        /// <returns>
        /// device-dependent error codes derived from DfuErrors, 0 == no error
        /// </returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DfuErrors> TransferParcelAndStartWriteAsync(IDeviceFirmwareUpdateParcel parcel)
        {
            // Same path as the three-argument overload, with the parcel carrying type, sequence
            // number and data together.
            var command = _commandFactory.CreateCommand(parcel);
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
