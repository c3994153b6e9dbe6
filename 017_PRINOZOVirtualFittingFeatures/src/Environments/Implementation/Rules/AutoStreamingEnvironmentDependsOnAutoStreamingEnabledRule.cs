/*
 * Sets an environment adjustment from a boolean adjustment: true selects Streaming and false
 * selects Disabled. It also copies the boolean's Enabled state onto the environment. During
 * deserialization, a disabled target is briefly enabled so the position can be written, then
 * disabled again. The rule holds no state, so one shared instance is exposed through Common.
 */
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules
{
    /// <summary>
    /// Dependency rule that ties environment change of a auto-streaming to auto-streaming enabled
    /// </summary>
    public class AutoStreamingEnvironmentDependsOnAutoStreamingEnabledRule :
        IAdjustmentPositionDependencyRule<bool, EnvironmentName>
    {
        private static AutoStreamingEnvironmentDependsOnAutoStreamingEnabledRule _common;

        /// <summary>
        /// Gets a singleton instance for this rule.
        /// </summary>
        public static AutoStreamingEnvironmentDependsOnAutoStreamingEnabledRule Common =>
            ThreadSafe.LazyInit(ref _common, () => new AutoStreamingEnvironmentDependsOnAutoStreamingEnabledRule());

        private AutoStreamingEnvironmentDependsOnAutoStreamingEnabledRule()
        {
        }

        /// <inheritdoc />
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment,
            PositionChangedEventArgs<bool> positionChangeInfo,
            IAdjustment<EnvironmentName> affectedAdjustment)
        {
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));
            positionChangeInfo.ThrowIfNull(nameof(positionChangeInfo));
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));

            var that = affectedAdjustment;

            // The temporary enabling is needed only when the change comes from deserialization and
            // the target is disabled.
            var wasDeserializing = positionChangeInfo.IsDeserializing && !that.Enabled;

            try
            {
                if (wasDeserializing)
                {
                    that.Enabled = true;
                }

                // For example, a boolean position of true sets Streaming and false sets Disabled;
                // TrySetPosition is used rather than a plain assignment.
                that.TrySetPosition(changingAdjustment.Position ? EnvironmentName.Streaming : EnvironmentName.Disabled);
                that.Enabled = changingAdjustment.Enabled;
            }
            finally
            {
                // Runs even if setting the position throws. During deserialization it also
                // overrides the Enabled value copied just above, so the target ends up disabled.
                if (wasDeserializing)
                {
                    that.Enabled = false;
                }
            }
        }
    }
}
