/*
 * Caps each target's first output spectrum at a maximum level, taking the lower value at each
 * frequency. The maximum is first interpolated onto the grid of the first input entry's output
 * spectrum and reused for every entry. So all inputs must share that grid. An empty input is
 * returned as is.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    public class LimitGainToMaximumLevelApplier : ILimitGainToMaximumLevelApplier
    {
        public IReadOnlyDictionary<int, FittingSpectrum> ApplyGainLimit(IReadOnlyDictionary<int, FittingSpectrum> input, Spectrum maximumTargetLevel)
        {
            input.ThrowIfNull(nameof(input));
            maximumTargetLevel.ThrowIfNull(nameof(maximumTargetLevel));

            if (!input.Any())
            {
                return input;
            }

            Dictionary<int, FittingSpectrum> limitedGainTargets = new Dictionary<int, FittingSpectrum>();
            // The limit is adapted once, using the first entry's grid, so every output spectrum in
            // the input must have the same definition for SelectMinValues to line up.
            var maximumHearingAidOutput = maximumTargetLevel.AdaptWithInterpolation(input.Values.First().GetOutputSpectrum(0).Definition);

            foreach (KeyValuePair<int, FittingSpectrum> stablePair in input)
            {
                var outputSpectrum = stablePair.Value.GetOutputSpectrum(0);
                // If the limit is 100 and the target 104 at one frequency, the result there is
                // 100; a target of 90 stays 90.
                var limitedGain = Spectrum.SelectMinValues(maximumHearingAidOutput, outputSpectrum);
                limitedGainTargets.Add(stablePair.Key, new FittingSpectrum(stablePair.Value, limitedGain));
            }

            return limitedGainTargets;
        }
    }
}
