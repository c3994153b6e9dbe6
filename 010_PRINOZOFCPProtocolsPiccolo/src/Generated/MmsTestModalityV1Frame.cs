/*
 * Wraps one byte of a test-modality record's frame data, exposed as Count. ArrayFromBytes cuts a
 * segment into one-byte slices and builds a frame from each, so n bytes yield n frames. The
 * constructor reads Count through FromBytes and keeps its slice for GetBytes. Equality and hashing
 * depend on Count alone.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;

    internal class MmsTestModalityV1Frame : IMmsTestModalityV1Frame
    {
        private readonly ArraySegment<byte> _rawBytes;

        public MmsTestModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            var count        = FromBytes(rawBytes);

            _rawBytes        = rawBytes;

            Count = count;


            // Count is a byte, so the 0–255 check holds for every value.
            Count.ThrowIfOutOfBounds("Count", (byte)0, (byte)255);
        }


        public byte Count { get; }


        /// <summary>
        /// Emits the count as the frame's single byte; the padding below only guards the one-byte
        /// minimum.
        /// </summary>
        public static IReadOnlyList<byte> ToBytes(byte count)
        {
            var bytes = new List<byte>();

            // count
            bytes.AddRange(count.ToBigEndianBytes(1));
            if (bytes.Count < 1)
            {
                bytes.AddRange(new byte[1 - bytes.Count]);
            }


            return bytes;
        }

        public static byte FromBytes(ArraySegment<byte> bytes)
        {
            
            // The frame is the first byte of the segment; any further bytes in the segment are
            // ignored.
            var countTmp = (byte)(((bytes.Array[bytes.Offset + 0] >> 0) & 0xFF));
            
            return countTmp;
        }

        public static IMmsTestModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Each frame takes exactly one byte, so the array size equals the byte count and the
            // loop fills every slot.
            var result = new MmsTestModalityV1Frame[bytes.Count / 1];
            var index  = 0;
            
            int cursor;
            for (cursor = 0; cursor < bytes.Count; cursor += 1)
            {
                if (bytes.Count - cursor < 1) break; // not enough bytes to populate an element - we're done
                // Each frame gets a segment over the caller's array, so GetBytes reflects that
                // array's contents.
                result[index++] = new MmsTestModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + cursor, 1));
            }
            
            var returnValue = result as IMmsTestModalityV1Frame[]; // ensure we return inside an array
            return returnValue;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (!(obj is MmsTestModalityV1Frame x)) return false;
            // Frames at different positions that hold the same Count compare equal; an object of
            // another type never does.
            return Equals(Count, x.Count);
        }

        public override int GetHashCode()
        {
            var hashCode = 0;
            // The XOR with zero leaves Count × 397, so Count 2 hashes to 794.
            hashCode = hashCode ^ Count.GetHashCode() * 397;
            return hashCode;
        }

        public override string ToString()
        {
            var sb = new StringBuilder(nameof(MmsTestModalityV1Frame) + "(");
            sb.Append($"{"Count"}: {Count}");
            sb.Append(")");
            return sb.ToString();
        }

        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
