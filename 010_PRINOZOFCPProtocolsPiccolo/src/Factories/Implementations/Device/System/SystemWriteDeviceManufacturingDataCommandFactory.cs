namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    using global::System;
    using global::System.Collections.Generic;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Factory to create System WriteDmd command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteDeviceManufacturingDataV1 instead.")]
    public class SystemWriteDeviceManufacturingDataCommandFactory : DeviceSubCommandFactory, ISystemWriteDeviceManufacturingDataCommandFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SystemWriteDeviceManufacturingDataCommandFactory"/> class.
        /// </summary>
        public SystemWriteDeviceManufacturingDataCommandFactory()
            : base(null)
        {
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode => 0x0F;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex => 15;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType => DeviceCommandType.System;

        /// <summary>
        /// Creates a new CSR Write DMD packet.
        /// </summary>
        /// <param name="dataElement">The data element ID.</param>
        /// <param name="data">Data to write to the new memory location.</param>
        /// <returns>Command to be sent to the piccolo.</returns>
        public IPiccoloCommand<INullResponse> CreateCommand(DeviceManufacturingDataElement dataElement, IReadOnlyCollection<byte> data)
        {
            // Data must be non-empty and hold at most 20 bytes, so the length byte written below
            // is never more than 22 and always fits in one byte.
            ReadOnlyCollectionExtensions.ThrowIfNullOrEmpty(data, nameof(data));
            data.Count.ThrowIfGreaterThan(nameof(data), 20);

            // Calculate expected packet size for later validation
            var expectedPacketSize = data.Count + 2;    // 2 bytes for Data Element ID
            // The element ID goes out big-endian, high byte first, right after the length byte.
            // For example, ID 0x0123 with 3 data bytes gives 05 01 23 followed by the data.
            var dataElementId = (ushort)dataElement;
            var bytes = new List<byte>
            {
                (byte)expectedPacketSize,
                dataElementId.HighByte(),
                dataElementId.LowByte()
            };
            // The data follows the element ID unchanged. The length byte counts the ID and the
            // data but not itself.
            bytes.AddRange(data);
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                                                    PiccoloServiceType.Programming,
                                                    GetSubCommandBytes(bytes),
                                                    isRequestRequiringAcceptance: true);
        }
    }
}
