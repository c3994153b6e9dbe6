/*
 * Extensions for fitting targets. One extracts the Max-level target resampled onto the DSL v5
 * frequency grid. Another returns a copy of a target in which loud speech input is converted to
 * high vocal effort by adding a spectral filter. A shared filter is built once from 18
 * third-octave values and interpolated onto the 100 Hz broadband grid with an Akima spline. Values
 * outside the defined range are extended flat.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.VirtualFitting.ComponentFramework.Data
{
    public static class TargetExtensions
    {
        /// <summary>
        /// The raw values are given at third-octave frequencies from 160 Hz to 8000 Hz. Adapting
        /// them once here lets later calls only re-interpolate onto each target's own frequencies.
        /// </summary>
        private static readonly Spectrum _highVocalEffortSpeechInputFilter = new Spectrum
        (
            new[]
            {
                -9.63, -9.23, -5.71, -2.71, -3.8, -1.93, 0.98, 3.24, 4.64, 5.02, 5.04, 4.56, 5.29, 4.15, 3.57, 0.53,
                -1.23, -2.25
            },
            new SpectrumDefinition(new[] { 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 })
        )
        .AdaptWithInterpolation(SpectrumDefinition.Broadband100, InterpolationAlgorithm.AkimaSpline, ExtrapolationMethod.HorizontalExtension);

        /// <summary>
        /// Returns null rather than throwing when the target has no Max entry or that entry is
        /// null.
        /// </summary>
        public static Spectrum GetMaxTargetAdjustedForDSLv5(this ITarget target)
        {
            if (!target.ContainsKey(InputLevelCategory.Max) || target[InputLevelCategory.Max] == null)
            {
                return null;
            }

            return target[InputLevelCategory.Max].GetOutputSpectrum(Bandwidth.ThirdOctave)
                .AdaptWithInterpolation(SpectrumDefinition.MaxTargetDslv5, InterpolationAlgorithm.AkimaSpline, ExtrapolationMethod.HorizontalExtension);
        }

        /// <summary>
        /// Only the Loud entry with speech input and non-high vocal effort is rewritten; every
        /// other entry is copied unchanged. The rewritten entry is marked VocalEffort.High, so
        /// running this on its own result leaves that entry untouched and the filter is not added
        /// twice. The override is called once for the matching entry, and a null return falls back
        /// to the built-in filter.
        /// </summary>
        public static ITarget GetTargetWithHighVocalEffortForLoudInput(this ITarget target, Func<Spectrum> getHighVocalEffortFilterOverride = null)
        {
            var targetWithHighVocalEffortForLoudInput = new Target(target);
            foreach (InputLevelCategory key in target.Keys)
            {
                FittingSpectrum fittingSpectrum = target[key];
                if (key == InputLevelCategory.Loud &&
                    fittingSpectrum.InputStimulusType == InputStimulusType.Speech &&
                    fittingSpectrum.InputStimulusVocalEffort != VocalEffort.High)
                {
                    Spectrum spectrum = getHighVocalEffortFilterOverride?.Invoke() ?? _highVocalEffortSpeechInputFilter;
                    // The filter is resampled onto the input spectrum's own frequencies so the two
                    // spectra can be added point by point.
                    Spectrum highVocalEffortInputSpectrum = fittingSpectrum.InputSpectrum + spectrum.AdaptWithInterpolation(fittingSpectrum.InputSpectrum.Definition, InterpolationAlgorithm.AkimaSpline, ExtrapolationMethod.HorizontalExtension);
                    Spectrum outputSpectrum = fittingSpectrum.GetOutputSpectrum(Bandwidth.ThirdOctave);
                    // The output is shifted by the same filter only when levels are in dB SPL. For
                    // other units, only the input spectrum changes.
                    if (fittingSpectrum.LevelUnit == LevelUnit.dBSPL)
                    {
                        outputSpectrum += spectrum.AdaptWithInterpolation(outputSpectrum.Definition, InterpolationAlgorithm.AkimaSpline, ExtrapolationMethod.HorizontalExtension);
                    }
                    var highVocalEffortFittingSpectrum = new FittingSpectrum(outputSpectrum, Bandwidth.ThirdOctave, highVocalEffortInputSpectrum, fittingSpectrum.InputLevel, fittingSpectrum.CouplerMode, fittingSpectrum.InputStimulusType, fittingSpectrum.LevelUnit, VocalEffort.High);
                    targetWithHighVocalEffortForLoudInput.Add(key, highVocalEffortFittingSpectrum);
                }
                else
                {
                    targetWithHighVocalEffortForLoudInput.Add(key, fittingSpectrum);
                }
            }
            return targetWithHighVocalEffortForLoudInput;
        }

        /// <summary>
        /// A new 21-point definition is built on every access. It mixes third-octave frequencies
        /// with 750, 1500, 3000 and 6000 Hz.
        /// </summary>
        public static SpectrumDefinition DslFullSpectrumDefinition =>
            new SpectrumDefinition(new[] { 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000, 5000, 6000, 6300, 8000 });
    }
}
