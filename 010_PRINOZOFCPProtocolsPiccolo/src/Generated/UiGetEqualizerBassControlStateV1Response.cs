/*
 * Holds the decoded reply for the equalizer bass control: a length byte followed by a Flags byte
 * and a Level byte. The constructor runs the static FromBytes and keeps both values, plus the
 * consumed slice of the input for GetBytes and ToString. ToBytes produces the matching three-byte
 * encoding.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using PRINOZO.Common.Extensions.System;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using static PiccoloProtocolExtensions;

    internal class UiGetEqualizerBassControlStateV1Response : IUiGetEqualizerBassControlStateV1Response
    {

        
        private readonly ArraySegment<byte> _rawBytes;

        
        public UiGetEqualizerBassControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var result = FromBytes(rawBytes, out remainingBytes);
            // The offset difference between the remainder and the input is the consumed count; [2,
            // 0x01, 0x40, 0x99] keeps [2, 0x01, 0x40] and leaves [0x99].
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            this.Flags = result.flags;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Flags, nameof(Flags), 0, 255);

            this.Level = result.level;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(this.Level, nameof(Level), 0, 255);
        }

        public byte Length { get; }

        /// <summary>flags</summary>
        public byte Flags { get; }

        /// <summary>level</summary>
        public byte Level { get; }

        public static IReadOnlyList<byte> ToBytes(byte flags, byte level)
        {
            var result = new List<byte>();
            // The first byte 2 announces the two value bytes written next, so ToBytes(0x01, 0x40)
            // yields [2, 0x01, 0x40].
            var aid = (byte)2;
            result.Add(aid);
            result.AddRange(flags.ToBigEndianBytes(1));
            result.AddRange(level.ToBigEndianBytes(1));

            if (result.Count < 1)
            {
                result.AddRange(new byte[1 - result.Count]);
            }

            return result;
        }

        public static (byte length, byte flags, byte level) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetEqualizerBassControlStateV1");
            }

            var length = bytes.Array[bytes.Offset];

            // The reply must hold the declared length plus the length byte itself, or
            // ArgumentOutOfRangeException is thrown.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetEqualizerBassControlStateV1");
            }

            // A byte missing from a short segment reads as 0 instead of throwing: [0] gives Flags
            // 0 and Level 0.
            var flags = bytes.Count < 2 ? (byte)0x0 : bytes.Array[bytes.Offset + 1];

            var level = bytes.Count < 3 ? (byte)0x0 : bytes.Array[bytes.Offset + 2];

            // At least the length byte is skipped, so a zero length still moves past it.
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : EmptyByteArray;

            return (length: length, flags: flags, level: level);
        }

        public override string ToString()
        {
            var result = new StringBuilder("UiGetEqualizerBassControlStateV1Response(");

            result.Append($"Length: {Length}");
            result.Append($", Flags: {Flags}");
            result.Append($", Level: {Level}");

            result.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");

            result.Append(")");
            return result.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return this._rawBytes;
        }

    }
}
