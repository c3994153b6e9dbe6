/*
 * Builds the request that asks for one broadcast device entry by index, and decodes three reply
 * shapes: a full device record, an invalid-entry reply and a not-ready reply. The command class
 * checks a capability set once and turns the index into a four-byte payload. It then hands the
 * processor a command that carries ResponseDecoder, which forwards to the static
 * DecodeResponseFromAid. Each response class has static ToBytes and FromBytes for its byte layout.
 * Its constructor calls FromBytes, keeps the consumed slice of the input for GetBytes and
 * ToString, and reports any trailing bytes through remainingBytes.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;

    /// <summary>
    /// Supported only when the capability set given at construction contains bit 84; otherwise
    /// CreateCommand, and with it GetBroadcastDeviceByIndexAsync, throws
    /// PiccoloProtocolCommandException.
    /// </summary>
    internal class RfGetBroadcastDeviceByIndexV1Command : IRfGetBroadcastDeviceByIndexV1Command, IIsSupportedCommand
    {
        /// <summary>
        /// Forwarded as is to every command that CreateCommand builds.
        /// </summary>
        private readonly bool _isProgrammingLockRequired;

        private readonly IPiccoloCommandProcessor _commandProcessor;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Looked up in the capability set once, in the constructor, so IsSupported does not change
        /// for the life of the instance.
        /// </summary>
        public const int CapabilityBitIndex = 84;

        public RfGetBroadcastDeviceByIndexV1Command(IPiccoloCommandProcessor commandProcessor, ISet<int> capabilities, ICategorizedLogger logger)
        {
            this._commandProcessor = commandProcessor;
            this._logger = logger;

            this.IsSupported = capabilities.Contains(RfGetBroadcastDeviceByIndexV1Command.CapabilityBitIndex);
        }

        /// <inheritdoc />
        public bool IsSupported { get; }

        /// <inheritdoc />
        public Task<IRfGetBroadcastDeviceByIndexV1BaseResponse> GetBroadcastDeviceByIndexAsync(byte index)
        {
            // CreateCommand runs first, so an unsupported command throws synchronously, before
            // anything is logged or sent, rather than returning a faulted task.
            var command = this.CreateCommand(index);
            this._logger?.Debug(string.Format("Executing RfGetBroadcastDeviceByIndexV1(index: {0})", index));
            // The task comes straight from the processor; nothing here awaits or wraps it.
            return this._commandProcessor.ExecuteCommandAsync(command);
        }

        /// <summary>
        /// Instance adapter passed as the decoding delegate in CreateCommand; it forwards to the
        /// static decoder with this instance's logger.
        /// </summary>
        private IRfGetBroadcastDeviceByIndexV1BaseResponse ResponseDecoder(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes)
        {
            return DecodeResponseFromAid(responseFromAid, out remainingBytes, _logger);
        }

        /// <summary>
        /// Static, so replies can be decoded without a command instance; the logger is optional and
        /// only writes one debug line. The RfGetBroadcastDeviceByIndexV1BaseResponse constructor
        /// decides what the bytes become and sets remainingBytes.
        /// </summary>
        public static IRfGetBroadcastDeviceByIndexV1BaseResponse DecodeResponseFromAid(ArraySegment<byte> responseFromAid, out ArraySegment<byte> remainingBytes, ICategorizedLogger logger = null)
        {
            remainingBytes = PiccoloProtocolExtensions.EmptyByteArray;
            var response = new RfGetBroadcastDeviceByIndexV1BaseResponse(responseFromAid, out remainingBytes);

            logger?.Debug(string.Format("Decoded {0}", response));
            return response;
        }

        /// <inheritdoc />
        public IPiccoloCommand<IRfGetBroadcastDeviceByIndexV1BaseResponse> CreateCommand(byte index)
        {
            // Checked before the bounds check and logging, so an unsupported command throws and
            // leaves no debug line.
            if (!this.IsSupported)
            {
                throw new PiccoloProtocolCommandException("Command not supported");
            }

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(index, nameof(index), (byte)0, (byte)255);
            this._logger?.Debug(string.Format("Creating RfGetBroadcastDeviceByIndexV1(index: {0})", index));
            // ServiceId is kept as a byte and cast to PiccoloServiceType; the ToBytes payload and
            // ResponseDecoder travel inside the returned command.
            return new ExtendedPacketizationPiccoloCommand<IRfGetBroadcastDeviceByIndexV1BaseResponse>((PiccoloServiceType)ServiceId, ToBytes(index), this._isProgrammingLockRequired, ResponseDecoder);
        }

        /// <summary>
        /// Example: index 5 gives [19, 30, 1, 5], that is the group id, the command id, a parameter
        /// length of one, and then the index.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte index)
        {
            var buffer = new List<byte>
            {
                // Command Group Id
                19,
                // Command Id
                30
            };

            var paramLength = (byte)1;
            buffer.Add(paramLength);
            // ToBigEndianBytes(1) writes a single byte, which matches the parameter length of 1
            // written just before it.
            buffer.AddRange(index.ToBigEndianBytes(1));
            return buffer;
        }

        /// <summary>
        /// Reverse of ToBytes for a request: it checks the two id bytes, then reads the index after
        /// the length byte. With [19, 30, 1, 5, 9] the index is 5, and because paramLength + 3 = 4
        /// bytes are consumed, remainingBytes starts at the 9. With fewer than four bytes the index
        /// reads as 0.
        /// </summary>
        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Array[bytes.Offset] != CmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected cmdId value");
            }

            if (bytes.Array[bytes.Offset + 1] != SubcmdId)
            {
                throw new PiccoloProtocolCommandException("Unexpected subcmdId value");
            }

            var paramLength = bytes.Array[bytes.Offset + 2];
            var index = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            // If nothing follows the parameters, remainingBytes is the shared empty segment.
            remainingBytes = bytes.Count > paramLength + 3 ? bytes.Skip(paramLength + 3) : PiccoloProtocolExtensions.EmptyByteArray;

            return index;
        }

        /// <summary>
        /// CreateCommand and FromBytes use these values; CmdId and SubcmdId equal the first two
        /// bytes that ToBytes writes.
        /// </summary>
        public static byte ServiceId { get; } = (byte)2;

        public static byte CmdId { get; } = (byte)19;

        public static byte SubcmdId { get; } = (byte)30;
    }

    /// <summary>
    /// Full reply layout: length, return code, index, four flag bits, Sid, address type, a 6-byte
    /// address, a 3-byte broadcast ID and two UTF-8 text fields of 16 and 32 bytes.
    /// </summary>
    internal class RfGetBroadcastDeviceByIndexV1DefaultResponse : IRfGetBroadcastDeviceByIndexV1DefaultResponse
    {
        /// <summary>
        /// The slice of the input this response consumed; GetBytes returns it and ToString prints
        /// it.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public RfGetBroadcastDeviceByIndexV1DefaultResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes has to run first, because the raw slice's length is taken from where
            // remainingBytes begins.
            var decodedValues = RfGetBroadcastDeviceByIndexV1DefaultResponse.FromBytes(rawBytes, out remainingBytes);
            // Example: input at offset 10 with 70 bytes and a length byte of 62 leaves the
            // remainder at offset 73, so the kept slice is 63 bytes. This relies on remainingBytes
            // being a segment of the same array as rawBytes.
            this._rawBytes = remainingBytes.Count > 0 ?
                new System.ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;
            this.ReturnCode = decodedValues.returnCode;
            this.Index = decodedValues.index;
            this.IsValid = decodedValues.isValid;
            this.IsEncrypted = decodedValues.isEncrypted;
            this.HasStandardQuality = decodedValues.hasStandardQuality;
            this.HasHighQuality = decodedValues.hasHighQuality;
            this.Sid = decodedValues.others.sid;
            this.AddressType = decodedValues.others.addressType;
            this.Address = decodedValues.others.address;
            this.BroadcastId = decodedValues.others.broadcastId;
            this.BroadcastCode = decodedValues.others.broadcastCode;
            this.BroadcastName = decodedValues.others.broadcastName;

            // The length checks below reject replies shorter than 15 bytes. FromBytes returns
            // empty address or broadcast ID arrays for them, which fail the exact 6-byte and
            // 3-byte rules here with ArgumentOutOfRangeException.
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Index, nameof(this.Index), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Sid, nameof(this.Sid), (byte)0, (byte)15);
            if (this.Address.Count is < 6 or > 6)
            {
                throw new System.ArgumentOutOfRangeException(nameof(this.Address), System.FormattableString.Invariant($"Invalid data length of '{this.Address.Count}'. The buffer should have at least {6} byte(s) and at most {6} byte(s)."));
            }
            if (this.BroadcastId.Count is < 3 or > 3)
            {
                throw new System.ArgumentOutOfRangeException(nameof(this.BroadcastId), System.FormattableString.Invariant($"Invalid data length of '{this.BroadcastId.Count}'. The buffer should have at least {3} byte(s) and at most {3} byte(s)."));
            }
        }

        public byte Length { get; }

        public DevReturnCodes ReturnCode { get; }

        public byte Index { get; }

        public bool IsValid { get; }

        public bool IsEncrypted { get; }

        public bool HasStandardQuality { get; }

        public bool HasHighQuality { get; }

        public byte Sid { get; }

        public AuracastAddressTypes AddressType { get; }

        public IReadOnlyList<byte> Address { get; }

        public IReadOnlyList<byte> BroadcastId { get; }

        public string BroadcastCode { get; }

        public string BroadcastName { get; }

        /// <summary>
        /// Writes the fields in the order FromBytes reads them. Address and broadcastId must be
        /// exactly 6 and 3 bytes long, or ArgumentOutOfRangeException is thrown partway through the
        /// build.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(DevReturnCodes returnCode, byte index, bool isValid, bool isEncrypted, bool hasStandardQuality, bool hasHighQuality, byte sid, AuracastAddressTypes addressType, IReadOnlyList<byte> address, IReadOnlyList<byte> broadcastId, string broadcastCode, string broadcastName)
        {
            var buffer = new List<byte>();
            // 0x3e is 62: the five single-byte fields after the length, plus the 6, 3, 16 and 32
            // byte fields, add up to 5 + 57 = 62.
            var responseLength = (byte)0x3e;
            buffer.Add(responseLength);
            buffer.AddRange(((int)returnCode).ToBigEndianBytes(1));
            buffer.AddRange(index.ToBigEndianBytes(1));
            // Flag bits are 0 for valid, 1 for encrypted, 2 for standard quality and 3 for high
            // quality; for example, valid with high quality gives 0x09.
            var byte1 = (byte)0;
            if (isValid)
            {
                byte1 |= (byte)(0x1 << 0);
            }
            if (isEncrypted)
            {
                byte1 |= (byte)(0x1 << 1);
            }
            if (hasStandardQuality)
            {
                byte1 |= (byte)(0x1 << 2);
            }
            if (hasHighQuality)
            {
                byte1 |= (byte)(0x1 << 3);
            }
            buffer.Add(byte1);
            // Sid is written whole, but FromBytes keeps only its low four bits.
            buffer.Add(sid);
            buffer.AddRange(((int)addressType).ToBigEndianBytes(1));
            if (address.Count is < 6 or > 6)
            {
                throw new System.ArgumentOutOfRangeException(nameof(address), System.FormattableString.Invariant($"Invalid data length of '{address.Count}'. The buffer should have at least {6} byte(s) and at most {6} byte(s)."));
            }
            buffer.AddRange(address);
            if (address.Count < 1)
            {
                buffer.AddRange(new byte[1 - (address.Count * 6)]);
            }
            if (broadcastId.Count is < 3 or > 3)
            {
                throw new System.ArgumentOutOfRangeException(nameof(broadcastId), System.FormattableString.Invariant($"Invalid data length of '{broadcastId.Count}'. The buffer should have at least {3} byte(s) and at most {3} byte(s)."));
            }
            buffer.AddRange(broadcastId);
            if (broadcastId.Count < 1)
            {
                buffer.AddRange(new byte[1 - (broadcastId.Count * 3)]);
            }
            // A null or empty string leaves this buffer empty; it is still passed to
            // TakeAndEnsureLength with the 16-byte field width.
            var broadcastCodeBuffer = new List<byte>();
            if (!string.IsNullOrEmpty(broadcastCode))
            {
                broadcastCodeBuffer.AddRange(Encoding.UTF8.GetBytes(broadcastCode));
            }
            buffer.AddRange(broadcastCodeBuffer.TakeAndEnsureLength(16));
            var broadcastNameBuffer = new List<byte>();
            if (!string.IsNullOrEmpty(broadcastName))
            {
                broadcastNameBuffer.AddRange(Encoding.UTF8.GetBytes(broadcastName));
            }
            buffer.AddRange(broadcastNameBuffer.TakeAndEnsureLength(32));
            if (buffer.Count < 4)
            {
                buffer.AddRange(new byte[4 - buffer.Count]);
            }
            return buffer;
        }

        /// <summary>
        /// Returns a nested tuple in which the fields from Sid onward sit in others. Offsets are 0
        /// length, 1 return code, 2 index, 3 flags, 4 Sid and 5 address type; then come the address
        /// from 6 to 12, the broadcast ID from 12 to 15, 16 code bytes and 32 name bytes.
        /// </summary>
        public static (byte length, DevReturnCodes returnCode, byte index, bool isValid, bool isEncrypted, bool hasStandardQuality, bool hasHighQuality, (byte sid, AuracastAddressTypes addressType, IReadOnlyList<byte> address, IReadOnlyList<byte> broadcastId, string broadcastCode, string broadcastName) others) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Requires at least four bytes, a length byte of 3 or more, and length + 1 bytes
            // present; for example, length 62 needs 63 bytes. Fields beyond the data are not
            // rejected here but get default values below.
            if (bytes.Count < 4)
            {
                throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetBroadcastDeviceByIndexV1");
            }
            var length = bytes.Array[bytes.Offset];
            if ((length < 3) || (bytes.Count < length + 1))
            {
                throw new System.ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetBroadcastDeviceByIndexV1");
            }
            var returnCode = (DevReturnCodes)(bytes.Count < 2 ? 0 : bytes.Array[bytes.Offset + 1]);
            var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            // All four flags come from byte 3; for example, 0x05 means valid with standard
            // quality.
            var isValid = bytes.Count >= 4 ? (bytes.Array[bytes.Offset + 3] & (0x1 << 0)) != 0 : false;
            var isEncrypted = bytes.Count >= 4 ? (bytes.Array[bytes.Offset + 3] & (0x1 << 1)) != 0 : false;
            var hasStandardQuality = bytes.Count >= 4 ? (bytes.Array[bytes.Offset + 3] & (0x1 << 2)) != 0 : false;
            var hasHighQuality = bytes.Count >= 4 ? (bytes.Array[bytes.Offset + 3] & (0x1 << 3)) != 0 : false;
            // Only the low four bits are kept, so 0x2B gives a Sid of 11, which also keeps Sid
            // within the constructor's 0..15 check.
            var sid = bytes.Count < 5 ? (byte)0 : (byte)(bytes.Array[bytes.Offset + 4] & 0xf);
            var addressType = (AuracastAddressTypes)(bytes.Count < 6 ? 0 : bytes.Array[bytes.Offset + 5]);
            // Data too short for a field yields an empty array instead of an exception; the
            // constructor then rejects it.
            var address = bytes.Count < 12 ? System.Array.Empty<byte>() : bytes.TakeRange(6, 12).ToArray();
            var broadcastId = bytes.Count < 15 ? System.Array.Empty<byte>() : bytes.TakeRange(12, 15).ToArray();
            // The text bytes are decoded as UTF-8 unchanged, so zero bytes become '\0' characters
            // and are not trimmed from the string.
            var broadcastCodeBuffer = bytes.Skip(15).Take(16).ToArray();
            var broadcastCode = Encoding.UTF8.GetString(broadcastCodeBuffer);
            var broadcastNameBuffer = bytes.Skip(31).Take(32).ToArray();
            var broadcastName = Encoding.UTF8.GetString(broadcastNameBuffer);
            // The consumed length is length + 1 but never less than four; for example, length 62
            // consumes 63 bytes, and anything after them becomes remainingBytes, otherwise the
            // shared empty segment.
            remainingBytes = bytes.Count > Math.Max(4, length + 1) ? bytes.Skip(Math.Max(4, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, returnCode, index, isValid, isEncrypted, hasStandardQuality, hasHighQuality, (sid, addressType, address, broadcastId, broadcastCode, broadcastName));
        }

        /// <summary>
        /// Byte-list fields and the consumed raw bytes are printed as a count followed by hex.
        /// </summary>
        public override string ToString()
        {
            var buffer = new StringBuilder(nameof(RfGetBroadcastDeviceByIndexV1DefaultResponse));
            buffer.Append("(");
            buffer.Append(FormattableString.Invariant($"Length: {this.Length}"));
            buffer.Append(FormattableString.Invariant($", ReturnCode: {this.ReturnCode}"));
            buffer.Append(FormattableString.Invariant($", Index: {this.Index}"));
            buffer.Append(FormattableString.Invariant($", IsValid: {this.IsValid}"));
            buffer.Append(FormattableString.Invariant($", IsEncrypted: {this.IsEncrypted}"));
            buffer.Append(FormattableString.Invariant($", HasStandardQuality: {this.HasStandardQuality}"));
            buffer.Append(FormattableString.Invariant($", HasHighQuality: {this.HasHighQuality}"));
            buffer.Append(FormattableString.Invariant($", Sid: {this.Sid}"));
            buffer.Append(FormattableString.Invariant($", AddressType: {this.AddressType}"));
            buffer.Append(FormattableString.Invariant($", Address: [{this.Address.Count}] {this.Address.ToHexString(" ")}"));
            buffer.Append(FormattableString.Invariant($", BroadcastId: [{this.BroadcastId.Count}] {this.BroadcastId.ToHexString(" ")}"));
            buffer.Append(FormattableString.Invariant($", BroadcastCode: {this.BroadcastCode}"));
            buffer.Append(FormattableString.Invariant($", BroadcastName: {this.BroadcastName}"));
            buffer.Append(FormattableString.Invariant($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}"));
            buffer.Append(")");
            return buffer.ToString();
        }

        /// <summary>
        /// Returns only the bytes this response consumed, not any trailing data.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }

    /// <summary>
    /// Short reply carrying a return code and an index; its flag byte must have the valid bit
    /// clear, and the other flag bits are ignored.
    /// </summary>
    internal class RfGetBroadcastDeviceByIndexV1InvalidResponse : IRfGetBroadcastDeviceByIndexV1InvalidResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public RfGetBroadcastDeviceByIndexV1InvalidResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decodedValues = RfGetBroadcastDeviceByIndexV1InvalidResponse.FromBytes(rawBytes, out remainingBytes);
            this._rawBytes = remainingBytes.Count > 0 ?
                new System.ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;
            this.ReturnCode = decodedValues.returnCode;
            this.Index = decodedValues.index;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Index, nameof(this.Index), (byte)0, (byte)255);
        }

        public byte Length { get; }

        public DevReturnCodes ReturnCode { get; }

        public byte Index { get; }

        /// <summary>
        /// Fixed at false: ToBytes writes the valid bit from it, and FromBytes requires the
        /// received bit to match it.
        /// </summary>
        public static bool IsValid { get; } = false;

        public static IReadOnlyList<byte> ToBytes(DevReturnCodes returnCode, byte index)
        {
            var buffer = new List<byte>();
            // Length 3 covers the return code, the index and the flag byte, for four bytes in all.
            var responseLength = (byte)3;
            buffer.Add(responseLength);
            buffer.AddRange(((int)returnCode).ToBigEndianBytes(1));
            buffer.AddRange(index.ToBigEndianBytes(1));
            var byte1 = (byte)0;
            if (RfGetBroadcastDeviceByIndexV1InvalidResponse.IsValid)
            {
                byte1 |= (byte)(0x1 << 0);
            }
            buffer.Add(byte1);
            if (buffer.Count < 4)
            {
                buffer.AddRange(new byte[4 - buffer.Count]);
            }
            return buffer;
        }

        public static (byte length, DevReturnCodes returnCode, byte index) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Same minimum as the full reply: four bytes, a length of at least 3, and length + 1
            // bytes present.
            if (bytes.Count < 4)
            {
                throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetBroadcastDeviceByIndexV1");
            }
            var length = bytes.Array[bytes.Offset];
            if ((length < 3) || (bytes.Count < length + 1))
            {
                throw new System.ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetBroadcastDeviceByIndexV1");
            }
            var returnCode = (DevReturnCodes)(bytes.Count < 2 ? 0 : bytes.Array[bytes.Offset + 1]);
            var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            var byte1 = bytes.Array[bytes.Offset + 3];
            // A set valid bit throws PiccoloProtocolCommandException, so a full valid record
            // cannot be decoded as this type; for example, flag byte 0x01 is rejected and 0x02 is
            // accepted.
            if (((byte1 & (0x1 << 0)) != 0) != RfGetBroadcastDeviceByIndexV1InvalidResponse.IsValid)
            {
                throw new PiccoloProtocolCommandException("Unexpected isValid value");
            }
            // Example: length 3 consumes four bytes, and whatever follows them becomes
            // remainingBytes.
            remainingBytes = bytes.Count > Math.Max(4, length + 1) ? bytes.Skip(Math.Max(4, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, returnCode, index);
        }

        public override string ToString()
        {
            var buffer = new StringBuilder(nameof(RfGetBroadcastDeviceByIndexV1InvalidResponse));
            buffer.Append("(");
            buffer.Append(FormattableString.Invariant($"Length: {this.Length}"));
            buffer.Append(FormattableString.Invariant($", ReturnCode: {this.ReturnCode}"));
            buffer.Append(FormattableString.Invariant($", Index: {this.Index}"));
            buffer.Append(FormattableString.Invariant($", IsValid: {RfGetBroadcastDeviceByIndexV1InvalidResponse.IsValid}"));
            buffer.Append(FormattableString.Invariant($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}"));
            buffer.Append(")");
            return buffer.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }

    /// <summary>
    /// Three-byte reply whose return code must be DevReturnCodes.NotReady; it carries nothing but
    /// the index.
    /// </summary>
    internal class RfGetBroadcastDeviceByIndexV1NotReadyResponse : IRfGetBroadcastDeviceByIndexV1NotReadyResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public RfGetBroadcastDeviceByIndexV1NotReadyResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decodedValues = RfGetBroadcastDeviceByIndexV1NotReadyResponse.FromBytes(rawBytes, out remainingBytes);
            this._rawBytes = remainingBytes.Count > 0 ?
                new System.ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) :
                rawBytes;
            this.Index = decodedValues;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Index, nameof(this.Index), (byte)0, (byte)255);
        }

        /// <summary>
        /// Static and fixed: ToBytes writes it, and FromBytes requires the received code to equal
        /// it.
        /// </summary>
        public static DevReturnCodes ReturnCode { get; } = DevReturnCodes.NotReady;

        public byte Length { get; }

        public byte Index { get; }

        public static IReadOnlyList<byte> ToBytes(byte index)
        {
            var buffer = new List<byte>();
            // Length 2 covers the return code and the index.
            var responseLength = (byte)2;
            buffer.Add(responseLength);
            buffer.AddRange(((int)RfGetBroadcastDeviceByIndexV1NotReadyResponse.ReturnCode).ToBigEndianBytes(1));
            buffer.AddRange(index.ToBigEndianBytes(1));
            if (buffer.Count < 3)
            {
                buffer.AddRange(new byte[3 - buffer.Count]);
            }
            return buffer;
        }

        public static byte FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Needs three bytes, a length of at least 2, and length + 1 bytes present.
            if (bytes.Count < 3)
            {
                throw new System.ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for RfGetBroadcastDeviceByIndexV1");
            }
            var length = bytes.Array[bytes.Offset];
            if ((length < 2) || (bytes.Count < length + 1))
            {
                throw new System.ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for RfGetBroadcastDeviceByIndexV1");
            }
            var returnCode = bytes.Array[bytes.Offset + 1];
            // Any other return code throws, so this type decodes only not-ready replies.
            if (returnCode != (byte)RfGetBroadcastDeviceByIndexV1NotReadyResponse.ReturnCode)
            {
                throw new PiccoloProtocolCommandException("Unexpected returnCode value");
            }
            var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            // Example: [2, code, 7, x] gives index 7, and remainingBytes starts at x.
            remainingBytes = bytes.Count > Math.Max(3, length + 1) ? bytes.Skip(Math.Max(3, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return index;
        }

        public override string ToString()
        {
            var buffer = new StringBuilder(nameof(RfGetBroadcastDeviceByIndexV1NotReadyResponse));
            buffer.Append("(");
            buffer.Append(FormattableString.Invariant($"Length: {this.Length}"));
            buffer.Append(FormattableString.Invariant($", ReturnCode: {RfGetBroadcastDeviceByIndexV1NotReadyResponse.ReturnCode}"));
            buffer.Append(FormattableString.Invariant($", Index: {this.Index}"));
            buffer.Append(FormattableString.Invariant($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}"));
            buffer.Append(")");
            return buffer.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }
    }
}
