/*
 * Resets the feedback cancellation mode when called with an environment: to a default supplied by
 * a delegate, or to Off when the environment cannot take acoustic adjustments. It first runs the
 * shared can-be-enabled rule so that the mode's Enabled flag is current. Outside deserialization
 * it then writes the default only if that flag is set and the environment allows it.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;
using System;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    public class FeedbackCancellationModeResetToDefaultRule
    {
        private readonly Func<FeedbackCancellationMode> _getDefaultFeedbackCancellerMode;
        private readonly IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
        private readonly IFeedbackCancellationModeCanBeEnabledRule _feedbackCancellationModeCanBeEnabledRule;

        public FeedbackCancellationModeResetToDefaultRule(Func<FeedbackCancellationMode> getDefaultFeedbackCancellerMode, IFeedbackCancellationModeCanBeEnabledRule feedbackCancellationModeCanBeEnabledRule, IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> ear2EarCoilAndPhoneStreamingMicrophoneAttenuation)
        {
            _feedbackCancellationModeCanBeEnabledRule = feedbackCancellationModeCanBeEnabledRule.ThrowIfNull(nameof(feedbackCancellationModeCanBeEnabledRule));
            _getDefaultFeedbackCancellerMode = getDefaultFeedbackCancellerMode.ThrowIfNull(nameof(getDefaultFeedbackCancellerMode));
            // Optional; when it is null, a non-acoustic environment without microphone counts as
            // having no microphone input.
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation = ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
        }

        public void SetFeedbackCancellationMode(IReadOnlyAdjustment<EnvironmentName> environmentAdjustment, IAdjustment<FeedbackCancellationMode> feedbackCancellationModeAdjustment, bool isDeserializing)
        {
            _feedbackCancellationModeCanBeEnabledRule.Apply();

            if (!isDeserializing)
            {
                EnvironmentName environmentName = environmentAdjustment.Position;

                // Example: a non-acoustic environment without microphone whose attenuation is
                // MicrophoneOff, or that has no attenuation adjustment, gives true; the same
                // environment with any other level gives false.
                bool noMicrophoneInput = environmentName.IsNonAcousticEnvironmentWithNoMicrophone
                && (_ear2EarCoilAndPhoneStreamingMicrophoneAttenuation == null
                || _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff);

                bool canApplyEnvironmentBasedAdjustments = !environmentName.IsDisabledEnvironment
                                                          && environmentName != EnvironmentName.DirectAudioInput
                                                          && !noMicrophoneInput;

                // Checking Enabled after the gate rule keeps the default from being written into a
                // mode that the gate blocked for CROS, tinnitus or direct audio input.
                if (canApplyEnvironmentBasedAdjustments && feedbackCancellationModeAdjustment.Enabled)
                {
                    feedbackCancellationModeAdjustment.Position = _getDefaultFeedbackCancellerMode.Invoke();
                }
                else
                {
                    // Off is written even when the mode is disabled, so outside deserialization a
                    // blocked mode does not keep its previous position.
                    feedbackCancellationModeAdjustment.SetPositionEvenIfDisabled(FeedbackCancellationMode.Off);
                }
            }
        }
    }
}
