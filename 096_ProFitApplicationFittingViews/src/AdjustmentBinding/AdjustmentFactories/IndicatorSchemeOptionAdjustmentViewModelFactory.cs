using System;

using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding.AdjustmentFactories
{
    /// <summary>
    /// This class is used to create option adjustment view models for an IndicatorSchemes.  
    /// </summary>
    /// <typeparam name="T">An enumerated type.</typeparam>
    internal class IndicatorSchemeOptionAdjustmentViewModelFactory<T> : VisibilityEnabledOptionAdjustmentViewModelFactory<T>
    {
        /// <summary>
        /// This constructor takes the parameters we need to use to control whether changes made to the color
        /// schemes is applied in a binaural fashion or left/right fashion.  Normally this constructor will actually
        /// be supplied the value of the Beacon toggle button in the fitting view and the value of that toggle
        /// button when the IndicatorScheme was last changed from within this view.  For the case of indicator schemes,
        /// applying changes in an indaural fashion means if either the later toggle button was set or if the toggle
        /// button at the time each IndicatorScheme was last changed is set, then both IndicatorSchemes should be changed.
        /// Beacon toggle buttons do not have a concept of a global value, so we cannot use that logic.  To ensure that
        /// we change both indicator scheme color values if either toggle button was set, we are using the alternate
        /// constructor which takes in a function to determine which binaural logic to apply.
        /// </summary>
        /// <param name="applyChangesBinaurally">The function used to determine if changes should be applied binaurally.</param>
        internal IndicatorSchemeOptionAdjustmentViewModelFactory(Func<bool> applyChangesBinaurally) : base()
        {
            // Kept so the mediator uses this function rather than the one passed to
            // CreateOptionAdjustmentMediator.
            _applyChangesBinaurally = applyChangesBinaurally;
        }
        /// <summary>
        /// The applyChangesBinaurally argument is ignored in favour of the function given to the
        /// constructor, and selection state is combined with OR so a change made under either
        /// toggle state affects both sides.
        /// </summary>
        public override OptionAdjustmentMediator<T> CreateOptionAdjustmentMediator(Func<bool> applyChangesBinaurally,
            Pair<AdjustmentInfo<T>> mediatedAdjustmentInfos, IEventTransactionManager eventTransactionManager)
        {
            // The last argument is passed as a null function, so only _applyChangesBinaurally
            // decides binaural application.
            return new OptionAdjustmentMediator<T>(_applyChangesBinaurally, mediatedAdjustmentInfos, eventTransactionManager, default(CancelPositionChangeFunc<T>))
            {
                IsSelectedBinauralLogic = IsSelectedBinauralLogic.OR
            };
        }

        private readonly Func<Boolean> _applyChangesBinaurally;
    }
}
