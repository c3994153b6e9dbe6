/*
 * Builds, sends and parses a log read where the caller picks the log file. It uses the same
 * service 0x02 and command 0x32 as the new-battery read, but capability bit 18. CreateCommand
 * checks support, encodes file id, index and count with ToBytes, and pairs them with
 * ResponseDecoder. The processor runs the command, and the reply becomes an
 * InternalAfsReadLogV1Response that holds the records as one undivided data block. FromBytes
 * reverses the encoding for any file id.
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
    internal class InternalAfsReadLogV1Command : IInternalAfsReadLogV1Command {
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x32;
        public const int CapabilityBitIndex = 18;
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;
        public bool IsSupported { get; }
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public InternalAfsReadLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger) {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed here from capability bit 18, independent of the bit 20 used by the
            // new-battery read.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IInternalAfsReadLogV1Response> ReadLogAsync(LogFileIds fileId, short index, ushort numRecords) {
            var command = CreateCommand(fileId, index, numRecords);
            _logger?.Debug($"Executing AfsReadLogV1(fileId: LogFileIds.{fileId}, index: {index}, numRecords: {numRecords})");
            // Passes a default token, so the call cannot be cancelled from here.
            return _commandProcessor.ExecuteCommandAsync<IInternalAfsReadLogV1Response>(command, default(CancellationToken));
        }

        /// <summary>
        /// Adapter with the decoder delegate shape that binds this instance's logger.
        /// </summary>
        private IInternalAfsReadLogV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes) {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IInternalAfsReadLogV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null) {
            logger?.Info("AfsReadLogV1 response bytes: " + responseFromAid.ToHexString(" "));
            // Any decoding exception propagates out of this method; nothing is caught here.
            var result = new InternalAfsReadLogV1Response(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {result}");
            return result;
        }

        public IPiccoloCommand<IInternalAfsReadLogV1Response> CreateCommand(LogFileIds fileId, short index, ushort numRecords) {
            // An unsupported device is rejected before any bytes are built.
            if (!IsSupported) {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(index, nameof(index), short.MinValue, short.MaxValue);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(numRecords, nameof(numRecords), ushort.MinValue, ushort.MaxValue);
            _logger?.Debug($"Creating AfsReadLogV1(fileId: LogFileIds.{fileId}, index: {index}, numRecords: {numRecords})");
            // _isProgrammingLockRequired is never assigned, so it is false here.
            return new ExtendedPacketizationPiccoloCommand<IInternalAfsReadLogV1Response>((PiccoloServiceType)ServiceId, ToBytes(fileId, index, numRecords), _isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Same 9-byte layout as the new-battery request, but the file id comes from the argument;
        /// for example, index 0 with 10 records ends in 00 00 00 0A.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(LogFileIds fileId, short index, ushort numRecords) {
            var result = new List<byte>
            {
                CmdId
            };
            result.AddRange(((int)fileId).ToBigEndianBytes(2));
            result.AddRange(((int)FileTypeIds.Log).ToBigEndianBytes(1));
            result.Add(default);
            result.AddRange(index.ToBigEndianBytes(2));
            result.AddRange(numRecords.ToBigEndianBytes(2));
            return result;
        }

        public static (LogFileIds fileId, short index, ushort numRecords) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes) {
            var cmdId = bytes.Array[bytes.Offset];

            if (cmdId != CmdId) {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            // Unlike the new-battery parser, the file id is not validated; any 16-bit value is
            // cast to LogFileIds at the return.
            var fileId = bytes.GetUInt16(1, true);
            var fileTypeId = bytes.Array[bytes.Offset + 3];

            if (fileTypeId != (byte)FileTypeIds.Log) {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }

            var index = bytes.GetShort(5, true);
            var numRecords = bytes.GetUInt16(7, true);
            // Bytes beyond the 9-byte request are handed back as remaining.
            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
            return ((LogFileIds)fileId, index, numRecords);
        }
    }
}
