/*
 * Decodes and encodes a two-byte SpO2 sample. Byte 0 is the Spo2 value and byte 1 carries four
 * flags in bits 0–3. ArrayFromBytes cuts a buffer into consecutive two-byte slices and builds one
 * frame per slice. Each constructor runs FromBytes on its slice and keeps that slice, so GetBytes
 * can hand back the exact input. ToBytes writes the same field order FromBytes reads, and Equals
 * and GetHashCode compare decoded values only, not the stored bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOnDemandSpO2ModalityV1Frame: IMmsOnDemandSpO2ModalityV1Frame
    {
		/// <summary>
		/// Slice handed to the constructor and kept as-is; GetBytes returns it, so it stays a view
		/// over the caller's array rather than a separate buffer.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

        public MmsOnDemandSpO2ModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            // Fields are copied from the tuple FromBytes returns, and the raw slice is kept
            // alongside so the bytes can be handed back without running ToBytes.
            var parsedResult = FromBytes(rawBytes);

            _rawBytes = rawBytes;

            Spo2 = parsedResult.Spo2;
            LowSignalQuality = parsedResult.LowSignalQuality;
            ExcessiveMotion = parsedResult.ExcessiveMotion;
            Immature = parsedResult.Immature;
            LowReading = parsedResult.LowReading;

            Spo2.ThrowIfOutOfBounds(nameof(Spo2), 0, byte.MaxValue);

        }

        public Byte Spo2 { get; }
        public Boolean LowSignalQuality { get; }
        public Boolean ExcessiveMotion { get; }
        public Boolean Immature { get; }
        public Boolean LowReading { get; }

        public static IReadOnlyList<Byte> ToBytes(
            Byte spo2,
            Boolean lowSignalQuality,
            Boolean excessiveMotion,
            Boolean immature,
            Boolean lowReading)
        {
            var buffer = new List<Byte>();

            // Serialize Spo2
            buffer.AddRange(spo2.ToBigEndianBytes(1));

            // Serialize boolean octet LowSignalQuality, ExcessiveMotion, Immature, LowReading
            Byte lowSignalQualityExcessiveMotionImmatureLowReadingOctet = 0x00;
            // Flag layout: bit 0 LowSignalQuality, bit 1 ExcessiveMotion, bit 2 Immature, bit 3
            // LowReading; bits 4–7 stay zero. E.g. lowSignalQuality and immature both true give
            // 0x05.
            if (lowSignalQuality) lowSignalQualityExcessiveMotionImmatureLowReadingOctet |= 1 << 0;
            if (excessiveMotion) lowSignalQualityExcessiveMotionImmatureLowReadingOctet |= 1 << 1;
            if (immature) lowSignalQualityExcessiveMotionImmatureLowReadingOctet |= 1 << 2;
            if (lowReading) lowSignalQualityExcessiveMotionImmatureLowReadingOctet |= 1 << 3;
            buffer.Add(lowSignalQualityExcessiveMotionImmatureLowReadingOctet);

            // Ensure we've populated 2 bytes
            while (buffer.Count < 2)
                buffer.Add(0);

            return buffer;
        }

        /// <summary>
        /// Precondition: the segment holds at least two bytes. Indexes go straight into bytes.Array
        /// at Offset and Offset + 1, so the segment's Count is not consulted. Example: {0x62, 0x05}
        /// gives Spo2 98, LowSignalQuality true, ExcessiveMotion false, Immature true, LowReading
        /// false.
        /// </summary>
        public static (Byte Spo2, Boolean LowSignalQuality, Boolean ExcessiveMotion, Boolean Immature, Boolean LowReading) FromBytes(ArraySegment<Byte> bytes)
        {
            // Parse Spo2
            Byte spo2 = bytes.Array[bytes.Offset];

            // Parse boolean octet LowSignalQuality, ExcessiveMotion, Immature, LowReading
            Byte lowSignalQualityExcessiveMotionImmatureLowReadingOctet = bytes.Array[bytes.Offset + 1];
            // Each flag tests a single bit, so bits 4–7 of the octet are ignored when decoding.
            Boolean lowSignalQuality = (lowSignalQualityExcessiveMotionImmatureLowReadingOctet & (1 << 0)) != 0;
            Boolean excessiveMotion = (lowSignalQualityExcessiveMotionImmatureLowReadingOctet & (1 << 1)) != 0;
            Boolean immature = (lowSignalQualityExcessiveMotionImmatureLowReadingOctet & (1 << 2)) != 0;
            Boolean lowReading = (lowSignalQualityExcessiveMotionImmatureLowReadingOctet & (1 << 3)) != 0;


            return (spo2, lowSignalQuality, excessiveMotion, immature, lowReading);
        }

        public static IMmsOnDemandSpO2ModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Only whole frames count: e.g. 5 bytes give an array of 2 frames and the last byte is
            // ignored; an empty segment gives an empty array.
            var arrayLength = bytes.Count / 2;

            var result = new MmsOnDemandSpO2ModalityV1Frame[arrayLength];
            var resultIndex = 0;

            for (var i = 0; i < bytes.Count; i += 2)
            {
                // Stops before a trailing partial frame so no two-byte slice extends past the
                // segment.
                if (bytes.Count - i < 2)
                    break;

                // Each frame gets its own slice over the same underlying array, starting at
                // bytes.Offset + i.
                result[resultIndex++] = new MmsOnDemandSpO2ModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 2));
            }

            return result;
        }

        //
        // Summary:
        //     Determines whether the specified System.Object is equal to the current System.Object.
        //
        // Parameters:
        //   obj:
        //     The object to compare with the current object.
        //
        // Returns:
        //     true if the specified object is equal to the current object; otherwise, false.
        public override Boolean Equals(Object obj)
        {
            if (ReferenceEquals(this, obj)) return true;

            if (!(obj is MmsOnDemandSpO2ModalityV1Frame other)) return false;

            // Equality is by decoded field values, so two frames parsed from different buffers
            // with the same content are equal.
            return Spo2.Equals(other.Spo2) && LowSignalQuality.Equals(other.LowSignalQuality) && ExcessiveMotion.Equals(other.ExcessiveMotion) && Immature.Equals(other.Immature) && LowReading.Equals(other.LowReading);
        }

        //
        // Summary:
        //     Serves as the default hash function.
        //
        // Returns:
        //     A hash code for the current object.
        public override Int32 GetHashCode()
        {
            unchecked
            {
                var hashCode = 0;
                // Each field hash is multiplied by 397 and XORed in; the same five fields feed
                // Equals, so equal frames hash equal.
                hashCode = hashCode ^ Spo2.GetHashCode() * 397;
                hashCode = hashCode ^ LowSignalQuality.GetHashCode() * 397;
                hashCode = hashCode ^ ExcessiveMotion.GetHashCode() * 397;
                hashCode = hashCode ^ Immature.GetHashCode() * 397;
                hashCode = hashCode ^ LowReading.GetHashCode() * 397;
                return hashCode;
            }
        }


        public override String ToString()
        {
            var sb = new System.Text.StringBuilder("MmsOnDemandSpO2ModalityV1Frame(");

            sb.Append($"Spo2: {Spo2}");
            sb.Append($", LowSignalQuality: {LowSignalQuality}");
            sb.Append($", ExcessiveMotion: {ExcessiveMotion}");
            sb.Append($", Immature: {Immature}");
            sb.Append($", LowReading: {LowReading}");
            sb.Append(")");
            return sb.ToString();
        }

		/// <summary>
		/// Returns the original two-byte slice rather than a re-encoding through ToBytes.
		/// </summary>
		public IReadOnlyList<Byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
