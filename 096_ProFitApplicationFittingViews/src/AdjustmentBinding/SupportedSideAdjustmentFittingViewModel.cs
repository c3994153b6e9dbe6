/*
 * Lets a fitting view model choose which side its new binaural boolean and option adjustment view
 * models are built for. Both creation overrides forward to the base overloads that take an
 * explicit side. They pass CurrentSide when UseCurrentSideWhenCreatingBinauralAdjustmentViewModel
 * is true and SupportedSide otherwise. The flag is read at each creation call, so changing it
 * affects only view models created afterwards.
 */
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.AdjustmentBinding
{
    /// <summary>
    /// Adds the ability to explicitly set the side used when creating new bound adjustment view models.
    /// </summary>
    public class SupportedSideAdjustmentFittingViewModel : AdjustmentFittingViewModel
    {
        #region Constructor(s)

        public SupportedSideAdjustmentFittingViewModel(IFittingViewModelContext context) : base(context)
        {
        }

        #endregion
        
        #region Properites

        /// <summary>
        /// If true, use CurrentSide instead of SupportedSide in CreateBinauralAdjustmentViewModel methods.
        /// </summary>
        public bool UseCurrentSideWhenCreatingBinauralAdjustmentViewModel { get; set; }

        #endregion

        #region Override Methods

        /// <summary>
        /// The side is chosen at call time from the flag; the factory and getter are passed through
        /// unchanged.
        /// </summary>
        protected override BinauralBooleanAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel(IBooleanAdjustmentViewModelFactory viewModelFactory, GetAdjustment getAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getAdjustment,
                UseCurrentSideWhenCreatingBinauralAdjustmentViewModel ? CurrentSide : SupportedSide);
        }

        /// <summary>
        /// Same side choice as the boolean overload, applied to option adjustments of any position
        /// type T.
        /// </summary>
        protected override BinauralOptionAdjustmentCompositeViewModel CreateBinauralAdjustmentViewModel<T>(IOptionAdjustmentViewModelFactory<T> viewModelFactory, GetFittingAdjustment<T> getFittingAdjustment)
        {
            return CreateBinauralAdjustmentViewModel(viewModelFactory, getFittingAdjustment,
                UseCurrentSideWhenCreatingBinauralAdjustmentViewModel ? CurrentSide : SupportedSide);
        }

        #endregion
    }
}
