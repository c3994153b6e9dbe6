/*
 * Wraps one byte of a received buffer as a classification value and converts between that byte and
 * the value. ArrayFromBytes splits a segment into one frame per byte. Each constructor reads its
 * byte through FromBytes and keeps its segment, so GetBytes can return the original bytes. ToBytes
 * goes the other way for a single value.
 */
using System.Collections.Generic;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsActivityClassificationModalityV1Frame : IMmsActivityClassificationModalityV1Frame
    {
        private readonly System.ArraySegment<byte> _rawBytes;
        public MmsActivityClassificationModalityV1Frame(System.ArraySegment<byte> rawBytes)
        {
            var rest = FromBytes(rawBytes);
            _rawBytes = rawBytes;
            Classification = rest;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(Classification, nameof(Classification), (byte)(0), (byte)(255));
        }
        public byte Classification { get; }
        public static IReadOnlyList<byte> ToBytes(byte classification)
        {
            var outputBytes = new List<byte>();
            outputBytes.AddRange(PiccoloProtocolExtensions.ToBigEndianBytes(classification, 1));
            if (outputBytes.Count < 1) outputBytes.AddRange(new byte[1 - outputBytes.Count]);
            return outputBytes;
        }
        public static byte FromBytes(System.ArraySegment<byte> bytes)
        {
            return bytes.Array[bytes.Offset];
        }
        /// <summary>
        /// Each input byte becomes one frame, in order, so a 4-byte segment yields 4 frames and an
        /// empty segment yields an empty array. Every frame's segment points into the caller's
        /// array rather than a copy.
        /// </summary>
        public static IMmsActivityClassificationModalityV1Frame[] ArrayFromBytes(System.ArraySegment<byte> bytes)
        {
            var list = new MmsActivityClassificationModalityV1Frame[bytes.Count / 1];
            var listIndex = 0;
            int i;
            for (i = 0; i < bytes.Count; i++)
            {
                if (bytes.Count - i < 1) break;
                list[listIndex++] = new MmsActivityClassificationModalityV1Frame(new System.ArraySegment<byte>(bytes.Array, bytes.Offset + i, 1));
            }

            return list;
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as MmsActivityClassificationModalityV1Frame;
            if (other == null) return false;
            return Equals(Classification, other.Classification);
        }

        /// <summary>
        /// Equals compares only Classification, so the hash depends only on Classification. A value
        /// of 3 hashes to 0 ^ (3 * 397) = 1191.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 0;
            hashCode = hashCode ^ (Classification.GetHashCode() * 397);
            return hashCode;
        }

        public override string ToString()
        {
            var result = new StringBuilder(nameof(MmsActivityClassificationModalityV1Frame) + "(");
            result.Append($"{nameof(Classification)}: {Classification}");
            result.Append(")");
            return result.ToString();
        }

        /// <summary>
        /// Returns the one-byte segment given to the constructor, not a fresh encoding.
        /// </summary>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
