/*
 * Enables or disables the boolean immersion directionality adjustment according to the
 * directionality mode. It remembers the position held when the adjustment was disabled and
 * restores it on re-enable. The constructor flag selects the policy: allowed only in Omni, or
 * allowed in every mode except Directional. Re-enabling also requires that
 * ShouldImmersionDirectionalityBeDisabled reject the current environment. IsRunning is true only
 * while Apply runs and is reset in finally, even when an exception escapes.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class ImmersionDirectionalityDependsOnDirectionalityRule : IAdjustmentPositionDependencyRule<DirectionalityMode, bool>
    {
        public bool IsRunning { get; private set; } = false;
        /// <summary>
        /// Each instance keeps the constructor argument it was created with.
        /// </summary>
        private readonly bool _immersionDirSupportedForOmniOnly;
        /// <summary>
        /// May be null; its Position then becomes null, ShouldImmersionDirectionalityBeDisabled
        /// returns false, and re-enabling is not blocked by environment.
        /// </summary>
        private readonly IAdjustment<EnvironmentName> _environmentAdjustment;
        /// <summary>
        /// Stays null until the rule first disables an enabled adjustment. It is per instance, so a
        /// restore is only meaningful when one instance serves one adjustment.
        /// </summary>
        private bool? _savedImmersionDirectionalityAdjustment;

        public ImmersionDirectionalityDependsOnDirectionalityRule(bool immersionDirSupportedForOmniOnly, IAdjustment<EnvironmentName> environmentAdjustment)
        {
            _immersionDirSupportedForOmniOnly = immersionDirSupportedForOmniOnly;
            _environmentAdjustment = environmentAdjustment;
        }

        public void Apply(IReadOnlyAdjustment<DirectionalityMode> changingAdjustment, PositionChangedEventArgs<DirectionalityMode> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            IsRunning = true;

            try
            {
                var changingDirectionalityAdjustment = changingAdjustment;
                var dependentImmersionDirectionalityAdjustment = affectedAdjustment;

                var directionalityPosition = changingDirectionalityAdjustment.Position;
                if (_immersionDirSupportedForOmniOnly)
                {
                    if (directionalityPosition == DirectionalityMode.Omni)
                    {
                        // Only a disabled adjustment is re-enabled; an already enabled one keeps
                        // its position. Example: saved true, mode becomes Omni, non-telephone
                        // environment gives enabled and true.
                        if (dependentImmersionDirectionalityAdjustment.Enabled == false && !ImmersionDirectionalityDependsOnEnvironmentRule.ShouldImmersionDirectionalityBeDisabled(_environmentAdjustment?.Position))
                        {
                            dependentImmersionDirectionalityAdjustment.Enabled = true;
                            if (_savedImmersionDirectionalityAdjustment.HasValue)
                            {
                                dependentImmersionDirectionalityAdjustment.Position = _savedImmersionDirectionalityAdjustment.Value;
                            }
                        }
                    }
                    else
                    {
                        // The position is saved only while enabled. After a disable the position
                        // is false, so a second non-Omni change would otherwise overwrite the
                        // saved value with false.
                        if (dependentImmersionDirectionalityAdjustment.Enabled)
                        {
                            _savedImmersionDirectionalityAdjustment = dependentImmersionDirectionalityAdjustment.Position;
                        }
                        DisableImmersionDirectionality(dependentImmersionDirectionalityAdjustment);
                    }
                }
                else
                {
                    // Under this policy only Directional disables; Omni, Dynamic, Adaptive and any
                    // other mode take the re-enable branch.
                    if (directionalityPosition == DirectionalityMode.Directional)
                    {
                        if (dependentImmersionDirectionalityAdjustment.Enabled)
                        {
                            _savedImmersionDirectionalityAdjustment = dependentImmersionDirectionalityAdjustment.Position;
                        }
                        DisableImmersionDirectionality(dependentImmersionDirectionalityAdjustment);
                    }
                    else if (dependentImmersionDirectionalityAdjustment.Enabled == false && !ImmersionDirectionalityDependsOnEnvironmentRule.ShouldImmersionDirectionalityBeDisabled(_environmentAdjustment?.Position))
                    {
                        dependentImmersionDirectionalityAdjustment.Enabled = true;
                        if (_savedImmersionDirectionalityAdjustment.HasValue)
                        {
                            dependentImmersionDirectionalityAdjustment.Position = _savedImmersionDirectionalityAdjustment.Value;
                        }
                    }
                }
            }
            finally
            {
            IsRunning = false;
            }
        }

        /// <summary>
        /// A true position is first enabled and set false; the adjustment is then disabled. A false
        /// position is only disabled.
        /// </summary>
        private static void DisableImmersionDirectionality(IAdjustment<bool> immersionDirectionalityAdjustment)
        {
            if (immersionDirectionalityAdjustment.Position)
            {
                immersionDirectionalityAdjustment.Enabled = true;
                immersionDirectionalityAdjustment.Position = false;
            }

            immersionDirectionalityAdjustment.Enabled = false;
        }
    }
}
