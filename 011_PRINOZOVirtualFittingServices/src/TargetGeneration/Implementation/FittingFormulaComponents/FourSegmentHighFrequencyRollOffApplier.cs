/*
 * Flattens or lowers the high-frequency end of each fitting spectrum with a straight line measured
 * per 1000 Hz above a start frequency. The fitting formula selects both the slope and the start
 * frequency. Each spectrum is first resampled so that the start frequency is one of its points.
 * Every point at or above the start then takes the value at the start plus the slope times the
 * distance in kHz. The result is resampled back to the spectrum's original frequencies and
 * optionally recorded in the per-category target calculations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    public class FourSegmentHighFrequencyRollOffApplier : IFourSegmentHighFrequencyRollOffApplier
    {
        private readonly ICategorizedLogger _categorizedLogger;

        public FourSegmentHighFrequencyRollOffApplier(Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull("logger").BindCategory(this);
        }

        /// <summary>
        /// Returns a new dictionary with the same keys as input; the input spectra are left as they
        /// were. presetIndex must be non-negative.
        /// </summary>
        public IReadOnlyDictionary<int, FittingSpectrum> CreatesHighFrequencyRollOffAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, FittingFormulaName fittingFormulaName, int presetIndex, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            input.ThrowIfNull(nameof(input));
            presetIndex.ThrowIfNegative(nameof(presetIndex));
            fittingFormulaName.ThrowIfNull("fittingFormulaName");
            // offset is the change per 1000 Hz above roundOffStart. For example, with Nalr (-4.5,
            // start 5000), the point at 8000 Hz ends up 3 × -4.5 = -13.5 below the value at 5000
            // Hz.
            var offset = 0.0;
            var roundOffStart = 0;
            if (fittingFormulaName == FittingFormulaName.Nalr
                || fittingFormulaName == FittingFormulaName.NalNonlinear
                || fittingFormulaName == FittingFormulaName.Estat)
            {
                offset = -4.5;
                roundOffStart = 5000;
            }
            else if (fittingFormulaName == FittingFormulaName.Wfa)
            {
                offset = -10.5;
                roundOffStart = 6000;
            }
            else if (fittingFormulaName == FittingFormulaName.Dslio5Rule
                     || fittingFormulaName == FittingFormulaName.NalNl2
                     || fittingFormulaName == FittingFormulaName.NalNl3)
            {
                offset = -10.5;
                roundOffStart = 8000;
            }
            else if (fittingFormulaName == FittingFormulaName.Genesis)
            {
                offset = -1.0;
                roundOffStart = 5000;
            }
            else
            {
                // Any formula not listed above throws, so the method fails before any spectrum is
                // processed.
                throw new NotSupportedException($"Fitting formula {(string)fittingFormulaName} is not supported in high frequency roll off");
            }

            var output = new Dictionary<int, FittingSpectrum>();
            foreach (var fittingSpectrumKVP in input)
            {
                var fittingSpectrum = fittingSpectrumKVP.Value;
                var spectrum = fittingSpectrum.GetOutputSpectrum(fittingSpectrum.Bandwidth);
                // Copied into a list so the start frequency can be added without touching the
                // original definition, which is kept in spectrumDefinition for resampling back.
                var frequencies = spectrum.Definition.Frequencies.ToList();
                var spectrumDefinition = spectrum.Definition;
                // Expand frequency list to include the roll off start frequency
                if (!frequencies.Contains(roundOffStart))
                {
                    frequencies.Add(roundOffStart);
                    // Re-sorted so the inserted frequency sits in ascending position, matching the
                    // order of the original definition.
                    frequencies = frequencies.OrderBy(f => f).ToList();
                    // If the start frequency lies beyond the last frequency of the spectrum,
                    // horizontal extension gives it the value of the last point.
                    spectrum = spectrum.AdaptWithInterpolation(new SpectrumDefinition(frequencies), InterpolationAlgorithm.PiecewiseCubicHermiteInterpolation, ExtrapolationMethod.HorizontalExtension);
                }
                var computedResult = new Dictionary<int, double>();
                foreach (var frequency in frequencies)
                {
                    if (frequency >= roundOffStart)
                    {
                        var octaveSplit = (frequency - roundOffStart) / 1000.0;
                        // spectrum[roundOffStart] is always available here, because the start
                        // frequency was inserted above when it was missing. At the start itself,
                        // octaveSplit is 0, so that point keeps its value.
                        computedResult.Add(frequency, spectrum[roundOffStart] + (octaveSplit * offset));
                    }
                    else
                    {
                        computedResult.Add(frequency, spectrum[frequency]);
                    }
                }

                // Keys and Values of the same Dictionary enumerate in matching order, so each
                // value lines up with its frequency. Resampling back to spectrumDefinition drops
                // any inserted start frequency.
                var roundOffAppliedSpectrum = new Spectrum(computedResult.Values, new SpectrumDefinition(computedResult.Keys)).AdaptWithInterpolation(spectrumDefinition, InterpolationAlgorithm.PiecewiseCubicHermiteInterpolation, ExtrapolationMethod.HorizontalExtension);
                _categorizedLogger.Debug($"High frequency roll off applied {fittingSpectrumKVP.Key}", roundOffAppliedSpectrum);
                var processedFittingSpectrum = new FittingSpectrum(fittingSpectrum, roundOffAppliedSpectrum);
                if (targetCalculations != null)
                {
                    // When targetCalculations is given, it must hold an entry for every
                    // InputLevelCategory present; a missing key makes the indexer throw.
                    targetCalculations[processedFittingSpectrum.InputLevelCategory].SetResult(roundOffAppliedSpectrum, "High frequency roll off applied");
                }
                output.Add(fittingSpectrumKVP.Key, processedFittingSpectrum);
            }

            return output;
        }
    }
}
