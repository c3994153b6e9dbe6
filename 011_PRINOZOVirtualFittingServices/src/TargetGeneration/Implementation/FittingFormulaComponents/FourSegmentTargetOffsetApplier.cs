/*
 * Adds one environment-dependent offset to every per-level target. The offset is the four-segment
 * non-acoustic target offset minus the non-acoustic input filter, both interpolated onto the
 * frequency grid of the first input spectrum. When a calculation map is supplied, each shifted
 * spectrum is recorded in it.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents
{
    public class FourSegmentTargetOffsetApplier : ITargetOffsetApplier
    {
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency]
        private readonly ITargetOffsetDataProvider _targetOffsetDataProvider;
        [NeedsDependency]
        private readonly IInputStimulusDataProvider _inputStimulusDataProvider;

        public IReadOnlyDictionary<int, FittingSpectrum> CreateTargetOffsetAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input, int presetIndex,
            IDictionary<InputLevelCategory, ISpectrumCalculation> targetCalculations, EnvironmentName environmentOverride = null)
        {
            input.ThrowIfNull(nameof(input));

            // An empty input is returned as the same instance, before any environment or preset
            // lookup.
            if (!input.Any())
            {
                return input;
            }

            // The grid is taken from the first entry only, and the offset is built on that grid.
            var definition = input.First().Value.GetOutputSpectrum().Definition;

            // An explicit override wins. Otherwise the environment position of the preset at
            // presetIndex is used, and that index is not checked here.
            var environment = environmentOverride ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            var targetOffset = _targetOffsetDataProvider.GetFourSegmentNonAcousticTargetOffset(environment).AdaptWithInterpolation(definition);
            var inputStimulus = _inputStimulusDataProvider.GetNonAcousticInputFilter(environment).AdaptWithInterpolation(definition);

            // The offset is computed once and the same correction is added to every input level.
            var offset = targetOffset - inputStimulus;
            
            var results = new Dictionary<int, FittingSpectrum>();
            foreach (var fittingSpectrum in input)
            {
                // Keys and spectrum metadata are carried over unchanged; only the output values
                // are shifted.
                var data = fittingSpectrum.Value.GetOutputSpectrum() + offset;
                var fitting = new FittingSpectrum(fittingSpectrum.Value, data);
                results.Add(fittingSpectrum.Key, fitting);
                // A null map skips recording. Otherwise each spectrum's category must be a key of
                // the map.
                targetCalculations?[fitting.InputLevelCategory].SetResult(data, "Target offset Applied");
            }

            return results;

        }
    }
}
