/*
 * Factory that makes the acclimation on/off adjustment use
 * GainAcclimationEnabledAdjustmentMediator, giving each mediator the side filter received at
 * construction.
 */
using System;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    internal class GainAcclimationEnabledAdjustmentViewModelFactory : BooleanAdjustmentViewModelFactory
    {
        public Func<FittingSide, FittingSide> _enabledSideFilter { get; }

        public GainAcclimationEnabledAdjustmentViewModelFactory(Func<FittingSide, FittingSide> enabledSideFilter)
        {
            _enabledSideFilter = enabledSideFilter;
        }

        public override BooleanAdjustmentMediator CreateBooleanAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // The applyChangesBinaurally argument is not passed on, because the mediator uses its
            // own rule, which always returns false. A null filter is allowed and leaves the side
            // unchanged.
            return new GainAcclimationEnabledAdjustmentMediator(booleanAdjustmentInfos, eventTransactionManager, _enabledSideFilter);
        }
    }
}
