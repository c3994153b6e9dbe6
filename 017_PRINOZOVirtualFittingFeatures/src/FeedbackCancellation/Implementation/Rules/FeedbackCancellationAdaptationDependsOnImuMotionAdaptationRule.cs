/*
 * Derives whether feedback cancellation motion adaptation is on from four other adjustments each
 * time Apply is called. Nothing here subscribes to changes, so a caller must invoke Apply after
 * the mode, the IMU flag, the environment or the attenuation changes for the flag to stay current.
 * The result is written straight to the motion adaptation adjustment and replaces whatever value
 * it held.
 */
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules
{
    public class FeedbackCancellationAdaptationDependsOnImuMotionAdaptationRule
    {
        private readonly IReadOnlyAdjustment<EnvironmentName> _environmentAdjustment;
        private readonly IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
        private readonly IAdjustment<FeedbackCancellationMode> _fbcModeAdjustment;
        private readonly IAdjustment<bool> _fbcMotionAdaptationEnabled;
        private readonly IAdjustment<bool> _imuMotionAdaptationEnabled;

        public FeedbackCancellationAdaptationDependsOnImuMotionAdaptationRule(IAdjustment<FeedbackCancellationMode> fbcModeAdjustment, IAdjustment<bool> fbcMotionAdaptationEnabled, IAdjustment<bool> imuMotionAdaptationEnabled, IReadOnlyAdjustment<EnvironmentName> environmentAdjustment, IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> ear2EarCoilAndPhoneStreamingMicrophoneAttenuation)
        {
            _fbcModeAdjustment = fbcModeAdjustment.ThrowIfNull(nameof(fbcModeAdjustment));
            _fbcMotionAdaptationEnabled = fbcMotionAdaptationEnabled.ThrowIfNull(nameof(fbcMotionAdaptationEnabled));
            _imuMotionAdaptationEnabled = imuMotionAdaptationEnabled.ThrowIfNull(nameof(imuMotionAdaptationEnabled));
            _environmentAdjustment = environmentAdjustment.ThrowIfNull(nameof(environmentAdjustment));
            // Unlike the other arguments this one is not null-checked; Apply treats a null
            // attenuation adjustment as no direct audio input.
            _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation = ear2EarCoilAndPhoneStreamingMicrophoneAttenuation;
        }

        public void Apply()
        {
            // Direct audio input counts as active only in a telecoil environment that has an
            // attenuation adjustment whose position is anything but MicrophoneOff.
            bool directAudioInputEnabled = _environmentAdjustment.Position.IsTelecoilEnvironment && _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation != null && _ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.Position != TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff;
            // For example, SubtleAdaptation with IMU adaptation on in a non-telecoil environment
            // gives true; the same settings in a telecoil environment with the microphone not off
            // give false.
            _fbcMotionAdaptationEnabled.Position = (_fbcModeAdjustment.Position == FeedbackCancellationMode.SubtleAdaptation) && _imuMotionAdaptationEnabled.Position && !directAudioInputEnabled;
        }
    }
}
