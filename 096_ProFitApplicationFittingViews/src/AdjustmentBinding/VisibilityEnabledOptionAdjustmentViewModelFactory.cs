using System;

using ProFit.Application.FittingLogicCore.EventTransactions;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// An option adjustment bound view model factory for visibility / enable / disable relationships.
    /// </summary>
    /// <typeparam name="T">The type of the option.</typeparam>
    /// <seealso cref="ProFit.Application.FittingViews.AdjustmentBinding.OptionAdjustmentViewModelFactory{T}" />
    internal class VisibilityEnabledOptionAdjustmentViewModelFactory<T> : OptionAdjustmentViewModelFactory<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VisibilityEnabledOptionAdjustmentViewModelFactory{T}"/> class.
        /// </summary>
        public VisibilityEnabledOptionAdjustmentViewModelFactory()
            : base(BinauralEnablingMode.OR)
        {
            // Left and right are allowed to differ, unlike factories that keep both ears
            // identical.
            AreBinauralDifferencesSupported = true;
        }

        /// <summary>
        /// Creates an option adjustment mediator.
        /// </summary>
        /// <param name="applyChangesBinaurally">A <see langword="delegate"/> that determines if left and right sides should be changed or not.</param>
        /// <param name="mediatedAdjustmentInfos">The mediated adjustments.</param>
        /// <param name="eventTransactionManager">The event transaction manager.</param>
        /// <returns>A <see cref="TaperVisibilityOptionAdjustmentMediator{T}" />.</returns>
        public override OptionAdjustmentMediator<T> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally, Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // The mediator receives this factory's CancelPositionChangeFunc, so the cancel rule
            // set on the factory also applies to changes made through the mediator on both sides.
            return new TaperVisibilityOptionAdjustmentMediator<T>(applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, CancelPositionChangeFunc);
        }
    }
}
