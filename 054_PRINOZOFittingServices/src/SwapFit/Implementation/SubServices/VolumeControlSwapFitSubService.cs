/*
 * Copies volume control settings from a source virtual hearing aid during a swap fit, and is
 * declared to run after the user controls sub-service. A missing source feature leaves everything
 * untouched. Otherwise seven device-wide adjustments are copied ignoring their enabled state, and
 * each preset's gain is then copied through ForEachSupportedPreset.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class VolumeControlSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        #region implicit dependencies

        [NeedsDependency]
        private readonly IVolumeControlFeature _volumeControlFeature;

        #endregion

        public override IReadOnlyList<Type> NeedsToRunAfter => new[] { typeof(UserControlsSwapFitSubService) };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IVolumeControlFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            _volumeControlFeature.ReserveGain.SwapFromAdjustmentIgnoringEnabled(sourceFeature.ReserveGain);
            _volumeControlFeature.Gain.SwapFromAdjustmentIgnoringEnabled(sourceFeature.Gain);
            _volumeControlFeature.StepSize.SwapFromAdjustmentIgnoringEnabled(sourceFeature.StepSize);
            _volumeControlFeature.FunctionsLikeDigitalRotary.SwapFromAdjustmentIgnoringEnabled(sourceFeature.FunctionsLikeDigitalRotary);
            _volumeControlFeature.AttenuationLimit.SwapFromAdjustmentIgnoringEnabled(sourceFeature.AttenuationLimit);
            _volumeControlFeature.IsResetVolumeOnPresetChangeEnabled.SwapFromAdjustmentIgnoringEnabled(sourceFeature.IsResetVolumeOnPresetChangeEnabled);
            _volumeControlFeature.DigitalVolumeControlRange.SwapFromAdjustmentIgnoringEnabled(sourceFeature.DigitalVolumeControlRange);

            // The callback reads the source preset by the index it receives, so presetMap is
            // expected to yield indices within sourceFeature.FeaturePresets. The preset gain uses
            // SwapFromAdjustment rather than the IgnoringEnabled variant used for the device-wide
            // values.
            ForEachSupportedPreset(_volumeControlFeature, ((destPreset, sourceIndex) =>
            {
                var sourcePreset = sourceFeature.FeaturePresets[sourceIndex];
                destPreset.Gain.SwapFromAdjustment(sourcePreset.Gain);
            }), isDuringReceiverChange, presetMap);
        }
    }
}
