/*
 * Decodes and encodes the reply that carries the accessory streaming volume state: a length byte,
 * a flags byte whose bit 0 is Muted, then Index, Level and DefaultValue as one byte each. The
 * constructor runs the static FromBytes, keeps the bytes that belong to this reply for GetBytes
 * and ToString, and returns the rest to the caller. ToBytes writes the same layout, so its output
 * can be fed back through FromBytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using PRINOZO.FCP.Protocols.Piccolo;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;

// ReSharper disable once CheckNamespace
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class UiGetAccessoryStreamingVolumeStateV1Response : IUiGetAccessoryStreamingVolumeStateV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Constructor from bytes
        /// </summary>
        public UiGetAccessoryStreamingVolumeStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // Decoding happens first because both the properties and the slice kept in _rawBytes
            // depend on where FromBytes says this reply ends.
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // _rawBytes runs from rawBytes.Offset up to the start of remainingBytes. For six input
            // bytes with length byte 4, this keeps the first five. When nothing is left over, the
            // whole input is kept.
            _rawBytes = remainingBytes.Count > 0
                        ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset-rawBytes.Offset)
                        : rawBytes;

            Muted = decoded.muted;
            Index = decoded.index;
            Level = decoded.level;
            DefaultValue = decoded.defaultValue;

            // validate the ranges
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), 0, 255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof(DefaultValue), 0, 255);
        }

        public byte Length { get; }

        public bool Muted { get; }

        public byte Index { get; }

        public byte Level { get; }

        public byte DefaultValue { get; }

        /// <summary>
        /// Serializes UiGetAccessoryStreamingVolumeStateV1 response.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var bytes = new List<byte>();

            // fixed length
            const byte length = 0x04;
            // The length byte counts the bytes that follow it: the flags byte plus three value
            // bytes.
            bytes.Add(length);

            // Only bit 0 is used. For example, ToBytes(true, 3, 10, 5) gives 04 01 03 0A 05.
            byte bits = 0x00;
            if (muted)
                bits |= 0x01;
            bytes.Add(bits);
            bytes.AddRange(index.ToBigEndianBytes(1));
            bytes.AddRange(level.ToBigEndianBytes(1));
            bytes.AddRange(defaultValue.ToBigEndianBytes(1));

            // cannot go less than one
            if (bytes.Count < 1)
                bytes.AddRange(new byte[1 - bytes.Count]);

            return bytes;
        }

        /// <summary>
        /// Deserialize UiGetAccessoryStreamingVolumeStateV1 from bytes
        /// </summary>        
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // An empty segment throws, because even the length byte is missing.
            if (bytes.Count < 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetAccessoryStreamingVolumeStateV1");

            var length = bytes.Array[bytes.Offset];
            // The segment must hold the length byte plus the number of bytes it announces. A
            // length of 4 needs at least five bytes, or ArgumentOutOfRangeException is thrown.
            if (bytes.Count < length + 1)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetAccessoryStreamingVolumeStateV1");

            // Each field is read only when the segment is long enough to reach its offset.
            // Otherwise it falls back to false or 0.
            var muted = bytes.Count >= 2 && ((bytes.Array[bytes.Offset + 1] & 0x01) == 0x01);
            var index = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            var level = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];
            var defaultValue = bytes.Count < 5 ? (byte)0 : bytes.Array[bytes.Offset + 4];

            // return any extra bytes
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, muted, index, level, defaultValue);
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            var strBuilder = new StringBuilder(nameof(UiGetAccessoryStreamingVolumeStateV1Response) + "(");

            strBuilder.Append($"Length: {Length}");
            strBuilder.Append($", Muted: {Muted}");
            strBuilder.Append($", Index: {Index}");
            strBuilder.Append($", Level: {Level}");
            strBuilder.Append($", DefaultValue: {DefaultValue}");
            // Appends the count and hex dump of the bytes kept for this reply, not the whole input
            // segment.
            strBuilder.Append($", ResponseBytes: [{_rawBytes.Count}] {(_rawBytes.ToHexString(" "))}");

            strBuilder.Append(")");
            return strBuilder.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns the kept slice itself, which still refers to the caller's array.
            return _rawBytes;
        }
    }
}
