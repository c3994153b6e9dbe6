/*
 * Builds, encodes and decodes the service 0x02 request for a 16-bit CRC over a region of a file
 * chosen by a 16-bit file id, a one-byte file type and a partition mode byte, plus a 24-bit offset
 * and a 24-bit length. CheckAsync goes through CreateCommand, which checks support and bounds and
 * serialises with ToBytes, while ResponseDecoder lets the processor turn the reply into the CRC.
 * The readActivePartition flag never travels as a boolean: it is mapped to an AfsOpenModesV1 byte
 * on the way out and derived back from that byte in FromBytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    using static PRINOZO.Common.Logging.ExtendCategorizedLogger;

    /// <summary>
    /// Afs: Check
    /// </summary>
    /// <remarks>
    /// Performs a CRC calc over the specified region in a file
    /// The region is defined by the f (fileId+fileTypeId), P (read active partition flag), O (offset) and L (length)
    /// parameters
    /// </remarks>
    internal class AfsCheckV1Command : IAfsCheckV1Command
    {
        /// <summary>
        /// The capability bit index that is provided in the GetCapability command that indicates this command is supported
        /// </summary>
        public const int CapabilityBitIndex = 8;
        public static byte ServiceId { get; } = 0x02;
        /// <summary>
        /// First payload byte; FromBytes rejects a segment whose first byte differs.
        /// </summary>
        public static byte CmdId { get; } = 0x28;

        /// <summary>
        /// Gets a value indicating if the command is supported by the peer's application protocol version.
        /// </summary>
        public bool IsSupported { get; }

        /// <summary>
        /// Not assigned anywhere, so every command built here receives false.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsCheckV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Unlike the file-only check command, offset comes before length here, matching the wire
        /// order.
        /// </summary>
        public Task<ushort> CheckAsync(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length)
        {
            IPiccoloCommand<ushort> command = CreateCommand(fileId, fileTypeId, readActivePartition, offset, length);
            // Computed only for the log line; CreateCommand and ToBytes map the flag again
            // themselves.
            var modes = (readActivePartition) ? AfsOpenModesV1.None : AfsOpenModesV1.Read;
            _logger?.Debug($"Executing AfsCheckV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{modes}, offset: {offset}, length: {length})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private ushort ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static ushort DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"The aid returned insufficient data in response to AfsCheckV1");
            }

            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), $"Data contains less than the minimum number of bytes for AfsCheckV1");
            }

            // The CRC is taken from the first two reply bytes, and any bytes after them are passed
            // back as the remainder.
            var crc = responseFromAid.GetUInt16(0, true);
            logger?.Debug($"Decoded AfsCheckV1Response(crc: {crc})");
            remainingBytes = (responseFromAid.Count > 2) ? responseFromAid.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
            return crc;
        }

        public IPiccoloCommand<ushort> CreateCommand(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(fileId, nameof(fileId), ushort.MinValue, ushort.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), 0U, 0xFFFFFFU);
            // Offset and length are limited to 0 to 16,777,215 because each is written in three
            // bytes.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), 0U, 0xFFFFFFU);

            var modes = (readActivePartition) ? AfsOpenModesV1.None : AfsOpenModesV1.Read;
            _logger?.Debug($"Creating AfsCheckV1(fileId: {fileId}, fileTypeId: FileTypeIds.{fileTypeId}, mode: AfsOpenModesV1.{modes}, offset: {offset}, length: {length})");

            return new ExtendedPacketizationPiccoloCommand<ushort>(
                (PiccoloServiceType)ServiceId,
                ToBytes(fileId, fileTypeId, readActivePartition, offset, length),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length)
        {
            var bytes = new List<byte>
            {
                CmdId,

                // arguments
            };

            bytes.AddRange(fileId.ToBigEndianBytes(2));
            bytes.AddRange(((int)fileTypeId).ToBigEndianBytes(1));
            // True selects AfsOpenModesV1.None and false selects Read, written as one byte.
            var modes = (readActivePartition) ? AfsOpenModesV1.None : AfsOpenModesV1.Read;
            bytes.AddRange(((int)modes).ToBigEndianBytes(1));
            // Eleven bytes in all: for fileId 0x0102, offset 32 and length 64 the payload is 28 01
            // 02, then the type and mode bytes, then 00 00 20 00 00 40.
            bytes.AddRange(offset.ToBigEndianBytes(3));
            bytes.AddRange(length.ToBigEndianBytes(3));
            return bytes;
        }

        public static (ushort fileId, FileTypeIds fileTypeId, bool readActivePartition, uint offset, uint length) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var fileId = bytes.GetUInt16(1, true);
            // Type and mode are cast from single raw bytes without checking that they are defined
            // enum members.
            var fileTypeId = (FileTypeIds)bytes.Array[bytes.Offset + 3];
            var modes = (AfsOpenModesV1)bytes.Array[bytes.Offset + 4];
            // A mode byte of 0 is read as the active partition; any other value is read as false.
            var readActivePartition = ((int)modes == 0);
            // Offset occupies bytes 5 to 7 and length bytes 8 to 10, so the fixed part ends after
            // byte 10 and anything later is the remainder.
            var offset = bytes.GetUInt24(5, true);
            var length = bytes.GetUInt24(8, true);
            remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;
            return (fileId, fileTypeId, readActivePartition, offset, length);
        }
    }
}
