/*
 * Holds the programming mode timeout reply: a length byte followed by reconnect, inactivity and
 * inactivity-warning timer values in seconds. The constructor parses through the static FromBytes,
 * keeps only the bytes it consumed so GetBytes and ToString show just this response, copies the
 * three timer fields, and checks each one against its range. The static ToBytes builds the same
 * layout from three values, so it can produce input that FromBytes parses back.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;

    internal class SysGetProgrammingModeTimeoutV1aResponse : ISysGetProgrammingModeTimeoutV1aResponse
    {
        /// <summary>
        /// Holds only the part of the input that belongs to this response, without any trailing
        /// data handed on to later decoding.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public SysGetProgrammingModeTimeoutV1aResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var decoded = FromBytes(rawBytes, out remainingBytes);
            // Example: rawBytes at offset 10 with count 6 and a length byte of 3 puts
            // remainingBytes at offset 14, so the kept slice is offset 10, count 4. This holds
            // when remainingBytes is a view further into the same array; with no remainder, the
            // whole input is kept.
            this._rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;

            this.Reconnect = decoded.Reconnect;
            this.Inactivity = decoded.Inactivity;
            this.InactivityWarning = decoded.InactivityWarning;

            // Each timer is checked against the documented 0x00 to 0xff range.
            this.Reconnect.ThrowIfOutOfBounds(nameof(this.Reconnect), 0x00, 0xff);
            this.Inactivity.ThrowIfOutOfBounds(nameof(this.Inactivity), 0x00, 0xff);
            this.InactivityWarning.ThrowIfOutOfBounds(nameof(this.InactivityWarning), 0x00, 0xff);
        }

        public byte Length { get; }

        public byte Reconnect { get; }

        public byte Inactivity { get; }

        public byte InactivityWarning { get; }

        /// <summary>
        /// Example: reconnect 30, inactivity 60 and warning 10 encode to [0x03, 0x1E, 0x3C, 0x0A],
        /// each value taking one byte.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte reconnect, byte inactivity, byte inactivityWarning)
        {
            var bytes = new List<byte>();

            // [Length] Length of the remaining response data - Length = 3.
            byte length = 3;
            bytes.Add(length);

            // [Reconnect] Get Current Reconnect Timer Value (in secs) - Range = 0x00 - 0xff.
            bytes.AddRange(reconnect.ToBigEndianBytes(1));
            // [Inactivity] Get Current Inactivity Timer Value (in secs) - Range = 0x00 - 0xff.
            bytes.AddRange(inactivity.ToBigEndianBytes(1));
            // [InactivityWarning] Get Current Inactivity Warning Timer Value (in secs) - Range = 0x00 - 0xff.
            bytes.AddRange(inactivityWarning.ToBigEndianBytes(1));

            if (bytes.Count < 1)
            {
                // pad to minimum length
                bytes.AddRange(new byte[1 - bytes.Count]);
            }

            return bytes;
        }

        /// <summary>
        /// Example: [0x03, 0x1E, 0x3C, 0x0A] gives length 3 and the timers 30, 60 and 10, with an
        /// empty remainder.
        /// </summary>
        public static (byte Length, byte Reconnect, byte Inactivity, byte InactivityWarning) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Length
            if (bytes.Count < 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    "Data contains less than the minimum number of bytes for SysGetProgrammingModeTimeoutV1a");
            }

            var length = bytes.Array[bytes.Offset];

            // Rejects a length byte that claims more data than arrived; a declared length of 3
            // needs at least four bytes.
            if (bytes.Count < length + 1)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(bytes),
                    "The aid returned insufficient data for SysGetProgrammingModeTimeoutV1a");
            }

            // Reconnect
            var reconnect = bytes.Count < 2 ? (byte)0 : bytes.Array[bytes.Offset + 1];
            // Inactivity
            var inactivity = bytes.Count < 3 ? (byte)0 : bytes.Array[bytes.Offset + 2];
            // InactivityWarning
            var inactivityWarning = bytes.Count < 4 ? (byte)0 : bytes.Array[bytes.Offset + 3];

            // decode complete, to be returned to caller

            // packet contains less than minimum decoded byte count, return empty array
            remainingBytes = bytes.Count > Math.Max(1, length + 1)
                ? bytes.Skip(Math.Max(1, length + 1))
                : PiccoloProtocolExtensions.EmptyByteArray;
            return (length, reconnect, inactivity, inactivityWarning);
        }

        public override string ToString()
        {
            // Create string builder to populate with properties
            var s = new StringBuilder($"{nameof(SysGetProgrammingModeTimeoutV1aResponse)}(");

            s.Append($"{nameof(this.Length)}: {this.Length}");
            s.Append($", {nameof(this.Reconnect)}: {this.Reconnect}");
            s.Append($", {nameof(this.Inactivity)}: {this.Inactivity}");
            s.Append($", {nameof(this.InactivityWarning)}: {this.InactivityWarning}");
            // Shows the byte count and hex of the consumed bytes, not the full input segment.
            s.Append($", ResponseBytes: [{this._rawBytes.Count}] {this._rawBytes.ToHexString(" ")}");

            s.Append(")");

            return s.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            // Returns only the bytes this response consumed, trimmed in the constructor.
            return this._rawBytes;
        }
    }
}
