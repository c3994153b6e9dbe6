/*
 * Builds and decodes the version 1 request that reads records from the image-segment log. A
 * caller's index and record count pass through CreateCommand, which refuses to build anything
 * unless the capability set holds bit 27, and ToBytes encodes them into a nine-byte payload. The
 * command processor runs the resulting command and hands the reply to ResponseDecoder, which
 * forwards to DecodeResponseFromAid and from there to the response class. FromBytes reverses
 * ToBytes for an encoded request, checking each fixed byte.
 */
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// AfsReadImageSegmentLog CMD/REP, Version 1
    /// </summary>
    internal class AfsReadImageSegmentLogV1Command : IAfsReadImageSegmentLogV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability number that must be in the set passed to the constructor for this command to
        /// be built.
        /// </summary>
        public const int CapabilityBitIndex = 27;

        /// <summary>
        /// Read once at construction, so later changes to the capability set are not seen.
        /// </summary>
        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsReadImageSegmentLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// When the command is unsupported, this throws synchronously from CreateCommand before any
        /// task is returned.
        /// </summary>
        public Task<IAfsReadImageSegmentLogV1BaseResponse> ReadImageSegmentLogAsync(short index, ushort numRecords)
        {
            var command = CreateCommand(index, numRecords);
            _logger?.Debug($"Executing AfsReadImageSegmentLogV1(index: {index}, numRecords: {numRecords})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance wrapper, so the command carries a decoder bound to this object's logger.
        /// </summary>
        private IAfsReadImageSegmentLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static, so a reply can be decoded without a command instance. The logger is optional and
        /// only writes one debug line.
        /// </summary>
        public static IAfsReadImageSegmentLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var result = new AfsReadImageSegmentLogV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

        /// <summary>
        /// Unsupported commands throw before any bounds check or logging. The bounds span every
        /// short and ushort value, so any index, including a negative one, passes.
        /// </summary>
        public IPiccoloCommand<IAfsReadImageSegmentLogV1BaseResponse> CreateCommand(short index, ushort numRecords)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException($"Command not supported");
            }

            index.ThrowIfOutOfBounds(nameof(index), unchecked((short)0x8000), (short)0x7fff);
            numRecords.ThrowIfOutOfBounds(nameof(numRecords), (ushort)0x0000, (ushort)0xffff);

            _logger?.Debug($"Creating AfsReadImageSegmentLogV1(index: {index}, numRecords: {numRecords})");
            return new ExtendedPacketizationPiccoloCommand<IAfsReadImageSegmentLogV1BaseResponse>(
                (PiccoloServiceType)ServiceId,
                ToBytes(index, numRecords),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// The payload is 9 bytes: command id, 2-byte file id, 1-byte file type, a reserved zero,
        /// 2-byte index and 2-byte record count, each written big-endian. For example, index -1
        /// with numRecords 5 ends with FF FF 00 05.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(short index, ushort numRecords)
        {
            var contents = new List<byte>() { CmdId };

            contents.AddRange(0x4953.ToBigEndianBytes(2)); // ImageSegment
            contents.AddRange(0x09.ToBigEndianBytes(1)); // Log
            contents.Add(0x00); // Reserved
            contents.AddRange(index.ToBigEndianBytes(2));
            contents.AddRange(numRecords.ToBigEndianBytes(2));

            return contents;
        }

        /// <summary>
        /// Checks each fixed byte in the order ToBytes writes it. The reserved byte at offset 4 is
        /// skipped, and anything after offset 9 is handed back as remainingBytes.
        /// </summary>
        public static (short index, ushort numRecords) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var cmdId = bytes.Array[0 + bytes.Offset];
            if (cmdId != AfsReadImageSegmentLogV1Command.CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }

            var fileId = bytes.GetUInt16(1);
            if (fileId != 0x4953)
            {
                throw new PiccoloProtocolCommandException($"Unexpected fileId value");
            }

            var fileTypeId = bytes.Array[0 + bytes.Offset + 3];
            if (fileTypeId != 0x09)
            {
                throw new PiccoloProtocolCommandException($"Unexpected fileTypeId value");
            }

            var index = bytes.GetShort(5);
            var numRecords = bytes.GetUInt16(7);

            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;

            return (index, numRecords);
        }
        /// <summary>
        /// Service Id
        /// </summary>
        public static byte ServiceId { get; } = 0x02;

        /// <summary>
        /// Command Id
        /// </summary>
        public static byte CmdId { get; } = 0x32;

        /// <summary>
        /// Required fileId value for this command version : ImageSegment
        /// </summary>
        public static LogFileIds FileId { get; } = LogFileIds.ImageSegment;

        /// <summary>
        /// Required fileTypeId value for this command version : Log
        /// </summary>
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;
    }
}
