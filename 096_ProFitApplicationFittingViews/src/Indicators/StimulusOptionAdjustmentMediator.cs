using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using System;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFitStringEnums;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Provides meditation support for Stimulus selection adjustments
    /// </summary>
    public class StimulusOptionAdjustmentMediator : OptionAdjustmentMediator<int>
    {
        private readonly IReadOnlyPair<IIndicator> _indicators;
        protected Func<IReadOnlyPair<IIndicator>, bool> _indicatorAdjustmentsShouldMatchBetweenSides;

        /// <summary>
        /// Constructs a new instance of the <see cref="StimulusOptionAdjustmentMediator"/>
        /// </summary>
        /// <param name="applyChangesBinaurally">The function that determines whether to apply changes binaurally</param>
        /// <param name="mediatedAdjustmentInfos">The mediated adjustmetn infos of the respective side to mediate</param>
        /// <param name="eventTransactionManager">The event transaction manager</param>
        /// <param name="indicators">The Indicators to scope the stimulus positions for</param>
        /// <param name="indicatorAdjustmentsShouldMatchBetweenSides">Determines if adjustments between sides should match</param>
        public StimulusOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager, IReadOnlyPair<IIndicator> indicators, Func<IReadOnlyPair<IIndicator>, bool> indicatorAdjustmentsShouldMatchBetweenSides)
            : base(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, null)
        {
            _indicators = indicators;
            _indicatorAdjustmentsShouldMatchBetweenSides = indicatorAdjustmentsShouldMatchBetweenSides;
        }

        /// <summary>
        /// Gets the mediator name from the underlying option adjustment
        /// </summary>
        /// <param name="side">Side to mediate</param>
        /// <param name="i">Index of the underlying option adjustment position</param>
        /// <returns>The mediated name</returns>
        internal override string GetMediatedNameFromOptionAdjustment(FittingSide side, int i)
        {
            // Since we're a enum based adjustment we can just default to the option based position name
            // but we may have overriden the stimulus selection within the Indicator memory change to be null. In
            // that case we want to inform the user that they need to enable Memory Stimulus
            var oa = OptionAdjustments[side];
            // The indicator for this side decides whether a prompt replaces the position name.
            var indicator = _indicators[side];
            // A memory-change indicator that has a phrase but is disabled shows a prompt to enable
            // the memory phrase in place of any stimulus name.
            if (indicator.IndicatorType == IndicatorEvent.MemoryChange && indicator.IndicatorPhrase != null && !indicator.Enabled.Position)
            {
                return UITranslator.GetString(ProFitStringKeys.IndicatorCompositor_PromptMemoryPhrase);
            }
            // Indexes past the mapped positions fall back to the base naming, so out-of-range
            // values still get a label.
            return i < oa.PositionMap.OrderedPositionItems.Count
                ? oa.PositionMap[i].LabelStringKey
                : base.GetMediatedNameFromOptionAdjustment(side, i);
        }

        /// <inheritdoc />
        public override bool IgnoreTemporaryNonMatchingChoiceCount()
        {
            // When the sides should match, temporary differences in choice count between sides are
            // ignored.
            return _indicatorAdjustmentsShouldMatchBetweenSides(_indicators);
        }
    }
}
