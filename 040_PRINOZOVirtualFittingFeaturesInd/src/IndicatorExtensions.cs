/*
 * Extension helpers for IIndicator: one sets the Enabled adjustment's state and, outside
 * deserialization, its position as well; the other tells whether an indicator's type counts when
 * default levels are set.
 */
using System.Collections.Generic;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;

namespace PRINOZO.VirtualFitting.Features.Indicators
{
    public static class IndicatorExtensions
    {
        private static readonly HashSet<IndicatorEvent> IgnoredWhenSetDefaultLevel =
            new() { IndicatorEvent.DtmfLock, IndicatorEvent.MobileNotification };

        public static void SetEnabledAdjustmentPositionAndState(
            this IIndicator indicator,
            bool desiredPositionAndState,
            bool isDeserializing = false
        )
        {
            indicator.Enabled.Enabled = desiredPositionAndState;

            // While deserializing, only the Enabled flag is written and the position is left
            // untouched.
            if (isDeserializing) return;

            indicator.Enabled.SetPositionEvenIfDisabled(desiredPositionAndState);
        }

        public static bool IsUsedToSetDefaultLevel(this IIndicator indicator)
        {
            return !IgnoredWhenSetDefaultLevel.Contains(indicator.IndicatorType);
        }
    }
}
