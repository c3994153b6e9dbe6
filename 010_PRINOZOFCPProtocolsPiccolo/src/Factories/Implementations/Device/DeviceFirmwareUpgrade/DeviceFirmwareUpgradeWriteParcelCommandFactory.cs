/*
 * Encodes one firmware parcel into a device firmware upgrade write command whose one-byte reply is
 * read as DfuErrors. The main overload validates the data length, sequence number and parcel type,
 * then derives a size exponent from the data length. It fills an array of exactly 9 + data length
 * bytes with the header, the sequence number, the data and a 16-bit checksum. The second overload
 * unpacks an IDeviceFirmwareUpdateParcel and forwards it to the main overload.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade {
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Capabilities;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
    using PRINOZO.FCP.Protocols.Piccolo.Generated;
    using System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using JetBrains.Annotations;
    using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

    /// <summary>
    /// Implementation of <see cref="IDeviceFirmwareUpgradeWriteParcelCommandFactory"/>.
    /// </summary>
    [Obsolete(message: "Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelV1 instead.")]
    public class DeviceFirmwareUpgradeWriteParcelCommandFactory
        : DeviceSubCommandFactory,
          IDeviceFirmwareUpgradeWriteParcelCommandFactory {
        private const uint ValidSequenceNumberMask = 0xff00_0000;

        /// <summary>
        /// These are the bytes around the data other than the command type, command code and
        /// sequence number. They are the parcel type byte, the zero byte after it and the two
        /// checksum bytes.
        /// </summary>
        private const int ParcelHeaderAndFooterLength = 4;

        private const int ParcelSequenceNumberLength = 3;
        /// <summary>
        /// The distance from the parcel type byte to the first sequence number byte. The byte in
        /// between stays zero.
        /// </summary>
        private const int ParcelStructureOffsetFromCommandBytesStart = 2;
        /// <summary>
        /// This evaluates to 9, so a 64-byte parcel makes a 73-byte command.
        /// </summary>
        private const int ParcelCommandByteLengthExceptingData =
            1 + // command type
            1 + // command code
            ParcelHeaderAndFooterLength +
            ParcelSequenceNumberLength;

        /// <inheritdoc/>
        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        /// <inheritdoc/>
        public override byte CommandCode => 7;

        /// <inheritdoc/>
        public override int CapabilityBitIndex => 7;

        /// <inheritdoc/>
        [NotNull]
        public IPiccoloCommand<DfuErrors> CreateCommand(
            DfuParcelTypes         parcelType,
            int                    sequenceNumber,
            IReadOnlyCollection<byte> data,
            ushort?                dataChecksum = null) {
            data.ThrowIfNull(nameof(data));
            var dataLength = data.Count;
            // The length must be a defined ParcelDataByteLength value, and anything else throws
            // before any bytes are built.
            if(!Enum.IsDefined(typeof(ParcelDataByteLength), (ParcelDataByteLength)dataLength)) {
                throw new ArgumentOutOfRangeException(
                    nameof(data),
                    $"Invalid parcel data length {dataLength}. Must be a power of 2 of at least 16 and no greater than 256.");
            }

            var dataLengthExponent = 0;
            // This computes log2(length / 16). A length of 16 gives 0, and 256 gives 4. A length
            // of 64 gives 2, because 64 >> 4 is 4, which is halved twice to reach 1.
            var dataLengthShifted  = dataLength >> 4;
            while((dataLengthShifted = dataLengthShifted >> 1) > 0) {
                ++dataLengthExponent;
            }

            // This rejects any value with bits 24 to 31 set, so the largest accepted value is
            // 0xFFFFFF. A negative number is also rejected, because its sign-extended high bits
            // are set.
            if((sequenceNumber & 0xff00_0000) != 0) {
                throw new ArgumentOutOfRangeException(
                    nameof(sequenceNumber),
                    $"Sequence number cannot occupy more than 24 bits, received {sequenceNumber}.");
            }

            if(parcelType.HasUndefinedFlags(out var parcelTypeAsInt32)) {
                throw new ArgumentOutOfRangeException(
                    nameof(parcelType),
                    $"Unknown parcel size {parcelTypeAsInt32}");
            }

            var index = 0;

            var commandBytes = new byte[ParcelCommandByteLengthExceptingData + dataLength];

            commandBytes[index++] = (byte)CommandType;
            commandBytes[index++] = CommandCode;

            var startOfParcelDefinition = index;

            // parcel type bit byte
            commandBytes[index] = (byte)dataLengthExponent;
            // The parcel type occupies bit 7, above the exponent. A type value of 1 with 64-byte
            // data gives 0x82.
            commandBytes[index] |= (byte)((int)parcelType << 7);
            // The index jumps from offset 2 to offset 4, so offset 3 keeps the array's default
            // zero.
            index = startOfParcelDefinition + ParcelStructureOffsetFromCommandBytesStart;

            // sequence number
            commandBytes[index++] = (byte)(sequenceNumber >> 16);
            commandBytes[index++] = (byte)(sequenceNumber >> 8);
            commandBytes[index++] = (byte)sequenceNumber;

            // data
            Array.Copy(
                data.ToArray(),
                sourceIndex: 0,
                commandBytes,
                index,
                dataLength);

            index += dataLength;

            // checksum
            var checksum = dataChecksum ?? (ushort)ChecksumGenerator.Common.GenerateChecksum(data);
            // The caller's checksum is used when one is given; otherwise ChecksumGenerator.Common
            // computes one over the data. Its two bytes, high byte first, fill the last two slots
            // of the array.
            commandBytes[index++]  = checksum.HighByte();
            commandBytes[index]    = checksum.LowByte();

            // The command is sent on the programming service without a programming lock, and the
            // reply is read as one DfuErrors byte.
            return new ExtendedPacketizationPiccoloCommandReturningEnumeration<DfuErrors>(
                PiccoloServiceType.Programming,
                commandBytes,
                false,
                responseDataLength: 1);
        }

        /// <inheritdoc/>
        [NotNull]
        public IPiccoloCommand<DfuErrors> CreateCommand(
            [NotNull]
            IDeviceFirmwareUpdateParcel parcel) {
            // Forwards the header's parcel type and sequence number together with the parcel's
            // data and stored checksum, so all the checks in the main overload still apply.
            parcel.ThrowIfNull(nameof(parcel));
            return CreateCommand(
                parcel.Header.DfuParcelTypes,
                parcel.Header.SequenceNumber,
                parcel.ParcelDataAndChecksum.ParcelData,
                dataChecksum: parcel.ParcelDataAndChecksum.DataChecksum);
        }
    }
}
