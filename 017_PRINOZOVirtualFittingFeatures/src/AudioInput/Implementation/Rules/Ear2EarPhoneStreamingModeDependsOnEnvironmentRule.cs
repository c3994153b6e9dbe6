/*
 * Sets the ear-to-ear phone streaming mode of this side from this side's environment and from the
 * environment reported for the other side. The other side's environment and the pairing state come
 * from delegates that are called on each Apply. The result depends on whether an other-side
 * environment is known and whether the aid is paired.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.AudioInput.Implementation.Rules
{
    public class Ear2EarPhoneStreamingModeDependsOnEnvironmentRule
    {
        private readonly IAdjustment<PhoneStreamingMode> _e2ePhoneStreamingModeAdjustment;
        private readonly IAdjustment<ComponentFramework.Data.EnvironmentName> _environmentAdjustment;
        /// <summary>
        /// Called on each Apply and may return null. A null result means no other-side environment
        /// is known.
        /// </summary>
        private readonly Func<VirtualFitting.ComponentFramework.Data.EnvironmentName> _otherSideEnvironment;
        private readonly Func<bool> _isAidPaired;

        public Ear2EarPhoneStreamingModeDependsOnEnvironmentRule(
                IAdjustment<PhoneStreamingMode> e2ePhoneStreamingModeAdjustment,
                IAdjustment<ComponentFramework.Data.EnvironmentName> environmentAdjustment, Func<bool> isAidPaired,
                Func<VirtualFitting.ComponentFramework.Data.EnvironmentName> otherSideEnvironment)
        {
            _e2ePhoneStreamingModeAdjustment = e2ePhoneStreamingModeAdjustment.ThrowIfNull(nameof(e2ePhoneStreamingModeAdjustment));
            _environmentAdjustment = environmentAdjustment.ThrowIfNull(nameof(environmentAdjustment));
            _isAidPaired = isAidPaired.ThrowIfNull(nameof(isAidPaired));
            _otherSideEnvironment = otherSideEnvironment.ThrowIfNull(nameof(otherSideEnvironment));
        }

        public void Apply(bool isDeserializing)
        {
            // During deserialization the rule returns at once and leaves the streaming mode
            // untouched.
            if (isDeserializing)
                return;

            var environment = _environmentAdjustment.Position;
            var otherSideEnvironment = _otherSideEnvironment();

            // With no other-side environment and no pairing, only a telephone or loop environment
            // forces Off. Any other environment keeps the current mode.
            if (otherSideEnvironment is null && _isAidPaired() == false)
            {
                if (environment.IsTelephoneOrLoopEnvironment)
                    _e2ePhoneStreamingModeAdjustment.Position = PhoneStreamingMode.Off;
                return;
            }

            // A paired aid with a null other side also gets here, which is why the null check is
            // needed. Example: this side LoopIn and other side receive-streaming gives
            // Transmitter. Otherwise a receive-streaming environment on this side gives
            // ReceiverMicrophoneOff, and anything else gives Off.
            if (otherSideEnvironment != null && environment.EnvironmentType == ComponentFramework.Data.EnvironmentType.LoopIn && otherSideEnvironment.IsReceiveStreaming)
                _e2ePhoneStreamingModeAdjustment.Position = PhoneStreamingMode.Transmitter;
            else
                _e2ePhoneStreamingModeAdjustment.Position = environment.IsReceiveStreaming ? PhoneStreamingMode.ReceiverMicrophoneOff : PhoneStreamingMode.Off;
        }
    }
}
