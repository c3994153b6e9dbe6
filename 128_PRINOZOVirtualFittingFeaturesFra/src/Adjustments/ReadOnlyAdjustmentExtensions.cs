/*
 * Helpers on read-only adjustments. One lists the positions enabled in the position map; the other
 * subscribes a position-changed handler and returns a disposable that unsubscribes it.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Framework.Adjustments
{
    public static class ReadOnlyAdjustmentExtensions
    {
        public static IEnumerable<TPosition> GetEnabledPositions<TPosition>(this IReadOnlyAdjustment<TPosition> adjustment)
        {
            adjustment.ThrowIfNull(nameof(adjustment));

            // Delegates to the position map; the adjustment itself adds no filtering.
            return adjustment.PositionMap.GetEnabledPositions();
        }

        public static IDisposable SubscribeToPositionChanged<TPosition>(
            this IReadOnlyAdjustment<TPosition> adjustment,
            EventHandler<PositionChangedEventArgs<TPosition>> positionChangedHandler)
        {
            adjustment.ThrowIfNull(nameof(adjustment));
            positionChangedHandler.ThrowIfNull(nameof(positionChangedHandler));

            adjustment.PositionChanged += positionChangedHandler;

            // Disposing the returned transaction removes the same handler, so a using block can
            // scope a subscription.
            return new DisposableTransaction(() => { adjustment.PositionChanged -= positionChangedHandler; });
        }
    }
}
