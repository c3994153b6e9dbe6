/*
 * Represents one 2-byte heart-rate frame: byte 0 is the heart rate and byte 1 carries two flags,
 * low confidence in bit 0 and immature in bit 1. The constructor decodes with the static FromBytes
 * and keeps the source segment for GetBytes. ToBytes writes the same 2-byte layout, and
 * ArrayFromBytes slices a buffer into consecutive frames for the modality parser. Equality and
 * hashing use only the three decoded values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    [DebuggerDisplay("HeartRate: {HeartRate}, LowConfidence: {LowConfidence}, Immature: {Immature}", Name = "MmsContinuousHeartRateModalityV1Frame")]
    internal class MmsContinuousHeartRateModalityV1Frame
        : IMmsContinuousHeartRateModalityV1Frame
    {
        /// <summary>
        /// The 2-byte view this frame was parsed from. It shares the parent buffer's array and is
        /// returned by GetBytes.
        /// </summary>
        private readonly ArraySegment<byte> _rawBytes;

        public MmsContinuousHeartRateModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            // Decoding happens once through FromBytes, and the properties are filled from its
            // result.
            var parsed = FromBytes(rawBytes);

            _rawBytes = rawBytes;
            HeartRate = parsed.HeartRate;
            LowConfidence = parsed.LowConfidence;
            Immature = parsed.Immature;
            PiccoloProtocolExtensions.ThrowIfOutOfBounds(HeartRate, nameof(HeartRate), (byte)0, (byte)0xff);
        }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.HeartRate" />>
        public byte HeartRate { get; }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.LowConfidence" />>
        public bool LowConfidence { get; }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.Immature" />>
        public bool Immature { get; }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.ToBytes" />>
        public static IReadOnlyList<byte> ToBytes(byte heartRate, bool lowConfidence, bool immature)
        {
            var bytes = new List<byte>();

            // The heart rate is a single unsigned byte written as is; a one-byte big-endian value
            // is just that byte.
            bytes.AddRange(heartRate.ToBigEndianBytes(1));

            // Bit 0 holds LowConfidence and bit 1 holds Immature; bits 2 to 7 are written as zero.
            var bitfieldVar = 0;
            if (lowConfidence)
            {
                bitfieldVar |= 0x01;
            }

            if (immature)
            {
                bitfieldVar |= 0x02;
            }

            bytes.Add((byte)bitfieldVar);

            // Both branches above always add one byte each, so the list already holds 2 bytes and
            // no padding is added.
            if (bytes.Count < (2))
            {
                bytes.AddRange(new byte[(2) - bytes.Count]);
            }

            return bytes;
        }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.FromBytes" />>
        public static (byte HeartRate, bool LowConfidence, bool Immature) FromBytes(ArraySegment<byte> bytes)
        {
            // Reads indices 0 and 1 of the segment without a length check, so callers must supply
            // at least 2 bytes; ArrayFromBytes always passes exactly 2.
            var heartRateVar = bytes.Array[bytes.Offset];
            // Only bits 0 and 1 of the second byte are read; any other set bits are ignored.
            var lowConfidenceVar = (bytes.Array[bytes.Offset + 1] & 0x01) != 0;
            var immatureVar = (bytes.Array[bytes.Offset + 1] & 0x02) != 0;
            return (heartRateVar, lowConfidenceVar, immatureVar);
        }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.ArrayFromBytes" />>
        public static IMmsContinuousHeartRateModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Odd lengths drop the last byte. For example, 7 bytes give 3 frames at offsets 0, 2
            // and 4, and byte 6 is ignored.
            var count = bytes.Count / 2;
            var structs = new MmsContinuousHeartRateModalityV1Frame[count];

            var structIndex = 0;
            for (var offset = 0; offset < bytes.Count; offset += 2)
            {
                var remainingBytes = bytes.Count - offset;
                if (remainingBytes < 2)
                {
                    break;
                }

                structs[structIndex++] = new MmsContinuousHeartRateModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + offset, 2));
            }

            return structs;
        }

        /// <inheritdoc cref="object.Equals(object)" />>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (!(obj is MmsContinuousHeartRateModalityV1Frame other))
            {
                return false;
            }

            // The raw segment is not compared, so frames decoded from different buffers with the
            // same values are equal.
            return (Equals(HeartRate, other.HeartRate))
                && (Equals(LowConfidence, other.LowConfidence))
                && (Equals(Immature, other.Immature));
        }

        /// <inheritdoc cref="object.GetHashCode" />>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 0;

                // Hashes the same three fields that Equals compares, so equal frames always get
                // equal hash codes.
                hash ^= HeartRate.GetHashCode() * 397;

                hash ^= LowConfidence.GetHashCode() * 397;

                hash ^= Immature.GetHashCode() * 397;

                return hash;
            }
        }

        /// <inheritdoc cref="object.ToString" />>
        public override string ToString()
        {
            var text = new StringBuilder("MmsContinuousHeartRateModalityV1Frame(");

            text.Append($"HeartRate: {HeartRate}");

            text.Append($", LowConfidence: {LowConfidence}");

            text.Append($", Immature: {Immature}");

            text.Append(")");

            return text.ToString();
        }

        /// <inheritdoc cref="IMmsContinuousHeartRateModalityV1Frame.GetBytes" />>
        public IReadOnlyList<byte> GetBytes()
        {
            return _rawBytes;
        }
    }
}
