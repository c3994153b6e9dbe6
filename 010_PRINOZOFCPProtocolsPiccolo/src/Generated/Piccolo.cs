/*
 * Builds, encodes and decodes Piccolo RF commands that share service 2 and command byte 19 and
 * differ by their sub-command byte. Each command class reads its capability flag from the set
 * passed to its constructor. CreateCommand refuses to build a request without that flag, validates
 * the arguments, and wraps the encoded bytes (and a decoder where a reply is expected) in an
 * ExtendedPacketization command; the async method then hands that command to the shared command
 * processor. Decoders read a leading length byte, take fields from fixed positions, and return any
 * bytes after the consumed span as remainingBytes so the caller can keep parsing. Static ToBytes
 * and FromBytes methods expose the wire layout without needing an instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.Common.Serialization;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated 
{
    // RfDeleteBroadcastDeviceV1
    internal class RfDeleteBroadcastDeviceV1Command : IRfDeleteBroadcastDeviceV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Position of this command's flag in the device capability set; the constructor marks the
        /// command supported only when the set contains 33.
        /// </summary>
        public const int CapabilityBitIndex = 33;

        /// <summary>
        /// Passed unchanged to every command this class builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        /// <summary>
        /// Optional; every log call in the class is null-conditional or null-checked, so a null
        /// logger simply silences output.
        /// </summary>
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }

        public RfDeleteBroadcastDeviceV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            // Membership is checked once here, so later changes to the capabilities set do not
            // affect IsSupported.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// CreateCommand runs before any task exists, so an unsupported command or an out-of-range
        /// index throws from this call itself rather than through the returned task. The task's
        /// result is the decoded DevReturnCodes.
        /// </summary>
        public Task<DevReturnCodes> DeleteBroadcastDeviceAsync(byte index)
        {
            var cmd = CreateCommand(index);
            _logger?.Debug($"Executing RfDeleteBroadcastDeviceV1(index: {index})");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Matches the decoder delegate shape so that the static decoder runs with this command's
        /// logger.
        /// </summary>
        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// The reply is a length byte followed by the return code. For example, [1, 0x00, 0xAA]
        /// gives length 1 and return code 0, and leaves [0xAA] as remainingBytes.
        /// </summary>
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to RfDeleteBroadcastDeviceV1");
            }

            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"Data contains less than the minimum number of bytes for RfDeleteBroadcastDeviceV1");
            }

            // The first byte counts the bytes that follow it; a length of 0, or fewer bytes
            // present than the length promises, is rejected.
            var length = responseFromAid.Array[responseFromAid.Offset];
            if (length < 1 || responseFromAid.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"The aid returned insufficient data for RfDeleteBroadcastDeviceV1");
            }

            
            // The return code sits in the byte right after the length.
            var returnCode = (DevReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);


            if (logger != null)
            {
                logger.Debug($"Decoded RfDeleteBroadcastDeviceV1Response(returnCode: DevReturnCodes.{returnCode})");
            }

            // At least two bytes are consumed even when length is 1, and otherwise the whole
            // declared span; with length 3 the first four bytes go and anything after them is
            // handed back for the next decoder.
            remainingBytes = responseFromAid.Count > Math.Max(2, length+1) ? responseFromAid.Skip(Math.Max(2, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return returnCode;
        }

        /// <summary>
        /// Throws PiccoloProtocolCommandException when the capability flag is absent, before any
        /// argument is checked.
        /// </summary>
        public IPiccoloCommand<DevReturnCodes> CreateCommand(byte index)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            
            // Rejects an index outside the 0 to 9 bounds before anything is encoded.
            index.ThrowIfOutOfBounds(nameof(index), (byte)0, (byte)9);


            _logger?.Debug($"Creating RfDeleteBroadcastDeviceV1(index: {index})");

            // The service byte is cast to PiccoloServiceType, and the payload and decoder travel
            // with the command so the processor can send the request and decode the reply.
            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>(
                (PiccoloServiceType)ServiceId,
                ToBytes(index),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// The request is the command id, the sub-command id, a payload length and then the
        /// payload; index 5 encodes as [19, 18, 1, 5].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte index)
        {
            var bytes = new List<byte>
            {
                 19,
                 18,
            };
            byte payloadLength = 1;
            bytes.Add(payloadLength);
            bytes.AddRange(index.ToBigEndianBytes(1));
            return bytes;
        }

        /// <summary>
        /// Parses a request in the ToBytes layout, checking the two id bytes first. The id and
        /// length bytes are read without a count check, so the segment needs at least three bytes.
        /// </summary>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Only the low four bits of the third byte are taken as the payload length.
            var length = (byte)(bytes.Array[bytes.Offset + 2] & 0x0F);
            // A request that ends right after the length byte yields 0 instead of throwing.
            var deviceSendingResponse = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            // For [19, 18, 1, 5, 7] the length is 1, so four bytes are consumed, 5 is returned and
            // [7] remains.
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return deviceSendingResponse;
        }

        /// <summary>
        /// These ids repeat the literal header bytes written by ToBytes, and FromBytes compares
        /// against the properties, so the two must change together.
        /// </summary>
        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 18;
    }
    
    // RfDeleteDeviceByUidV1
    internal class RfDeleteDeviceByUidV1Command : IRfDeleteDeviceByUidV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability flag 37 gates this command.
        /// </summary>
        public const int CapabilityBitIndex = 37;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }

        public RfDeleteDeviceByUidV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Throws synchronously when the command is unsupported; otherwise returns the processor's
        /// task for the decoded return code.
        /// </summary>
        public Task<DevReturnCodes> DeleteDeviceByUidAsync(uint uid)
        {
            var cmd = CreateCommand(uid);
            _logger?.Debug($"Executing RfDeleteDeviceByUidV1(uid: {uid})");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        private DevReturnCodes ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Uses the same reply layout and checks as the broadcast-device decoder: a length byte,
        /// then the return code, with the rest returned as remainingBytes.
        /// </summary>
        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"The aid returned insufficient data in response to RfDeleteDeviceByUidV1");
            }

            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"Data contains less than the minimum number of bytes for RfDeleteDeviceByUidV1");
            }

            var length = responseFromAid.Array[responseFromAid.Offset];
            if (length < 1 || responseFromAid.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(responseFromAid),
                    $"The aid returned insufficient data for RfDeleteDeviceByUidV1");
            }

            
            var returnCode = (DevReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);


            if (logger != null)
            {
                logger.Debug($"Decoded RfDeleteDeviceByUidV1Response(returnCode: DevReturnCodes.{returnCode})");
            }

            // Consumes max(2, length + 1) bytes; a reply of exactly that size leaves
            // remainingBytes empty.
            remainingBytes = responseFromAid.Count > Math.Max(2, length+1) ? responseFromAid.Skip(Math.Max(2, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return returnCode;
        }

        public IPiccoloCommand<DevReturnCodes> CreateCommand(uint uid)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            
            // The bounds span the whole uint range, so every uid passes this check.
            uid.ThrowIfOutOfBounds(nameof(uid), (uint)0, uint.MaxValue);


            _logger?.Debug($"Creating RfDeleteDeviceByUidV1(uid: {uid})");

            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>(
                (PiccoloServiceType)ServiceId,
                ToBytes(uid),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// The header is followed by a payload length of 4 and the four uid bytes from
        /// ToBigEndianBytes, giving seven bytes in all.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(uint uid)
        {
            var bytes = new List<byte>
            {
                 19,
                 22,
            };
            byte payloadLength = 4;
            bytes.Add(payloadLength);
            bytes.AddRange(uid.ToBigEndianBytes(4));
            return bytes;
        }

        public static uint FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Unlike the broadcast-device parser, this one uses the full third byte as the payload
            // length, with no masking.
            var length = bytes.Array[bytes.Offset + 2];
            // The uid comes from the four bytes after the length byte, and only when all seven
            // bytes are present; a shorter request yields 0.
            var uid = bytes.Count < 7 ? 0u : ((IReadOnlyList<byte>)bytes).GetUInt32(3, true);
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
            return uid;
        }

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 22;
    }
    
    // RfExtendPairableModeV1
    internal class RfExtendPairableModeV1Command : IRfExtendPairableModeV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability flag 15 gates this command.
        /// </summary>
        public const int CapabilityBitIndex = 15;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }

        public RfExtendPairableModeV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// Returns a plain Task, because the command carries no decoder and no reply value reaches
        /// the caller.
        /// </summary>
        public Task ExtendPairableModeAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing RfExtendPairableModeV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        /// <summary>
        /// Throws when the command is unsupported; there are no arguments to validate.
        /// </summary>
        public IPiccoloCommand<INullResponse> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            

            _logger?.Debug($"Creating RfExtendPairableModeV1()");

            // The null-response command type takes no decoder delegate.
            return new ExtendedPacketizationPiccoloCommandWithNullResponse(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired);
        }

        /// <summary>
        /// Unlike the other requests here, no payload length byte follows the ids, so the request
        /// is exactly [19, 15].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>
            {
                 19,
                 15,
            };
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // With no length byte to read, exactly two bytes are consumed and any further bytes
            // are returned.
            remainingBytes = bytes.Count > 2 ? bytes.Skip(2) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 15;
    }
    
    // RfGetAuracastStatusV1
    internal class RfGetAuracastStatusV1Command : IRfGetAuracastStatusV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability flag 83 gates this command.
        /// </summary>
        public const int CapabilityBitIndex = 83;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly ICategorizedLogger? _logger;
        public bool IsSupported { get; }

        public RfGetAuracastStatusV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger? logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        /// <summary>
        /// The processor's task yields the parsed status response; an unsupported command throws
        /// before the task is created.
        /// </summary>
        public Task<IRfGetAuracastStatusV1Response> GetAuracastStatusAsync()
        {
            var cmd = CreateCommand();
            _logger?.Debug($"Executing RfGetAuracastStatusV1()");
            return _commandProcessor.ExecuteCommandAsync(cmd);
        }

        private IRfGetAuracastStatusV1Response ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Parsing is delegated to the response constructor, which also cuts out the response's own
        /// bytes; the log line uses the response's ToString.
        /// </summary>
        public static IRfGetAuracastStatusV1Response DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            var response = new RfGetAuracastStatusV1Response(responseFromAid, out remainingBytes);

            if (logger != null)
            {
                logger.Debug($"Decoded {response}");
            }

            return response;
        }

        public IPiccoloCommand<IRfGetAuracastStatusV1Response> CreateCommand()
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            

            _logger?.Debug($"Creating RfGetAuracastStatusV1()");

            return new ExtendedPacketizationPiccoloCommand<IRfGetAuracastStatusV1Response>(
                (PiccoloServiceType)ServiceId,
                ToBytes(),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        /// <summary>
        /// The request has an empty payload, so it encodes as [19, 29, 0].
        /// </summary>
        public static IReadOnlyList<byte> ToBytes()
        {
            var bytes = new List<byte>
            {
                 19,
                 29,
            };
            byte payloadLength = 0;
            bytes.Add(payloadLength);
            return bytes;
        }

        public static void FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset + 0] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }
            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            // Skips the header plus the declared payload; for [19, 29, 0, X] three bytes are
            // consumed and [X] remains.
            var length = bytes.Array[bytes.Offset + 2];
            remainingBytes = bytes.Count > length + 3 ? bytes.Skip(length + 3) : PiccoloProtocolExtensions.EmptyByteArray;
        }

        public static byte ServiceId { get; } = 2;
        public static byte CmdId { get; } = 19;
        public static byte SubcmdId { get; } = 29;
    }
    
    // RfGetAuracastStatusV1Response
    internal class RfGetAuracastStatusV1Response : IRfGetAuracastStatusV1Response
    {
        // All the responses may contain additional data in a protocol update
        // Keep it to future proof the ToString
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Parses through FromBytes and keeps only the span this response consumed, so GetBytes and
        /// ToString leave out bytes that belong to whatever follows.
        /// </summary>
        public RfGetAuracastStatusV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, status, broadcastLanguage) = FromBytes(rawBytes, out remainingBytes);
            // When remainingBytes is empty it comes from a static member rather than from
            // rawBytes, so its Offset cannot measure the consumed span; the whole input is kept in
            // that case.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = length;
            Status = status;
            BroadcastLanguage = broadcastLanguage;
        }

        public byte Length { get; }
        public AuracastStatuses Status { get; }
        public string? BroadcastLanguage { get; }

        /// <summary>
        /// The layout is a length byte of 4, one status byte and the language field. A null or
        /// empty language contributes no bytes before TakeAndEnsureLength sizes the field to the
        /// three bytes that FromBytes reads back.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(AuracastStatuses status, string? broadcastLanguage)
        {
            var bytes = new List<byte>();
            byte payloadLength = 4;
            bytes.Add(payloadLength);
            // The status enum value is written as a single byte.
            bytes.AddRange(((int)status).ToBigEndianBytes(1));
            var broadcastLanguageBytes = new List<byte>();
            if (!string.IsNullOrEmpty(broadcastLanguage))
            {
                broadcastLanguageBytes.AddRange(Encoding.UTF8.GetBytes(broadcastLanguage));
            }
            bytes.AddRange(PiccoloProtocolExtensions.TakeAndEnsureLength(broadcastLanguageBytes, 3));

            if (bytes.Count < 2)
            {
                bytes.AddRange(new byte[2 - bytes.Count]);
            }
            return bytes;
        }

        /// <summary>
        /// Needs at least two bytes and a length byte that the data actually covers; there is no
        /// return code, so the status takes the second byte.
        /// </summary>
        public static (byte length, AuracastStatuses status, string? broadcastLanguage) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 2)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    $"Data contains less than the minimum number of bytes for RfGetAuracastStatusV1");
            }


            var length = bytes.Array[bytes.Offset];
            if (length < 1 || bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    $"The aid returned insufficient data for RfGetAuracastStatusV1");
            }
            
            // Only the low four bits of the second byte carry the status; a second byte of 0x12
            // gives status value 2.
            var status = (AuracastStatuses)(bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] & 0x0F : 0);
            

            // The language is the three bytes after the status, or fewer if the input is short. A
            // field that is all zero, or empty, decodes as null rather than as a string of NUL
            // characters.
            var broadcastLanguageBytes = bytes.Skip(2).Take(3).ToArray();
            var broadcastLanguage = broadcastLanguageBytes.Any(b => b != (byte)0) ? Encoding.UTF8.GetString(broadcastLanguageBytes) : null;

            // With the usual length of 4, the first five bytes are consumed and the rest is
            // returned.
            remainingBytes = bytes.Count > Math.Max(2, length+1) ? bytes.Skip(Math.Max(2, length+1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, status, broadcastLanguage);
        }

        public override string ToString()
        {
            var builder = new StringBuilder(nameof(RfGetAuracastStatusV1Response));
            builder.Append($"(");
        
            builder.Append($"Length: {Length}");
            builder.Append($", Status: {Status}");
            builder.Append($", BroadcastLanguage: {BroadcastLanguage}");
            // Shows the retained bytes as hex, with their count, after the decoded fields.
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
        
            builder.Append($")");
            return builder.ToString();
        }

        /// <summary>
        /// The returned segment shares its array with the buffer the response was parsed from.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
    
    // RfGetBroadcastDeviceByIndexV1BaseResponse
    internal class RfGetBroadcastDeviceByIndexV1BaseResponse : IRfGetBroadcastDeviceByIndexV1BaseResponse
    {
        // All the responses may contain additional data in a protocol update
        // Keep it to future proof the ToString
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// FromBytes picks a variant and parses it. The constructor then keeps only the consumed
        /// bytes, which the To...Response conversions parse again.
        /// </summary>
        public RfGetBroadcastDeviceByIndexV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, returnCode, index, responseBytes) = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Length = length;
            ReturnCode = returnCode;
            Index = index;
            ResponseBytes = responseBytes;

            // The bounds cover every byte value, so this check never throws.
            index.ThrowIfOutOfBounds(nameof(Index), (byte)0, (byte)255);
        }

        public byte Length { get; }
        public DevReturnCodes ReturnCode { get; }
        public byte Index { get; }
        public IReadOnlyList<byte> ResponseBytes { get; }

        /// <summary>
        /// Any exception from parsing the default variant is logged at debug level and turned into
        /// null, so callers must handle a null result.
        /// </summary>
        public IRfGetBroadcastDeviceByIndexV1DefaultResponse? ToDefaultResponse()
        {
            try
            {
                return new RfGetBroadcastDeviceByIndexV1DefaultResponse(_rawBytes, out _);
            }
            catch (Exception)
            {
                ((Logger)Logger.Common()).BindCategory("PiccoloProtocol").Debug($"Could not convert from {nameof(RfGetBroadcastDeviceByIndexV1BaseResponse)} to {nameof(RfGetBroadcastDeviceByIndexV1DefaultResponse)}");
                return null;
            }
        }
        
        /// <summary>
        /// A reply counts as invalid when the lowest bit of its fourth byte is clear; fewer than
        /// four bytes gives null rather than an exception.
        /// </summary>
        public IRfGetBroadcastDeviceByIndexV1InvalidResponse? ToInvalidResponse()
        {
            if (_rawBytes.Count < 4)
            {
                return null;
            }

            if (_rawBytes.Count < 4)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(_rawBytes),
                    $"Data contains less than the minimum number of bytes for RfGetBroadcastDeviceByIndexV1");
            }

            if ((_rawBytes.Array[_rawBytes.Offset + 3] & 0x01) == (byte)0)
            {
                return new RfGetBroadcastDeviceByIndexV1InvalidResponse(_rawBytes, out _);
            }
            return null;
        }
        
        /// <summary>
        /// A second byte equal to 2 marks the not-ready variant, and at least three bytes are
        /// needed to test for it.
        /// </summary>
        public IRfGetBroadcastDeviceByIndexV1NotReadyResponse? ToNotReadyResponse()
        {
            if (_rawBytes.Count < 3)
            {
                return null;
            }

            if (_rawBytes.Count < 3)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(_rawBytes),
                    $"Data contains less than the minimum number of bytes for RfGetBroadcastDeviceByIndexV1");
            }

            if (_rawBytes.Array[_rawBytes.Offset + 1] == (byte)2)
            {
                return new RfGetBroadcastDeviceByIndexV1NotReadyResponse(_rawBytes, out _);
            }
            return null;
        }
        /// <summary>
        /// Copies the given bytes as they are; the base response adds no header of its own.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(responseBytes);
            return bytes;
        }

        /// <summary>
        /// Tries the variants in a fixed order: invalid (bit 0 of the fourth byte clear), then not
        /// ready (second byte is 2), then default. The first match supplies remainingBytes and the
        /// minimum length used below, so a reply that passes both the invalid and the not-ready
        /// test is treated as invalid.
        /// </summary>
        public static (byte length, DevReturnCodes returnCode, byte index, IReadOnlyList<byte> responseBytes) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            remainingBytes = default;
            var foundValidResponse = false;
            int? minimumResponseLength = null;
            if (bytes.Count >= 4 && (bytes.Array[bytes.Offset + 3] & 0x01) == (byte)0)
            {
                // The variant's own parser checks the bytes and supplies remainingBytes; its
                // parsed value is discarded.
                _ = RfGetBroadcastDeviceByIndexV1InvalidResponse.FromBytes(bytes, out var invalidRemainingBytes);
                remainingBytes = invalidRemainingBytes;
                foundValidResponse = true;
                minimumResponseLength = 4;
            }
            if (!foundValidResponse && bytes.Count >= 3 && bytes.Array[bytes.Offset + 1] == (byte)2)
            {
                _ = RfGetBroadcastDeviceByIndexV1NotReadyResponse.FromBytes(bytes, out var notReadyRemainingBytes);
                remainingBytes = notReadyRemainingBytes;
                foundValidResponse = true;
                minimumResponseLength = 3;
            }
            if (!foundValidResponse)
            {
                // Default is the fallback when neither marker matches, and its minimum length is
                // 4.
                _ = RfGetBroadcastDeviceByIndexV1DefaultResponse.FromBytes(bytes, out var defaultRemainingBytes);
                remainingBytes = defaultRemainingBytes;
                minimumResponseLength = 4;
            }
            var length = bytes.Array[bytes.Offset];
            if (bytes.Count < length)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    $"The aid returned insufficient data for RfGetBroadcastDeviceByIndexV1");
            }
            // The return code and index are the second and third bytes; the index is 0 when only
            // two bytes are present.
            var returnCode = (DevReturnCodes)(bytes.Count >= 2 ? bytes.Array[bytes.Offset + 1] : 0);
            var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            // Keeps the declared reply or the variant minimum, whichever is longer. For [5, 0, 3,
            // 1, a, b, c] (default variant, minimum 4) the first max(4, 6) = 6 bytes are kept,
            // while a not-ready [2, 2, 7] keeps max(3, 3) = 3.
            var responseBytes = bytes.TakeRange(0, Math.Max(minimumResponseLength!.Value, length + 1)).ToArray();
            return (length, returnCode, index, responseBytes);
        }

        /// <summary>
        /// Checks the variants in the same order as FromBytes and returns the text of the first one
        /// that converts; its own fields are formatted only when none does.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            var mightBeInvalidResponse = ToInvalidResponse();
            if (mightBeInvalidResponse != null)
            {
                return mightBeInvalidResponse.ToString()!;
            }
            var mightBeNotReadyResponse = ToNotReadyResponse();
            if (mightBeNotReadyResponse != null)
            {
                return mightBeNotReadyResponse.ToString()!;
            }
            var mightBeDefaultResponse = ToDefaultResponse();
            if (mightBeDefaultResponse != null)
            {
                return mightBeDefaultResponse.ToString()!;
            }
            if (builder.Length == 0)
            {
                builder.Append($"{nameof(RfGetBroadcastDeviceByIndexV1BaseResponse)}(");
            
                builder.Append($"Length: {Length}");
                builder.Append($", ReturnCode: {ReturnCode}");
                builder.Append($", Index: {Index}");
                builder.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the consumed span kept by the constructor, not the ResponseBytes copy.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
    
}
