/*
 * Reacts to a change of the telecoil and microphone attenuation level. It first re-runs the shared
 * can-be-enabled rule. Then, outside deserialization and only in a non-acoustic environment
 * without microphone, it either restores feedback cancellation from the star normal preset when
 * the level leaves MicrophoneOff, or forces the mode Off and disabled when the level becomes
 * MicrophoneOff. The environment is read from the environments feature at the feedback
 * cancellation preset's own index, so that index must also be valid in the environments feature's
 * preset list.
 */
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    /// <summary>
    /// When the microphone is turned off it is no longer possible to use feedback cancellation, so in that case the
    /// feedback canceller is switched off and disabled. When it is turned on again, the feedback canceller is reset to
    /// the settings of the normal preset.
    /// </summary>
    public class FeedbackCancellationDependsOnMicrophoneAttenuationLevelRule
    {
        private IEnvironmentsFeature _environmentsFeature;
        private IFeedbackCancellationFeature _feedbackCancellationFeature;
        private IFeedbackCancellationFeaturePreset _feedbackCancellationFeaturePreset;
        private IFeedbackCancellationModeCanBeEnabledRule _feedbackCancellationModeCanBeEnabledRule;

        public FeedbackCancellationDependsOnMicrophoneAttenuationLevelRule(IEnvironmentsFeature environmentsFeature, IFeedbackCancellationFeature feedbackCancellationFeature, IFeedbackCancellationFeaturePreset feedbackCancellationFeaturePreset, IFeedbackCancellationModeCanBeEnabledRule feedbackCancellationModeCanBeEnabledRule)
        {
            _environmentsFeature = environmentsFeature.ThrowIfNull(nameof(environmentsFeature));
            _feedbackCancellationFeature = feedbackCancellationFeature.ThrowIfNull(nameof(feedbackCancellationFeature));
            _feedbackCancellationFeaturePreset = feedbackCancellationFeaturePreset.ThrowIfNull(nameof(feedbackCancellationFeaturePreset));
            _feedbackCancellationModeCanBeEnabledRule = feedbackCancellationModeCanBeEnabledRule.ThrowIfNull(nameof(feedbackCancellationModeCanBeEnabledRule));
        }

        public void Apply(PositionChangedEventArgs<Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel> args)
        {
            // Runs before the deserializing check, so the mode's Enabled state follows the new
            // level even while loading; only the position changes below are skipped then, which
            // keeps the loaded values.
            _feedbackCancellationModeCanBeEnabledRule.Apply();

            if (args.IsDeserializing)
            {
                return;
            }

            var presetIndex = _feedbackCancellationFeaturePreset.PresetIndex;
            var environmentName = _environmentsFeature.FeaturePresets[presetIndex].Environment.Position;

            // In any other environment a mute or unmute leaves the mode and sensitivity untouched.
            if (!environmentName.IsNonAcousticEnvironmentWithNoMicrophone)
            {
                return;
            }

            var audioInputLevel = args;

            // Unmuting is tested first, so a change away from MicrophoneOff is handled here
            // whatever the new level is; a change between two levels that are both not
            // MicrophoneOff matches neither branch and does nothing.
            if (audioInputLevel.OldPosition == Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff) // unmuting
            {
                var starNormalPresetIndex = _environmentsFeature.GetStarNormalPresetIndex();
                var starNormalPreset = _feedbackCancellationFeature.FeaturePresets[starNormalPresetIndex];

                // Sensitivity is optional on either preset, so it is copied only when both presets
                // have one.
                if (_feedbackCancellationFeaturePreset.FeedbackCancellationSensitivity != null && starNormalPreset.FeedbackCancellationSensitivity != null)
                {
                    // Enabled is copied before the position; the position is then written with
                    // SetPositionEvenIfDisabled, so the write happens whatever the Enabled state
                    // is.
                    _feedbackCancellationFeaturePreset.FeedbackCancellationSensitivity.Enabled = starNormalPreset.FeedbackCancellationSensitivity.Enabled;
                }

                // The mode's Enabled flag is not copied here; the can-be-enabled rule called at
                // the top has already set it.
                _feedbackCancellationFeaturePreset.FeedbackCancellationMode.SetPositionEvenIfDisabled(starNormalPreset.FeedbackCancellationMode.Position);

                if (_feedbackCancellationFeaturePreset.FeedbackCancellationSensitivity != null && starNormalPreset.FeedbackCancellationSensitivity != null)
                {
                    _feedbackCancellationFeaturePreset.FeedbackCancellationSensitivity.SetPositionEvenIfDisabled(starNormalPreset.FeedbackCancellationSensitivity.Position);
                }
            }
            else if (audioInputLevel.NewPosition == Features.AudioInput.TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff) // Muting
            {
                // Off is written with the even-if-disabled setter before the mode is disabled on
                // the next line.
                _feedbackCancellationFeaturePreset.FeedbackCancellationMode.SetPositionEvenIfDisabled(FeedbackCancellationMode.Off);
                _feedbackCancellationFeaturePreset.FeedbackCancellationMode.Enabled = false;
            }
        }
    }
}
