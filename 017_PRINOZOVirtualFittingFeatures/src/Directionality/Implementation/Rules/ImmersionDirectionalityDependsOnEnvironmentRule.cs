/*
 * Disables immersion directionality in environments that ShouldImmersionDirectionalityBeDisabled
 * selects: telephone-related, telecoil, or Disabled. It enables the adjustment everywhere else.
 * The rule keeps no state and is shared through Common. Its static helpers can be called without
 * an instance; ImmersionDirectionalityDependsOnDirectionalityRule uses
 * ShouldImmersionDirectionalityBeDisabled before re-enabling.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class ImmersionDirectionalityDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, bool>
    {
        private static ImmersionDirectionalityDependsOnEnvironmentRule _common;
        public static ImmersionDirectionalityDependsOnEnvironmentRule Common => ThreadSafe.LazyInit(ref _common, () => new ImmersionDirectionalityDependsOnEnvironmentRule());

        private ImmersionDirectionalityDependsOnEnvironmentRule() {}

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            var changingEnvironmentAdjustment = changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            var dependentImmersionDirectionalityAdjustment = affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            // Only the Enabled flag changes here. In any environment not selected above, the
            // adjustment is enabled, whatever its previous state.
            if (DisableImmersionDirectionalityIfNeeded(dependentImmersionDirectionalityAdjustment, changingEnvironmentAdjustment.Position) == false)
            {
                dependentImmersionDirectionalityAdjustment.Enabled = true;
            }
        }

        /// <summary>
        /// Returns true only when it disabled the adjustment. A null adjustment, or an environment
        /// that does not require disabling, returns false and changes nothing.
        /// </summary>
        public static bool DisableImmersionDirectionalityIfNeeded(IAdjustment<bool> immersionDirectionalityAdjustment, EnvironmentName environment)
        {
            if (immersionDirectionalityAdjustment == null || !ShouldImmersionDirectionalityBeDisabled(environment))
            {
                return false;
            }
            else
            { 
                immersionDirectionalityAdjustment.Enabled = false;
                return true;
            }
        }

        public static bool ShouldImmersionDirectionalityBeDisabled(EnvironmentName environment)
        {
            // A null environment never disables. Example: a telecoil environment returns true; an
            // environment that is neither telephone-related, telecoil nor Disabled returns false.
            if (environment == null)
            {
                return false;
            }

            return environment.IsTelephoneRelatedEnvironment || environment.IsTelecoilEnvironment || environment == EnvironmentName.Disabled;
        }
    }
}
