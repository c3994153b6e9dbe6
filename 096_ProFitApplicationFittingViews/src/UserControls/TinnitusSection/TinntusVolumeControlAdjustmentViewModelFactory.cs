using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.UserControls.TinnitusSection
{
    /// <summary>
    /// Handles Creating Option Adjustment View Models for Tinnitus Volume Control Adjustments
    /// </summary>
    public class TinntusVolumeControlAdjustmentViewModelFactory : OptionAdjustmentViewModelFactory<int>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TinntusVolumeControlAdjustmentViewModelFactory"/> class.
        /// </summary>
        public TinntusVolumeControlAdjustmentViewModelFactory() : base(BinauralEnablingMode.OR)
        {
        }

        /// <summary>
        /// Creates an Option Adjustment View Model based on the given adjustment info
        /// </summary>
        /// <param name="fi">The instrument to get the correct tinnitus settings for</param>
        /// <param name="mediator">The specific type of mediator that handles the specific choice ints</param>
        /// <param name="adjustmentInfo">The information about the desired option adjustment view model based off the adjustment</param>
        /// <returns>A specific Volume Control Option Adjustment View Model</returns>
        public override OptionAdjustmentViewModel<int> CreateOptionAdjustmentViewModel(IFittingInstrument fi,
            OptionAdjustmentMediator<int> mediator, AdjustmentInfo<int> adjustmentInfo)
        {
            // Passes the instrument's side on, converted to a fitting side, so the view model
            // serves one ear while sharing this factory's tooltip source and sorter.
            return new TinnitusVolumeOptionAdjustmentViewModel(mediator, fi.Side.ToFittingSide(), adjustmentInfo.Adjustment, ChoiceToolTipSource, Sorter);
        }
    }
}
