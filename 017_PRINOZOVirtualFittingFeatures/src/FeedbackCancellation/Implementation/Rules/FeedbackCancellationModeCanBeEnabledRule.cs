/*
 * Recomputes whether the feedback cancellation mode of the current preset may be enabled, and
 * turns the mode Off whenever it may not. Several other rules call Apply before they adjust the
 * mode, so it acts as the shared gate for environment, direct audio input, recorded-signal mute,
 * tinnitus microphone mute and CROS. It only ever writes the mode's Enabled flag and, when
 * disabling, its position; it never chooses a mode other than Off.
 */
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.AudioInput;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    /// <summary>
    /// Checks whether to allow the GHS setting to be set to on/off depending on the environment, tinnitus and CROS
    /// </summary>
    public class FeedbackCancellationModeCanBeEnabledRule : IFeedbackCancellationModeCanBeEnabledRule
    {
        private readonly IEnvironmentsFeature _environmentsFeature;
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        private readonly IFeedbackCancellationFeaturePreset _feedbackCancellationFeaturePreset;
        private readonly ICrosFeaturePreset _crosfeaturePreset;
        private readonly ITinnitusFeaturePreset _tinnitusFeaturePreset;
        private readonly IAudioInputFeaturePreset _audioInputFeaturePreset;

        public FeedbackCancellationModeCanBeEnabledRule(
            IFeedbackCancellationFeature feedbackCancellationFeature, 
            IFeedbackCancellationFeaturePreset feedbackCancellationFeaturePreset, 
            IEnvironmentsFeature environmentsFeature, 
            IAudioInputFeaturePreset audioInputFeaturePreset, 
            ITinnitusFeaturePreset tinnitusFeaturePreset, 
            ICrosFeaturePreset crosfeaturePreset)
        {
            _feedbackCancellationFeature = feedbackCancellationFeature.ThrowIfNull(nameof(feedbackCancellationFeature));
            _feedbackCancellationFeaturePreset = feedbackCancellationFeaturePreset.ThrowIfNull(nameof(feedbackCancellationFeaturePreset));
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            // These three presets are not null-checked; Apply treats a missing one as not blocking
            // the mode.
            _audioInputFeaturePreset = audioInputFeaturePreset;
            _tinnitusFeaturePreset = tinnitusFeaturePreset;
            _crosfeaturePreset = crosfeaturePreset;
        }

        public void Apply()
        {
            EnvironmentName environmentName = _environmentsFeature.FeaturePresets[_feedbackCancellationFeaturePreset.PresetIndex].Environment.Position;
            // True when the audio input preset or its attenuation adjustment is missing, or when
            // the position is not MicrophoneOff. So direct audio input on the next line holds only
            // in a telecoil environment whose attenuation is MicrophoneOff.
            bool telecoilMuted = _audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Position != TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
            bool directAudioInputEnabled = environmentName.IsTelecoilEnvironment && !telecoilMuted;
            // Example: a telecoil environment with attenuation MicrophoneOff gives false, as do
            // the DirectAudioInput environment and any disabled environment.
            bool canApplyEnvironmentBasedAdjustments = !environmentName.IsDisabledEnvironment && environmentName != EnvironmentName.DirectAudioInput && !directAudioInputEnabled;

            // Microphone feature present and recorded signal mute
            bool canMuteUnMute = true;

            if (_audioInputFeaturePreset != null && environmentName.IsNonAcousticEnvironmentWithNoMicrophone)
            {
                // Reached only while the recorded signal is not muted; the mode may then be
                // enabled only if the star normal preset's mode is enabled, so unmuting inherits
                // that preset's enablement.
                if (_audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation?.Position != TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff)
                {
                    // Prevents GHS being enabled immediately unmuting the recorded signal - i.e. disable it if the mute is being toggled off
                    // You cannot have the unmuting and enabling of FBC changing at the same time.
                    int starNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
                    IFeedbackCancellationFeaturePreset starNormalPreset = _feedbackCancellationFeature.FeaturePresets[starNormalPresetIndex];
                    canMuteUnMute = starNormalPreset.FeedbackCancellationMode.Enabled;
                }
            }

            // Comparing with true makes a missing tinnitus preset count as not muted.
            var canEnableTinnitus = _tinnitusFeaturePreset?.IsMicrophoneMuted.Position != true;
            // Only the Cros position blocks the mode; any other CrosBiCrosMode, or a missing CROS
            // preset, allows it.
            var canEnableCrosBiCros = _crosfeaturePreset?.CrosBiCrosMode.Position.Equals(CrosBiCrosMode.Cros) != true;
            var newFeedBackCancellationModeState = canApplyEnvironmentBasedAdjustments
                                                    && canMuteUnMute && canEnableTinnitus && canEnableCrosBiCros;

            _feedbackCancellationFeaturePreset.FeedbackCancellationMode.Enabled = newFeedBackCancellationModeState;

            if (!newFeedBackCancellationModeState)
            {
                // The even-if-disabled setter is used because Enabled has just been set to false.
                _feedbackCancellationFeaturePreset.FeedbackCancellationMode.SetPositionEvenIfDisabled(FeedbackCancellationMode.Off);
            }
        }
    }
}
