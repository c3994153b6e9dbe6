/*
 * Keeps the receiver variant of the phone streaming mode in step with the telecoil and microphone
 * attenuation level. It acts only when the streaming mode is already one of the two receiver modes
 * and switches between those two. A single shared instance is exposed through Common.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class
        Ear2arEPhoneStreamingModeDependsOnE2ECoilAndPhoneStreamingMicrophoneAttenuationRule :
            IAdjustmentPositionDependencyRule<TelecoilAndMicrophoneAttenuationLevel, PhoneStreamingMode>
    {
        private static Ear2arEPhoneStreamingModeDependsOnE2ECoilAndPhoneStreamingMicrophoneAttenuationRule _common;

        /// <summary>
        /// Created lazily on first access. The private constructor makes this the only way to
        /// obtain the rule.
        /// </summary>
        public static
            Ear2arEPhoneStreamingModeDependsOnE2ECoilAndPhoneStreamingMicrophoneAttenuationRule Common =>
            ThreadSafe.LazyInit(ref _common, () => new Ear2arEPhoneStreamingModeDependsOnE2ECoilAndPhoneStreamingMicrophoneAttenuationRule());

        private Ear2arEPhoneStreamingModeDependsOnE2ECoilAndPhoneStreamingMicrophoneAttenuationRule()
        {
        }

        public void Apply(IReadOnlyAdjustment<TelecoilAndMicrophoneAttenuationLevel> changingAdjustment,
                          PositionChangedEventArgs<TelecoilAndMicrophoneAttenuationLevel> positionChangeInfo,
                          IAdjustment<PhoneStreamingMode> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var phoneStreamingModeAdjustment = affectedAdjustment;
            // Any other streaming mode is left untouched, so this rule never moves the adjustment
            // into a receiver mode from outside that pair.
            if (!phoneStreamingModeAdjustment.Position.IsAnyOf(PhoneStreamingMode.ReceiverMicrophoneOff, PhoneStreamingMode.ReceiverMicrophoneOn))
            {
                return;
            }

            var telecoilMicAttenuationLevelToApply = changingAdjustment.Position;
            // Only MicrophoneOff maps to ReceiverMicrophoneOff. Every other attenuation level,
            // including any added later, maps to ReceiverMicrophoneOn.
            phoneStreamingModeAdjustment.Position = telecoilMicAttenuationLevelToApply == TelecoilAndMicrophoneAttenuationLevel.MicrophoneOff
                ? PhoneStreamingMode.ReceiverMicrophoneOff
                : PhoneStreamingMode.ReceiverMicrophoneOn;
        }
    }
}
