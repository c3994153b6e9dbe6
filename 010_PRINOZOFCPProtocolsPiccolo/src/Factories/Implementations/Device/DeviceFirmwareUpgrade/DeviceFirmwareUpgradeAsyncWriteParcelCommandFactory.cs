/*
 * Builds the byte payload of a firmware-upgrade "write parcel" device sub-command and wraps it in
 * a Piccolo command whose reply decodes as a DfuErrors value. The main CreateCommand first checks
 * the data length, the sequence number and the parcel type. It then lays a fixed 9-byte frame
 * around the data: service and command bytes, a size/type byte, a zero byte, a 3-byte big-endian
 * sequence number, the data, and a big-endian 16-bit checksum. The parcel overload only unpacks an
 * IDeviceFirmwareUpdateParcel into the same call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.DeviceFirmwareUpgrade;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.DeviceFirmwareUpgrade
{
    /// <summary>
    ///     A factory capable of creating piccolo commands for requesting that an AID write a packaged parcel to the
    ///     download area.
    ///     There should be one instance of this class for each Piccolo instance for each product in use.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.DeviceFirmwareUpdate.WriteParcelAsyncV1 instead.")]
    public class DeviceFirmwareUpgradeAsyncWriteParcelCommandFactory : DeviceSubCommandFactory,
        IDeviceFirmwareUpgradeAsyncWriteParcelCommandFactory
    {
        /// <summary>
        /// Any set bit in the top byte marks a sequence number that cannot fit the 3-byte field,
        /// and that includes the sign bit of a negative int. The accepted range is therefore 0 to
        /// 0xFFFFFF.
        /// </summary>
        private const uint ValidSequenceNumberMask = 0xFF000000;
        private const int ParcelHeaderAndFooterLength = 4;
        private const int ParcelSequenceNumberLength = 3;
        private const int ParcelStructureOffsetFromCommandBytesStart = 2;
        /// <summary>
        /// Covers two header bytes, the size/type byte, the zero byte at index 3, three sequence
        /// bytes and two checksum bytes, so a 16-byte parcel yields a 25-byte array.
        /// </summary>
        private const int ParcelCommandByteLengthExceptingData = 9;

        /// <inheritdoc />
        public override byte CommandCode => 0x0B;

        /// <inheritdoc />
        public override int CapabilityBitIndex => AddressRange.GetBitCount(1, 5);

        /// <inheritdoc />
        protected override DeviceCommandType CommandType => DeviceCommandType.DeviceFirmwareUpgrade;

        /// <inheritdoc />
        public IPiccoloCommand<DfuErrors> CreateCommand(
            DfuParcelTypes parcelType,
            int sequenceNumber,
            IReadOnlyCollection<byte> data,
            ushort? dataChecksum = null)
        {
            data.ThrowIfNull(nameof(data));

            var countParcelBytes = data.Count;

            // Only lengths that are defined members of ParcelDataByteLength pass; the error
            // message describes these as powers of two from 16 to 256.
            if (!Enum.IsDefined(typeof(ParcelDataByteLength), (ParcelDataByteLength)countParcelBytes))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(data),
                    $"Invalid parcel data length {countParcelBytes}. Must be a power of 2 of at least 16 and no " +
                    "greater than 256.");
            }

            // Computes log2(length) minus 4 for the size field. For 16 the first shift gives 1,
            // and the loop stops at once, giving 0. For 256 the first shift gives 16, which halves
            // to 8, 4, 2 and 1, giving 4.
            var log2ParcelSize = 0;

            var valueToShift = countParcelBytes >> 4;

            while ((valueToShift = valueToShift >> 1) > 0)
            {
                log2ParcelSize++;
            }

            if ((sequenceNumber & ValidSequenceNumberMask) != 0)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(sequenceNumber),
                    "Sequence number cannot occupy more than 24 bits, received " +
                    $"{sequenceNumber}.");
            }

            if (parcelType != DfuParcelTypes.DataParcel && parcelType != DfuParcelTypes.FinalDataParcel)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(parcelType),
                    $"Unknown parcel size {parcelType}");
            }

            var commandBytes = new byte[ParcelCommandByteLengthExceptingData + countParcelBytes];

            // write the service type as a single byte
            commandBytes[0] = (byte)CommandType;

            // write the command type as a single byte
            commandBytes[1] = CommandCode;

            var iPos = ParcelStructureOffsetFromCommandBytesStart;
            var destSequenceNumberAndSizeIndex = iPos;
            // Index 2 holds the size exponent in its low bits.
            commandBytes[iPos] = (byte)log2ParcelSize;

            // The parcel type is shifted into bit 7 of the same byte; any bits shifted past bit 7
            // are dropped by the byte cast.
            commandBytes[iPos] |= (byte)((byte)parcelType << 7);
            // Skips index 3, which keeps its zero from array initialisation, so the sequence
            // number starts at index 4.
            iPos += 2;

            // these bytes in the messages are *not* as little endian numbers...
            commandBytes[iPos++] = (byte)(sequenceNumber >> 16);
            // The most significant byte goes first: for 0x012345, indexes 4 to 6 receive 01 23 45.
            commandBytes[iPos++] = (byte)(sequenceNumber >> 8);
            commandBytes[iPos++] = (byte)sequenceNumber;

            // Data starts at index 7; ToArray is needed because Array.Copy takes an array, not a
            // collection.
            Array.Copy(data.ToArray(), 0, commandBytes, iPos, countParcelBytes);
            iPos += countParcelBytes;

            // A caller-supplied checksum is written as given, and one is computed over the data
            // only when it is null. Either way it fills the last two bytes, high byte first.
            var outputChecksum = dataChecksum ?? (ushort)ChecksumGenerator.Common.GenerateChecksum(data);
            commandBytes[iPos++] = outputChecksum.HighByte();
            commandBytes[iPos] = outputChecksum.LowByte();

            return new ExtendedPacketizationPiccoloCommandReturningEnumeration<DfuErrors>(
                PiccoloServiceType.Programming,
                commandBytes,
                false,
                1);
        }

        /// <inheritdoc />
        public IPiccoloCommand<DfuErrors> CreateCommand(IDeviceFirmwareUpdateParcel parcel)
        {
            parcel.ThrowIfNull(nameof(parcel));

            // The parcel's header type, sequence number, data and stored checksum all pass through
            // the same checks and layout. If that checksum is null, the other overload computes
            // one.
            return CreateCommand(
                parcel.Header.DfuParcelTypes,
                parcel.Header.SequenceNumber,
                parcel.ParcelDataAndChecksum.ParcelData,
                parcel.ParcelDataAndChecksum.DataChecksum);
        }
    }
}
