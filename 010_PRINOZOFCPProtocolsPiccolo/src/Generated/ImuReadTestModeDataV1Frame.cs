/*
 * Represents one six-byte sample made of three signed 16-bit axis readings, read with GetShort at
 * offsets 0, 2 and 4 for X, Y and Z. ArrayFromBytes cuts a segment into consecutive six-byte
 * windows and builds one frame per window, and the response type uses it to build its frame list.
 * ToBytes writes the three axes back with ToBigEndianBytes. Frames compare by their axis values,
 * not by their raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    /// <summary>
    /// ImuReadTestModeDataFrame
    /// </summary>
    internal class ImuReadTestModeDataV1Frame : IImuReadTestModeDataV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;
        public ImuReadTestModeDataV1Frame(ArraySegment<byte> rawBytes)
        {
            var tuple = FromBytes(rawBytes);
            // Keeps the whole given segment, which is exactly six bytes for frames built by
            // ArrayFromBytes.
            _rawBytes = rawBytes;
            XAxis = tuple.Item1;
            YAxis = tuple.Item2;
            ZAxis = tuple.Item3;
            XAxis.ThrowIfOutOfBounds(nameof(XAxis), -32768, 32767);
            YAxis.ThrowIfOutOfBounds(nameof(YAxis), -32768, 32767);
            ZAxis.ThrowIfOutOfBounds(nameof(ZAxis), -32768, 32767);
        }


        public short XAxis { get; }

        public short YAxis { get; }

        public short ZAxis { get; }

        public static IReadOnlyList<byte> ToBytes(short xAxis, short yAxis, short zAxis)
        {
            var result = new List<byte>();
            // Each axis takes two bytes, in the order X, Y, Z, for six bytes in all.
            result.AddRange(xAxis.ToBigEndianBytes(2));
            result.AddRange(yAxis.ToBigEndianBytes(2));
            result.AddRange(zAxis.ToBigEndianBytes(2));
            if (result.Count < 6)
                result.AddRange(new byte[6 - result.Count]);
            return result;
        }
        public static ValueTuple<short, short, short> FromBytes(ArraySegment<byte> bytes)
        {
            short xAxis = bytes.GetShort(0, true);
            short yAxis = bytes.GetShort(2, true);
            short zAxis = bytes.GetShort(4, true);
            return (xAxis, yAxis, zAxis);
        }
                
        public static IImuReadTestModeDataV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // The array size is the number of whole frames. For example, 20 bytes give 3 frames,
            // and the last 2 bytes are skipped by the break below.
            var result = new ImuReadTestModeDataV1Frame[bytes.Count / 6];
            var deserializedFrames = 0;

            for (var offset = 0; offset < bytes.Count; offset += 6)
            {
                if (bytes.Count - offset < 6) break;
                // Each frame gets a segment over the caller's array at the running offset, so it
                // views those bytes rather than copying them.
                result[deserializedFrames++] = new ImuReadTestModeDataV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 6));
            }

            return result;
        }
        /// <summary>
        /// Equality ignores _rawBytes, so frames from different buffers with the same three axes
        /// are equal. GetHashCode also uses only those three values, which keeps it consistent with
        /// Equals.
        /// </summary>
        public override bool Equals(object obj) {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is ImuReadTestModeDataV1Frame other)) return false;
            return Object.Equals(XAxis, other.XAxis) && Object.Equals(YAxis, other.YAxis) && Object.Equals(ZAxis, other.ZAxis);
        }

        public override int GetHashCode() {
            unchecked {
                int hashCode = 0;
                hashCode = hashCode ^ (XAxis.GetHashCode()*397);
                hashCode = hashCode ^ (YAxis.GetHashCode()*397);
                hashCode = hashCode ^ (ZAxis.GetHashCode()*397);
                return hashCode;
            }
        }

        public override string ToString()
        {
            var builder = new System.Text.StringBuilder("ImuReadTestModeDataV1Frame(");
            builder.Append($"XAxis: {XAxis}");
            builder.Append($", YAxis: {YAxis}");
            builder.Append($", ZAxis: {ZAxis}");
            builder.Append(")");
            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }
    }
}
