using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;

namespace PRINOZO.Fitting.Services.SwapFit
{
    /// <summary>
    /// Simple helper class for copying the enabled state and left/right gain adjustment to another setup.
    ///
    /// </summary>
    public static class SwapFitExtensions
    {
        /// <summary>
        /// A very specific implementation used by SwapFit. The <see cref="IAdjustment{T}.Position"/> is set from <paramref name="sourceAdjustment"/> if the destination is enabled.
        ///
        /// When <typeparamref name="T"/> is <see cref="int"/> (now the only supported <see cref="IAdjustment{T}"/> type)
        /// the new position is calculated from the <see cref="IAdjustment{T}.GetRelativePosition"/> using the <paramref name="destinationAdjustment"/> min and max position instead.
        /// This could give unexpected results for adjustments that are dependent on other adjustments.
        /// If the <paramref name="destinationAdjustment"/> is not enabled for the <paramref name="sourceAdjustment"/> differing position the position is left unchanged.
        ///
        /// This SwapFit specific implementation avoids null checks inside SwapFit.
        /// </summary>
        /// <typeparam name="T">The <see cref="IAdjustment{T}"/> type</typeparam>
        /// <param name="destinationAdjustment">The adjustment that contains the new position.</param>
        /// <param name="sourceAdjustment">The adjustment that contains the position to swap.</param>
        /// <param name="useRoundingForNumbers">True to use rounding when setting the closest position</param>
        public static void SwapFromAdjustment<T>(this IAdjustment<T> destinationAdjustment, IAdjustment<T> sourceAdjustment, bool useRoundingForNumbers = false)
        {
            // Null adjustments are skipped silently so callers need no null checks.
            if (destinationAdjustment == null || sourceAdjustment == null) return;
            // A disabled destination is never changed.
            if (!destinationAdjustment.Enabled) return;

            // Update to the closest allowed position, check <see cref="AdjustmentExtensions.SetClosestEnabledPosition"/> for details
            if (typeof(T) == typeof(int))
            {
                // These casts only succeed because T is int here; boxing through the generic
                // interface keeps them valid.
                var updatedAdjustment = (IAdjustment<int>)destinationAdjustment;
                var sourceAdjustmentAsInteger = (IAdjustment<int>)sourceAdjustment;

                // Integer positions snap to the nearest enabled destination position instead of
                // needing an exact match.
                if (useRoundingForNumbers)
                {
                    updatedAdjustment.SetClosestEnabledPositionWithRounding(sourceAdjustmentAsInteger.Position);
                    return;
                }

                updatedAdjustment.SetClosestEnabledPosition(sourceAdjustmentAsInteger.Position);
                return;
            }

            // For enums and the potentially unsupported IAdjustment<Something> we require that the source position is enabled in the destination position map.
            if (destinationAdjustment.PositionMap.ContainsPosition(sourceAdjustment.Position) && destinationAdjustment.PositionMap[sourceAdjustment.Position].Enabled)
            {
                destinationAdjustment.Position = sourceAdjustment.Position;
            }
        }

        public static void SetAdjustment<T>(this IAdjustment<T> destinationAdjustment, T adjustmentValue)
        {
            if (destinationAdjustment == null) return;
            if (!destinationAdjustment.Enabled) return;

            // Update to the closest allowed position, check <see cref="AdjustmentExtensions.SetClosestEnabledPosition"/> for details
            if(typeof(T) == typeof(int))
            {
                var updatedAdjustment = (IAdjustment<int>)destinationAdjustment;
                // The invariant culture makes the int conversion independent of the machine
                // locale.
                updatedAdjustment.SetClosestEnabledPosition(System.Convert.ToInt32(adjustmentValue, System.Globalization.CultureInfo.InvariantCulture));
                return; 
            }

            // Like SwapFromAdjustment, a non-int value that is missing or disabled in the map
            // leaves the position unchanged.
            if (destinationAdjustment.PositionMap.ContainsPosition(adjustmentValue) && destinationAdjustment.PositionMap[adjustmentValue].Enabled)
            {
                destinationAdjustment.Position = adjustmentValue;
            }
        }

        /// <summary>
        /// Ignores the enabled state and updates the destination adjustment if the
        /// position is supported by the position map of the destination adjustment.
        ///
        /// This SwapFit specific implementation avoids null checks inside SwapFit.
        /// </summary>
        /// <typeparam name="T">The Adjustment type</typeparam>
        /// <param name="adjustmentDestination">The destination adjustment that position will be updated</param>
        /// <param name="adjustmentSource">The source adjustment that provides the new position</param>
        /// <param name="useRoundingForNumbers">True to use rounding when setting the closest position</param>
        public static void SwapFromAdjustmentIgnoringEnabled<T>(this IAdjustment<T> adjustmentDestination, IAdjustment<T> adjustmentSource, bool useRoundingForNumbers = false)
        {
            // Nulls return before Enabled is touched, so the state is never left altered.
            if (adjustmentSource == null || adjustmentDestination == null) return;
            var enabled = adjustmentDestination.Enabled;
            // Forced on for the duration because SwapFromAdjustment returns early on a disabled
            // destination.
            adjustmentDestination.Enabled = true;

            // Even int adjustments need an exact position match here before snapping is attempted.
            if (adjustmentDestination.PositionMap.ContainsPosition(adjustmentSource.Position))
            {
                adjustmentDestination.SwapFromAdjustment(adjustmentSource, useRoundingForNumbers);
            }

            // The original enabled state is restored; an exception thrown during the swap would
            // skip this line.
            adjustmentDestination.Enabled = enabled;
        }
    }
}
