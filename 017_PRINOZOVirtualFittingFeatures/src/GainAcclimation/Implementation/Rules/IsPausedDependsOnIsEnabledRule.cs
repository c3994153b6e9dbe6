using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.GainAcclimation.Implementation.Rules
{
    /// <summary>
    /// Rule that enables the <see cref="PRINOZO.VirtualFitting.Features.Framework.Adjustments.IAdjustment{T}"/> if the acclimation 
    /// is enabled and vice versa. Position is not considered.
    /// </summary>
    public class IsPausedDependsOnIsEnabledRule : IAdjustmentPositionDependencyRule<bool, bool>
    {
        private static IsPausedDependsOnIsEnabledRule _common;

        /// <summary>
        /// Common instance.
        /// </summary>
        public static IsPausedDependsOnIsEnabledRule Common => ThreadSafe.LazyInit(ref _common, () => new IsPausedDependsOnIsEnabledRule());

        /// <inheritdoc cref="IAdjustmentPositionDependencyRule{T}"/>
        public void Apply(IReadOnlyAdjustment<bool> changingAdjustment, PositionChangedEventArgs<bool> positionChangeInfo, IAdjustment<bool> affectedAdjustment)
        {
            affectedAdjustment.ThrowIfNull(nameof(affectedAdjustment));
            changingAdjustment.ThrowIfNull(nameof(changingAdjustment));

            IAdjustment<bool> isPausedAdjustment = affectedAdjustment;
            IReadOnlyAdjustment<bool> isEnabledAdjustment = changingAdjustment;

            if (!positionChangeInfo.IsDeserializing)
            {
                // If deserializing, is_paused could be disabled when value from feature data is true. When application changes is_paused to false, nothing happens because the adjustment is not enabled.    
                isPausedAdjustment.Enabled = true;
                // Paused is the inverse of enabled: turning acclimation on unpauses it and turning
                // it off pauses it.
                isPausedAdjustment.Position = !isEnabledAdjustment.Position;
            }

            // Enabled after POsition, because when disabling the FW writes the updated value for position to the device, which is not correct
            isPausedAdjustment.Enabled = isEnabledAdjustment.Position;
        }
    }
}
