/*
 * Builds and decodes the request that reads records from the exception log file. CreateCommand
 * refuses when the capability set given to the constructor lacks bit 21. Otherwise it range-checks
 * the arguments, encodes them with ToBytes and wraps them in a packetized command whose response
 * is decoded through ResponseDecoder into an AfsReadExceptionLogV1BaseResponse. FromBytes reverses
 * ToBytes for an encoded request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadExceptionLogV1Command : IAfsReadExceptionLogV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// This bit number is looked up in the capabilities set, and its presence sets IsSupported.
        /// </summary>
        public const int CapabilityBitIndex = 21;

        public static byte ServiceId { get; } = (byte)0x02;

        public static byte CmdId { get; } = (byte)0x32;

        public static LogFileIds FileId { get; } = LogFileIds.Exception;

        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public AfsReadExceptionLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs before the task is returned, so an unsupported command throws here
        /// directly rather than through the task. Passing the default token means this call offers
        /// no way to cancel the execution.
        /// </summary>
        public Task<IAfsReadExceptionLogV1BaseResponse> ReadExceptionLogAsync(short index, ushort numRecords)
        {
            var command = CreateCommand(index, numRecords);

            _logger?.Debug($"Executing AfsReadExceptionLogV1(index: {index}, numRecords: {numRecords})");
            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        private IAfsReadExceptionLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// It is static so a response can be decoded without a command instance. The raw bytes are
        /// logged as hex before decoding, so they appear in the log even when decoding throws. The
        /// response constructor sets remainingBytes through its out parameter.
        /// </summary>
        public static IAfsReadExceptionLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            logger?.Info("AfsReadExceptionLogV1 response bytes: " + responseFromAid.ToHexString(" "));

            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var retVal = new AfsReadExceptionLogV1BaseResponse(responseFromAid, out remainingBytes);

            logger?.Debug($"Decoded {retVal}");

            return retVal;

        }

        public IPiccoloCommand<IAfsReadExceptionLogV1BaseResponse> CreateCommand(short index, ushort numRecords)
        {
            if (!IsSupported)
                throw new PiccoloProtocolCommandException("Command not supported");

            // The limits here are the full ranges of the parameter types.
            index.ThrowIfOutOfBounds(nameof(index), short.MinValue, short.MaxValue);
            numRecords.ThrowIfOutOfBounds(nameof(numRecords), ushort.MinValue, ushort.MaxValue);

            _logger?.Debug($"Creating AfsReadExceptionLogV1(index: {index}, numRecords: {numRecords})");
            return new ExtendedPacketizationPiccoloCommand<IAfsReadExceptionLogV1BaseResponse>(
                (PiccoloServiceType)ServiceId,
                ToBytes(index, numRecords),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// Encodes the 9-byte request: command id (0), log file id (1-2), file type id (3), a zero
        /// byte (4), index (5-6) and record count (7-8), all big-endian.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(short index, ushort numRecords)
        {
            var buffer = new List<byte> { CmdId };
            buffer.AddRange(((int)FileId).ToBigEndianBytes(2));
            buffer.AddRange(((int)FileTypeId).ToBigEndianBytes(1));
            buffer.Add(0);
            buffer.AddRange(index.ToBigEndianBytes(2));
            buffer.AddRange(numRecords.ToBigEndianBytes(2));

            return buffer;
        }

        /// <summary>
        /// Mirrors ToBytes. It checks the command, file and file type ids, skips byte 4 without
        /// checking it, and returns anything after the first 9 bytes through remainingBytes, or the
        /// shared empty array when nothing follows.
        /// </summary>
        public static (short index, ushort numRecords) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");

            var fileId = bytes.GetUInt16(1);
            if (fileId != (int)FileId)
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            var fileTypeId = bytes.Array[bytes.Offset + 3];
            if (fileTypeId != (int)FileTypeId)
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            var index = bytes.GetShort(5);
            var numRecords = bytes.GetUInt16(7);

            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
            return (index, numRecords);
        }
    }
}
