/*
 * Builds and parses the request that reads a range of the DFU package file: command byte 0x27,
 * file id 0x4545, file type 13, mode 1, then a 3-byte offset and a 3-byte length, 11 bytes in all.
 * Support is decided once at construction from the capability set. CreateCommand checks support
 * and the field ranges, then wraps the bytes with ServiceId and ResponseDecoder in a command that
 * the processor runs. Decoding of the reply is handed to AfsReadDfuPackageV1BaseResponse, whose
 * leftover bytes come back through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadDfuPackageV1Command : IAfsReadDfuPackageV1Command
    {
        public const int CapabilityBitIndex = 28;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public static byte ServiceId { get; } = 0x02;

        public static byte CmdId { get; } = 0x27;

        public static ushort FileId { get; } = 0x4545;

        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Package;

        public static AfsOpenModesV1 Mode { get; } = AfsOpenModesV1.Read;

        public AfsReadDfuPackageV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Set once here; a capability set without 28 makes every CreateCommand call, and so
            // every ReadDfuPackageAsync call, throw.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public bool IsSupported { get; }

        /// <summary>
        /// This is not an async method, so an unsupported command or an out-of-range argument
        /// throws directly from this call instead of coming back as a faulted task.
        /// </summary>
        public Task<IAfsReadDfuPackageV1BaseResponse> ReadDfuPackageAsync(uint offset, uint length)
        {
            var command = CreateCommand(offset, length);
            _logger?.Debug($"Executing AfsReadDfuPackageV1(offset: {offset}, length: {length})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private IAfsReadDfuPackageV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static, so a reply can be decoded without a command instance. Raw bytes are logged at
        /// Info and the decoded response at Debug, and nothing is logged when logger is null.
        /// </summary>
        public static IAfsReadDfuPackageV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            logger?.Info($"AfsReadDfuPackageV1 response bytes: {responseFromAid.ToHexString(" ")}");
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            var decodedResponse = new AfsReadDfuPackageV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedResponse}");
            return decodedResponse;
        }

        public IPiccoloCommand<IAfsReadDfuPackageV1BaseResponse> CreateCommand(uint offset, uint length)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // 16777215 is 2^24 - 1, the largest value that fits in the 3 bytes ToBytes writes for
            // offset and length.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), uint.MinValue, 16777215u); // 3 byte

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), uint.MinValue, 16777215u); // 3 byte

            _logger?.Debug($"Creating AfsReadDfuPackageV1(offset: {offset}, length: {length})");
            return new ExtendedPacketizationPiccoloCommand<IAfsReadDfuPackageV1BaseResponse>(
                (PiccoloServiceType)ServiceId,
                ToBytes(offset, length),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// 17733 is 0x4545, the same value as FileId, and 13 is the 0x0D that FromBytes expects for
        /// the file type. Offset and length are written as 3 big-endian bytes each.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint offset, uint length)
        {
            var bytes = new List<byte>() {0x27};

            // fileId
            bytes.AddRange((17733).ToBigEndianBytes(2));

            // fileTypeId
            bytes.AddRange((13).ToBigEndianBytes(1));

            // mode
            bytes.AddRange((1).ToBigEndianBytes(1));

            // offset
            bytes.AddRange(offset.ToBigEndianBytes(3));

            // length
            bytes.AddRange(length.ToBigEndianBytes(3));

            return bytes;
        }

        /// <summary>
        /// Inverse of ToBytes: checks the four fixed header bytes in order and throws at the first
        /// mismatch, then reads offset at 5 and length at 8. Anything past the 11 request bytes is
        /// handed back in remainingBytes, so an input of exactly 11 bytes yields the empty array.
        /// </summary>
        public static (uint offset, uint length) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // cmdId
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // fileId
            if (bytes.GetUInt16(1) != FileId)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            }

            // fileTypeId
            if (bytes.Array[bytes.Offset + 3] != 0x0D)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }

            // mode
            if (bytes.Array[bytes.Offset + 4] != 0x01)
            {
                throw new PiccoloProtocolCommandException("Unexpected mode value");
            }

            var offset = bytes.GetUInt24(5);
            var length = bytes.GetUInt24(8);
            remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;

            return (offset, length);
        }
    }
}
