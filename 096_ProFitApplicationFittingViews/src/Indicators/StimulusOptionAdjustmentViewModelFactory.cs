using System;
using PRINOZO.VirtualFitting.Features.Indicators;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.EventTransactions;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// The view model factory for Stimulus selecton option adjustments
    /// </summary>
    /// <remarks>
    /// This is a fitting view model factory only because we need access to the FittingInstrument
    /// and we want to maintain SideConversions in one place. 
    /// </remarks>
    public class StimulusOptionAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
    {
        /// <summary>
        /// Passed unchanged to every mediator this factory creates.
        /// </summary>
        protected IReadOnlyPair<IIndicator> _indicators;
        protected Func<IReadOnlyPair<IIndicator>, bool> _indicatorAdjustmentsShouldMatchBetweenSides;

        /// <summary>
        /// Facotry constructor
        /// </summary>
        /// <param name="indicators">The Indicators to scope the stimulus positions for</param>
        /// <param name="indicatorAdjustmentsShouldMatchBetweenSides">Determines if adjustments between sides should match</param>
        public StimulusOptionAdjustmentViewModelFactory(IReadOnlyPair<IIndicator> indicators, Func<IReadOnlyPair<IIndicator>, bool> indicatorAdjustmentsShouldMatchBetweenSides) : base(BinauralEnablingMode.OR)
        {
            _indicators = indicators;
            AreBinauralDifferencesSupported = true;
            _indicatorAdjustmentsShouldMatchBetweenSides = indicatorAdjustmentsShouldMatchBetweenSides;
        }

        /// <summary>
        /// Create a new binaural option adjustment mediator based on this optiona adjustment template
        /// </summary>
        public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(
            Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos,
            IEventTransactionManager eventTransactionManager)
        {
            // The indicator pair and match rule go to the mediator, which needs them for labels
            // and for the choice-count check.
            return new StimulusOptionAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, _indicators, _indicatorAdjustmentsShouldMatchBetweenSides);
        }

        /// <summary>
        /// Create an option adjustment view model for the given option adjustment definition
        /// </summary>
        /// <param name="fi">The fitting instrument</param>
        /// <param name="mediator">Option adjustment mediator instance used to create this view model</param>
        /// <param name="adjustmentInfo">NG adjustment info</param>
        public override OptionAdjustmentViewModel<int> CreateOptionAdjustmentViewModel(
            IFittingInstrument fi, OptionAdjustmentMediator<int> mediator, AdjustmentInfo<int> adjustmentInfo)
        {
            // The fitting instrument's side is converted here so each view-model is bound to a
            // FittingSide.
            return new NGIndicatorOptionAdjustmentViewModel(
                mediator, SideConversions.ToFittingSide(fi.Side), adjustmentInfo.Adjustment,
                ChoiceToolTipSource, sortChoices: SortChoices);
        }
    }
}
