/*
 * Keeps one integer adjustment per side and shows its position as signed text in
 * RightPerformanceText and LeftPerformanceText. The text is blank when a side has no adjustment or
 * its adjustment is disabled. SetAdjustment moves the PositionChanged and EnabledChanged
 * subscriptions from the old adjustment to the new one, then recomputes both texts. Any later
 * position or enabled change recomputes both sides again, and Dispose removes the subscriptions.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingViews.Indicators
{
    public class IndicatorGroupPerformanceStringContext : PerformanceStringContext
    {
        readonly Pair<IAdjustment<int>> _adjustments = new Pair<IAdjustment<int>>(null, null);

        public IndicatorGroupPerformanceStringContext(IFittingViewModelContext context)
            : base(context)
        {
        }

        public void SetAdjustment(Side side, IAdjustment<int> groupAdjustment)
        {
            // Unhook the replaced adjustment first so its events no longer rewrite this context's
            // texts.
            if (_adjustments[side] != null)
            {
                _adjustments[side].PositionChanged -= Adjustment_PositionChanged;
                _adjustments[side].EnabledChanged -= Adjustment_PositionChanged;
            }
            
            _adjustments[side] = groupAdjustment;
            
            if (groupAdjustment != null)
            {
                groupAdjustment.PositionChanged += Adjustment_PositionChanged;
                groupAdjustment.EnabledChanged += Adjustment_PositionChanged;
            }

            // Both sides are recomputed, even though only one side was replaced.
            RightPerformanceText = GetPerformanceString(FittingSide.Right);
            LeftPerformanceText = GetPerformanceString(FittingSide.Left);
        }

        public override void Dispose()
        {
            base.Dispose();

            _adjustments.Enumerate().ForEach(i =>
            {
                i.PositionChanged -= Adjustment_PositionChanged;
                i.EnabledChanged -= Adjustment_PositionChanged;
            });
        }

        void Adjustment_PositionChanged(object sender, EventArgs e)
        {
            RightPerformanceText = GetPerformanceString(FittingSide.Right);
            LeftPerformanceText = GetPerformanceString(FittingSide.Left);
        }

        string GetPerformanceString(FittingSide side)
        {
            var adjustment = _adjustments[side];
            // A missing or disabled adjustment shows no text rather than a stale number.
            if (adjustment == null || !adjustment.Enabled)
                return string.Empty;

            var position = adjustment.Position;
            // Zero and positive values get an explicit plus: 3 gives "+3", 0 gives "+0", and -2
            // already carries its sign as "-2"; invariant formatting keeps this independent of the
            // UI culture.
            if (position >= 0)
                return FormattableString.Invariant($"+{position}");

            return FormattableString.Invariant($"{position}");
        }
    }
}
