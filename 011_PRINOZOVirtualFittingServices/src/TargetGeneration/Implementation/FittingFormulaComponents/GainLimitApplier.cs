using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    /// <summary>
    /// Caps each 2cc gain target, frequency by frequency, at the highest 2cc gain that stays out
    /// of output compression for the same input level.
    /// </summary>
    public class GainLimitApplier : IGainLimitApplier
    {
        private readonly ICategorizedLogger _categorizedLogger;

        public GainLimitApplier(IMaximum2ccGainWithoutEnteringOclCalculator maximum2ccGainWithoutEnteringOclCalculator, Logger logger)
        {
            Maximum2ccGainWithoutEnteringOclCalculator = maximum2ccGainWithoutEnteringOclCalculator.ThrowIfNull(nameof(maximum2ccGainWithoutEnteringOclCalculator));
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
        }

        public IMaximum2ccGainWithoutEnteringOclCalculator Maximum2ccGainWithoutEnteringOclCalculator { get; }

        /// <summary>
        /// An empty input is returned as it is. Otherwise the maximum gains are calculated once for
        /// the preset, and each target is limited by the maximum gain under its own input level
        /// key (50, 65 or 80), resampled onto the target's frequencies.
        /// </summary>
        public IReadOnlyDictionary<int, FittingSpectrum> ApplyGainLimit(IReadOnlyDictionary<int, FittingSpectrum> input, FittingFormulaName fittingFormulaName, int presetIndex,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            input.ThrowIfNull(nameof(input));

            if (!input.Any())
            {
                return input;
            }

            var maximumGains = Maximum2ccGainWithoutEnteringOclCalculator.CalculateMaximum2CCGainWithoutEnteringOcl(presetIndex, environmentOverride);
            var limitedGainTargets = new Dictionary<int, FittingSpectrum>();

            foreach (var stablePair in input)
            {
                var outputSpectrum = stablePair.Value.GetOutputSpectrum(stablePair.Value.Bandwidth);
                var maximumGain = maximumGains[stablePair.Key].AdaptWithInterpolation(outputSpectrum.Definition);
                var limitedGain = Spectrum.SelectMinValues(maximumGain, outputSpectrum);

                _categorizedLogger.Debug("Gain limit applied " + stablePair.Key, limitedGain);

                var fittingSpectrum = new FittingSpectrum(stablePair.Value, limitedGain);

                if (targetCalculations != null)
                {
                    targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(limitedGain, "Gain limit applied");
                }

                limitedGainTargets.Add(stablePair.Key, fittingSpectrum);
            }

            return limitedGainTargets;
        }
    }
}
