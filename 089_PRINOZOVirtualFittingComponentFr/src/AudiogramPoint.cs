/*
 * Represents one audiogram measurement: a frequency, a hearing level and a point type, serialized
 * by both Json.NET and YAXLib through their opt-in attributes. The three-argument constructor
 * clamps the level to -10..130 and snaps it to a multiple of 5, and Clone reuses that constructor.
 * The parameterless constructor and the property setters store values unchanged. Equality, hashing
 * and the == operators all compare the same three properties.
 */
using PRINOZO.Common.Extensions.System;
using Newtonsoft.Json;
using System;
using System.Globalization;
using YAXLib.Attributes;
using YAXLib.Enums;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	[YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
	[JsonObject(MemberSerialization = MemberSerialization.OptIn)]
	public class AudiogramPoint : IEquatable<AudiogramPoint>
	{
		/// <summary>
		/// The constructor applies these bounds before rounding, so a level of 140 becomes 130 and
		/// -15 becomes -10.
		/// </summary>
		public const int MaxAudiogramLevelValue = 130;
		public const int MinAudiogramLevelValue = -10;

		/// <summary>
		/// The frequency of the audiogram point. The frequency is chosen from
		/// <see cref="AudiogramSpectrum.SpectrumDefinition"/>.
		/// </summary>
		[JsonProperty]
		[YAXSerializableField]
		public int Frequency { get; set; }

		/// <summary>
		/// The hearing level (not sound pressure level) of the audiogram point.
		/// </summary>
		[JsonProperty]
		[YAXSerializableField]
		public int Value { get; set; }

		[JsonProperty]
		[YAXSerializableField]
		public AudiogramPointType AudiogramPointType { get; set; }

		public AudiogramPoint(int frequency, int value)
			: this(frequency, value, AudiogramPointType.Normal)
		{
		}

		/// <summary>
		/// For deserialization
		/// </summary>
		public AudiogramPoint()
		{
		}

		public AudiogramPoint(int frequency, int value, AudiogramPointType audiogramPointType)
		{
			// Clamping runs before rounding, so the result stays a multiple of 5 inside the range.
			// For example, 13 gives 13/5 = 2.6, which rounds to 3 and is stored as 15, and 7 gives
			// 1.4, which is stored as 5.
			Value = value.LimitByUpperBound(MaxAudiogramLevelValue).LimitByLowerBound(MinAudiogramLevelValue);
			Value = (int)(Math.Round(Value / 5d, MidpointRounding.AwayFromZero) * 5);
			Frequency = frequency;
			AudiogramPointType = audiogramPointType;
		}

		public bool Equals(AudiogramPoint other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			return Frequency == other.Frequency &&
			       Value == other.Value &&
				   AudiogramPointType == other.AudiogramPointType;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// The type comparison is exact, so an instance of a derived type never equals a plain
			// AudiogramPoint.
			if (obj.GetType() != GetType())
				return false;

			return Equals((AudiogramPoint)obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = Frequency;
				hashCode = (hashCode * 397) ^ Value;
				hashCode = (hashCode * 397) ^ (int)AudiogramPointType;
				return hashCode;
			}
		}

		public static bool operator ==(AudiogramPoint left, AudiogramPoint right) => Equals(left, right);

		public static bool operator !=(AudiogramPoint left, AudiogramPoint right) => !Equals(left, right);

		public override string ToString()
		{
			var pointType = "";
			if (AudiogramPointType == AudiogramPointType.NoResponse)
				pointType = " - NR";

			if (AudiogramPointType == AudiogramPointType.Masked)
				pointType = " - M";

			if (AudiogramPointType == AudiogramPointType.MaskedNoResponse)
				pointType = " - MNR";

			// The level comes before the frequency, so a masked 35 dB point at 1000 Hz prints "[35
			// @ 1000 Hz - M]"; point types not checked above get no suffix.
			return string.Format(CultureInfo.InvariantCulture, "[{1} @ {0} Hz{2}]", Frequency, Value, pointType);
		}

		public AudiogramPoint Clone() => new AudiogramPoint(Frequency, Value, AudiogramPointType);
	}
}
