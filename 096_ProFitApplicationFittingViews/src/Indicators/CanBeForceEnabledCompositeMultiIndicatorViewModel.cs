namespace ProFit.Application.FittingViews.Indicators
{
    using System.Linq;
    using PRINOZO.VirtualFitting.Features.Indicators;
    using ProFit.Application.FittingLogicCore.Indicators;
    using ProFit.Framework.Components;
    using ProFit.Framework.Utils;

    /// <summary>
    /// This class defines a composite indicator view model
    /// that has indicators that have particular states in
    /// which they can have themselves enabled.
    /// An instance of this class cannot be created, but
    /// one class that inherits from it is
    /// the Fall Management indicator where automatic
    /// fall management indicator has some functionality
    /// for the composite indicator force enabling.
    /// </summary>
    public abstract class CanBeForceEnabledCompositeMultiIndicatorViewModel : CompositeMultiIndicatorViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CanBeForceEnabledCompositeMultiIndicatorViewModel" /> class.
        /// </summary>
        /// <param name="model">The model for the indicator.</param>
        /// <param name="generateToneSequenceProvider">The provider used to help generate indicator tone sequences.</param>
        /// <param name="mediaPlayerService">The media player service.</param>
        /// <param name="context">The fitting view model context.</param>
        protected CanBeForceEnabledCompositeMultiIndicatorViewModel(CompositeIndicatorModel model, IGenerateToneSequenceProvider generateToneSequenceProvider, IMediaPlayerService mediaPlayerService, IFittingViewModelContext context)
            : base(model, generateToneSequenceProvider, mediaPlayerService, context)
        {
        }

        /// <summary>
        /// Gets a value indicating whether to force enable the indicators.
        /// </summary>
        /// <value>The value indicating whether to force enable the indicators.</value>
        public abstract bool IsForceEnabled { get; set; }

        // Returns a value indicating whether the provided indicator style catgory has
        // been enabled individually on one of the selected sides.
        protected override bool IsIndicatorStyleAvailable(IndicatorStyleCategory styleCategory)
        {
            // A style category counts as available only when an indicator of that category is
            // enabled on an ear, is selected on one of the current sides and exists on the current
            // side.
            return this.IndividualIndicators.Any(
                indicator =>
                    indicator?.IndicatorType?.Category == styleCategory
                    && (indicator.IsRightEnabled || indicator.IsLeftEnabled)
                    && this.CurrentSide.GetSingleSideIterator().Any(side => indicator.EnabledAdjustment.GetAdjustment(side)?.IsSelected ?? false)
                    && indicator.ExistsOnSide(this.CurrentSide));
        }
    }
}
