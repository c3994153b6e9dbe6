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
    /// Specializes IDeviceFirmwareUpgradeWriteParcelCommand for PICCOLO using a piccolo factory
    /// </summary>
    /// <seealso cref="IDeviceFirmwareUpgradeWriteParcelCommand" />
    [global::System.Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelV1 instead.")]
    public class DeviceFirmwareUpgradeWriteParcelCommand : IDeviceFirmwareUpgradeWriteParcelCommand
    {
        /// <summary>
        /// Synchronous-named twin of the async write-parcel command: the same send path through a
        /// different factory type.
        /// </summary>
        private readonly IDeviceFirmwareUpgradeWriteParcelCommandFactory _commandFactory;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceFirmwareUpgradeWriteParcelCommand"/> class.
        /// </summary>
        /// <param name="commandFactory">The command factory.</param>
        /// <param name="commandProcessor">The command processor.</param>
        public DeviceFirmwareUpgradeWriteParcelCommand(
            IDeviceFirmwareUpgradeWriteParcelCommandFactory commandFactory,
            IPiccoloCommandProcessor commandProcessor)
        {
            // Null dependencies are rejected here, at construction, not at the first write.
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
        /// Downloads parcels to the device with parameters from the ParcelType enum
        /// </summary>
        /// <param name="parcelType">Request mass data see DfuParcelTypes for valid values</param>
        /// <param name="sequenceNumber">Sequence number 0-1023</param>
        /// <param name="data">mass data</param>
        /// <returns>
        /// device-dependent error codes derived from DfuErrors, 0 == no error
        /// </returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DfuErrors> WriteParcelAsync(
            DfuParcelTypes parcelType,
            int sequenceNumber,
            IReadOnlyCollection<byte> data)
        {
            // A new command is built for every parcel. Sequence number range and data size are
            // left to the factory.
            var command = _commandFactory.CreateCommand(parcelType, sequenceNumber, data);
            // The reply is returned as DfuErrors with 0 meaning success; transport error replies
            // surface as a faulted task.
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Downloads parcels to the device with parameters from the ParcelType enum.
        /// </summary>
        /// <param name="parcel">a device firmware update parcel</param>
        /// <returns>
        /// device-dependent error codes derived from DfuErrors, 0 == no error
        /// </returns>
        /// <exception cref="CommunicationsErrorResponseReceivedException">A response was received from the AID, but the response indicates an error.</exception>
        public Task<DfuErrors> WriteParcelAsync(IDeviceFirmwareUpdateParcel parcel)
        {
            // Same send path as the overload taking separate fields; the parcel object supplies
            // them.
            var command = _commandFactory.CreateCommand(parcel);
            return _commandProcessor.ExecuteCommandAsync(command);
        }
    }
}
