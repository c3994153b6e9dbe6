/*
 * Copies frequency-translation gain, bandwidth and on/off state from each mapped source preset
 * into the destination presets. Around the copy, the destination's on/off adjustment is forced
 * enabled and on, so the gain and bandwidth swaps run with translation active. Its Enabled flag is
 * restored afterwards. Nothing happens if the source lacks the feature.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class FrequencyTranslationSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IFrequencyTranslationFeature _frequencyTranslationFeature;

        public override IReadOnlyList<System.Type> NeedsToRunAfter => new[]
        {
            typeof(FittingConfigurationSwapFitSubService)
        };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IFrequencyTranslationFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            ForEachSupportedPreset(_frequencyTranslationFeature, (IFrequencyTranslationFeaturePreset destPreset, int sourceIndex) =>
                                                                 {
                                                                     var fromPreset = sourceFeature.FeaturePresets[sourceIndex];

                                                                     // Only the Enabled flag is saved; Position is not
                                                                     // restored later and ends up as the swap below
                                                                     // leaves it.
                                                                     var previousState = destPreset.IsFrequencyTranslationEnabled.Enabled;
                                                                     destPreset.IsFrequencyTranslationEnabled.Enabled = true;
                                                                     destPreset.IsFrequencyTranslationEnabled.Position = true;

                                                                     destPreset.FrequencyTranslationGain.SwapFromAdjustment(fromPreset.FrequencyTranslationGain);
                                                                     destPreset.FrequencyTranslationBandwidth.SwapFromAdjustment(fromPreset.FrequencyTranslationBandwidth);
                                                                     // The on/off adjustment is swapped last, so the
                                                                     // forced true position set above is replaced by the
                                                                     // source's value.
                                                                     destPreset.IsFrequencyTranslationEnabled.SwapFromAdjustment(fromPreset.IsFrequencyTranslationEnabled);

                                                                     // Puts Enabled back to its earlier state. For
                                                                     // example, a preset that was disabled returns to
                                                                     // disabled while keeping the source's position.
                                                                     destPreset.IsFrequencyTranslationEnabled.Enabled = previousState;
                                                                 }, isDuringReceiverChange, presetMap);
        }
    }
}
