/*
 * Keeps one side's attenuation limit in step with a boolean setting. When the setting is true, the
 * limit takes the other side's attenuation limit position; when it is false, the limit is set to
 * the fixed position -8. The rule is built with the other side's adjustment. Each Apply reads the
 * boolean's current position and passes it to ApplyShouldFunctionLikeDigitalRotary, which writes
 * the affected adjustment while it briefly forces that adjustment enabled.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules
{
    public class AttenuationLimitDependsOnFunctionsLikeDigitalRotaryPositionRule : IAdjustmentPositionDependencyRule<bool, int>
    {
        /// <inheritdoc />
        public void Apply(
            IReadOnlyAdjustment<bool> changingAdjustment,
            PositionChangedEventArgs<bool> positionChangeInfo,
            IAdjustment<int> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var shouldAidFunctionLikeDigitalRotary = changingAdjustment.Position;
            var attenuationLimit = affectedAdjustment;
            ApplyShouldFunctionLikeDigitalRotary(shouldAidFunctionLikeDigitalRotary, attenuationLimit);
        }

        public AttenuationLimitDependsOnFunctionsLikeDigitalRotaryPositionRule(IReadOnlyAdjustment<int> otherSideAttenuationLimit)
        {
            // Null is rejected here, so the copy step can read the other side's position without a
            // check. The position is read at each apply, so later changes on the other side are
            // picked up.
            _otherSideAttenuationLimit = otherSideAttenuationLimit.ThrowIfNull(nameof(otherSideAttenuationLimit));
        }

        /// <summary>
        /// Handles the scenario when the attenuation limit should be changed when the ears should function
        /// digital rotary, regardless of the lock attenuation limits setting.
        /// </summary>
        public void ApplyShouldFunctionLikeDigitalRotary(
            bool shouldAidFunctionLikeDigitalRotary,
            IAdjustment<int> AttenuationLimitAdjustment)
        {
            // The enabled state is saved and Enabled is forced to true so the position can be
            // written even when the limit is disabled. The final step restores the saved value, so
            // callers see the same Enabled state as before.
            var isAttenuationLimitEnabled = AttenuationLimitAdjustment.Enabled;
            AttenuationLimitAdjustment.Enabled = true;
            if (shouldAidFunctionLikeDigitalRotary)
            {
                // copy the other side's attenuation limit position, whether currently linked or not
                var digitalRotaryPosition = _otherSideAttenuationLimit.Position;
                AttenuationLimitAdjustment.Position = digitalRotaryPosition;
            }
            else
            {
                AttenuationLimitAdjustment.Position = -8;
            }

            // This runs after either branch, so the forced enabling never outlives the call.
            AttenuationLimitAdjustment.Enabled = isAttenuationLimitEnabled;
        }

        private readonly IReadOnlyAdjustment<int> _otherSideAttenuationLimit;
    }
}
