/*
 * Copies directionality settings from a source hearing aid. Two feature-wide adjustments are
 * always copied, and the ear-to-ear flag is copied only when this aid is wirelessly paired. Then
 * each mapped preset takes five per-preset settings, and its DNN directionality is reset to the
 * default position along the way. The fitting-configuration dependency is read only to test
 * pairing.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class DirectionalitySwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IDirectionalityFeature _directionalityFeature;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        public override IReadOnlyList<System.Type> NeedsToRunAfter => new[]
        {
            typeof(AdvancedEnvironmentClassificationSwapFitSubService)
        };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IDirectionalityFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            _directionalityFeature.DirectionalSwitching.SwapFromAdjustment(sourceFeature.DirectionalSwitching);

            _directionalityFeature.DirectionalTimeConstant.SwapFromAdjustment(sourceFeature.DirectionalTimeConstant);

            // When the aid is not paired, the destination keeps its own ear-to-ear setting instead
            // of taking the source's.
            if (_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired())
            {
                _directionalityFeature.IsDirectionalityEarToEarEnabled.SwapFromAdjustment(sourceFeature.IsDirectionalityEarToEarEnabled);
            }

            ForEachSupportedPreset(_directionalityFeature, (IDirectionalityFeaturePreset destPreset, int sourceIndex) =>
            {
                var fromPreset = sourceFeature.FeaturePresets[sourceIndex];
                destPreset.DirectionalityMode.SwapFromAdjustment(fromPreset.DirectionalityMode);

                destPreset.IsDirectionalityPlusEnabled.SwapFromAdjustment(fromPreset.IsDirectionalityPlusEnabled);

                destPreset.IsImmersionDirectionalityEnabled.SwapFromAdjustment(fromPreset.IsImmersionDirectionalityEnabled);

                destPreset.LowFrequencyRollOffMode.SwapFromAdjustment(fromPreset.LowFrequencyRollOffMode);

                // The reset runs after the four mode and flag swaps and before spatial awareness
                // is swapped, so that last setting is applied to the already reset preset.
                destPreset.ResetDnnDirectionalityToDefaultPosition();

                // Reads the same source preset as fromPreset, looked up again through the index.
                destPreset.IsDnnBasedSpatialAwarenessEnabled.SwapFromAdjustment(sourceFeature.FeaturePresets[sourceIndex].IsDnnBasedSpatialAwarenessEnabled);
            }, isDuringReceiverChange, presetMap);
        }
    }
}
