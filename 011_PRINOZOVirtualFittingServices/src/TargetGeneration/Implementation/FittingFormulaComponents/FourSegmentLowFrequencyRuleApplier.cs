/*
 * Caps the lowest band of each fitting spectrum at the value of the next band, working in 2cc
 * gain. Each spectrum is converted to 2cc gain, its first value is lowered to the second if it is
 * larger, and the spectrum is converted back to the acoustic view. Whether the environment counts
 * as non-acoustic comes from environmentOverride if one is given, otherwise from the feature
 * preset at presetIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    public class FourSegmentLowFrequencyRuleApplier : ILowFrequencyRuleApplier
    {
        /// <summary>
        /// Not set by the constructor; marked with NeedsDependency and used for both the 2cc-gain
        /// and the acoustic-view conversions.
        /// </summary>
        [NeedsDependency]
        private readonly IAcousticViewConversionService _acousticViewConversionService;

        /// <summary>
        /// Also marked NeedsDependency and not set by the constructor; it is read only when no
        /// environmentOverride is passed.
        /// </summary>
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;

        private readonly ICategorizedLogger _categorizedLogger;

        public FourSegmentLowFrequencyRuleApplier(Logger logger)
        {
            _categorizedLogger = logger.ThrowIfNull("logger").BindCategory(this);
        }

        public IReadOnlyDictionary<int, FittingSpectrum> CreateLowFrequencyRuleAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, FittingFormulaName fittingFormulaName, int presetIndex, IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            input.ThrowIfNull(nameof(input));

            // Empty input returns the same instance straight away, before any environment or
            // preset lookup, so presetIndex is not checked in that case.
            if (!input.Any())
            {
                return input;
            }

            var isNonAcousticEnvironment = environmentOverride?.IsNonAcousticEnvironment ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position.IsNonAcousticEnvironment;
            var output = new Dictionary<int, FittingSpectrum>();
            foreach (var fittingSpectrumKVP in input)
            {
                var spectrum = fittingSpectrumKVP.Value;
                // Only a null targetCalculations is tolerated; a non-null dictionary without this
                // spectrum's category throws on the indexer.
                var twoCCGain = _acousticViewConversionService.ConvertToTwoCCGain(spectrum, fittingFormulaName, isNonAcousticEnvironment, targetCalculations?[spectrum.InputLevelCategory]);
                var twoCCGainExact = twoCCGain.GetOutputSpectrum(twoCCGain.Bandwidth);
                var twoCcGainExactCollection = twoCCGainExact.ValuesList.ToList();
                // Only lowers, never raises. For example, 12 and 8 become 8 and 8, while 5 and 8
                // stay unchanged. The spectrum needs at least two values.
                twoCcGainExactCollection[0] = Math.Min(twoCcGainExactCollection[0], twoCcGainExactCollection[1]);
                var twoCCGainLowFrequencyAppliedSpectrum = new Spectrum(twoCcGainExactCollection, twoCCGainExact.Definition);
                _categorizedLogger.Debug($"Low frequency rule applied {fittingSpectrumKVP.Key}", twoCCGainLowFrequencyAppliedSpectrum);
                var twoCcGain = new FittingSpectrum(twoCCGain, twoCCGainLowFrequencyAppliedSpectrum);
                // The capped 2cc gain is converted back using the original spectrum's coupler mode
                // and level unit, so the output stays in the input's terms.
                var acousticView = _acousticViewConversionService.ConvertToAcousticView(twoCcGain, spectrum.CouplerMode, spectrum.LevelUnit, fittingFormulaName, isNonAcousticEnvironment, targetCalculations?[spectrum.InputLevelCategory]);
                // What is recorded is the capped 2cc-gain spectrum, not the converted acoustic
                // view; the second ?. skips categories whose entry is null.
                targetCalculations?[spectrum.InputLevelCategory]?.SetResult(twoCCGainLowFrequencyAppliedSpectrum, "Low frequency rule applied");
                output.Add(fittingSpectrumKVP.Key, acousticView);
            }
            return output;
        }
    }
}
