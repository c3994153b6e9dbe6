/*
 * Builds and sends a service-2 request carrying a sid, an address type, a six-byte address, a
 * three-byte broadcast ID, a language and a broadcast code, and decodes the one-byte return code
 * in the reply. CreateAuracastSyncAsync calls CreateCommand, which rejects the call when
 * capability 78 is absent, validates sid and the fixed-length fields, and serializes everything
 * with ToBytes into a 33-byte packet. The command processor runs the command and passes the
 * response to ResponseDecoder, which forwards to the static DecodeResponseFromAid with this
 * instance's logger. FromBytes reads a serialized request back into its fields. Both log calls
 * mask the broadcast code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class RfCreateAuracastSyncV1Command : IRfCreateAuracastSyncV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Capability index that must appear in the set given to the constructor for IsSupported to
        /// be true.
        /// </summary>
        public const Int32 CapabilityBitIndex = 78;

        private readonly bool _isProgrammingLockRequired;
        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        public bool IsSupported { get; }

        public RfCreateAuracastSyncV1Command(IPiccoloCommandProcessor commandProcessor, ISet<Int32> capabilities, ICategorizedLogger logger)
        {
            _commandProcessor = commandProcessor;
            _logger = logger;

            // Evaluated once at construction; CreateCommand throws while it is false.
            IsSupported = capabilities.Contains(CapabilityBitIndex);
        }

        public Task<DevReturnCodes> CreateAuracastSyncAsync(Byte sid, AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, string language, string broadcastCode)
        {
            var command = CreateCommand(sid, addressType, address, broadcastId, language, broadcastCode);

            // The broadcast code is replaced by *** in the log line. The other arguments are
            // logged as given, with address and broadcast ID shown as hex.
            _logger?.Debug($"Executing RfCreateAuracastSyncV1(sid: {sid}, addressType: AuracastAddressTypes.{addressType}, address: {address.ToHexString(" ")}, broadcastId: {broadcastId.ToHexString(" ")}, language: {language}, broadcastCode: ***)");

            return _commandProcessor.ExecuteCommandAsync<DevReturnCodes>(command);
        }

        /// <summary>
        /// Bound as the response callback of the command built in CreateCommand, so the static
        /// decoder logs through this instance's logger.
        /// </summary>
        private DevReturnCodes ResponseDecoder(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        public static DevReturnCodes DecodeResponseFromAid(ArraySegment<Byte> responseFromAid, out ArraySegment<Byte> remainingBytes, ICategorizedLogger? logger = null)
        {
            // In the response, byte 0 counts the parameter bytes that follow it and byte 1 is the
            // return code. Fewer than two bytes is rejected up front.
            if (responseFromAid.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data in response to RfCreateAuracastSyncV1");
            }

            var remainingParamLen = responseFromAid.Array[responseFromAid.Offset];

            // A declared length of zero, or one longer than the bytes received, is rejected; for
            // example, length 3 needs at least four bytes.
            if (remainingParamLen < 1 || responseFromAid.Count < remainingParamLen + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(responseFromAid), "The aid returned insufficient data for RfCreateAuracastSyncV1");
            }

            var returnCode = (DevReturnCodes)(responseFromAid.Count >= 2 ? responseFromAid.Array[responseFromAid.Offset + 1] : 0);

            logger?.Debug($"Decoded RfCreateAuracastSyncV1Response(returnCode: DevReturnCodes.{returnCode})");

            // Trailing data starts after the larger of 2 and length + 1. For 01 00 AA the return
            // code is 0 and AA is returned as remaining; for length 3 in five bytes, one byte
            // remains.
            remainingBytes = responseFromAid.Count > Math.Max(2, remainingParamLen + 1) ?
                responseFromAid.Skip(Math.Max(2, remainingParamLen + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return returnCode;
        }

        public IPiccoloCommand<DevReturnCodes> CreateCommand(Byte sid, AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, string language, string broadcastCode)
        {
            if (!IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            // sid must be 0 to 15, matching the four bits FromBytes keeps.
            sid.ThrowIfOutOfBounds(nameof(sid), (Byte)0, (Byte)15);

            // The address must be exactly six bytes and the broadcast ID exactly three. A null for
            // either throws before its count is read.
            address.ThrowIfNull(nameof(address));

            if (address.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(address), FormattableString.Invariant($"Invalid data length of '{address.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s)."));
            }

            broadcastId.ThrowIfNull(nameof(broadcastId));

            if (broadcastId.Count != 3)
            {
                throw new ArgumentOutOfRangeException(nameof(broadcastId), FormattableString.Invariant($"Invalid data length of '{broadcastId.Count}'. The buffer should have at least 3 byte(s) and at most 3 byte(s)."));
            }

            _logger?.Debug($"Creating RfCreateAuracastSyncV1(sid: {sid}, addressType: AuracastAddressTypes.{addressType}, address: {address.ToHexString(" ")}, broadcastId: {broadcastId.ToHexString(" ")}, language: {language}, broadcastCode: ***)");

            // The service ID is cast to PiccoloServiceType, and ResponseDecoder is passed so the
            // reply is decoded into a DevReturnCodes value.
            return new ExtendedPacketizationPiccoloCommand<DevReturnCodes>((PiccoloServiceType)ServiceId,
                ToBytes(sid, addressType, address, broadcastId, language, broadcastCode),
                _isProgrammingLockRequired,
                ResponseDecoder);
        }

        public static IReadOnlyList<Byte> ToBytes(Byte sid, AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, string language, string broadcastCode)
        {
            var byteList = new List<Byte>();

            // The header is command 19 and subcommand 27, then 30, the parameter length: sid 1 +
            // address type 1 + address 6 + broadcast ID 3 + language 3 + broadcast code 16.
            var byteValue = (Byte)19;

            byteList.Add(byteValue);

            byteValue = (Byte)27;

            byteList.Add(byteValue);

            byteValue = (Byte)30;

            byteList.Add(byteValue);

            // sid is written as given; the 0 to 15 range is enforced only in CreateCommand.
            byteValue = sid;

            byteList.Add(byteValue);

            // The address type enum value is written as a single big-endian byte.
            byteList.AddRange(((Int32)addressType).ToBigEndianBytes(1));

            // The length checks are repeated because ToBytes is public and can be called without
            // going through CreateCommand.
            if (address.Count != 6)
            {
                throw new ArgumentOutOfRangeException(nameof(address), FormattableString.Invariant($"Invalid data length of '{address.Count}'. The buffer should have at least 6 byte(s) and at most 6 byte(s)."));
            }

            byteList.AddRange(address);

            if (broadcastId.Count != 3)
            {
                throw new ArgumentOutOfRangeException(nameof(broadcastId), FormattableString.Invariant($"Invalid data length of '{broadcastId.Count}'. The buffer should have at least 3 byte(s) and at most 3 byte(s)."));
            }

            byteList.AddRange(broadcastId);

            // A null or empty language adds no bytes before TakeAndEnsureLength is applied with 3,
            // the width FromBytes reads back for this field.
            var langBytes = new List<Byte>();
            if (!string.IsNullOrEmpty(language))
            {
                langBytes.AddRange(Encoding.UTF8.GetBytes(language));
            }

            byteList.AddRange(langBytes.TakeAndEnsureLength(3));

            // The broadcast code is UTF-8 encoded the same way and passed through
            // TakeAndEnsureLength with 16, the field FromBytes reads from offset 17.
            var codeBytes = new List<Byte>();
            if (!string.IsNullOrEmpty(broadcastCode))
            {
                codeBytes.AddRange(Encoding.UTF8.GetBytes(broadcastCode));
            }

            byteList.AddRange(codeBytes.TakeAndEnsureLength(16));

            return byteList;
        }

        public static (Byte length, Byte sid, AuracastAddressTypes addressType, IReadOnlyList<Byte> address, IReadOnlyList<Byte> broadcastId, string language, string broadcastCode) FromBytes(ArraySegment<Byte> bytes, out ArraySegment<Byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var remainingParamLen = bytes.Array[bytes.Offset + 2];

            // Only the low four bits of byte 3 are kept as sid; a buffer shorter than four bytes
            // yields 0.
            var sid = bytes.Count < 4 ? (Byte)0x0 : (Byte)(bytes.Array[bytes.Offset + 3] & (Byte)0xf);

            var addressType = (AuracastAddressTypes)(bytes.Count >= 5 ? bytes.Array[bytes.Offset + 4] : 0);

            // The address uses range 5 to 11 and needs at least 11 bytes; the broadcast ID uses 11
            // to 14 and needs 14. Shorter buffers give empty arrays.
            var address = (bytes.Count < 11 ? Array.Empty<Byte>() : bytes.TakeRange(5, 11).ToArray());

            var broadcastId = (bytes.Count < 14 ? Array.Empty<Byte>() : bytes.TakeRange(11, 14).ToArray());

            // The language occupies bytes 14 to 16. An all-zero or missing field decodes as null
            // rather than an empty string.
            var language = bytes.Skip(14).Take(3).ToArray();

            var langStr = language.Any(b => b != 0) ? Encoding.UTF8.GetString(language) : null;

            // The broadcast code covers bytes 17 to 32 and likewise decodes to null when every
            // byte is zero.
            var broadcastCode = bytes.Skip(17).Take(16).ToArray();

            var broadcastCodeStr = broadcastCode.Any(b => b != 0) ? Encoding.UTF8.GetString(broadcastCode) : null;

            // With the length byte of 30 that ToBytes writes, anything from offset 33 onward is
            // trailing data.
            remainingBytes = bytes.Count > remainingParamLen + 3
                ? bytes.Skip(remainingParamLen + 3)
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (remainingParamLen, sid, addressType, address, broadcastId, langStr, broadcastCodeStr);
        }

        /// <summary>
        /// Service 2, command 19 and subcommand 27, the same values ToBytes writes as literals.
        /// </summary>
        public static Byte ServiceId { get; } = 2;
        public static Byte CmdId { get; } = 19;

        public static Byte SubcmdId { get; } = 27;
    }
}
