/*
 * Option mediator that limits the visible choices to a fixed set of positions given at
 * construction; everything else is inherited from OptionAdjustmentMediator.
 */
using System.Collections.Generic;
using System.Linq;
using ProFit.Application.FittingLogicCore;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    internal class FilteredOptionAdjustmentMediator<T> : OptionAdjustmentMediator<T>
    {
        public FilteredOptionAdjustmentMediator(System.Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager,
            IEnumerable<T> desiredPositions)
            : base(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager)
        {
            _desiredPositions = desiredPositions;
        }

        private readonly IEnumerable<T> _desiredPositions;

        /// <summary>
        /// A choice is shown only when that side has an adjustment and the item is in the desired
        /// set, using default equality.
        /// </summary>
        public override bool IsChoiceVisible(FittingSide side, T item)
        {
            return OptionAdjustments[side] != null && _desiredPositions.Contains(item);
        }
    }
}
