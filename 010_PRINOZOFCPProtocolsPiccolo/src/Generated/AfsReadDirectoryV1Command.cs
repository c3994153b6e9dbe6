/*
 * Builds, sends and parses the AfsReadDirectoryV1 request of service 2. CreateCommand checks the
 * capability flag and the 24-bit ranges of offset and length, then encodes the request with
 * ToBytes. It wraps the bytes and ResponseDecoder in an ExtendedPacketizationPiccoloCommand, and
 * ReadDirectoryAsync hands that command to the injected processor. Replies are decoded through
 * ResponseDecoder, which forwards to the static DecodeResponseFromAid so the same decoding can run
 * without an instance. FromBytes reverses ToBytes: it checks the fixed header bytes and recovers
 * offset and length.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System.Threading.Tasks;
using System.Linq;
using JetBrains.Annotations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadDirectoryV1Command : IAfsReadDirectoryV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Position in the capability set that marks this command as available on the connected
        /// device; it is read once, in the constructor.
        /// </summary>
        public const int CapabilityBitIndex = 7;

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 39;
        public static ushort FileId { get; } = 17484;
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Directory;
        public static AfsOpenModesV1 Mode { get; } = AfsOpenModesV1.Read;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AfsReadDirectoryV1Command(
            IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed at construction; a later change to the capabilities set does not
            // update IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IAfsReadDirectoryV1BaseResponse> ReadDirectoryAsync(uint offset, uint length)
        {
            var command = CreateCommand(offset, length);

            _logger?.Debug($"Executing AfsReadDirectoryV1(offset: {offset}, length: {length})");

            return _commandProcessor.ExecuteCommandAsync<IAfsReadDirectoryV1BaseResponse>(command);
        }

        /// <summary>
        /// Instance callback passed to the command in CreateCommand; it only adds this instance's
        /// logger to the static decoder.
        /// </summary>
        IAfsReadDirectoryV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IAfsReadDirectoryV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var res = new AfsReadDirectoryV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {res}");
            return res;
        }


        public IPiccoloCommand<IAfsReadDirectoryV1BaseResponse> CreateCommand(uint offset, uint length)
        {
            // Support is checked before the argument ranges, so an unsupported device raises the
            // protocol exception even when the arguments are out of range.
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // Both values go on the wire in 3 bytes, so the upper limit is 16777215 (2^24 - 1);
            // 16777216 is rejected here rather than truncated.
            offset.ThrowIfOutOfBounds("offset", min: 0, max: 16777215);
            length.ThrowIfOutOfBounds("length", min: 0, max: 16777215);

            _logger?.Debug($"Creating AfsReadDirectoryV1(offset: {offset}, length: {length})");

            var command = new ExtendedPacketizationPiccoloCommand<IAfsReadDirectoryV1BaseResponse>(
                (PiccoloServiceType)ServiceId,
                ToBytes(offset, length),
                _isProgrammingLockRequired,
                ResponseDecoder);

            return command;
        }

        /// <summary>
        /// Request layout, 11 bytes: cmdId 39, fileId 17484 in 2 bytes, fileTypeId and mode at 1
        /// byte each, then offset and length at 3 bytes each, all written with ToBigEndianBytes.
        /// The literals repeat CmdId and FileId, so a change to one must be mirrored in the other
        /// and in FromBytes. No range check is done here; callers that go through CreateCommand get
        /// it there.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(
            uint offset,
            uint length)
        {
            var bytes = new List<byte>()
            {
                39,
            };

            // fileId
            bytes.AddRange(17484.ToBigEndianBytes(2));
            // fileTypeId
            bytes.AddRange(1.ToBigEndianBytes(1));
            // mode
            bytes.AddRange(1.ToBigEndianBytes(1));
            // offset
            bytes.AddRange(offset.ToBigEndianBytes(3));
            // length
            bytes.AddRange(length.ToBigEndianBytes(3));
            return bytes;
        }

        /// <summary>
        /// Parses the 11-byte layout written by ToBytes. Byte 0 must be CmdId, bytes 1-2 FileId,
        /// byte 3 the Directory type and byte 4 the Read mode, or a PiccoloProtocolCommandException
        /// is thrown. Offset is read from bytes 5-7 and length from bytes 8-10.
        /// </summary>
        public static (uint, uint) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (((IReadOnlyList<byte>)bytes).GetUInt16(1) != FileId)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            }
            if (bytes.Array[bytes.Offset + 3] != (int)FileTypeIds.Directory)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }
            if (bytes.Array[bytes.Offset + 4] != (int)AfsOpenModesV1.Read)
            {
                throw new PiccoloProtocolCommandException("Unexpected mode value");
            }
            var offset = ((IReadOnlyList<byte>)bytes).GetUInt24(5);
            var length = ((IReadOnlyList<byte>)bytes).GetUInt24(8);

            // Anything past the 11 request bytes is returned to the caller; exactly 11 bytes
            // yields the shared empty array.
            remainingBytes = bytes.Count > 11
                ? bytes.Skip(11)
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (offset, length);
        }
    }
}
