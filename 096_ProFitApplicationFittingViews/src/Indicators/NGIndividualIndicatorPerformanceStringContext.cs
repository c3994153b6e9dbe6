/*
 * Tracks a collection of indicators per side and shows, as signed text, the highest relative level
 * among the indicators that count. An indicator counts when its Enabled adjustment is both
 * available and switched on, and its type is not PersonalAssistantCommunicationFailure.
 * SetAdjustment unsubscribes from every indicator of the old collection, stores the new one and
 * subscribes to the Level and Enabled position changes of each of its indicators. Any such change
 * recomputes both RightPerformanceText and LeftPerformanceText, and Dispose walks both collections
 * to remove the handlers.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Framework.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProFit.Application.FittingViews.Indicators
{
    public class NGIndividualIndicatorPerformanceStringContext : PerformanceStringContext, IDisposable
    {
        readonly Pair<IEnumerable<IIndicator>> _indicators = new Pair<IEnumerable<IIndicator>>(null, null);

        public NGIndividualIndicatorPerformanceStringContext(IFittingViewModelContext context, bool isTone)
            : base(context)
        {
        }

        public void SetAdjustment(Side side, IEnumerable<IIndicator> indicators)
        {
            // Every indicator of the outgoing collection is unhooked, so only the current
            // collection can update the texts.
            var current = _indicators[side];
            if (current != null)
            {
                foreach (var i1 in current)
                {
                    i1.Level.PositionChanged -= Indicator_PerformanceStringChanged;
                    i1.Enabled.PositionChanged -= Indicator_PerformanceStringChanged;
                }
            }

            // A null collection is stored as is; the later null checks then leave that side blank.
            _indicators.SetValue(side, indicators);
            if (indicators != null)
            {
                foreach (var i1 in indicators)
                {
                    i1.Level.PositionChanged += Indicator_PerformanceStringChanged;
                    i1.Enabled.PositionChanged += Indicator_PerformanceStringChanged;
                }
            }

            RightPerformanceText = GetPerformanceString(FittingSide.Right);
            LeftPerformanceText = GetPerformanceString(FittingSide.Left);
        }

        public override void Dispose()
        {
            base.Dispose();

            _indicators.Enumerate().ForEach(indicators =>
            {
                indicators.ForEach(i =>
                {
                    i.Level.PositionChanged -= Indicator_PerformanceStringChanged;
                    i.Enabled.PositionChanged -= Indicator_PerformanceStringChanged;
                });
            });
        }

        void Indicator_PerformanceStringChanged(object sender, EventArgs e)
        {
            RightPerformanceText = GetPerformanceString(FittingSide.Right);
            LeftPerformanceText = GetPerformanceString(FittingSide.Left);
        }

        string GetPerformanceString(FittingSide side)
        {
            var indicatorCollection = _indicators[side];
            // Enabled.Enabled marks the indicator as available and Enabled.Position as switched
            // on, so both must hold; materialising with ToList lets Count and Max use the same
            // filtered set.
            var performanceIndicators = indicatorCollection?.Where(i => i.Enabled.Enabled && i.Enabled.Position && !i.IndicatorType.Equals(IndicatorEvent.PersonalAssistantCommunicationFailure))
															.ToList();

            // A null collection or no qualifying indicator gives an empty string, which also keeps
            // Max away from an empty list.
            if (performanceIndicators == null || performanceIndicators.Count == 0)
                return string.Empty;

            // Only the largest level is shown: levels -3 and 2 give "+2", while -3 and -1 give
            // "-1".
            var max = performanceIndicators.Max(x => x.GetRelativeLevel());
            if (max >= 0)
                return FormattableString.Invariant($"+{max}");

            return FormattableString.Invariant($"{max}");
        }
    }
}
