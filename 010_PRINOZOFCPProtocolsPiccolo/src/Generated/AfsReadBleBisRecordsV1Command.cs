/*
 * Builds the request that reads a range of records, gated on capability 29, and decodes the reply
 * to it. CreateCommand checks support and ranges, then wraps the bytes from ToBytes in an
 * ExtendedPacketizationPiccoloCommand with ResponseDecoder attached. ReadBleBisRecordsAsync passes
 * that command to the command processor. FromBytes parses a request back, checking each constant
 * field that ToBytes writes.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{

    internal  class AfsReadBleBisRecordsV1Command : IAfsReadBleBisRecordsV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// The capability number looked up in the set given to the constructor. IsSupported is
        /// fixed at construction, and CreateCommand refuses to build a command when it is false.
        /// </summary>
        public const int CapabilityBitIndex = 29;

        /// <summary>
        /// ServiceId selects the service type the command is sent with, and CmdId is the first
        /// request byte. FileId, FileTypeId and Mode follow it as constants that ToBytes writes and
        /// FromBytes requires.
        /// </summary>
        public static byte ServiceId { get; } = 2;

        public static byte CmdId { get; } = 39;

        public static ushort FileId { get; } = 2;

        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Custom;

        public static AfsOpenModesV1 Mode { get; } = AfsOpenModesV1.Read;

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AfsReadBleBisRecordsV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Contains is called directly on capabilities, so a null set throws here.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Builds the command first, and the method isn't async, so an unsupported command or an
        /// out-of-range argument throws before any Task is returned.
        /// </summary>
        public Task<IAfsReadBleBisRecordsV1BaseResponse> ReadBleBisRecordsAsync(uint offset, uint length)
        {
            var command = CreateCommand(offset, length);
            _logger?.Debug($"Executing AfsReadBleBisRecordsV1(offset: {offset}, length: {length})");
            return _commandProcessor.ExecuteCommandAsync<IAfsReadBleBisRecordsV1BaseResponse>(command);
        }

        /// <summary>
        /// Given to the command as its decoder, binding this instance's logger to the static
        /// decode.
        /// </summary>
        private IAfsReadBleBisRecordsV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Needs no instance. The whole reply goes to the AfsReadBleBisRecordsV1BaseResponse
        /// constructor, which sets remainingBytes, and the result is logged when a logger is given.
        /// </summary>
        public static IAfsReadBleBisRecordsV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            var response = new AfsReadBleBisRecordsV1BaseResponse(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {response}");

            return response;
        }

        public IPiccoloCommand<IAfsReadBleBisRecordsV1BaseResponse> CreateCommand(uint offset, uint length)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Both values go on the wire as 3 bytes, so the limit is 16777215, the largest 3-byte
            // value.
            offset.ThrowIfOutOfBounds("offset", 0u, 16777215u);
            length.ThrowIfOutOfBounds("length", 0u, 16777215u);

            _logger?.Debug($"Creating AfsReadBleBisRecordsV1(offset: {offset}, length: {length})");
            return new ExtendedPacketizationPiccoloCommand<IAfsReadBleBisRecordsV1BaseResponse>
            (
                (PiccoloServiceType)ServiceId,
                ToBytes(offset, length),
                _isProgrammingLockRequired,
                ResponseDecoder
            );
        }

        /// <summary>
        /// Produces an 11-byte request: CmdId, then FileId in 2 big-endian bytes, FileTypeId and
        /// Mode in one byte each, then offset and length in 3 big-endian bytes each. E.g. offset 0
        /// and length 140 end with 00 00 00 00 00 8C.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint offset, uint length)
        {
            var result = new List<byte> {
                CmdId,
            };
            result.AddRange(((int)FileId).ToBigEndianBytes(2));
            result.AddRange(((int)FileTypeId).ToBigEndianBytes(1));
            result.AddRange(((int)Mode).ToBigEndianBytes(1));
            result.AddRange(offset.ToBigEndianBytes(3));
            result.AddRange(length.ToBigEndianBytes(3));
            return result;
        }

        /// <summary>
        /// Reverses ToBytes. It checks the four constant fields in order, throwing
        /// PiccoloProtocolCommandException at the first mismatch, reads offset at position 5 and
        /// length at position 8, and returns the bytes from position 11 on as remainingBytes.
        /// </summary>
        public static (uint offset, uint length) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var fileIdIndex = 1u;
            var fileId = bytes.GetUInt16((int)fileIdIndex);
            if (fileId != FileId)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            }

            // unusedOffset is the running read position: 3 after the one-byte CmdId and the
            // two-byte FileId.
            uint unusedOffset = fileIdIndex + sizeof(ushort);

            if (bytes.Array[bytes.Offset + unusedOffset] != (byte)FileTypeId)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }

            unusedOffset += sizeof(byte);
            if (bytes.Array[bytes.Offset + unusedOffset] != (byte)Mode)
            {
                throw new PiccoloProtocolCommandException("Unexpected mode value");
            }

            unusedOffset += sizeof(byte);
            var offsetIndex = unusedOffset;
            var offset = bytes.GetUInt24((int)offsetIndex);
            unusedOffset = offsetIndex + 3u;
            var lengthIndex = unusedOffset;
            var length = bytes.GetUInt24((int)lengthIndex);
            unusedOffset = lengthIndex + 3u;

            remainingBytes = bytes.Count > (int)unusedOffset ? bytes.Skip((int)unusedOffset) : PiccoloProtocolExtensions.EmptyByteArray;

            return (offset, length);
        }
    }
}
