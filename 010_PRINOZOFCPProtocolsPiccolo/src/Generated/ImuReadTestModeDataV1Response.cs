/*
 * Decodes a test-mode reply that has no header and is a plain run of six-byte frames. FromBytes
 * takes the largest multiple of six bytes from the front of the segment and turns it into frames
 * through ImuReadTestModeDataV1Frame.ArrayFromBytes. It returns the leftover bytes as
 * remainingBytes, and the constructor keeps the consumed part for GetBytes and ToString. ToBytes
 * concatenates the six-byte encoding of each frame.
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
    /// ImuReadTestModeDataV1
    /// </summary>
    internal class ImuReadTestModeDataV1Response : IImuReadTestModeDataV1Response
    {
        private readonly ArraySegment<byte> _rawBytes;
        public ImuReadTestModeDataV1Response(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var tuple = FromBytes(rawBytes, out remainingBytes);
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            Frame = tuple;
        }

        public IReadOnlyList<IImuReadTestModeDataV1Frame> Frame { get; }

        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<IImuReadTestModeDataV1Frame> frame)
        {
            var result = new List<byte>();
            foreach (var v in frame)
                result.AddRange(ImuReadTestModeDataV1Frame.ToBytes(v.XAxis, v.YAxis, v.ZAxis));
            return result;
        }
        public static IReadOnlyList<IImuReadTestModeDataV1Frame> FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            // Only the count of this segment is used: bytes.Count % 6 is the size of the tail. For
            // 20 bytes the tail is 2, so 18 bytes (3 frames) are decoded and the final 2 are
            // returned; an empty input yields no frames.
            var frameTempArraySegment = new ArraySegment<byte>(bytes.Array, bytes.Offset, bytes.Count % 6);
            var frame = ImuReadTestModeDataV1Frame.ArrayFromBytes(new ArraySegment<byte>(bytes.Array, bytes.Offset, bytes.Count - frameTempArraySegment.Count));
            // When Count is a multiple of six, this skips the whole segment and leaves an empty
            // remainder, so the constructor keeps all the input as raw bytes.
            remainingBytes = bytes.Skip(bytes.Count - frameTempArraySegment.Count);
            return frame;
        }

        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>
        /// Passing false drops the per-frame lines and leaves only the raw-byte dump.
        /// </summary>
        public string ToString(bool includeFrames)
        {
            var builder = new System.Text.StringBuilder("ImuReadTestModeDataV1Response(");
            if (includeFrames) {
                builder.AppendLine($"Frame: {Frame.Count}");
                for (var index = 0; index < Frame.Count; index++) {
                    builder.Append($"[{index}]: ");
                    builder.AppendLine(Frame[index].ToString());
                }
            }
            builder.Append($", ResponseBytes: [{_rawBytes.Count}] {_rawBytes.ToHexString(" ")}");
            builder.Append(")");
            return builder.ToString();
        }

        public IReadOnlyList<byte> GetBytes() { return _rawBytes; }
    }
}
