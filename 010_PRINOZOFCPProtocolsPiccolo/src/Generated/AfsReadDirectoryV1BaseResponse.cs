/*
 * Decodes an AfsReadDirectoryV1 response from the front of a byte segment. The response is a
 * three-byte length that does not count itself, a 16-bit entry count at offset 3, and then that
 * many three-byte entries from offset 5. An entry whose third byte is 0x09 becomes a log-file
 * frame, and any other complete entry becomes a generic-file frame. The constructor passes the
 * bytes after the length-limited block out through remainingBytes, so the caller can go on parsing
 * from there, and keeps only the consumed part as raw bytes. ToBytes only copies response bytes
 * that are already encoded.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using PRINOZO.Common.Extensions.System;

    internal class AfsReadDirectoryV1BaseResponse : IAfsReadDirectoryV1BaseResponse
    {
        private readonly ArraySegment<byte> _rawBytes;

        public AfsReadDirectoryV1BaseResponse(ArraySegment<byte> rawBytes, out ArraySegment<byte> remainingBytes)
        {
            var response = FromBytes(rawBytes, out remainingBytes);
            // When bytes remain, the stored slice runs from the input start up to where
            // remainingBytes begins. For example, 20 input bytes with LengthRead 11 keep 3+11 = 14
            // bytes. When nothing remains, the whole input is kept.
            _rawBytes = remainingBytes.Count > 0 ? new ArraySegment<byte>(rawBytes.Array, rawBytes.Offset, remainingBytes.Offset - rawBytes.Offset) : rawBytes;
            LengthRead = response.LengthRead;
            Count = response.Count;
            ResponseBytes = response.ResponseBytes;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Count, nameof(Count), ushort.MinValue, ushort.MaxValue);
            Frames = response.Frames;
        }

        public uint LengthRead { get; }
        public ushort Count { get; }
        public IReadOnlyList<byte> ResponseBytes { get; }
        public IReadOnlyList<IAfsReadDirectoryV1BaseFrame> Frames { get; }

        public static IReadOnlyList<byte> ToBytes(IReadOnlyList<byte> responseBytes)
        {
            var bytes = new List<byte>();
            bytes.AddRange(responseBytes);
            return bytes;
        }

        public static (uint LengthRead, ushort Count, IReadOnlyList<byte> ResponseBytes, IReadOnlyList<IAfsReadDirectoryV1BaseFrame> Frames) FromBytes(ArraySegment<byte> bytes, out ArraySegment<byte> remainingBytes)
        {
            var lengthRead = bytes.GetUInt24(0, true);
            // The length field does not count its own 3 bytes, so they are added before the
            // comparison with the whole segment.
            if (bytes.Count < 3 + lengthRead)
                throw new ArgumentOutOfRangeException(nameof(bytes), "The aid returned insufficient data for AfsReadDirectoryV1");
            // A segment shorter than 5 bytes has no count field, so the count is taken as 0 and no
            // frames are built. An example is LengthRead 0 with only the three length bytes
            // present.
            var count = bytes.Count < 5 ? (ushort)0 : bytes.GetUInt16(3, true);
            // ResponseBytes copies the length prefix and the body, 3 + lengthRead bytes, into a
            // new array.
            var responseBytes = bytes.TakeRange(0, 3 + (int)lengthRead).ToArray();

            var frames = new List<IAfsReadDirectoryV1BaseFrame>();
            for (var i = 0; i < count; i++)
            {
                var handled = false;
                // Entry i starts at 5 + 3i, so entry 2 covers offsets 11 to 13. Entries are taken
                // from the whole segment, not only from inside lengthRead.
                var frameBytes = bytes.Skip(5 + (i * 3)).Take(3);
                // 0x09 in the third byte of an entry is the only marker that selects a log-file
                // frame.
                if (frameBytes.Count >= 3 && frameBytes.Array[frameBytes.Offset + 2] == 0x09)
                {
                    frames.Add(new AfsReadDirectoryV1LogFileFrame(frameBytes));
                    handled = true;
                }

                // Any other complete three-byte entry falls through to the generic-file frame.
                if (!handled && frameBytes.Count >= 3)
                {
                    frames.Add(new AfsReadDirectoryV1GenericFileFrame(frameBytes));
                    handled = true;
                }

                // Reached only when fewer than 3 bytes are left for an entry, for example when the
                // count is larger than the data provided.
                if (!handled)
                {
                    throw new PiccoloProtocolCommandException("Couldn't decode AfsReadDirectoryV1 frame");
                }
            }

            // If the segment ends exactly at 3 + lengthRead, the shared empty array is returned.
            // The constructor then treats the whole input as consumed.
            remainingBytes = bytes.Count <= (3 + lengthRead) ? PiccoloProtocolExtensions.EmptyByteArray : bytes.Skip((int)(lengthRead + 3));

            return (lengthRead, count, responseBytes, frames);

        }

        public override string ToString()
        {
            var sb = new StringBuilder("AfsReadDirectoryV1BaseResponse(");
            sb.Append($"LengthRead: {LengthRead}");
            sb.Append($", Count: {Count}");
            sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            if (Frames.Count > 0)
            {
                // AppendLine puts each frame on its own line, so the text becomes multi-line once
                // there is at least one frame.
                sb.AppendLine($", Frames [{Frames.Count}]:");
                for (var i = 0; i < Frames.Count; i++)
                {
                    sb.AppendLine(Frames[i].ToString());
                }
            }
            else
            {
                sb.Append(", Frames [0]");
            }
            sb.Append(")");
            return sb.ToString();
        }

        public string ToString(bool includeFrames)
        {
            var sb = new StringBuilder("AfsReadDirectoryV1BaseResponse(");
            sb.Append($"LengthRead: {LengthRead}");
            sb.Append($", Count: {Count}");
            sb.Append($", ResponseBytes: [{ResponseBytes.Count}] {ResponseBytes.ToHexString(" ")}");
            // When includeFrames is false, the frame section, including the "Frames [0]" marker,
            // is left out completely.
            if (includeFrames)
            {
                if (Frames.Count > 0)
                {
                    sb.AppendLine($", Frames [{Frames.Count}]:");
                    for (var i = 0; i < Frames.Count; i++)
                    {
                        sb.AppendLine(Frames[i].ToString());
                    }
                }
                else
                {
                    sb.Append(", Frames [0]");
                }
            }
            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// Returns only the slice this response consumed, not any bytes after it that were passed
        /// on through remainingBytes.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
