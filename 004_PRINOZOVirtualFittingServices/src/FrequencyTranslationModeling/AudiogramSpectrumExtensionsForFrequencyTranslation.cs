/*
 * Decides whether an adult audiogram qualifies for frequency translation, returning None,
 * Borderline or Normal. The public extension drops no-response points and resamples the rest onto
 * the Audiogram11 grid by linear interpolation. It rejects the audiogram if the low frequencies
 * are too poor or if no octave step is steep enough. Only then does the private check grade the
 * band from 1000 up to 4000 against the points at and above 4000.
 */
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.FrequencyTranslationModeling
{
    public static class AudiogramSpectrumExtensionsForFrequencyTranslation
    {
        /// <summary>
        /// Highest start frequency for the octave slope check; each key up to this value is looked
        /// up again at twice its value.
        /// </summary>
        private const int _StartOfLastFullOctaveInAudiometricSet = 2000;

        private const int _MaxLowdBThreshold = 55;
        private const int _SlopeCuttoff = 25;
        private const int _LowCutoffFrequency = 1000;
        private const int _HighCutoffFrequency = 4000;

        private const int _NormalFTFrequencyThresholdIndB = 70;
        private const int _BorderlineFTFrequencyThresholdIndB = 55;

        public static FrequencyTranslationAudiogramCandidacy GetFrequencyTranslationAudiogramCandidacy(this AudiogramSpectrum audiogramSpectrum, PatientAgeGroup patientAgeGroup)
        {
            audiogramSpectrum.ThrowIfNull(nameof(audiogramSpectrum));

            // Only the Adult age group is graded; every other group yields None before the
            // spectrum is read.
            if (patientAgeGroup != PatientAgeGroup.Adult)
            {
                return FrequencyTranslationAudiogramCandidacy.None;
            }

            var fullSpectrum = audiogramSpectrum.ToSpectrumExcludingNoResponsePoints();

            if (fullSpectrum == null || fullSpectrum.Count <= 0)
            {
                return FrequencyTranslationAudiogramCandidacy.None;
            }

            var fullOctaveSpectrum = fullSpectrum.AdaptWithInterpolation(SpectrumDefinition.Audiogram11, InterpolationAlgorithm.Linear);
            // Any resampled point below 1000 that is above 55 rules the audiogram out; a point at
            // exactly 55 still passes.
            if (fullOctaveSpectrum
                    .Where(p => p.Key < _LowCutoffFrequency)
                    .Any(p => p.Value > _MaxLowdBThreshold))
            {
                return FrequencyTranslationAudiogramCandidacy.None;
            }

            // At least one octave step must rise by 25 or more, e.g. 40 at 1000 and 70 at 2000
            // gives 30 and passes. The indexer needs the point at twice each key to exist in the
            // resampled spectrum.
            if (!fullOctaveSpectrum
                    .Where(p => p.Key <= _StartOfLastFullOctaveInAudiometricSet)
					.Any(p => fullOctaveSpectrum[p.Key * 2] - p.Value >= _SlopeCuttoff))
            {
                return FrequencyTranslationAudiogramCandidacy.None;
            }

            return GetFrequencyTranslationAudiogramCandidacyByThresholdCheck(fullOctaveSpectrum);
        }

        private static FrequencyTranslationAudiogramCandidacy GetFrequencyTranslationAudiogramCandidacyByThresholdCheck(Spectrum fullSpectrum)
        {
            // The lower band runs from 1000 up to but not including 4000; the higher band starts
            // at 4000.
            var lowerFrequencyThresholds =
                from p in fullSpectrum
                where p.Key >= _LowCutoffFrequency && p.Key < _HighCutoffFrequency
                select p.Value;
            var higherFrequencyThresholds =
                from p in fullSpectrum
                where p.Key >= _HighCutoffFrequency
                select p.Value;

            // Normal needs one lower point and every higher point at 70 or more. For example,
            // lower {50, 72} with higher {75, 80} is Normal, while higher {60, 80} falls through
            // to Borderline. All is true for an empty higher band.
            if (lowerFrequencyThresholds.Any(x => x >= _NormalFTFrequencyThresholdIndB) &&
                higherFrequencyThresholds.All(x => x >= _NormalFTFrequencyThresholdIndB))
            {
                return FrequencyTranslationAudiogramCandidacy.Normal;
            }

            if (lowerFrequencyThresholds.Any(x => x >= _BorderlineFTFrequencyThresholdIndB) &&
                higherFrequencyThresholds.All(x => x >= _BorderlineFTFrequencyThresholdIndB))
            {
                return FrequencyTranslationAudiogramCandidacy.Borderline;
            }

            return FrequencyTranslationAudiogramCandidacy.None;
        }
    }
}
