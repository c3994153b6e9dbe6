namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Commands;
    using Commands.Implementations;
    using Dfu;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;

    #endregion

    //         TEMPLATED CODE >> DO NOT MODIFY <<

    /// <summary>
    /// This class represents Piccolo V1 deviceFirmwareUpgradeWriteParcelAsync command. Serializes or deserializes V1 definition to the request/response objects.<br />
    /// </summary>
    internal class DfuWriteParcelAsyncV1Command : IDfuWriteParcelAsyncV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The command is supported only if the device reports capability bit 13.
        /// </summary>
        public const int CapabilityBitIndex = 13;

        /// <summary>
        /// Service ID
        /// </summary>
        public static byte ServiceId { get; } = 2;

        /// <summary>
        /// Command ID
        /// </summary>
        public static byte CmdId { get; } = 0x1A;

        /// <summary>
        /// Sub-command Id
        /// </summary>
        public static byte SubcmdId { get; } = 0x0B;

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// A checksum of 0 counts as unset, and one is computed from the parcel data. A real
        /// checksum that happens to be 0 is therefore always replaced.
        /// </summary>
        public IPiccoloCommand<DfuErrors> CreateCommand(IDeviceFirmwareUpdateParcel parcel)
        {
            var crc = parcel.ParcelDataAndChecksum.DataChecksum;
            if (crc == 0)
            {
                crc = (ushort)ChecksumGenerator.Common.GenerateChecksum(parcel.ParcelDataAndChecksum.ParcelData);
            }

            // The header's sequence number is cast to uint. Values above 0xFFFFFF are rejected
            // later, in the overload that builds the command.
            return CreateCommand(parcel.Header.DataParcelSize.ToDfuParcelSize(), parcel.Header.DfuParcelTypes, (uint)parcel.Header.SequenceNumber, parcel.ParcelDataAndChecksum.ParcelData, crc);
        }

        /// <summary>
        /// Indicates whether this command is available on the connected device
        /// </summary>
        public bool IsSupported { get; }

        public DfuWriteParcelAsyncV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<DfuErrors> WriteParcelAsyncAsync(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc)
        {
            var command = CreateCommand(parcelSize, parcelType, sequenceNumber, parcelData, crc);

            // The log line shows the whole parcel in hex, so its length grows with parcel size, up
            // to 256 bytes.
            _logger?.Debug($"Executing DfuWriteParcelAsyncV1(parcelSize: DfuParcelSizes.{parcelSize}, parcelType: DfuParcelTypes.{parcelType}, sequenceNumber: {sequenceNumber}, parcelData: {parcelData.ToHexString(" ")}, crc: {crc})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Parses the input sequence of data returned by the AID.
        /// </summary>
        /// <param name="responseFromAid">The data returned by the AID.</param>
        /// <param name="remainingBytes">The remaining bytes after those read by the parsing.</param>
        /// <returns>The response fields</returns>
        /// <exception cref="ArgumentOutOfRangeException">When the input data is invalid and cannot be parsed.</exception>
        private DfuErrors ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Parses the input sequence of data returned by the AID.
        /// </summary>
        /// <param name="responseFromAid">The data returned by the AID.</param>
        /// <param name="remainingBytes">The remaining bytes after those read by the parsing.</param>
        /// <param name="logger">Logger instance</param>
        /// <returns>The response fields</returns>
        /// <exception cref="ArgumentOutOfRangeException">When the input data is invalid and cannot be parsed.</exception>
        public static DfuErrors DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // An empty response is rejected, since the one-byte return code must be present.
            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to DfuWriteParcelAsyncV1");

            if (responseFromAid.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "Data contains less than the minimum number of bytes for DfuWriteParcelAsyncV1");

            // The first byte is cast straight to DfuErrors. A value not named in the enum still
            // passes through as a number.
            var returnCode = (DfuErrors)responseFromAid.Array[responseFromAid.Offset];

            logger?.Debug($"Decoded DfuWriteParcelAsyncV1Response(returnCode: DfuErrors.{returnCode})");

            // Anything after the return code is handed back to the caller rather than treated as
            // an error.
            remainingBytes = responseFromAid.Count > 1 ? responseFromAid.Skip(1) : PiccoloProtocolExtensions.EmptyByteArray;
            return returnCode;
        }

        /// <summary>
        /// Creates the command from the input arguments.
        /// </summary>
        /// <param name="parcelSize">
        /// Parcel size field indicates the size of the data field in the Piccolo message.
        /// </param>
        /// <param name="parcelType">
        /// The DFU parcel type field specifies whether this parcel is a NAND File System parcel, a Flash data file parcel, or a NAND Raw parcel.
        /// </param>
        /// <param name="sequenceNumber">
        /// The sequence number of the parcel. The sequence number is treated as a single linear sequence of bytes, irrespective of DFU parcel type. The sequence number is incremented by the programmer for each parcel sent to the device (that is the sequence number is not necessarily equal to the parcel index.)
        /// </param>
        /// <param name="parcelData">
        /// Parcel Data
        /// </param>
        /// <param name="crc">
        /// The CRC value helps ensure that the parcel is transmitted without error over the communications channel.
        /// The mapping of the CRC to FCP message is same as the mapping for Data.
        /// </param>
        public IPiccoloCommand<DfuErrors> CreateCommand(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }

            // The sequence number goes on the wire as 3 bytes, so it is limited to 0 to 0xFFFFFF.
            sequenceNumber.ThrowIfOutOfBounds(nameof(sequenceNumber), 0x00u, 0xFFFFFFu);
            _ = parcelData.ThrowIfNull(nameof(parcelData));
            int expectedparcelDataLength;
            // Each size code allows one exact data length. ToBytes and FromBytes repeat this same
            // mapping, so all three must change together.
            switch (parcelSize)
            {
                case DfuParcelSizes.ParcelSize16:
                    expectedparcelDataLength = 16;
                    break;
                case DfuParcelSizes.ParcelSize32:
                    expectedparcelDataLength = 32;
                    break;
                case DfuParcelSizes.ParcelSize64:
                    expectedparcelDataLength = 64;
                    break;
                case DfuParcelSizes.ParcelSize128:
                    expectedparcelDataLength = 128;
                    break;
                case DfuParcelSizes.ParcelSize256:
                    expectedparcelDataLength = 256;
                    break;
                default:
                    throw new ArgumentException(nameof(parcelSize), FormattableString.Invariant($"Unexpected value {parcelSize}"));
            }

            if (parcelData.Count != expectedparcelDataLength)
                throw new ArgumentOutOfRangeException(nameof(parcelData), FormattableString.Invariant($"Invalid data length of '{parcelData.Count}'. Length can only be 16 or 32 or 64 or 128 or 256 bytes."));
            crc.ThrowIfOutOfBounds(nameof(crc), ushort.MinValue, ushort.MaxValue);
            _logger?.Debug($"Creating DfuWriteParcelAsyncV1(parcelSize: DfuParcelSizes.{parcelSize}, parcelType: DfuParcelTypes.{parcelType}, sequenceNumber: {sequenceNumber}, parcelData: {parcelData.ToHexString(" ")}, crc: {crc})");
            // The response decoder is the instance method, so decode logging uses this command's
            // logger.
            return new ExtendedPacketizationPiccoloCommand<DfuErrors>((PiccoloServiceType)ServiceId, ToBytes(parcelSize, parcelType, sequenceNumber, parcelData, crc), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Returns the serialized command request parameters.
        /// </summary>
        /// <param name="parcelSize">
        /// Parcel size field indicates the size of the data field in the Piccolo message.
        /// </param>
        /// <param name="parcelType">
        /// The DFU parcel type field specifies whether this parcel is a NAND File System parcel, a Flash data file parcel, or a NAND Raw parcel.
        /// </param>
        /// <param name="sequenceNumber">
        /// The sequence number of the parcel. The sequence number is treated as a single linear sequence of bytes, irrespective of DFU parcel type. The sequence number is incremented by the programmer for each parcel sent to the device (that is the sequence number is not necessarily equal to the parcel index.)
        /// </param>
        /// <param name="parcelData">
        /// Parcel Data
        /// </param>
        /// <param name="crc">
        /// The CRC value helps ensure that the parcel is transmitted without error over the communications channel.
        /// The mapping of the CRC to FCP message is same as the mapping for Data.
        /// </param>
        public static IReadOnlyList<byte> ToBytes(DfuParcelSizes parcelSize, DfuParcelTypes parcelType, uint sequenceNumber, IReadOnlyList<byte> parcelData, ushort crc)
        {
            var byteData = new List<byte>();

            byteData.Add(0x1A);
            byteData.Add(0x0B);
            var tmp0 = (byte)0;
            // The size code sits in the low bits of byte 2, and the type is shifted into bit 7.
            // FromBytes masks the size with 0x07, so a size code must fit in 3 bits.
            tmp0 |= (byte)parcelSize;
            tmp0 |= (byte)((byte)parcelType << 7);
            byteData.Add(tmp0);
            // Byte 3 is always written as zero, and FromBytes skips it.
            byteData.Add((byte)0);
            // The sequence number takes bytes 4 to 6, big-endian. This method does not check the
            // range; it relies on CreateCommand for that.
            byteData.AddRange(sequenceNumber.ToBigEndianBytes(3));
            int expectedparcelDataLength;
            switch (parcelSize)
            {
                case DfuParcelSizes.ParcelSize16:
                    expectedparcelDataLength = 16;
                    break;
                case DfuParcelSizes.ParcelSize32:
                    expectedparcelDataLength = 32;
                    break;
                case DfuParcelSizes.ParcelSize64:
                    expectedparcelDataLength = 64;
                    break;
                case DfuParcelSizes.ParcelSize128:
                    expectedparcelDataLength = 128;
                    break;
                case DfuParcelSizes.ParcelSize256:
                    expectedparcelDataLength = 256;
                    break;
                default:
                    throw new ArgumentException(nameof(parcelSize), FormattableString.Invariant($"Unexpected value {parcelSize}"));
            }

            if (parcelData.Count != expectedparcelDataLength)
                throw new ArgumentOutOfRangeException(nameof(parcelData), FormattableString.Invariant($"Invalid data length of '{parcelData.Count}'. Length can only be 16 or 32 or 64 or 128 or 256 bytes."));

            byteData.AddRange(parcelData);
            // The message is padded with zeros up to 23 bytes before the CRC is added. Since every
            // allowed size gives at least 7 + 16 = 23 bytes, no padding is added in practice.
            if (byteData.Count < 23)
                byteData.AddRange(new byte[23 - byteData.Count]);

            // The CRC is big-endian and comes last. For a 16-byte parcel, the total is 7 + 16 + 2
            // = 25 bytes.
            byteData.AddRange(crc.ToBigEndianBytes(2));
            return byteData;
        }

        /// <summary>
        /// Deserializes the command request parameters.
        /// </summary>
        public static (DfuParcelSizes ParcelSize, DfuParcelTypes ParcelType, uint SequenceNumber, IReadOnlyList<byte> ParcelData, ushort Crc) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value", null);

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value", null);

            // Only the size bits and bit 7 are read from byte 2. Any other bits there are ignored.
            var parcelSize = (DfuParcelSizes)((byte)(bytes.Array[bytes.Offset + 2] & 0x7));
            var parcelType = (DfuParcelTypes)(((byte)(bytes.Array[bytes.Offset + 2] & 0x80)) >> 7);
            var sequenceNumber = bytes.GetUInt24(4, true);
            int parcelDataLength;
            switch (parcelSize)
            {
                case DfuParcelSizes.ParcelSize16:
                    parcelDataLength = 16;
                    break;
                case DfuParcelSizes.ParcelSize32:
                    parcelDataLength = 32;
                    break;
                case DfuParcelSizes.ParcelSize64:
                    parcelDataLength = 64;
                    break;
                case DfuParcelSizes.ParcelSize128:
                    parcelDataLength = 128;
                    break;
                case DfuParcelSizes.ParcelSize256:
                    parcelDataLength = 256;
                    break;
                default:
                    throw new ArgumentException(nameof(parcelSize), FormattableString.Invariant($"Unexpected value {parcelSize}"));
            }

            // If the segment is too short, this returns fewer bytes than the size code requires,
            // and the check below then throws.
            var parcelDataValues = bytes.TakeRange(7, 7 + parcelDataLength).ToArray();
            if (parcelDataValues.Length < parcelDataLength)
                throw new ArgumentOutOfRangeException("parcelData", FormattableString.Invariant($"Bytes count is less than expected array length expectedparcelDataLength."));

            // The CRC is read right after the data, at offset 7 + length. For a 64-byte parcel
            // that is offset 71, and the next message starts at offset 73.
            var crc = bytes.GetUInt16(7 + parcelDataValues.Length, true);
            remainingBytes = bytes.Count > 9 + parcelDataValues.Length ? bytes.Skip(9 + parcelDataValues.Length) : PiccoloProtocolExtensions.EmptyByteArray;
            return (parcelSize, parcelType, sequenceNumber, parcelDataValues, crc);
        }
    }

    //         TEMPLATED CODE >> DO NOT MODIFY <<

}
