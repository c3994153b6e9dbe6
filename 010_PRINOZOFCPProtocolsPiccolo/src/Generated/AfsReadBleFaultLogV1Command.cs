/*
 * Builds and parses the Piccolo command that reads a byte range of the BLE fault log file, and
 * decodes its reply. CreateCommand checks support and bounds, encodes the request with ToBytes,
 * and wraps it in an extended-packetization command that carries ResponseDecoder.
 * ReadBleFaultLogAsync then hands that command to the command processor. FromBytes reverses
 * ToBytes, and DecodeResponseFromAid is static so replies can be decoded without an instance.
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
    // ReSharper disable once InconsistentNaming
    internal class AfsReadBleFaultLogV1Command: IAfsReadBleFaultLogV1Command, IIsSupportedCommand
    {
        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 39;
        public static UInt16 FileId { get; } = 16966;
        public static FileTypeIds FileTypeId { get; } = FileTypeIds.BleFaultLog;
        public static AfsOpenModesV1 Mode { get; } = AfsOpenModesV1.Read;
        
        public const Int32 CapabilityBitIndex = 23;

        private readonly Boolean _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger _logger;

        public Boolean IsSupported { get; }
        
        public AfsReadBleFaultLogV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Support is fixed at construction from whether capability index 23 is present;
            // CreateCommand throws for every call when it is absent.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<IAfsReadBleFaultLogV1BaseResponse> ReadBleFaultLogAsync(UInt32 offset, UInt32 length)
        {
            // CreateCommand can throw synchronously, so an unsupported or out-of-range request
            // fails here before any task is returned.
            var command = CreateCommand(offset, length);

            _logger?.Debug($"Executing AfsReadBleFaultLogV1(offset: {offset}, length: {length})");

            return _commandProcessor.ExecuteCommandAsync(command);
        }

        private IAfsReadBleFaultLogV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<Byte> remainingBytes)
        {
            // Adapts the static decoder to the delegate passed in CreateCommand, supplying this
            // instance's logger.
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static IAfsReadBleFaultLogV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<Byte> remainingBytes,
            ICategorizedLogger logger = null)
        {
            logger?.Info($"AfsReadBleFaultLogV1 response bytes: {responseFromAid.ToHexString(" ")}");

            // The response constructor's out argument overwrites this initial empty value.
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var response = new AfsReadBleFaultLogV1BaseResponse(responseFromAid, out remainingBytes);
            
            logger?.Debug($"Decoded {response}");
            
            return response;
        }

        public IPiccoloCommand<IAfsReadBleFaultLogV1BaseResponse> CreateCommand(UInt32 offset, UInt32 length)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }
            
            // Offset and length are each encoded in three bytes, so both must lie in 0..16777215;
            // 16777216 would need a fourth byte and is rejected.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(offset, nameof(offset), UInt32.MinValue, (UInt32)(16777216L - 1L));
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(length, nameof(length), UInt32.MinValue, (UInt32)(16777216L - 1L));

            _logger?.Debug($"Creating AfsReadBleFaultLogV1(offset: {offset}, length: {length})");

            return new ExtendedPacketizationPiccoloCommand<IAfsReadBleFaultLogV1BaseResponse>((PiccoloServiceType)ServiceId, 
                ToBytes(offset, length), 
                _isProgrammingLockRequired,
                ResponseDecoder);
        }
        
        public static IReadOnlyList<Byte> ToBytes(UInt32 offset, UInt32 length)
        {
            // Request layout, 11 bytes: command id, 2-byte big-endian file id, file type byte,
            // mode byte, 3-byte offset, 3-byte length. For example, offset 256 and length 16 give
            // offset bytes 00 01 00 and length bytes 00 00 10.
            var bytes = new List<Byte> { (Byte)39 };
            bytes.AddRange(16966.ToBigEndianBytes(2));
            bytes.AddRange(17.ToBigEndianBytes(1));
            bytes.AddRange(1.ToBigEndianBytes(1));
            bytes.AddRange(offset.ToBigEndianBytes(3));
            bytes.AddRange(length.ToBigEndianBytes(3));
            return bytes;
        }
        
        public static (UInt32, UInt32) FromBytes(ArraySegment<byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            // The header is checked in the same order ToBytes writes it, and the first mismatching
            // field throws.
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            
            if (bytes.GetUInt16(1) != FileId)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileId value");
            }
            
            if (bytes.Array[bytes.Offset + 3] != 17)
            {
                throw new PiccoloProtocolCommandException("Unexpected fileTypeId value");
            }
            
            if (bytes.Array[bytes.Offset + 4] != 1)
            {
                throw new PiccoloProtocolCommandException("Unexpected mode value");
            }
            
            // Offset and length are read as 24-bit values at positions 5 and 8; bytes past the
            // 11-byte body are returned as remainingBytes, or the shared empty array when there
            // are none.
            var offset = bytes.GetUInt24(5);var length = bytes.GetUInt24(8);remainingBytes = bytes.Count > 11 ? bytes.Skip(11) : PiccoloProtocolExtensions.EmptyByteArray;
            return (offset, length);
        }
    }
}
