/*
 * Shapes the music fitting formula's per-level targets at high frequencies. Only the Music formula
 * is accepted; any other formula throws NotSupportedException. The soft and moderate targets each
 * get a linear 4.9 dB per kHz roll-off above 6 kHz. The loud target is not rolled off itself: it
 * is combined with the rolled-off moderate target, or the soft one if there is no moderate,
 * through Spectrum.SelectMinValues. When a calculation map is passed, the rolled-off soft and
 * moderate spectra are recorded in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    ///     Apply roll off on the target above 6kHz for the music fitting formula
    /// </summary>
    public class FourSegmentMusicHighFrequencyRollOffApplier : IFourSegmentHighFrequencyRollOffApplier
    {
        /// <summary>
        /// Bound to this class's category and used only for the debug trace of each rolled-off
        /// spectrum.
        /// </summary>
        private readonly ICategorizedLogger _categorizedLogger;
        public FourSegmentMusicHighFrequencyRollOffApplier(
            Logger logger
            )
        {
            logger.ThrowIfNull(nameof(logger));

            _categorizedLogger = logger.BindCategory(this);
        }

        public IReadOnlyDictionary<int, FittingSpectrum> CreatesHighFrequencyRollOffAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, FittingFormulaName fittingFormulaName, int presetIndex,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            input.ThrowIfNull(nameof(input));
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            fittingFormulaName.ThrowIfNull(nameof(fittingFormulaName));

            if (fittingFormulaName != FittingFormulaName.Music)
            {
                throw new NotSupportedException($"Fitting formula {fittingFormulaName} is not supported for music high frequency roll off");
            }

            // Only the first spectrum of each of the three categories is used, and the results are
            // keyed by each spectrum's own InputLevel.
            var inputLevel50Target = input.Values.FirstOrDefault(r => r.InputLevelCategory == InputLevelCategory.Soft);
            var inputLevel65Target = input.Values.FirstOrDefault(r => r.InputLevelCategory == InputLevelCategory.Moderate);
            var inputLevel80Target = input.Values.FirstOrDefault(r => r.InputLevelCategory == InputLevelCategory.Loud);

            var results =new Dictionary<int, FittingSpectrum>();

            FittingSpectrum inputLevel50Result = null;

            if (inputLevel50Target != null)
            {
                inputLevel50Result = ApplyHighFrequencyRollOffToTarget(inputLevel50Target, targetCalculations);
                results.Add(inputLevel50Target.InputLevel, inputLevel50Result);
            }

            FittingSpectrum inputLevel65Result = null;
            if (inputLevel65Target != null)
            {
                inputLevel65Result = ApplyHighFrequencyRollOffToTarget(inputLevel65Target, targetCalculations);
                results.Add(inputLevel65Target.InputLevel, inputLevel65Result);
            }

            if (inputLevel80Target != null)
            {
                // The moderate result is preferred and the soft result is the fallback. If neither
                // exists, the loud entry is left out of the results entirely.
                var secondTarget = inputLevel65Result ?? inputLevel50Result;
                if (secondTarget != null)
                {
                    //Select min of inputlevel65/inputlevel50 with inputLevel80
                    var inputLevel80Spectrum = inputLevel80Target.GetOutputSpectrum();
                    var lowTarget = secondTarget.GetOutputSpectrum();
                    var minCompare = Spectrum.SelectMinValues(inputLevel80Spectrum, lowTarget);
                    // The loud result keeps the loud target's metadata, and unlike the other two
                    // levels it is not written to targetCalculations.
                    var fittingSpectrum = new FittingSpectrum(inputLevel80Target, minCompare);
                    results.Add(inputLevel80Target.InputLevel, fittingSpectrum);
                }
            }

            return results;
        }

        /// <summary>
        /// Everything below 6 kHz is kept as it is, and each point at or above 6 kHz is replaced by
        /// the 6 kHz value minus 4.9 dB per kHz of distance. The result comes back on the
        /// spectrum's original frequency grid.
        /// </summary>
        private FittingSpectrum ApplyHighFrequencyRollOffToTarget(FittingSpectrum fittingSpectrum, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            var data = fittingSpectrum.GetOutputSpectrum();
            var frequencies = data.Definition.Frequencies.ToList();
            var oriDefinition = data.Definition;
            const int highFrequency = 6000;

            // The roll-off is anchored on the value at exactly 6 kHz. If the grid lacks that
            // point, it is inserted, the grid is re-sorted, and the value there is interpolated.
            if (!frequencies.Contains(highFrequency))
            {
                frequencies.Add(highFrequency);
                frequencies = frequencies.OrderBy(f => f).ToList();
                data = data.AdaptWithInterpolation(new SpectrumDefinition(frequencies));
            }

            var fittingTargetFrequencies = new Dictionary<int, double>();
            foreach (var f in frequencies)
            {
                if (f >= highFrequency)
                {
                    // For example, at 8000 Hz the distance is 2.0 kHz, so the new value is
                    // data[6000] minus 9.8 dB. At 6000 Hz itself the value is unchanged.
                    var freqDistance = (f - highFrequency) / (double)1000;
                    // 4.9db/khz roll off
                    const double rollOffFactor = 4.9;
                    fittingTargetFrequencies.Add(f, data[highFrequency] - freqDistance * rollOffFactor);
                }
                else
                {
                    fittingTargetFrequencies.Add(f, data[f]);
                }
            }
            // Interpolating back onto oriDefinition drops the 6 kHz point again if it was inserted
            // above, so the caller gets the grid it passed in.
            var highFrequencyRollOffTarget = new Spectrum(fittingTargetFrequencies.Values, new SpectrumDefinition(fittingTargetFrequencies.Keys))
                //to original definition
                .AdaptWithInterpolation(oriDefinition);
            _categorizedLogger.Debug($"High frequency roll off applied {fittingSpectrum.InputLevel}", highFrequencyRollOffTarget);

            var results = new FittingSpectrum(fittingSpectrum, highFrequencyRollOffTarget);

            // A null map skips recording. Otherwise the category must be a key of the map, because
            // the dictionary indexer throws on a missing key.
            targetCalculations?[results.InputLevelCategory].SetResult(highFrequencyRollOffTarget, "High frequency roll off applied");

            return results;
        }

    }
}
