/*
 * Mediates option adjustments and shows a choice only when the position map marks that position as
 * enabled.
 */
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using ProFit.Framework.Components;
using System;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    public class TaperVisibilityOptionAdjustmentMediator<T> : OptionAdjustmentMediator<T>
    {
        public TaperVisibilityOptionAdjustmentMediator(
            Func<bool> applyChangesBinaurally,
            Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos,
            IEventTransactionManager eventTransactionManager,
            CancelPositionChangeFunc<T> cancelPositionChangeFunc = null
        ) : base(
            applyChangesBinaurally,
            mediatedAdjustmentInfos,
            eventTransactionManager,
            cancelPositionChangeFunc
        ) {}
        public override bool IsChoiceVisible(FittingSide side, T position)
        {
            // If any step of this lookup throws, the exception is discarded and the choice stays
            // visible.
            try
            {
                return this.AdjustmentViewModels[side].OptionAdjustment.PositionMap[position].Enabled;
            }
            catch
            {
                return true;
            }
        }
    }
}
