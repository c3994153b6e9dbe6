/*
 * Decodes and encodes one 2-byte heart-rate frame: byte 0 is the heart rate and byte 1 holds
 * flags, bit 0 low confidence and bit 1 immature. ArrayFromBytes splits a frame area into
 * consecutive 2-byte slices and builds each one through the constructor, which calls FromBytes.
 * Equality and hashing use the three decoded values, not the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using PRINOZO.Common.Extensions.System;
using JetBrains.Annotations;
using static PRINOZO.FCP.Protocols.Piccolo.Generated.PiccoloProtocolExtensions;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
	internal partial class MmsPeriodicHeartRateModalityV1Frame
	{
		public MmsPeriodicHeartRateModalityV1Frame(ArraySegment<byte> rawBytes)
		{
			var values = FromBytes(rawBytes);
			_rawBytes = rawBytes;
			HeartRate = values.HeartRate;
			LowConfidence = values.LowConfidence;
			Immature = values.Immature;
			// The bounds 0..255 span every byte value.
			PiccoloProtocolExtensions.ThrowIfOutOfBounds(HeartRate, "HeartRate", (byte)0, (byte)255);
		}
	}

	// ReSharper disable once PartialTypeWithSinglePart
	internal partial class MmsPeriodicHeartRateModalityV1Frame : IMmsPeriodicHeartRateModalityV1Frame
	{
		private readonly ArraySegment<byte> _rawBytes;

        public byte HeartRate { get; }
        public bool LowConfidence { get; }
        public bool Immature { get; }
	}

	// ReSharper disable once PartialTypeWithSinglePart
	[SuppressMessage("ReSharper", "RedundantEmptyObjectOrCollectionInitializer")]
	internal partial class MmsPeriodicHeartRateModalityV1Frame
	{
		/// <summary>
		/// Example: heartRate 72 with immature set encodes as 0x48 0x02.
		/// </summary>
		public static IReadOnlyList<byte> ToBytes(byte heartRate, bool lowConfidence, bool immature)
		{
			var result = new List<byte>();
			result.AddRange(heartRate.ToBigEndianBytes(1));
			var xb = default(byte);
			if (lowConfidence) xb |= 0x01;
			if (immature) xb |= 0x02;
			result.Add(xb);
            while (result.Count < 2) result.AddRange(new byte[] {0x00});
			return result;
		}

        /// <summary>
        /// Has no length check and reads the two bytes at Offset and Offset+1, so callers must pass
        /// at least two bytes; bits 2..7 of the flag byte are ignored.
        /// </summary>
        public static (byte HeartRate, bool LowConfidence, bool Immature) FromBytes(ArraySegment<byte> bytes)
        {
			byte heartRate = bytes.Array[bytes.Offset];
			var lowConfidence = (bytes.Array[bytes.Offset+1] & 0x01) != 0;
			var immature = (bytes.Array[bytes.Offset+1] & 0x02) != 0;
			var result = (
				heartRate: heartRate,
				lowConfidence: lowConfidence,
				immature: immature
			);
			return result;
        }
		public static IMmsPeriodicHeartRateModalityV1Frame[] ArrayFromBytes(ArraySegment<byte> bytes)
		{
			// The array is sized by integer division, and the break skips a trailing odd byte; 5
			// bytes give 2 frames and drop the last byte.
			var result = new IMmsPeriodicHeartRateModalityV1Frame[bytes.Count/2];
			var i = 0;
			for (var pos=0; pos<bytes.Count; pos+=2)
			{
				if (bytes.Count-pos < 2) break;
				result[i++] = new MmsPeriodicHeartRateModalityV1Frame(new ArraySegment<byte>(bytes.Array, bytes.Offset+pos, 2));
			}
			return result;
		}

        /// <summary>
        /// Compares decoded values only, so two frames whose flag bytes differ only in unused bits
        /// are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
			var other = obj as MmsPeriodicHeartRateModalityV1Frame;
            if (other == null) return false;
			return Equals(HeartRate, other.HeartRate) && Equals(LowConfidence, other.LowConfidence) && Equals(Immature, other.Immature);
		}
		
		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = 0;
				// Each value's hash is multiplied by 397 and XORed in; HeartRate 60 alone
				// contributes 60*397 = 23820.
				hashCode = hashCode ^ HeartRate.GetHashCode()*397;
				hashCode = hashCode ^ LowConfidence.GetHashCode()*397;
				hashCode = hashCode ^ Immature.GetHashCode()*397;
				return hashCode;
			}
		}
	}

	// ReSharper disable once PartialTypeWithSinglePart
	internal partial class MmsPeriodicHeartRateModalityV1Frame
	{
		public override string ToString()
		{
			var builder = new StringBuilder("MmsPeriodicHeartRateModalityV1Frame(");
			builder.Append($"HeartRate: {HeartRate}");
			builder.Append($", LowConfidence: {LowConfidence}");
			builder.Append($", Immature: {Immature}");
			builder.Append(")");
			return builder.ToString();
		}

		/// <summary>
		/// The 2-byte slice given to the constructor, not a re-encoding.
		/// </summary>
		public IReadOnlyList<byte> GetBytes()
		{
			return _rawBytes;
		}
	}
}
