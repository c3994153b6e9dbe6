/*
 * Builds and sends a request that reads records from the wireless performance log, and decodes the
 * reply. ReadWirelessPerformanceLogAsync goes through CreateCommand. CreateCommand refuses the
 * call when capability 35 was missing from the set given to the constructor. Otherwise it hands a
 * packetized command to the command processor, with a default cancellation token. That command
 * carries the nine-byte payload from ToBytes and this instance's ResponseDecoder, which forwards
 * the reply to the static DecodeResponseFromAid. FromBytes reads the ToBytes layout back and
 * checks its fixed header bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalDefinitions;
using PRINOZO.Common.Parameters.LogicalModel;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadWirelessPerformanceLogV1Command : IAfsReadWirelessPerformanceLogV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability number that must be in the constructor's set for IsSupported to be true. The
        /// set is checked once at construction, so changing it later has no effect on this
        /// instance.
        /// </summary>
        public const int CapabilityBitIndex = 35;

        public bool IsSupported { get; }

        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsReadWirelessPerformanceLogV1Command(IPiccoloCommandProcessor commandProcessor,
            ISet<int> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs first, so an unsupported command throws before anything is logged or
        /// sent.
        /// </summary>
        public Task<IAfsReadWirelessPerformanceLogV1BaseResponse> ReadWirelessPerformanceLogAsync(short index, ushort numRecords)
        {
            var command = CreateCommand(index, numRecords);

            if (_logger is {} logger)
            {
                logger.Debug($"Executing AfsReadWirelessPerformanceLogV1(index: {index}, numRecords: {numRecords})");
            }

            return _commandProcessor.ExecuteCommandAsync(command, default(CancellationToken));
        }

        /// <summary>
        /// Delegate handed to each command, so that a reply is decoded with this instance's logger.
        /// </summary>
        private IAfsReadWirelessPerformanceLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static, so a reply can be decoded without a command instance. The response object takes
        /// the bytes it needs and passes the rest back through remainingBytes, replacing the empty
        /// default set on the line above.
        /// </summary>
        public static IAfsReadWirelessPerformanceLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;

            var AfsReadWirelessPerformanceLogV1Response = new AfsReadWirelessPerformanceLogV1BaseResponse(responseFromAid, out remainingBytes);

            if (logger is {} unwrapped)
            {
                unwrapped.Debug($"Decoded {AfsReadWirelessPerformanceLogV1Response}");
            }

            return AfsReadWirelessPerformanceLogV1Response;
        }

        public IPiccoloCommand<IAfsReadWirelessPerformanceLogV1BaseResponse> CreateCommand(short index, ushort numRecords)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported", null);
            }

            // These bounds are the full ranges of short and ushort, so every value passes.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(index, nameof(index), (short)-32768, (short)32767);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(numRecords, nameof(numRecords), (ushort)0, (ushort)65535);

            if (_logger is {} logger)
            {
                logger.Debug($"Creating AfsReadWirelessPerformanceLogV1(index: {index}, numRecords: {numRecords})");
            }

            // The service id byte is cast to the service-type enum, while the command id goes out
            // as the first byte of the payload.
            return new ExtendedPacketizationPiccoloCommand<IAfsReadWirelessPerformanceLogV1BaseResponse>((PiccoloServiceType)ServiceId,
                ToBytes(index, numRecords), _isProgrammingLockRequired, ResponseDecoder);
        }

        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x32;

        // 0x5750
        public static LogFileIds FileId { get; } = LogFileIds.WirelessPerformance;
        // 0x09
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;

        /// <summary>
        /// Layout: command id, the two file-id bytes big-endian, the file-type byte, a zero byte,
        /// then index and numRecords as two bytes each, big-endian, for nine bytes in all. For
        /// index 1 and numRecords 10 the payload is 32 57 50 09 00 00 01 00 0A.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(short index, ushort numRecords)
        {
            var bytes = new List<byte>();

            bytes.Add(CmdId);
            bytes.AddRange(0x5750.ToBigEndianBytes(2));
            bytes.AddRange(0x09.ToBigEndianBytes(1));
            bytes.Add(0);
            bytes.AddRange(index.ToBigEndianBytes(2));
            bytes.AddRange(numRecords.ToBigEndianBytes(2));

            return bytes;
        }

        /// <summary>
        /// Reverse of ToBytes. The zero byte at offset 4 is not checked, and anything after the
        /// ninth byte comes back as remainingBytes.
        /// </summary>
        public static (short Index, ushort NumRecords ) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {

            if (bytes.Array![bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException(
                    "Unexpected cmdId value", null);
            }

            if (bytes.GetUInt16(1) != 0x5750)
            {
                throw new PiccoloProtocolCommandException(
                    "Unexpected fileId value", null);
            }

            if (bytes.Array![bytes.Offset + 3] != 0x09)
            {
                throw new PiccoloProtocolCommandException(
                    "Unexpected fileTypeId value", null);
            }

            var index = bytes.GetShort(5);
            var numRecords = bytes.GetUInt16(7);
            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;

            var ret = (index, numRecords);

            return ret;
        }
    }
}
