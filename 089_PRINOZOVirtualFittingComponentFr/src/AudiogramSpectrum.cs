/*
 * Holds a frequency-sorted set of audiogram points and converts it into generic spectra for
 * averaging, interpolation and sound-pressure-level calculations. The constructor sorts the
 * points, builds a matching spectrum definition, and rejects empty input and frequencies outside
 * the static Audiogram11 definition. ToInterpolatedSpectrum interpolates the output of ToSpectrum
 * linearly onto that definition, with flat extension past both ends, and both the three-point SPL
 * average and the filling of missing points build on it. Points marked no-response or masked
 * no-response are left out of pure-tone averages and out of ToSpectrumExcludingNoResponsePoints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
	public class AudiogramSpectrum : SpectrumBase<AudiogramPoint>, IEquatable<AudiogramSpectrum>
	{
		/// <summary>
		/// Gives the allowed frequencies for every point and the target grid for
		/// ToInterpolatedSpectrum and the missing-point filler.
		/// </summary>
		public static readonly SpectrumDefinition SpectrumDefinition = SpectrumDefinition.Audiogram11;

		public AudiogramSpectrum(IEnumerable<AudiogramPoint> points)
			: base(
				points.OrderBy(x => x.Frequency).ToArray(),
				new SpectrumDefinition(points.Select(p => p.Frequency).OrderBy(f => f).AsArray()))
		{
			// This check runs after the base constructor has taken the sorted points, so empty
			// input fails here with ArgumentException. An unsupported frequency fails in the loop
			// below with InvalidOperationException.
			if (Points.Count == 0)
				throw new ArgumentException("No audiogram points");

			foreach (var audiogramPoint in Points)
			{
				if (!SpectrumDefinition.Frequencies.Contains(audiogramPoint.Frequency))
					throw new InvalidOperationException("Frequency: " + audiogramPoint.Frequency + " is not supported as an audiogram point");
			}
		}

		public double GetThreePointAverageSoundPressureLevel()
		{
			// Interpolating first lets the average work when 500, 1000 or 2000 Hz was not
			// measured. Each interpolated hearing level is then shifted to insert-earphone SPL
			// before the three values are averaged.
			var currentSpectrumCalculation = ToInterpolatedSpectrum();
			return (from frequency in new[] { 500, 1000, 2000 }
				select HearingLossToSoundPressureLevelConverter.FromHearingLossToSoundPressureLevelForInsertEarphones(frequency,
					currentSpectrumCalculation[frequency] //hearing loss
				)).Average();
		}

		public static Spectrum HearingLossToSoundPressureLevelForInsertEarphones => HearingLossToSoundPressureLevelConverter.HearingLossToSoundPressureLevelForInsertEarphones;

		public double GetThreePointPureToneAverage() => GetPureToneAverage(3);

		public double GetFourPointPureToneAverage() => GetPureToneAverage(4);

		public override AudiogramPoint this[int frequency]
		{
			get
			{
				// Only an exact frequency match is found; there is no interpolation. A clone is
				// returned, so changing it leaves the stored point untouched.
				var audiogramPoint = Points.FirstOrDefault(x => x.Frequency == frequency);
				if (audiogramPoint is null)
					throw new ArgumentException("Frequency " + frequency + " not found in audiogram spectrum");

				return audiogramPoint.Clone();
			}
		}

		public IReadOnlyList<AudiogramPoint> Points => ValuesList;
		public IEnumerable<int> Frequencies => Points.Select(p => p.Frequency);

		public Spectrum ToSpectrum()
		{
			// ToDictionary throws on a repeated frequency, and no-response points keep their
			// recorded level here.
			var dict = Points.ToDictionary(pd => pd.Frequency, pd => (double)pd.Value);

			return new Spectrum(dict.Values, new SpectrumDefinition(dict.Keys));
		}

		public Spectrum ToSpectrumExcludingNoResponsePoints()
		{
			var dict = new Dictionary<int, double>();
			foreach (var point in Points)
			{
				if (point.AudiogramPointType != AudiogramPointType.NoResponse && 
					point.AudiogramPointType != AudiogramPointType.MaskedNoResponse)
					dict.Add(point.Frequency, point.Value);
			}
			// Returns null rather than an empty spectrum when every point is no-response or masked
			// no-response.
			if (dict.Any())
				return new Spectrum(dict.Values, new SpectrumDefinition(dict.Keys));
			else
				return null;
		}

		public Spectrum ToInterpolatedSpectrum() =>
			ToSpectrum().AdaptWithInterpolation(SpectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);

		public Spectrum ToInterpolatedSplSpectrum(SpectrumDefinition outputDefinition)
		{
			// Each point is converted to SPL at its own measured frequency, and only then is the
			// SPL curve interpolated onto outputDefinition.
			var dict = Points.ToDictionary(audiogramPoint => audiogramPoint.Frequency, audiogramPoint =>
				HearingLossToSoundPressureLevelConverter.FromHearingLossToSoundPressureLevelForInsertEarphones(audiogramPoint.Frequency, audiogramPoint.Value));

			return new Spectrum(dict.Values, new SpectrumDefinition(dict.Keys)).AdaptWithInterpolation(outputDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
		}

		private double GetPureToneAverage(int numberOfPoints)
		{
			return this.GetPureToneAverage(numberOfPoints, point => point.Value, IsValidForPuretoneAverage);
		}

		private static bool IsValidForPuretoneAverage(AudiogramPoint audiogramPoint)
		{
			if (audiogramPoint.AudiogramPointType == AudiogramPointType.NoResponse || audiogramPoint.AudiogramPointType == AudiogramPointType.MaskedNoResponse)
				return false;

			return true;
		}

		public bool Equals(AudiogramSpectrum other)
		{
			if (other is null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			if (other.Points.Count != Points.Count)
				return false;

			for (var index = 0; index < Points.Count; index++)
			{
				// Points are compared pairwise by index; the constructor sorts both lists by
				// frequency, so this compares points at matching positions in frequency order.
				if (other.Points[index] != Points[index])
					return false;
			}
			return true;
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			if (obj.GetType() != GetType())
				return false;

			return Equals((AudiogramSpectrum)obj);
		}

		/// <summary>
		/// Summing makes the hash independent of order, and equal spectra hold equal points, so the
		/// hash agrees with Equals.
		/// </summary>
		public override int GetHashCode() => Points.Aggregate(0, (hash, audiogramPoint) => unchecked(hash + audiogramPoint.GetHashCode()));

		public static bool operator ==(AudiogramSpectrum left, AudiogramSpectrum right) => Equals(left, right);

		public static bool operator !=(AudiogramSpectrum left, AudiogramSpectrum right) => !Equals(left, right);

		public override string ToString()
		{
			var audiogramPointsString = new System.Text.StringBuilder();
			foreach (var audiogramPoint in Points)
				audiogramPointsString.Append(audiogramPoint).Append(", ");
			if (audiogramPointsString.Length >= 2)
				audiogramPointsString.Remove(audiogramPointsString.Length - 2, 2); // Remove last ", "
			return audiogramPointsString.ToString();
		}
		/// <summary>
		/// Adds an estimated point at each audiogram frequency the spectrum lacks, read off the
		/// interpolated spectrum, so that the acoustic option rules can read any of them.
		/// </summary>
		public static AudiogramSpectrum FillPotentiallyMissingAudiogramDataForAcousticOptions(AudiogramSpectrum audiogramSpectrum)
		{
			var interpolatedSpectrum = audiogramSpectrum.ToInterpolatedSpectrum();
			var points = audiogramSpectrum.Points.ToList();
			// Interpolated levels are rounded to an integer, and the point constructor then snaps
			// them to a multiple of 5. For example, 37.5 rounds to 38 because Math.Round defaults
			// to banker's rounding, and 38 is stored as 40.
			points.AddRange(SpectrumDefinition.Frequencies.Except(audiogramSpectrum.Frequencies)
				.Select(frequency => new AudiogramPoint(frequency, (int)Math.Round(interpolatedSpectrum[frequency]), AudiogramPointType.Estimated)));
			return new AudiogramSpectrum(points);
		}

		public bool OnlyContainsEstimatedPoints()
		{
			// Guards the empty case, where All would otherwise return true.
			if (Count == 0)
				return false;

			return Values.All(p => p.AudiogramPointType == AudiogramPointType.Estimated);
		}
	}
}
