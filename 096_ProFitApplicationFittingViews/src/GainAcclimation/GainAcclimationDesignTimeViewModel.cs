/*
 * Top-level design-time sample for the gain acclimation view. The constructor creates one
 * automatic and one manual acclimation sample, sets the current and supported side to Binaural,
 * and sets CrosTransmitterSide to Right. Every property is get-only, so the preview data stays as
 * built.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AdjustmentBinding.DesignTime;
using ProFit.Framework.Utils;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public class GainAcclimationDesignTimeViewModel : PropertyChangedViewModel
    {
        #region Public Methods

        public GainAcclimationDesignTimeViewModel()
        {
            // Each sample builds its own child data in its constructor, so nothing more needs to
            // be set here.
            AutoAccViewModel = new AutoAcclimationDesignTimeViewModel();
            ManualAccViewModel = new ManualAcclimationDesignTimeViewModel();

            CurrentSide = FittingSide.Binaural;
            SupportedSide = FittingSide.Binaural;
            CrosTransmitterSide = FittingSide.Right;
        }

        public AutoAcclimationDesignTimeViewModel AutoAccViewModel { get; }
        public ManualAcclimationDesignTimeViewModel ManualAccViewModel { get; }

        public FittingSide CurrentSide { get; }
        public FittingSide SupportedSide { get; }
        public FittingSide CrosTransmitterSide { get; }

        #endregion Public Methods
    }
}
