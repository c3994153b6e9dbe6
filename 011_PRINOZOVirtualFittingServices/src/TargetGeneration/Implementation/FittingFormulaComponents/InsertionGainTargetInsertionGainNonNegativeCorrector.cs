/*
 * Clamps every negative value in each spectrum's first output spectrum up to zero, then returns
 * the results under the same keys as the input. The result spectra are also stored in the matching
 * per-category calculations, when that collection is given. An empty input, or an instance built
 * with the skip flag, is returned unchanged. In that case nothing is logged or stored.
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
    /// Keys of the input and output dictionaries are carried through unchanged, so callers can look
    /// up results with the same level keys they passed in.
    /// </summary>
    public class InsertionGainTargetInsertionGainNonNegativeCorrector : IInsertionGainNonNegativeCorrector
    {
        private readonly ICategorizedLogger _categorizedLogger;
        private readonly bool _skipRuleApplication;

        /// <summary>
        /// When skipRuleApplication is true, every call hands back its input unchanged, so the
        /// corrector does nothing.
        /// </summary>
        public InsertionGainTargetInsertionGainNonNegativeCorrector(Logger logger, bool skipRuleApplication = false)
        {
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(this);
            _skipRuleApplication = skipRuleApplication;
        }


        public IReadOnlyDictionary<int, FittingSpectrum> CreateInsertionGainNonNegativeTarget(IReadOnlyDictionary<int, FittingSpectrum> input, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations)
        {
            input.ThrowIfNull(nameof(input));

            // The input instance itself is returned, not a copy, and targetCalculations is not
            // touched on this path.
            if (!input.Any() || _skipRuleApplication)
            { 
                return input;
            }

            Dictionary<int, FittingSpectrum> nonNegativeGainTargets = new Dictionary<int, FittingSpectrum>();

            foreach (KeyValuePair<int, FittingSpectrum> stablePair in input)
            {
                FittingSpectrum inputSpectrum = stablePair.Value;
                Spectrum originalInsertionGainTarget = inputSpectrum.GetOutputSpectrum(0);
                // Each level is clamped separately, so [-3, 2, 5] becomes [0, 2, 5], and the
                // spectrum definition is reused so the frequency grid stays the same.
                Spectrum nonNegativeInsertionGainTarget = new Spectrum(originalInsertionGainTarget.ValuesList.Select(v => Math.Max(0, v)).ToList(), originalInsertionGainTarget.Definition);

                _categorizedLogger.Debug("Insertion gain non negative applied " + stablePair.Key, nonNegativeInsertionGainTarget);

                // The new FittingSpectrum is built from the input spectrum and the clamped target,
                // so only the target values change.
                var fittingSpectrum = new FittingSpectrum(inputSpectrum, nonNegativeInsertionGainTarget);

                if (targetCalculations != null)
                { 
                    // Every FittingSpectrum's InputLevelCategory must have an entry in
                    // targetCalculations, because the indexer is used directly.
                    targetCalculations[fittingSpectrum.InputLevelCategory].SetResult(nonNegativeInsertionGainTarget, "Insertion gain non negative applied");
                }

                nonNegativeGainTargets.Add(stablePair.Key, fittingSpectrum);
            }

            return nonNegativeGainTargets;
        }
    }
}
