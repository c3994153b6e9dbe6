/*
 * Design-time sample for the manual acclimation panel. The constructor gives the binaural
 * experience level adjustment the same three choices on the right, left and active sides. It then
 * creates a single-ear sample for each side and fixes the fitting sides. Every property is
 * get-only, so the preview never changes after construction.
 */
using ProFit.Application.FittingViews.AdjustmentBinding.DesignTime;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Framework.Components;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public class ManualAcclimationDesignTimeViewModel : PropertyChangedViewModel
    {
        #region Public Methods

        public ManualAcclimationDesignTimeViewModel()
        {
            // Choices are added in the order 3, 2, 1, so the list shows the highest level first,
            // and 2 is the one flagged selected on each side.
            ExperienceManagerAdjustment = new ProFit.Application.FittingViews.AdjustmentBinding.DesignTime.BinauralOptionAdjustmentDesignTimeViewModel();
            ExperienceManagerAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "3", IsEnabled = true });
            ExperienceManagerAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });
            ExperienceManagerAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });

            ExperienceManagerAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "3", IsEnabled = true });
            ExperienceManagerAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });
            ExperienceManagerAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });

            ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "3", IsEnabled = true });
            ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });
            ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });

            // SelectedChoice is a new object with the same name and flags as the listed choice 2,
            // not the list entry itself.
            ExperienceManagerAdjustment.RightAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };
            ExperienceManagerAdjustment.LeftAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };
            ExperienceManagerAdjustment.ActiveAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };

            // Both ears use the same sample class, so they show identical flags.
            LeftSideViewModel = new ManualAcclimationSingleSideDesignTimeViewModel();
            RightSideViewModel = new ManualAcclimationSingleSideDesignTimeViewModel();

            // Binaural as the current and supported side shows both ears, and CrosTransmitterSide
            // is Right.
            CurrentSide = FittingSide.Binaural;
            SupportedSide = FittingSide.Binaural;
            CrosTransmitterSide = FittingSide.Right;
        }

        public BinauralOptionAdjustmentDesignTimeViewModel ExperienceManagerAdjustment { get; }

        public ManualAcclimationSingleSideDesignTimeViewModel LeftSideViewModel { get; }
        public ManualAcclimationSingleSideDesignTimeViewModel RightSideViewModel { get; }

        /// <summary>
        /// Both support flags are constant true, so any part of the view that depends on them is
        /// shown in the preview.
        /// </summary>
        public bool IsInitialFitSupported => true;
        public bool IsExtraGainSupported => true;

        public FittingSide CurrentSide { get; }
        public FittingSide SupportedSide { get; }
        public FittingSide CrosTransmitterSide { get; }

        #endregion Public Methods
    }
}
