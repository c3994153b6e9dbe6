/*
 * Locks or unlocks the true position of the DirectionalityPlus adjustment according to the
 * directionality mode. The rule keeps no state, so one lazily created instance reached through
 * Common serves every adjustment pair.
 */
using System;
using System.Globalization;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

using DirectionalityPlusAdjustmentPositions = System.Boolean;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules
{
    public class DirectionalityPlusDependsOnDirectionalityRule : IAdjustmentPositionDependencyRule<DirectionalityMode, DirectionalityPlusAdjustmentPositions>
    {
        private static DirectionalityPlusDependsOnDirectionalityRule _common;
        /// <summary>
        /// The constructor is private, so Common is the only way to obtain an instance;
        /// ThreadSafe.LazyInit creates it on first access.
        /// </summary>
        public static DirectionalityPlusDependsOnDirectionalityRule Common => ThreadSafe.LazyInit(ref _common, () => new DirectionalityPlusDependsOnDirectionalityRule());

        private DirectionalityPlusDependsOnDirectionalityRule() { }

        public void Apply(IReadOnlyAdjustment<DirectionalityMode> changingAdjustment, PositionChangedEventArgs<DirectionalityMode> positionChangeInfo, IAdjustment<DirectionalityPlusAdjustmentPositions> affectedAdjustment)
        {
            var changingDirectionalityAdjustment = changingAdjustment;
            var dependentDirectionalityPlusAdjustment = affectedAdjustment;

            var changingDirectionalityAdjustmentPosition = changingDirectionalityAdjustment.Position;

            // For Omni or Directional, a true position is reset to false, with the adjustment
            // enabled first. Then the true entry and the adjustment are both disabled. Example:
            // Omni with DirectionalityPlus on ends with position false, true entry disabled,
            // adjustment disabled.
            if (changingDirectionalityAdjustmentPosition.IsAnyOf(DirectionalityMode.Omni, DirectionalityMode.Directional))
            {
                if (dependentDirectionalityPlusAdjustment.Position)
                {
                    dependentDirectionalityPlusAdjustment.Enabled = true;
                    dependentDirectionalityPlusAdjustment.Position = false;
                }

                dependentDirectionalityPlusAdjustment.PositionMap[true].Enabled = false;
                dependentDirectionalityPlusAdjustment.Enabled = false;
            }
            else if (changingDirectionalityAdjustmentPosition.IsAnyOf(DirectionalityMode.Dynamic, DirectionalityMode.Adaptive))
            {
                // Re-enabling restores the choice but not the value: after an earlier Omni or
                // Directional pass the position stays false until set again.
                dependentDirectionalityPlusAdjustment.Enabled = true;
                dependentDirectionalityPlusAdjustment.PositionMap[true].Enabled = true;
            }
            else
            {
                // Every mode outside these four throws, so a new DirectionalityMode member needs
                // its own branch here.
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Directionality mode {0} is not supported", changingDirectionalityAdjustmentPosition));
            }
        }
    }
}
