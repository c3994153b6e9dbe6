using System;
using System.Collections.Generic;
using System.Text;
using PRINOZO.Common.Extensions.System;

// Generated code - do not edit.

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// This class represents the response for the Ui.GetAshaStreamingVolumeState command.
    /// </summary>
    internal class UiGetAshaStreamingVolumeStateV1Response : IUiGetAshaStreamingVolumeStateV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetAshaStreamingVolumeStateV1Response"/> class.
        /// </summary>
        /// <param name="rawBytes">The raw bytes to decode the payload from.</param>
        /// <param name="remainingBytes">Any remaining bytes (that have not been processed).</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if insufficient amount of data detected for the payload.</exception>
        public UiGetAshaStreamingVolumeStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var (length, muted, index, level, defaultValue) = FromBytes(rawBytes, out remainingBytes);

            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;

            Length = length;
            Muted = muted;
            Index = index;
            Level = level;
            DefaultValue = defaultValue;

            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Index, nameof(Index), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Level, nameof(Level), (byte)0, (byte)255);
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(DefaultValue, nameof(DefaultValue), (byte)0, (byte)255);
        }

        /// <inheritdoc />
        public byte Length { get; }

        /// <inheritdoc />
        public bool Muted { get; }

        /// <inheritdoc />
        public byte Index { get; }

        /// <inheritdoc />
        public byte Level { get; }

        /// <inheritdoc />
        public byte DefaultValue { get; }

        /// <summary>
        /// Encodes the payload fields as bytes.
        /// </summary>
        /// <param name="muted">The value for the <c>muted</c> field.</param>
        /// <param name="index">The value for the <c>index</c> field.</param>
        /// <param name="level">The value for the <c>level</c> field.</param>
        /// <param name="defaultValue">The value for the <c>default</c> field.</param>
        /// <returns>The encoded payload bytes.</returns>
        public static IReadOnlyList<byte> ToBytes(bool muted, byte index, byte level, byte defaultValue)
        {
            var result = new List<byte>();

            // Length
            var length = (byte)(1 /* byte */ + 1 /* byte */ + 1 /* byte */ + 1 /* byte */);
            result.Add(length);

            // Muted
            byte bitmap1_muted = 0;
            if (muted)
            {
                bitmap1_muted |= 0b0000_0000_0000_0001; // bit 0 (bitmap1, mute)
            }
            result.Add(bitmap1_muted);

            // Index
            result.AddRange(index.ToBigEndianBytes(1));

            // Level
            result.AddRange(level.ToBigEndianBytes(1));

            // DefaultValue
            result.AddRange(defaultValue.ToBigEndianBytes(1));

            // Min size of responses are 1 bytes
            if (result.Count < 1)
            {
                var remainingBytes = 1 - result.Count;
                result.AddRange(new byte[remainingBytes]);
            }

            return result;
        }

        /// <summary>
        /// Decodes the payload fields from bytes.
        /// </summary>
        /// <param name="bytes">The bytes to decode from.</param>
        /// <param name="remainingBytes">Any remaining bytes (that have not been processed).</param>
        /// <returns>A value tuple containing the values of the <c>length</c>, <c>muted</c>, <c>index</c>, <c>level</c> and <c>default</c> fields, respectively.</returns>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if insufficient amount of data detected for the payload.</exception>
        public static (byte length, bool muted, byte index, byte level, byte defaultValue) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Decl fields
            byte length;
            bool muted;
            byte index;
            byte level;
            byte defaultValue;

            // Length contains redundant information and must be decoded first.
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetAshaStreamingVolumeStateV1");
            }
            length = bytes.Array[bytes.Offset + 0];
            if (bytes.Count < length + 1 /* minimum allowed length */)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetAshaStreamingVolumeStateV1");
            }

            // Muted field
            muted = (bytes.Count >= 2) && ((bytes.Array[bytes.Offset + 1] & 0b0000_0000_0000_0001 /*bit 0 (bitmap1, mute)*/) != 0);

            // Index field
            index = (bytes.Count < 3)
                ? (byte) 0
                : bytes.Array[bytes.Offset + 2];

            // Level field
            level = (bytes.Count < 4)
                ? (byte) 0
                : bytes.Array[bytes.Offset + 3];

            // DefaultValue field
            defaultValue = (bytes.Count < 5)
                ? (byte) 0
                : bytes.Array[bytes.Offset + 4];

            // Decode remaining length
            remainingBytes = (bytes.Count > Math.Max(1, length + 1))
                ? bytes.Skip(Math.Max(1, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;

            return (length, muted, index, level, defaultValue);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("UiGetAshaStreamingVolumeStateV1Response(");
            sb.Append($"Length: {Length}");
            sb.Append($", Muted: {Muted}");
            sb.Append($", Index: {Index}");
            sb.Append($", Level: {Level}");
            sb.Append($", DefaultValue: {DefaultValue}");
            sb.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Gets the raw payload bytes.
        /// </summary>
        /// <returns>The raw payload bytes.</returns>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
