/*
 * Models a BLE UUID whose value is 16, 32 or 128 bits long, where the code treats each UUIDType
 * value as that bit count. Factory methods build one from hex text, raw bytes or an integer, and
 * the wire reader fills one from a buffer whose first byte is the type. The bytes live in _value,
 * which As16BitKey, As32BitKey and As128BitKey read, convert between sizes and cache, using the
 * base tables to spot 128-bit values that embed a short key. Equality, ordering and hashing go
 * through these views so that different sizes can be compared.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Buffers.Binary;
using System.Buffers;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenrovio.DALNOREN.NordicBLE.BLE
{
    public class UUID : AbstractWireTranslator, IUUID
    {
        private static string s_uuid_base_str = "{0}-0000-1000-8000–00805f9b34fb";
        /// <summary>
        /// Twelve-byte table that the 128-bit factory path compares with the start of its input,
        /// and that As128BitKey places in front of a short key.
        /// </summary>
        private static byte[] _ble_uuid_base_le = new byte[] { 0xfb, 0x34, 0x9b, 0x5f, 0x80, 0x00, 0x00, 0x80, 0x00, 0x10, 0x00, 0x00 };
        private static byte[] _ble_uuid_base_standard = new byte[] { 0xfb, 0x34, 0x9b, 0x5f, 0x80, 0x00, 0x00, 0x80, 0x00, 0x10, 0x00, 0x00 };

        private static byte[] _ble_uuid_base_standard_full = new byte[] { 0xfb, 0x34, 0x9b, 0x5f, 0x80, 0x00, 0x00, 0x80, 0x00, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static bool full_flipped = false;

        /// <summary>
        /// On first read the getter copies the little-endian table into the shared standard array
        /// and reverses it in place; the static flag makes later reads return that same array
        /// unchanged.
        /// </summary>
        private static byte[] Ble_Uuid_Base
        {
            get
            {
                if (!flipped)
                {
                    _ble_uuid_base_le.CopyTo(_ble_uuid_base_standard.AsSpan());
                    _ble_uuid_base_standard.AsSpan().Reverse();
                    flipped = true;
                }
                return _ble_uuid_base_standard;
            }
        }

        private static byte[] Ble_Uuid_Base_All128Bits
        {
            get
            {
                if (!full_flipped)
                {
                    _ble_uuid_base_standard_full.AsSpan().Reverse();
                    full_flipped = true;
                }
                return _ble_uuid_base_standard_full;
            }
        }

        private static byte[] Ble_Uuid_Base_Le => _ble_uuid_base_le;

        public const int DefaultUUIDLen = 16;
        public const int NordicWireSizeInBytes = 20;
        /// <summary>
        /// Byte count of the value, derived from the type's bit count: 16 gives 2, 32 gives 4 and
        /// 128 gives 16.
        /// </summary>
        protected int ActualValueSize => ((byte)ValType) >> 3;

        private static bool flipped = false;

        private Memory<byte> _value;
        /// <summary>
        /// Caches for the short-key views, set on a successful read or by the protected setters.
        /// </summary>
        protected ushort? _as16BitKey = null;
        protected uint? _as32BitKey = null;
        private int? _lastHash;

        public UUID() : base() { }

        /// <summary>
        /// Parses hex text, optionally split by delimiter, and picks the type from the number of
        /// hex digits. For "180D" the loop stores 0x18, 0x0D, len is 4, the type is 16 bits, and
        /// the span overload reverses the pair, so As16BitKey reads 0x180D on a little-endian host.
        /// </summary>
        public static IUUID CreateUUIDKeyManually([DisallowNull] string uuidStr, char delimiter = '-')
        {
            if (string.IsNullOrEmpty(uuidStr)) { throw new ArgumentNullException(nameof(uuidStr)); }
            var wire_ = DefaultUUIDLen;
            // Text longer than 65 characters is rejected before any parsing.
            if ((uuidStr.Length / 2) > (wire_ * 2))
            {
                throw new ArgumentOutOfRangeException(nameof(uuidStr));
            }
            var uuidStrSpan = uuidStr.AsSpan();
            int len = 0;
            int next = 0;
            var span = uuidStrSpan;
            var bytes = new byte[uuidStrSpan.Length];
            var buf = bytes.AsSpan();
            while (span.Length > 0 && next >= 0)
            {
                // find next delimiter
                int previousNext = next;
                // Each pass either finds the delimiter at index 0, adding nothing and stepping
                // over it, or parses the hex run ending at the next delimiter or the end of the
                // text.
                next = span.IndexOf(delimiter);
                // if found add distance to length, otherwise add all remaining
                if (next >= 0) { len += next; }
                else { len += span.Length; }
                // add characters betweeen last delimiter and this one to list of bytes
                // if there is no next, take to end of string
                var subbuf = span.Slice(previousNext, next < 0 ? span.Length : next);
                // every 2 chars is a byte, if there are not, error
                if (subbuf.Length % 2 != 0) { throw new ArgumentOutOfRangeException(nameof(uuidStr)); }
                while (subbuf.Length > 0)
                {
                    // Two hex digits make one byte; a non-hex character makes byte.Parse throw.
                    buf[0] = byte.Parse(subbuf.Slice(0, 2).ToString(), NumberStyles.AllowHexSpecifier);
                    buf = buf.Slice(1);
                    subbuf = subbuf.Slice(2);
                }
                if (next < 0) { break; }
                span = span.Slice(next == 0 ? 1 : next);
            }
            // len counts hex digits without delimiters, so len * 8 / 2 is the bit count: 32 digits
            // give 128 and 8 give 32; a count that is no UUIDType value throws.
            if (!Enum.IsDefined(typeof(UUIDType), (byte)((len * 8) / 2)))
            {
                throw new ArgumentOutOfRangeException(nameof(uuidStr),
                    $"Arg {nameof(uuidStr)} had length {len} (excluding delimiter {delimiter})  which is not a valid UUID length.");
            }
            var lenByte = (UUIDType)(byte)((len * 8) / 2);
            if (lenByte == UUIDType.BLE_UUID_TYPE_128)
            {
                // Text puts the most significant byte first, so the 128-bit bytes are reversed
                // here; shorter keys are reversed inside the span overload instead.
                bytes.AsSpan(0, len / 2).Reverse();
            }
            return CreateUUIDKeyManually(bytes, lenByte);
        }


        /// <summary>
        /// The type comes from the whole array length, not the bytes after offset: a four-byte
        /// array with offset 2 is treated as 32 bits and then fails the length check because only
        /// two bytes remain.
        /// </summary>
        public static IUUID CreateUUIDKeyManually(byte[] buf, int offset = 0)
        {
            if (buf == null) { throw new ArgumentNullException(nameof(buf)); }
            var valType = (UUIDType)(byte)(buf.Length * 8);
            return CreateUUIDKeyManually(buf.AsSpan(), valType, offset);
        }
        public static IUUID CreateUUIDKeyManually(ReadOnlySpan<byte> buf, UUIDType valType, int offset = 0)
        {
            if (!Enum.IsDefined(typeof(UUIDType), valType)) { throw new ArgumentOutOfRangeException(nameof(valType)); }
            if ((buf.Length - offset) < ((byte)valType / 8)) { throw new ArgumentOutOfRangeException(nameof(buf)); }
            var temp = buf.Slice(offset, ((byte)valType / 8));
            if (valType == UUIDType.BLE_UUID_TYPE_128)
            {
                var baseByte = temp.Slice(0, 12);
                var testSpan = Ble_Uuid_Base_Le.AsSpan();
                // A 128-bit input whose first twelve bytes equal the little-endian base table is
                // stored as a 16-bit key made of bytes 12 and 13, kept in their given order.
                if (baseByte.SequenceEqual(testSpan))
                {
                    valType = UUIDType.BLE_UUID_TYPE_16;
                    temp = temp.Slice(12, sizeof(UInt16));
                }
            }
            else
            {
                // 16 and 32-bit input is reversed before storing, so the first input byte becomes
                // the last stored byte.
                var bytes = temp.ToArray();
                Array.Reverse(bytes);

                return new UUID
                {
                    _value = bytes,
                    ValType = valType,
                };
            }
            var arr = temp.ToArray();
            return new UUID
            {
                _value = arr,
                ValType = valType,
            };
        }
        /// <summary>
        /// The integer factories store BitConverter bytes directly, without the reversal the span
        /// overload applies.
        /// </summary>
        public static IUUID CreateUUIDKeyManually(ushort shortKey)
        {
            return new UUID
            {
                _value = BitConverter.GetBytes(shortKey),
                ValType = UUIDType.BLE_UUID_TYPE_16,
            };
        }
        public static IUUID CreateUUIDKeyManually(uint longKey)
        {
            return new UUID
            {
                _value = BitConverter.GetBytes(longKey),
                ValType = UUIDType.BLE_UUID_TYPE_32,
            };
        }

        public UUID(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var transBuf = buf.Slice(offset);
            FillFromBuffer(transBuf);
        }

        /// <summary>
        /// Reports 20 bytes, while FillToBufferImpl writes and returns only the value size plus
        /// two.
        /// </summary>
        public override int WireSizeInBytes => NordicWireSizeInBytes;

        public ReadOnlySpan<byte> Value
        {
            get => _value.Span;
        }

        public ReadOnlySpan<byte> As128BitKey
        {
            get
            {
                if (ValType == UUIDType.BLE_UUID_TYPE_128)
                {
                    return _value.Span;
                }
                else
                {
                    // Builds a full 128-bit value in little-endian order by copying the base into
                    // the first 12 bytes and writing the short key bytes from index 12 upward.
                    var ret = new byte[DefaultUUIDLen];
                    Array.Copy(Ble_Uuid_Base_Le, ret, Ble_Uuid_Base_Le.Length);
                    int offset = Ble_Uuid_Base_Le.Length;
                    // For a 16-bit key stored as 0x0D, 0x18 this sets bytes 12 and 13 and leaves
                    // 14 and 15 zero; a 32-bit key fills bytes 12 to 15.
                    for (int i = 0; i < _value.Length; ++i)
                    {
                        ret[offset++] = _value.Span[i];
                    }
                    return ret;
                }
            }
        }

        public UUIDType ValType { get; private set; }

        public ushort As16BitKey
        {
            get
            {
                // The cache is set only when a key can be derived, so a value that yields none is
                // examined again on each read and reads as 0; a 32-bit type has no branch here and
                // also reads as 0.
                if (_as16BitKey == null)
                {
                    if (ValType == UUIDType.BLE_UUID_TYPE_16)
                    {
                        _as16BitKey = BitConverter.ToUInt16(_value.ToArray(), 0);

                    }
                    else if (ValType == UUIDType.BLE_UUID_TYPE_128)
                    {
                        ReadOnlySpan<byte> rest = _value.Span;
                        rest = rest.Slice(_value.Length - 2, 2);
                        // A 128-bit value yields a 16-bit key only when its last two bytes are
                        // zero and its first twelve match _ble_uuid_base_standard; the key is then
                        // bytes 12 and 13.
                        if (BitConverter.ToUInt16(rest.ToArray(), 0) == 0)
                        {
                            rest = _value.Span;
                            if (rest.Slice(0, _value.Length - 4).SequenceCompareTo(_ble_uuid_base_standard.AsSpan()) == 0)
                            {
                                rest = _value.Span;
                                rest = rest.Slice(_value.Length - 4, 2);
                                _as16BitKey = BitConverter.ToUInt16(rest.ToArray(), 0);
                            }
                        }
                    }
                }
                return _as16BitKey ?? default;
            }
            protected set
            {
                // Setting a key replaces _value with its BitConverter bytes but leaves ValType as
                // it is.
                _as16BitKey = value;
                _value = BitConverter.GetBytes(value);
            }
        }

        public uint As32BitKey
        {
            get
            {
                if (_as32BitKey == null)
                {
                    if (ValType == UUIDType.BLE_UUID_TYPE_32)
                    {
                        _as32BitKey = BitConverter.ToUInt32(_value.ToArray(), 0);
                    }
                    else if (ValType == UUIDType.BLE_UUID_TYPE_16)
                    {
                        // A 16-bit key is widened, so 0x180D reads as 0x0000180D, which lets
                        // Equals compare 16 and 32-bit keys through this view.
                        _as32BitKey = BitConverter.ToUInt16(_value.ToArray(), 0);
                    }
                    else
                    {
                        ReadOnlySpan<byte> rest = _value.Span;
                        // For 128 bits, a match of the leading twelve bytes with
                        // _ble_uuid_base_standard makes the last four bytes the key; otherwise the
                        // result is 0.
                        if (rest.Slice(0, _value.Length - 4).SequenceCompareTo(_ble_uuid_base_standard) == 0)
                        {
                            rest = _value.Span;
                            rest = rest.Slice(_value.Length - 4, 4);
                            _as32BitKey = BitConverter.ToUInt32(rest.ToArray(), 0);
                        }
                    }
                }
                return _as32BitKey ?? default;
            }
            protected set
            {
                _as32BitKey = value;
                _value = BitConverter.GetBytes(value);
            }
        }

        public override int FillToBuffer(Memory<byte> buf, int offset = 0)
        {
            if ((buf.Length - offset) < 0)
                throw new ArgumentOutOfRangeException(nameof(offset));

            // Only the value size plus two bytes must fit after offset: a 16-bit key needs 4 bytes
            // and a 128-bit value 18.
            if ((buf.Length - offset) < (ActualValueSize + 2))
                throw new ArgumentOutOfRangeException(nameof(buf));

            return FillToBufferImpl(buf, offset);
        }

        public override void FillFromBuffer(ReadOnlySpan<byte> buf, int offset = 0)
        {
            // Only four bytes are required here; the 32 and 128-bit cases check larger sizes while
            // parsing.
            if ((buf.Length - offset) < 4)
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, " +
                    $"buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");

            FillFromBufferImpl(buf, offset);
        }

        public override void FillFromBuffer(ReadOnlyMemory<byte> buf, int offset = 0)
        {
            if ((buf.Length - offset) < 4)
                throw new ArgumentOutOfRangeException(nameof(buf), $"Provided buf and offset are null or smaller than wire size, " +
                    $"buf len: {buf.Length}, offset: {offset}, wire size: {WireSizeInBytes}");

            FillFromBufferImpl(buf.Span, offset);
        }

        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var transBuf = buf.Slice(offset);
            // Byte 0 is the type's bit count; the 16-bit key is at bytes 2 and 3, the 32-bit key
            // at bytes 4 to 7, and a 128-bit value at bytes 1 to 16.
            ValType = (UUIDType)transBuf[0];
            _value = new byte[((byte)ValType) >> 3];

            switch (ValType)
            {
                case UUIDType.BLE_UUID_TYPE_16:
                    transBuf = transBuf.Slice(0x02);
                    // The setter fills the cache and replaces the array allocated above with two
                    // BitConverter bytes, so bytes 0x0D, 0x18 at positions 2 and 3 give 0x180D on
                    // a little-endian host.
                    As16BitKey = BitConverter.ToUInt16(transBuf.Slice(0, 2).ToArray(), 0);
                    break;
                case UUIDType.BLE_UUID_TYPE_32:
                    if (buf.Length < 8) { throw new ArgumentOutOfRangeException(nameof(buf)); }
                    transBuf = transBuf.Slice(0x04);
                    As32BitKey = BitConverter.ToUInt32(transBuf.Slice(0, 4).ToArray(), 0);
                    break;
                case UUIDType.BLE_UUID_TYPE_128:
                    if (buf.Length < 17) { throw new ArgumentOutOfRangeException(nameof(buf)); }
                    transBuf = transBuf.Slice(1, DefaultUUIDLen);
                    transBuf.CopyTo(_value.Span);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"{typeof(UUIDType)}");
            }
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            // Output is two length bytes holding the value size, then the value: a 16-bit key
            // 0x180D on a little-endian host becomes 02 00 0D 18, and 4 is returned.
            buf = buf.Slice(offset, Math.Min(WireSizeInBytes, (ActualValueSize + 2)));
            BitConverter.GetBytes((UInt16)(ActualValueSize)).CopyTo(buf);
            buf = buf.Slice(2);

            _value.CopyTo(buf);
            return (ActualValueSize + 2);
        }

        public int CompareTo(IUUID other)
        {
            var valCompare = (byte)((byte)ValType - (byte)other.ValType);
            ReadOnlySpan<byte> thisSpan, otherSpan;
            int compBy;
            // When the types differ, a value built from the type difference is returned without
            // comparing values.
            if (valCompare != 0) { return valCompare; }
            switch (ValType)
            {
                case UUIDType.BLE_UUID_TYPE_16:
                    return As16BitKey.CompareTo(other.As16BitKey);
                case UUIDType.BLE_UUID_TYPE_32:
                    return As32BitKey.CompareTo(other.As32BitKey);
                case UUIDType.BLE_UUID_TYPE_128:
                    thisSpan = this.As128BitKey;
                    otherSpan = other.As128BitKey;
                    // 128-bit values compare byte by byte from index 0 of the stored order,
                    // returning the first non-zero difference.
                    for (int i = 0; i < UUID.DefaultUUIDLen; i++)
                    {
                        if ((compBy = (thisSpan[i] - otherSpan[i])) != 0) { return compBy; }
                    }
                    return 0;
                default: throw new ArgumentOutOfRangeException(nameof(ValType));
            }
        }

        public override string ToString()
        {
            switch (ValType)
            {
                case UUIDType.BLE_UUID_TYPE_16:
                    // Short keys print as uppercase hex, so 0x180D prints as 180D.
                    return As16BitKey.ToString("X2");
                case UUIDType.BLE_UUID_TYPE_32:
                    return As32BitKey.ToString("X2");
                case UUIDType.BLE_UUID_TYPE_128:
                    // The stored bytes are reversed and joined as two-digit hex pairs separated by
                    // dashes.
                    return BitConverter.ToString(_value.ToArray().Reverse().ToArray());
                default: throw new ArgumentOutOfRangeException(nameof(ValType));
            }
        }

        public override int GetHashCode()
        {
            if (_value.Length == 0) { return base.GetHashCode(); }

            int? ret = _lastHash;
            if (!ret.HasValue)
            {
                // Hashing the 128-bit form makes a short key and a 128-bit value with the same
                // As128BitKey bytes hash alike, matching Equals; the first result is kept in
                // _lastHash.
                ret = _lastHash = GetHashCode(As128BitKey);
            }
            return ret.Value;
        }

        private static int GetHashCode(in ReadOnlySpan<byte> value)
        {
            // Multiplies by a fixed constant and adds each byte in turn; overflow wraps unless the
            // build enables checked arithmetic.
            var hashCode = 1272801914;
            hashCode = (hashCode * -1521134295) + value[0];
            for (var span = value.Slice(1); span.Length > 0; span = span.Slice(1))
            {
                hashCode = (hashCode * -1521134295) + span[0];
            }
            return hashCode;
        }

        #region Equals
        public bool Equals(IUUID other)
        {
            // Mixed sizes meet in a common view: 16 against 32 bits uses the widened As32BitKey
            // and anything against 128 bits uses As128BitKey, so a 16-bit 0x180D equals a 32-bit
            // 0x0000180D.
            switch (ValType)
            {
                case UUIDType.BLE_UUID_TYPE_16:
                    switch (other.ValType)
                    {
                        case UUIDType.BLE_UUID_TYPE_16: return As16BitKey.CompareTo(other.As16BitKey) == 0;
                        case UUIDType.BLE_UUID_TYPE_32: return As32BitKey.CompareTo(other.As32BitKey) == 0;
                        case UUIDType.BLE_UUID_TYPE_128: return As128BitKey.SequenceEqual(other.As128BitKey);
                        default: return false;
                    }
                case UUIDType.BLE_UUID_TYPE_32:
                    switch (other.ValType)
                    {
                        case UUIDType.BLE_UUID_TYPE_16:
                        case UUIDType.BLE_UUID_TYPE_32: return As32BitKey.CompareTo(other.As32BitKey) == 0;
                        case UUIDType.BLE_UUID_TYPE_128: return As128BitKey.SequenceEqual(other.As128BitKey);
                        default: return false;
                    }
                case UUIDType.BLE_UUID_TYPE_128:
                    return As128BitKey.SequenceEqual(other.As128BitKey);
                default: return false;
            }
        }
        #endregion Equals
    }
}
