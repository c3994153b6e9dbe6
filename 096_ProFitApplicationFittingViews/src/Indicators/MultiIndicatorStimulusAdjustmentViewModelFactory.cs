/*
 * Factory that creates a combined-indicator stimulus mediator and a view model for each
 * instrument. It keeps the list of left/right indicator pairs it was built with and hands that
 * same list to every mediator it creates. It also allows the two sides to differ.
 */
using System;
using System.Collections.Generic;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.Indicators;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;
using PRINOZO.VirtualFitting.Features.Indicators;

namespace ProFit.Application.FittingViews.Indicators
{
    public class MultiIndicatorStimulusAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
    {
        /// <summary>
        /// Each entry pairs the left and right indicators found at the same index. The mediator
        /// reads entry 0.
        /// </summary>
        protected IList<Pair<IIndicator>> _indicatorList;

        public MultiIndicatorStimulusAdjustmentViewModelFactory(IList<Pair<IIndicator>> indicatorList)
            : base(BinauralEnablingMode.OR)
        {
            _indicatorList = indicatorList;
            AreBinauralDifferencesSupported = true;
        }

        public override OptionAdjustmentMediator<int> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<int>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            return new MultiIndicatorStimulusOptionAdjustmentMediator(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, _indicatorList);
        }

        public override OptionAdjustmentViewModel<int> CreateOptionAdjustmentViewModel(IFittingInstrument fi, OptionAdjustmentMediator<int> mediator, AdjustmentInfo<int> adjustmentInfo)
        {
            // The instrument's side is converted to a FittingSide for the view model.
            return new NGIndicatorOptionAdjustmentViewModel(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource, SortChoices);
        }
    }
}
