/*
 * Builds, sends and parses the request that reads records from the new-battery log, a fixed-file
 * variant of the log read that shares service 0x02 and command 0x32. The constructor fixes
 * IsSupported from capability bit 20. ReadNewBatteryLogAsync calls CreateCommand, which rejects
 * unsupported devices, encodes the arguments with ToBytes, and wraps them with ResponseDecoder
 * into a command the processor executes. Replies are decoded by
 * AfsReadNewBatteryLogV1BaseResponse, and FromBytes turns request bytes back into arguments.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated {
    internal class AfsReadNewBatteryLogV1Command : IAfsReadNewBatteryLogV1Command {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x32;
        public static LogFileIds FileId { get; } = LogFileIds.NewBattery;
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;
        public const int CapabilityBitIndex = 20;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public AfsReadNewBatteryLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is decided once from the capabilities set given at construction; later
            // changes to that set are not seen.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IAfsReadNewBatteryLogV1BaseResponse> ReadNewBatteryLogAsync(short index, ushort numRecords) {
            var command = CreateCommand(index, numRecords);
            _logger?.Debug($"Executing AfsReadNewBatteryLogV1(index: {index}, numRecords: {numRecords})");
            // A default token is passed, so callers have no way to cancel the command through this
            // method.
            return _commandProcessor.ExecuteCommandAsync<IAfsReadNewBatteryLogV1BaseResponse>(command, default(CancellationToken));
        }

        /// <summary>
        /// Instance wrapper with the decoder delegate shape, so the command's replies are logged
        /// with this command's logger.
        /// </summary>
        private IAfsReadNewBatteryLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IAfsReadNewBatteryLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null) {
            logger?.Info("AfsReadNewBatteryLogV1 response bytes: " + responseFromAid.ToHexString(" "));
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var result = new AfsReadNewBatteryLogV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

        public IPiccoloCommand<IAfsReadNewBatteryLogV1BaseResponse> CreateCommand(short index, ushort numRecords) {
            // Checked before encoding, so no request is built for an unsupported device.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(index, nameof(index), short.MinValue, short.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(numRecords, nameof(numRecords), ushort.MinValue, ushort.MaxValue);
            _logger?.Debug($"Creating AfsReadNewBatteryLogV1(index: {index}, numRecords: {numRecords})");
            // _isProgrammingLockRequired is never assigned, so the command always carries its
            // default false.
            return new ExtendedPacketizationPiccoloCommand<IAfsReadNewBatteryLogV1BaseResponse>((PiccoloServiceType)ServiceId, ToBytes(index, numRecords), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Request layout is 9 bytes: command id, 2-byte file id, 1-byte file type, a zero byte,
        /// 2-byte index, then 2-byte record count, all big-endian. Index 5 with 16 records ends in
        /// 00 05 00 10.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(short index, ushort numRecords) {
            var result = new List<byte>
            {
                CmdId
            };
            result.AddRange(((int)FileId).ToBigEndianBytes(2));
            result.AddRange(((int)FileTypeIds.Log).ToBigEndianBytes(1));
            // Zero byte at offset 4, which FromBytes skips over.
            result.Add(default);
            result.AddRange(index.ToBigEndianBytes(2));
            result.AddRange(numRecords.ToBigEndianBytes(2));
            return result;
        }

        /// <summary>
        /// Inverse of ToBytes: it rejects a wrong command id, file id or file type and ignores byte
        /// 4. It reads the index at offset 5 and the count at 7, and returns anything after the 9
        /// bytes as remaining.
        /// </summary>
        public static (short index, ushort numRecords) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            var cmdId = bytes.Array[bytes.Offset];

            if (cmdId != CmdId) {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            var fileId = bytes.GetUInt16(1, true);

            if (fileId != (uint)FileId) {
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            }

            var fileTypeId = bytes.Array[bytes.Offset + 3];

            if (fileTypeId != (byte)FileTypeIds.Log) {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }

            var index = bytes.GetShort(5, true);
            var numRecords = bytes.GetUInt16(7, true);
            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
            return (index, numRecords);
        }
    }
}
