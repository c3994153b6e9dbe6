/*
 * Copies audio-input settings from a source hearing aid's feature onto this aid's feature. Two
 * feature-wide adjustments are copied first. Then each preset chosen by ForEachSupportedPreset
 * takes its microphone attenuation from the source preset that the preset map points to. Nothing
 * is copied when the source aid has no audio-input component.
 */
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices
{
    public class AudioInputSwapFitSubService : FeatureWithPresetsSwapFitSubServiceBase
    {
        [NeedsDependency]
        private readonly IAudioInputFeature _audioInputFeature;

        /// <summary>
        /// Both listed sub-services are ordered ahead of this one, and a new array is built on
        /// every read.
        /// </summary>
        public override IReadOnlyList<System.Type> NeedsToRunAfter => new[]
        {
            typeof(FittingConfigurationSwapFitSubService),
            typeof(UserControlsSwapFitSubService)
        };

        public override void CopySettingsFrom(IVirtualHearingAid sourceVirtualHearingAid, IReadOnlyList<PresetMapping> presetMap, bool isDuringReceiverChange)
        {
            var sourceFeature = sourceVirtualHearingAid.GetComponent<IAudioInputFeature>();
            if (sourceFeature == null)
            {
                return;
            }

            _audioInputFeature.GMRActiveE2E.SwapFromAdjustment(sourceFeature.GMRActiveE2E);

            _audioInputFeature.TelephoneReleaseTime.SwapFromAdjustment(sourceFeature.TelephoneReleaseTime);

            ForEachSupportedPreset(_audioInputFeature, (IAudioInputFeaturePreset destPreset, int sourceIndex) =>
            {
                // sourceIndex selects the source preset, so a destination preset and its source
                // preset need not share an index.
                var fromPreset = sourceFeature.FeaturePresets[sourceIndex];
                destPreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.SwapFromAdjustment(fromPreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation);
            }, isDuringReceiverChange, presetMap);
        }
    }
}
