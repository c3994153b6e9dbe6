using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.MVC;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;

namespace ProFit.Application.TechnicalToolbox.Tools
{
    /// <summary>
    /// View Model class for the Tools screen
    /// </summary>
    public class ToolsViewModel : SideAwareViewModel
    {
        /// <summary>
        /// One side view model per side; a side with no supported instrument stays unset, so Left
        /// or Right can be null.
        /// </summary>
        private readonly Pair<ToolsSideViewModel> _sides = new();
        public ToolsViewModel(FittingModel fittingModel) : base(fittingModel)
        {
            // Each supported instrument is stored by its Side; if two instruments report the same
            // side, the later one replaces the earlier.
            foreach (var fittingInstrument in fittingModel!.SupportedFittingInstruments!)
            {
                _sides[fittingInstrument.Side] = new ToolsSideViewModel(fittingInstrument!);
            }
        }

        /// <summary>
        /// Not supported in remote fitting or when any present side is simulated; a side that is
        /// absent does not block support.
        /// </summary>
        public bool IsSupported => !FittingModel.IsRemoteFitting
                                     && (Left is null || !FittingModel.IsSideSimulated(Side.Left))
                                     && (Right is null || !FittingModel.IsSideSimulated(Side.Right));
        
        #region Sides ------------------------------------------------------------------

        /// <inheritdoc cref="Left"/>
        /// <summary>
        /// Gets the view model associated with the left side in the pair
        /// </summary>
        public ToolsSideViewModel Left => _sides.Left;

        /// <inheritdoc cref="Right"/>
        /// <summary>
        /// Gets the view model associated with the right side in the pair
        /// </summary>
        public ToolsSideViewModel Right => _sides.Right;

        #endregion------------------

        #region Title ------------------------------------------------------------------

        /// <inheritdoc cref="Title"/>
        /// <summary>
        /// Gets the title of this UI group
        /// </summary>
        public override string Title => "Tools";

        #endregion
    }
}
