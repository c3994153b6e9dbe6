/*
 * Shows each side's integer adjustment position as signed text in RightPerformanceText and
 * LeftPerformanceText. SetAdjustment replaces a side's adjustment and moves the PositionChanged
 * subscription to it, then refreshes both texts. Each later position change refreshes them again,
 * and Dispose unsubscribes. Unlike an enabled-aware variant, only a missing adjustment blanks the
 * text.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingViews.Indicators
{
    public class NGGlobalIndicatorPerformanceStringContext : PerformanceStringContext, IDisposable
    {
        readonly Pair<IAdjustment<int>> _adjustments = new Pair<IAdjustment<int>>(null, null);

        public NGGlobalIndicatorPerformanceStringContext(IFittingViewModelContext context)
            : base(context)
        {
        }

        public void SetAdjustment(Side side, IAdjustment<int> adjustment)
        {
            // Detach the old adjustment so it stops driving this context after being replaced.
            if (_adjustments[side] != null)
                _adjustments[side].PositionChanged -= Adjustment_PositionChanged;
            _adjustments[side] = adjustment;
            if (adjustment != null)
                adjustment.PositionChanged += Adjustment_PositionChanged;

            RightPerformanceText = GetPerformanceString(Side.Right);
            LeftPerformanceText = GetPerformanceString(Side.Left);
        }

        public override void Dispose()
        {
            base.Dispose();

            _adjustments.Enumerate().ForEach(i =>
            {
                i.PositionChanged -= Adjustment_PositionChanged;
            });
        }

        void Adjustment_PositionChanged(object sender, EventArgs e)
        {
            RightPerformanceText = GetPerformanceString(Side.Right);
            LeftPerformanceText = GetPerformanceString(Side.Left);
        }

        string GetPerformanceString(Side side)
        {
            // The null-conditional read yields null when the side has no adjustment, which becomes
            // an empty string below.
            var value = _adjustments[side]?.Position;
            if (value == null)
                return string.Empty;

            // The nullable comparison is only reached with a value; 5 gives "+5", 0 gives "+0", -4
            // gives "-4".
            if (value >= 0)
                return FormattableString.Invariant($"+{value}");

            return FormattableString.Invariant($"{value}");
        }
    }
}
