/*
 * Extension methods on IAdjustment<T>. One runs an action with the adjustment switched on and then
 * restores the earlier Enabled value. The other two set the adjustment's Enabled flag, or one
 * position's Enabled flag, only when it differs from the requested value.
 */
using System;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Services.Environments
{
    internal static class EnvironmentChangeAdjustmentHelper
    {
        internal static void ExecutePositionChangeAction<T>(this IAdjustment<T> adjustment,
                Action<IAdjustment<T>> positionChangeAction)
        {
            // A null action returns before Enabled is read or written, so the adjustment is left
            // untouched.
            if (positionChangeAction == null)
            {
                return;
            }

            // The earlier flag is captured before any change, so the finally block can restore it
            // even when the action throws.
            var currentEnabledState = adjustment.Enabled;

            try
            {
                if (!currentEnabledState)
                {
                    adjustment.Enabled = true;
                }

                positionChangeAction(adjustment);

                // If we only enabled the adjustment temporarily above, the setter below puts the state back the way it was.
            }
            finally
            {
                adjustment.Enabled = currentEnabledState;
            }
        }

        internal static void UpdatePositionEnabledStateIfNeeded<T>(this IAdjustment<T> adjustment,
                T position, bool positionEnabled)
        {
            // The setter runs only when the stored value differs, so an equal request writes
            // nothing.
            if (adjustment.PositionMap[position].Enabled != positionEnabled)
            {
                adjustment.PositionMap[position].Enabled = positionEnabled;
            }
        }

        internal static void UpdateAdjustmentEnabledStateIfNeeded<T>(this IAdjustment<T> adjustment, bool adjustmentEnabled)
        {
            if (adjustment.Enabled != adjustmentEnabled)
            {
                adjustment.Enabled = adjustmentEnabled;
            }
        }
    }
}
