using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.ComponentFramework.Utils
{
	/// <summary>
	/// Extension helpers that check, compare, estimate and convert audiogram thresholds before they
	/// are passed to a fitting formula.
	/// </summary>
	public static class AudiogramSpectrumExtensions
	{
		private static readonly int[] _requiredFrequencies = { 500, 1000, 2000, 4000 };

		public static bool HasValuesAt500HzAnd1KHzAnd2KHzAnd4KHz(this AudiogramSpectrum audiogramSpectrum)
		{
			return audiogramSpectrum.HasThresholdsAtFrequencies(_requiredFrequencies);
		}

		public static bool HasThresholdsAtFrequencies(this AudiogramSpectrum audiogramSpectrum, params int[] frequencies)
		{
			foreach (int frequency in frequencies)
			{
				if (!audiogramSpectrum.Frequencies.Contains(frequency))
				{
					return false;
				}
			}

			return true;
		}

		public static bool IsWithinToleranceOfAudiogramSpectrum(
			this AudiogramSpectrum audiogramSpectrum,
			AudiogramSpectrum otherAudiogramSpectrum,
			double toleranceInDb,
			int lowerLimitFrequency = 0,
			int upperLimitFrequency = 16000)
		{
			if (otherAudiogramSpectrum == null)
			{
				return false;
			}

			// Both spectra are interpolated onto the union of their frequencies, so points present
			// in only one of them are still compared.
			SpectrumDefinition spectrumDefinition = new SpectrumDefinition(audiogramSpectrum.Definition.FrequencySet.Union(otherAudiogramSpectrum.Definition.FrequencySet));
			Spectrum thisSpectrum = audiogramSpectrum.ToSpectrumExcludingNoResponsePoints().AdaptWithInterpolation(spectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
			Spectrum otherSpectrum = otherAudiogramSpectrum.ToSpectrumExcludingNoResponsePoints().AdaptWithInterpolation(spectrumDefinition, InterpolationAlgorithm.Linear, ExtrapolationMethod.HorizontalExtension);
			// Only frequencies within the inclusive limits are checked; a difference of the
			// tolerance plus 0.1 dB or more fails.
			foreach (int frequency in spectrumDefinition.Frequencies.Where(f => f >= lowerLimitFrequency && f <= upperLimitFrequency))
			{
				// Add a small tolerance to account for rounding issues during audiogram conversions.
				if (Math.Abs(thisSpectrum[frequency] - otherSpectrum[frequency]).ApproximatelyGreaterThanOrEqualTo(toleranceInDb + 0.1))
				{
					return false;
				}
			}

			return true;
		}

		public static AudiogramSpectrum WithEstimatedPointsRemoved(this AudiogramSpectrum audiogramSpectrum)
		{
			// Returns null, not an empty spectrum, when the input is null or holds only estimated
			// points.
			IEnumerable<AudiogramPoint> withoutEstimatedPoints = audiogramSpectrum?.Points.Where(x => x.AudiogramPointType != AudiogramPointType.Estimated);
			if (withoutEstimatedPoints == null || !withoutEstimatedPoints.Any())
			{
				return null;
			}

			return new AudiogramSpectrum(withoutEstimatedPoints);
		}

		public static AudiogramSpectrum WithMissingPointsEstimated(this AudiogramSpectrum audiogramSpectrum, FittingFormulaName fittingFormula)
		{
			return WithMissingPointsEstimated(audiogramSpectrum, fittingFormula == FittingFormulaName.Dslio5Rule);
		}

		/// <summary>
		/// Returns the input instance unchanged when nothing is missing; otherwise returns a new
		/// spectrum with the added points marked Estimated, so WithEstimatedPointsRemoved can strip
		/// them again.
		/// </summary>
		public static AudiogramSpectrum WithMissingPointsEstimated(this AudiogramSpectrum audiogramSpectrum, bool isDslV5FittingFormula)
		{
			List<AudiogramPoint> points = audiogramSpectrum?.Points.ToList() ?? new List<AudiogramPoint>();
			IReadOnlyList<int> missingThresholdFrequencies = GetMissingThresholdFrequencies(points, isDslV5FittingFormula).AsReadOnlyList();
			if (!missingThresholdFrequencies.Any())
			{
				return audiogramSpectrum;
			}

			// Interpolation uses only the measured points captured here, so one estimated point
			// never feeds into the next estimate.
			IEnumerable<int> frequencies = points.Select(a => a.Frequency).ToArray();
			IEnumerable<double> levels = points.Select(a => (double)a.Value).ToArray();
			// With no points at all there is nothing to interpolate from, so every missing
			// frequency gets the fixed level of 40 dB.
			bool useDefaultLevel = !points.Any();
			foreach (int frequency in missingThresholdFrequencies)
			{
				double unroundedEstimatedThreshold;
				if (useDefaultLevel)
				{
					unroundedEstimatedThreshold = 40;
				}
				else
				{
					unroundedEstimatedThreshold = new Spectrum(levels, SpectrumDefinition.Create(frequencies))
						.InterpolateForFrequency(frequency).Level;
					// Rounds to the nearest multiple of 5, for example an interpolated 37.4 dB
					// becomes 35 and 38 dB becomes 40. Math.Round uses banker's rounding, so an
					// exact 2.5 ratio such as 12.5 dB gives 10, not 15.
					unroundedEstimatedThreshold = Math.Round(unroundedEstimatedThreshold / 5) * 5;
				}

				// Symphony estimates are rounded to the nearest multiple of 5.
				points.Add(new AudiogramPoint(frequency, (int)unroundedEstimatedThreshold, AudiogramPointType.Estimated));
			}

			return new AudiogramSpectrum(points);
		}

		/// <summary>
		/// For DSL v5 at least two thresholds between 250 and 6000 Hz are required; for other
		/// formulas all of 500, 1000, 2000 and 4000 Hz are required. An empty result means the
		/// audiogram is complete for that formula.
		/// </summary>
		private static IEnumerable<int> GetMissingThresholdFrequencies(
			IEnumerable<AudiogramPoint> audiogramPoints,
			bool isDslV5FittingFormula)
		{
			IEnumerable<int> existingFrequencies = audiogramPoints.Select(a => a.Frequency).ToArray();
			IList<int> missingThresholdFrequencies = new List<int>();
			if (isDslV5FittingFormula)
			{
				AudiogramPoint[] thresholdsWithin250To6000HzInAudiogramPoints =
					audiogramPoints.Where(a => a.Frequency >= 250 && a.Frequency <= 6000)
						.ToArray();
				if (!audiogramPoints.Any() || !thresholdsWithin250To6000HzInAudiogramPoints.Any())
				{
					// There are no measurements between 250 and 6000 Hz, so will need to estimate two points.
					// For DSL 5.0, a minimum of two frequencies is necessary for successful formula calculation.
					missingThresholdFrequencies.Add(500);
					missingThresholdFrequencies.Add(2000);
				}
				else if (thresholdsWithin250To6000HzInAudiogramPoints.Length == 1)
				{
					// Only have one threshold between 250 and 6000 Hz, will need to estimate at least one other frequency.
					int givenThresholdFrequency = thresholdsWithin250To6000HzInAudiogramPoints.First().Frequency;
					// Adds the next standard frequency above the single measured one, or the one
					// below when the measured point is at 6000 Hz, because no higher frequency is
					// within the 250 to 6000 Hz range.
					missingThresholdFrequencies.Add(givenThresholdFrequency == 6000
						? AudiogramSpectrum.SpectrumDefinition.Frequencies.Last(f => f < givenThresholdFrequency)
						: AudiogramSpectrum.SpectrumDefinition.Frequencies.First(f => f > givenThresholdFrequency));
				}
			}
			else
			{
				missingThresholdFrequencies = _requiredFrequencies.Except(existingFrequencies).ToArray();
			}

			return missingThresholdFrequencies;
		}

		/// <summary>
		/// Determines whether the audiogram spectrum is a valid input to the fitting formula or not.
		/// Note that this usually just means we can estimate points to fill in the missing frequencies.
		/// </summary>
		/// <param name="audiogramSpectrum">The audiogram thresholds.</param>
		/// <param name="fittingFormula">The fitting formula to be used in subsequent processing.</param>
		/// <returns>True if the audiogram spectrum is a valid input to the fitting formula; otherwise, false.</returns>
		public static bool IsValid(this AudiogramSpectrum audiogramSpectrum, FittingFormulaName fittingFormula)
		{
			// Throws when the spectrum is null, unlike WithMissingPointsEstimated, which treats
			// null as empty.
			return !GetMissingThresholdFrequencies(audiogramSpectrum.Points,
				fittingFormula == FittingFormulaName.Dslio5Rule).Any();
		}

		public static AudiogramSpectrum ToAudiogramSpectrum(this Spectrum spectrum)
		{
			// Levels are rounded to whole dB by Convert.ToInt32, which uses banker's rounding, so
			// 42.5 becomes 42.
			return new AudiogramSpectrum(spectrum.Select(v => new AudiogramPoint(v.Key, Convert.ToInt32(v.Value, CultureInfo.InvariantCulture))));
		}
	}
}
