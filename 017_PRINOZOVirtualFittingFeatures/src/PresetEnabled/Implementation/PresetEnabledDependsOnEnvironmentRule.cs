/*
 * Enables or disables a preset according to its environment: the boolean adjustment is set to true
 * for every environment except Disabled. Because the rule holds no state, one shared instance,
 * created lazily through Common, serves all callers.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System.Diagnostics.CodeAnalysis;

namespace PRINOZO.VirtualFitting.Features.PresetEnabled.Implementation
{
    [SuppressMessage("AdjustmentDependency","Rule13",Justification = "No Adjustment dependency.")]
    [SuppressMessage("AdjustmentDependency","Rule8",Justification = "No Adjustment dependency.")]
    public class PresetEnabledDependsOnEnvironmentRule : IAdjustmentPositionDependencyRule<EnvironmentName, bool>
    {
        private static PresetEnabledDependsOnEnvironmentRule _common;

        public static PresetEnabledDependsOnEnvironmentRule Common => PRINOZO.Common.Extensions.System.ThreadSafe.LazyInit(ref _common, () => new PresetEnabledDependsOnEnvironmentRule());

        /// <summary>
        /// The constructor is private, so Common is the only way to obtain the rule.
        /// </summary>
        private PresetEnabledDependsOnEnvironmentRule()
        {
            
        }

        public void Apply(IReadOnlyAdjustment<EnvironmentName> changingAdjustment, PositionChangedEventArgs<EnvironmentName> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            // Unlike the gain rule, this one also runs during deserialization, and it never reads
            // the change info.
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var parentPosition = changingAdjustment.Position;
            // For example, Disabled gives false and Music gives true.
            var shouldBeEnabled = !parentPosition.Equals(EnvironmentName.Disabled);
            affectedAdjustment.Position = shouldBeEnabled;
        }
    }
}
