/*
 * Builds and runs the system event log read request. The constructor decides once, from the
 * capability set, whether the device supports it; CreateCommand refuses when it does not, checks
 * the arguments, encodes the 9-byte request with ToBytes and wraps it with the service type and
 * ResponseDecoder. ReadSystemEventLogAsync hands that command to the command processor. The
 * decoder passes the reply to AfsReadSystemEventLogV1BaseResponse, which parses header and
 * records, and FromBytes is the inverse of ToBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
// ReSharper disable RedundantUsingDirective

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class AfsReadSystemEventLogV1Command : IAfsReadSystemEventLogV1Command, IIsSupportedCommand
    {
        
        public static byte ServiceId { get; } = 0x02;
        public static byte CmdId { get; } = 0x32;
        public const int CapabilityBitIndex = 32; // Bit 32 in capability bits

        public static LogFileIds FileId { get; } = LogFileIds.SystemEvent;
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.Log;
        private readonly bool _isProgrammingLockRequired;


        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;
        public bool IsSupported { get; }

        
        public AfsReadSystemEventLogV1Command(
            IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities,
            ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Evaluated once here; a later change to the capability set is not seen by this
            // instance.
            this.IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        
        public Task<IAfsReadSystemEventLogV1BaseResponse> ReadSystemEventLogAsync(
            short index,
            ushort numRecords)
        {
            var command = CreateCommand(
                index,
                numRecords);
                
                
            // Runs after CreateCommand, so an unsupported command throws before this message is
            // logged.
            _logger?.Debug($"Executing AfsReadSystemEventLogV1(index: {index}, numRecords: {numRecords})");
            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private IAfsReadSystemEventLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IAfsReadSystemEventLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            // This empty value is replaced by the out argument of the response constructor on the
            // next line.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var decodedResponse = new AfsReadSystemEventLogV1BaseResponse(responseFromAid, out remainingBytes);
            logger?.Debug($"Decoded {decodedResponse}");
            return decodedResponse;
        }
        
        
        public IPiccoloCommand<IAfsReadSystemEventLogV1BaseResponse> CreateCommand(
            short index,
            ushort numRecords)
        {
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException($"Command not supported");
            }
            
            
            // Both ranges span the whole type, so neither call can reject a value.
            index.ThrowIfOutOfBounds(nameof(index), short.MinValue, short.MaxValue);
            numRecords.ThrowIfOutOfBounds(nameof(numRecords), (ushort)0, ushort.MaxValue);

            _logger?.Debug($"Creating AfsReadSystemEventLogV1(index: {index}, numRecords: {numRecords})");
            // The command carries the service type, the request bytes, the programming-lock flag
            // and the decoder for its reply.
            return new ExtendedPacketizationPiccoloCommand<IAfsReadSystemEventLogV1BaseResponse>((PiccoloServiceType) ServiceId,
                ToBytes(
                    index,
                    numRecords),
                _isProgrammingLockRequired, ResponseDecoder);
        }

        public static IReadOnlyList<byte> ToBytes(
            short index,
            ushort numRecords)
        {
            // Layout: CmdId, the 2-byte value 21317, the byte 9, one zero byte, then index and
            // numRecords, each 2 bytes big-endian, 9 bytes in all.
            var bytes = new List<byte>{CmdId};
            bytes.AddRange(21317.ToBigEndianBytes(2));
            bytes.AddRange(9.ToBigEndianBytes(1));
            bytes.Add(0);
            bytes.AddRange(index.ToBigEndianBytes(2));
            bytes.AddRange(numRecords.ToBigEndianBytes(2));
            return bytes;
        }

        public static (
            short Index,
            ushort NumRecords) FromBytes(
            ArraySegment<byte> bytes,
            out ArraySegment<byte> remainingBytes)
        {
            // Byte 0 must be CmdId and bytes 1–3 must hold the constants ToBytes writes, which the
            // error messages call fileId and fileTypeId; byte 4 is not checked.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException($"Unexpected cmdId value");
            }
            if (bytes.GetUInt16(1, true) != 21317)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            }
            if (bytes.Array[bytes.Offset + 3] != 9)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }
            // Index and record count sit at offsets 5 and 7; anything after byte 9 is returned as
            // remaining bytes.
            var index = bytes.GetShort(5, true);
            var numRecords = bytes.GetUInt16(7, true);
            remainingBytes = bytes.Count > 9 ? bytes.Skip(9) : PiccoloProtocolExtensions.EmptyByteArray;
            return (index, numRecords);
        }
    }
}
