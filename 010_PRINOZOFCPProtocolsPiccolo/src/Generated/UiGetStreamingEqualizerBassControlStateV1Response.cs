namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using PRINOZO.Common.Extensions.System;

    /// <summary>
    /// Accepts raw bytes received from the AID and parses them.
    /// </summary>
    internal class UiGetStreamingEqualizerBassControlStateV1Response : IUiGetStreamingEqualizerBassControlStateV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;

        /// <summary>
        /// Initializes a new instance of the <see cref="UiGetStreamingEqualizerBassControlStateV1Response"/> class.
        /// </summary>
        /// <param name="rawBytes">Trucked bytes from AID (may have additional data at the end).</param>
        /// <param name="remainingBytes">Remaining bytes that were not access from the parsing operation.</param>
        public UiGetStreamingEqualizerBassControlStateV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            // FromBytes runs first so that a short or malformed reply throws before any property
            // is assigned.
            var parsedTuple = FromBytes(rawBytes, out remainingBytes);
            // The stored bytes cover only what this response consumed, from the start of the input
            // up to where the remaining bytes begin. For example, input of 5 bytes with a length
            // byte of 2 keeps 3 bytes and leaves 2 for the next parser.
            _rawBytes = remainingBytes.Count > 0
                ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset)
                : rawBytes;
            Flags = parsedTuple.Flags;
            Level = parsedTuple.Level;

            // Both fields are bytes, so these bounds checks of 0 to 255 can never fail for them.
            Flags.ThrowIfOutOfBounds(nameof(Flags), 0, 255);
            Level.ThrowIfOutOfBounds(nameof(Level), 0, 255);
        }

        /// <summary>
        /// Gets the value of the Length field.
        /// </summary>
        public byte Length { get; }

        /// <summary>
        /// Gets the value of the Flags field.
        /// </summary>
        public byte Flags { get; }

        /// <summary>
        /// Gets the value of the Level field.
        /// </summary>
        public byte Level { get; }

        /// <summary>
        /// Converts values into bytes.
        /// </summary>
        /// <param name="flags">The value of the Flags field.</param>
        /// <param name="level">The value of the Level field.</param>
        /// <returns>Byte array representing the raw bytes.</returns>
        public static IReadOnlyList<byte> ToBytes(byte flags, byte level)
        {
            // The layout is one length byte followed by one byte each for flags and level, so the
            // output is always 3 bytes: 02, flags, level.
            var retV = new List<byte>();

            // Compute length value
            var length = (byte)2;
            retV.Add(length);

            retV.AddRange(flags.ToBigEndianBytes(1));
            retV.AddRange(level.ToBigEndianBytes(1));

            // The list already holds 3 bytes at this point, so this padding branch never runs.
            if (retV.Count < 1)
            {
                // padding until min size
                retV.AddRange(new byte[1 - retV.Count]);
            }

            return retV;
        }

        /// <summary>
        /// Parses the raw bytes returned by AID.
        /// </summary>
        /// <param name="bytes">Trucked bytes from AID (may have additional data at the end).</param>
        /// <param name="remainingBytes">Remaining bytes that were not access from the parsing operation.</param>
        /// <returns>Tuple with values representing each render block.</returns>
        public static (byte Length, byte Flags, byte Level) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // validates minimum size
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "Data contains less than the minimum number of bytes for UiGetStreamingEqualizerBassControlStateV1");
            }

            // The first byte gives the number of payload bytes that follow it, so the whole record
            // needs length + 1 bytes.
            var length = bytes.Array[bytes.Offset];
            // A length byte of 0 passes this check with only that one byte present.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for UiGetStreamingEqualizerBassControlStateV1");
            }

            // local reads from bytes
            var flags = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
            // Flags and level are read by fixed position and not limited by length. When the count
            // is too small to reach a field, that field becomes 0, so a one-byte reply still
            // parses.
            var level = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];

            // setup "remaining bytes" that might have to be parsed by another class
            remainingBytes = bytes.Count > Math.Max(1, length + 1) ? bytes.Skip(Math.Max(1, length + 1)) : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, flags, level);
        }

        /// <summary>
        /// Converts the object into a string.
        /// </summary>
        /// <returns>String representation of the object.</returns>
        public override string ToString()
        {
            var sb = new StringBuilder("UiGetStreamingEqualizerBassControlStateV1Response(");

            sb.Append(string.Format("Length: {0}", Length));
            sb.Append(string.Format(", Flags: {0}", Flags));
            sb.Append(string.Format(", Level: {0}", Level));

            // The logged hex holds only the consumed bytes, not any trailing data that belongs to
            // the next parser.
            sb.Append(string.Format(", ResponseBytes: [{0}] {1}", this._rawBytes.Count, this._rawBytes.ToHexString(" ")));
            sb.Append(")");

            return sb.ToString();
        }

        /// <summary>
        /// Returns the bytes that conform to the AID object.
        /// </summary>
        /// <returns>Read-only list of bytes.</returns>
        public IReadOnlyList<byte> GetBytes() => _rawBytes;
    }
}
