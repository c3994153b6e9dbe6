/*
 * Adds a fixed three-segment non-acoustic target offset, chosen by environment, to the output
 * spectrum of every entry in a level-keyed set of fitting spectra. The offset is interpolated once
 * onto the first entry's spectrum definition and reused for all entries. Each result is a new
 * FittingSpectrum stored under its original key, so the input dictionary is left unchanged. When a
 * calculation map is passed, each offset spectrum is recorded against its input level category.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using JetBrains.Annotations;

namespace PRINOZO.VirtualFitting.Services.TargetGeneration.Implementation.FittingFormulaComponents {
    [UsedImplicitly]
    public class ThreeSegmentTargetOffsetApplier : ITargetOffsetApplier {
        /// <summary>
        /// Neither field is assigned in this class, and both are dereferenced without a check, so
        /// they must be provided before the method is called.
        /// </summary>
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        [NeedsDependency]
        private readonly ITargetOffsetDataProvider _targetOffsetDataProvider;
        
        public IReadOnlyDictionary<int, FittingSpectrum> CreateTargetOffsetAppliedTarget(IReadOnlyDictionary<int, FittingSpectrum> input,
                                                                                          int presetIndex,
                                                                                          IDictionary<InputLevelCategory, ISpectrumCalculation>targetCalculations,
                                                                                          EnvironmentName environmentOverride = null) {
            input.ThrowIfNull(nameof(input));
            if(!input.Any()) {
                return input;
            }
            // Only the first entry's definition is used, so the offset's resolution follows that
            // spectrum for every entry.
            var lastOutputSpectrum = input.First().Value.GetOutputSpectrum();
            var spectrumDefinition = lastOutputSpectrum.Definition;
            // An explicit override replaces the preset's environment position; without one,
            // presetIndex must name an existing preset.
            var environment = environmentOverride ?? _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;
            var staticTargetOffset = _targetOffsetDataProvider.GetThreeSegmentNonAcousticTargetOffset(environment).AdaptWithInterpolation(spectrumDefinition);
            var updated = new Dictionary<int, FittingSpectrum>();
            foreach(var fittingSpectrum in input) {
                var newSpectrum = fittingSpectrum.Value.GetOutputSpectrum() + staticTargetOffset;
                // The new object is built from the original entry plus the shifted output
                // spectrum, and the incoming key is kept instead of re-keying by input level.
                var fittingSpectrumUpdated = new FittingSpectrum(fittingSpectrum.Value, newSpectrum);
                updated.Add(fittingSpectrum.Key, fittingSpectrumUpdated);
                if(targetCalculations != null) {
                    // A category missing from targetCalculations makes this lookup fail partway
                    // through the loop.
                    targetCalculations[fittingSpectrumUpdated.InputLevelCategory].SetResult(newSpectrum, "Target offset Applied");
                }
            }
            return updated;
        }
    }
}
