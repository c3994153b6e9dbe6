/*
 * Boolean adjustment factory whose mediator ignores the caller's binaural delegate. Instead it
 * gets a function that always returns false, so the mediator is told never to apply changes
 * binaurally.
 */
using System;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    class NeverApplyChangesBinaurallyBooleanAdjustmentViewModelFactory : BooleanAdjustmentViewModelFactory
    {
        #region Public Methods

        public override BooleanAdjustmentMediator CreateBooleanAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<bool>> booleanAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            return new BooleanAdjustmentMediator(() => false, booleanAdjustmentInfos, eventTransactionManager);
        }

        #endregion Public Methods
    }
}
