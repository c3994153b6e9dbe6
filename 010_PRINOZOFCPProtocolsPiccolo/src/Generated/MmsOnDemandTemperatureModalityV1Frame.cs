/*
 * Decodes and encodes one 7-byte temperature frame: three signed fixed-point temperatures of two
 * bytes each at offsets 0, 2 and 4, followed by a flag octet at offset 6. ArrayFromBytes slices a
 * frame area into 7-byte blocks and builds one frame per block. This is how
 * MmsOnDemandTemperatureModalityV1.FromBytes fills its Frame list. Each constructor decodes
 * through FromBytes, keeps its slice for GetBytes and range-checks the temperatures. ToBytes
 * writes the same layout, and Equals compares the decoded values.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Extensions.System;

#pragma warning disable 1591

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    internal class MmsOnDemandTemperatureModalityV1Frame: IMmsOnDemandTemperatureModalityV1Frame
    {
		/// <summary>
		/// The 7-byte slice this frame was built from, returned unchanged by GetBytes.
		/// </summary>
		private readonly ArraySegment<byte> _rawBytes;

        public MmsOnDemandTemperatureModalityV1Frame(ArraySegment<byte> rawBytes)
        {
            // Decoding happens before the range checks, so the checks see the converted Double
            // temperatures rather than raw bytes.
            var parsedResult = FromBytes(rawBytes);

            _rawBytes = rawBytes;

            InnerTemperature = parsedResult.InnerTemperature;
            Frame1OuterTemperature = parsedResult.Frame1OuterTemperature;
            Frame1CoreTemperature = parsedResult.Frame1CoreTemperature;
            OutOfRange = parsedResult.OutOfRange;
            InnerTemperatureInvalid = parsedResult.InnerTemperatureInvalid;
            OuterTemperatureInvalid = parsedResult.OuterTemperatureInvalid;

            // All three temperatures share the range −256 to 255.9921875, which is 256 minus
            // 1/128. This is the same range passed to the fixed-point conversions in both
            // directions.
            InnerTemperature.ThrowIfOutOfBounds(nameof(InnerTemperature), -256, 255.9921875);
            Frame1OuterTemperature.ThrowIfOutOfBounds(nameof(Frame1OuterTemperature), -256, 255.9921875);
            Frame1CoreTemperature.ThrowIfOutOfBounds(nameof(Frame1CoreTemperature), -256, 255.9921875);
        }

        public Double InnerTemperature { get; }
        public Double Frame1OuterTemperature { get; }
        public Double Frame1CoreTemperature { get; }
        public Boolean OutOfRange { get; }
        public Boolean InnerTemperatureInvalid { get; }
        public Boolean OuterTemperatureInvalid { get; }

        public static IReadOnlyList<Byte> ToBytes(
            Double innerTemperature,
            Double frame1OuterTemperature,
            Double frame1CoreTemperature,
            Boolean outOfRange,
            Boolean innerTemperatureInvalid,
            Boolean outerTemperatureInvalid)
        {
            // Each temperature goes through ToFixedPointBytes with the same range, sign flag and
            // bit counts that FromBytes uses to read it back, keeping the two paired. The decode
            // offsets 0, 2 and 4 show each value takes two bytes.
            var buffer = new List<Byte>();

            // Serialize InnerTemperature
            buffer.AddRange(innerTemperature.ToFixedPointBytes(-256, 255.9921875, true, 8, 7));

            // Serialize Frame1OuterTemperature
            buffer.AddRange(frame1OuterTemperature.ToFixedPointBytes(-256, 255.9921875, true, 8, 7));

            // Serialize Frame1CoreTemperature
            buffer.AddRange(frame1CoreTemperature.ToFixedPointBytes(-256, 255.9921875, true, 8, 7));

            // Serialize boolean octet OutOfRange, InnerTemperatureInvalid, OuterTemperatureInvalid
            Byte outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet = 0x00;
            // Flag layout: bit 0 OutOfRange, bit 1 InnerTemperatureInvalid, bit 2
            // OuterTemperatureInvalid; bits 3–7 stay zero. E.g. both invalid flags set give 0x06.
            if (outOfRange) outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet |= 1 << 0;
            if (innerTemperatureInvalid) outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet |= 1 << 1;
            if (outerTemperatureInvalid) outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet |= 1 << 2;
            buffer.Add(outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet);

            // Ensure we've populated 7 bytes
            while (buffer.Count < 7)
                buffer.Add(0);

            return buffer;
        }

        /// <summary>
        /// Precondition: at least 7 bytes. The temperature offsets are relative to the segment, and
        /// the flag octet is read straight from bytes.Array at Offset + 6.
        /// </summary>
        public static (
            Double InnerTemperature,
            Double Frame1OuterTemperature,
            Double Frame1CoreTemperature,
            Boolean OutOfRange,
            Boolean InnerTemperatureInvalid,
            Boolean OuterTemperatureInvalid
        ) FromBytes(ArraySegment<Byte> bytes)
        {
            // Parse InnerTemperature
            Double innerTemperature = bytes.GetDoubleFromFixedPointBytes(0, -256, 255.9921875, true, 8, 7);

            // Parse Frame1OuterTemperature
            Double frame1OuterTemperature = bytes.GetDoubleFromFixedPointBytes(2, -256, 255.9921875, true, 8, 7);

            // Parse Frame1CoreTemperature
            Double frame1CoreTemperature = bytes.GetDoubleFromFixedPointBytes(4, -256, 255.9921875, true, 8, 7);

            // Parse boolean octet OutOfRange, InnerTemperatureInvalid, OuterTemperatureInvalid
            Byte outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet = bytes.Array[bytes.Offset + 6];
            // Example: octet 0x06 decodes to OutOfRange false, InnerTemperatureInvalid true and
            // OuterTemperatureInvalid true; bits 3–7 are ignored.
            Boolean outOfRange = (outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet & (1 << 0)) != 0;
            Boolean innerTemperatureInvalid = (outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet & (1 << 1)) != 0;
            Boolean outerTemperatureInvalid = (outOfRangeInnerTemperatureInvalidOuterTemperatureInvalidOctet & (1 << 2)) != 0;


            return (innerTemperature, frame1OuterTemperature, frame1CoreTemperature, outOfRange, innerTemperatureInvalid, outerTemperatureInvalid);
        }

        public static IMmsOnDemandTemperatureModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
        {
            // Only whole frames count: a 20-byte area gives 2 frames and its last 6 bytes are
            // ignored, and fewer than 7 bytes give an empty array.
            var arrayLength = bytes.Count / 7;

            var result = new MmsOnDemandTemperatureModalityV1Frame[arrayLength];
            var resultIndex = 0;

            for (var i = 0; i < bytes.Count; i += 7)
            {
                // Stops before a trailing partial block so no slice runs past the segment.
                if (bytes.Count - i < 7)
                    break;

                // Each slice shares the caller's array and starts i bytes into the segment.
                result[resultIndex++] = new MmsOnDemandTemperatureModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset + i, 7));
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

            if (!(obj is MmsOnDemandTemperatureModalityV1Frame other)) return false;

            // Temperatures are compared with Double.Equals, with no tolerance, so values that
            // differ by one fixed-point step are unequal.
            return InnerTemperature.Equals(other.InnerTemperature) && Frame1OuterTemperature.Equals(other.Frame1OuterTemperature) && Frame1CoreTemperature.Equals(other.Frame1CoreTemperature) && OutOfRange.Equals(other.OutOfRange) && InnerTemperatureInvalid.Equals(other.InnerTemperatureInvalid) && OuterTemperatureInvalid.Equals(other.OuterTemperatureInvalid);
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
                // Each field hash is multiplied by 397 and XORed in. The same six fields feed
                // Equals, so equal frames hash equal.
                hashCode = hashCode ^ InnerTemperature.GetHashCode() * 397;
                hashCode = hashCode ^ Frame1OuterTemperature.GetHashCode() * 397;
                hashCode = hashCode ^ Frame1CoreTemperature.GetHashCode() * 397;
                hashCode = hashCode ^ OutOfRange.GetHashCode() * 397;
                hashCode = hashCode ^ InnerTemperatureInvalid.GetHashCode() * 397;
                hashCode = hashCode ^ OuterTemperatureInvalid.GetHashCode() * 397;
                return hashCode;
            }
        }


        public override String ToString()
        {
            var sb = new System.Text.StringBuilder("MmsOnDemandTemperatureModalityV1Frame(");

            sb.Append($"InnerTemperature: {InnerTemperature}");
            sb.Append($", Frame1OuterTemperature: {Frame1OuterTemperature}");
            sb.Append($", Frame1CoreTemperature: {Frame1CoreTemperature}");
            sb.Append($", OutOfRange: {OutOfRange}");
            sb.Append($", InnerTemperatureInvalid: {InnerTemperatureInvalid}");
            sb.Append($", OuterTemperatureInvalid: {OuterTemperatureInvalid}");
            sb.Append(")");
            return sb.ToString();
        }

		/// <summary>
		/// Hands back the stored slice, not a re-encoding through ToBytes.
		/// </summary>
		public IReadOnlyList<Byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
