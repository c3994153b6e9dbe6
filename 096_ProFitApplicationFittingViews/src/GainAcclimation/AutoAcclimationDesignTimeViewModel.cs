/*
 * Builds fixed sample data for the automatic acclimation panel at design time. The constructor
 * fills three binaural adjustments (duration, starting level and on/off), each with the same
 * right, left and active sides. It then attaches one single-ear sample per side and fixes the
 * fitting sides. Every property is get-only, so the values set in the constructor never change and
 * no change notification is raised.
 */
using ProFit.Application.FittingViews.AdjustmentBinding;
using ProFit.Application.FittingViews.AdjustmentBinding.DesignTime;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System.Security.AccessControl;
using ProFit.Framework.Components;
using ProFit.Application.FittingLogicCore;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public class AutoAcclimationDesignTimeViewModel : PropertyChangedViewModel
    {
        #region Public Methods

        public AutoAcclimationDesignTimeViewModel()
        {
            // Each side lists Days then Months, with Months marked selected. The right, left and
            // active sides are filled separately, so a choice added to only one of them appears on
            // that side alone.
            DurationAdjustment = new ProFit.Application.FittingViews.AdjustmentBinding.DesignTime.BinauralOptionAdjustmentDesignTimeViewModel();
            DurationAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "Days", IsEnabled= true });
            DurationAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "Months", IsEnabled = true, IsSelected = true });

            DurationAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "Days", IsEnabled = true });
            DurationAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "Months", IsEnabled = true, IsSelected = true });

            DurationAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "Days", IsEnabled = true });
            DurationAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "Months", IsEnabled = true, IsSelected = true });

            // SelectedChoice gets a new object with the same name and flags as the listed Months
            // entry, not the entry taken from AvailableChoices.
            DurationAdjustment.RightAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "Months", IsEnabled = true, IsSelected = true };
            DurationAdjustment.LeftAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "Months", IsEnabled = true, IsSelected = true };
            DurationAdjustment.ActiveAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "Months", IsEnabled = true, IsSelected = true };

            // Starting level offers choices 1 and 2 on each side, with 2 both flagged selected in
            // the list and set as SelectedChoice.
            StartingLevelAdjustment =    new ProFit.Application.FittingViews.AdjustmentBinding.DesignTime.BinauralOptionAdjustmentDesignTimeViewModel();
            StartingLevelAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });
            StartingLevelAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });

            StartingLevelAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });
            StartingLevelAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });

            StartingLevelAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });
            StartingLevelAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });

            StartingLevelAdjustment.RightAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };
            StartingLevelAdjustment.LeftAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };
            StartingLevelAdjustment.ActiveAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };

            // The on/off adjustment is boolean: each side is both selected and enabled, so the
            // preview shows the feature switched on and editable on both ears.
            IsEnabledAdjustment = new ProFit.Application.FittingViews.AdjustmentBinding.DesignTime.BinauralBooleanAdjustmentDesignTimeViewModel();
            IsEnabledAdjustment.RightAdjustment.IsSelected = true;
            IsEnabledAdjustment.RightAdjustment.IsEnabled = true;
            IsEnabledAdjustment.LeftAdjustment.IsSelected = true;
            IsEnabledAdjustment.LeftAdjustment.IsEnabled = true;
            IsEnabledAdjustment.ActiveAdjustment.IsSelected = true;
            IsEnabledAdjustment.ActiveAdjustment.IsEnabled = true;

            // Left and right use the same sample class, so both ears show identical values.
            LeftSideViewModel = new AutoAccSingleSideDesignTimeViewModel();
            RightSideViewModel = new AutoAccSingleSideDesignTimeViewModel();

            // Binaural as both the current and supported side puts both ears in the preview, and
            // CrosTransmitterSide is fixed at Right.
            CurrentSide = FittingSide.Binaural;
            SupportedSide = FittingSide.Binaural;
            CrosTransmitterSide = FittingSide.Right;
        }

        public BinauralOptionAdjustmentDesignTimeViewModel DurationAdjustment { get; }
        public BinauralOptionAdjustmentDesignTimeViewModel StartingLevelAdjustment { get; }
        public BinauralBooleanAdjustmentDesignTimeViewModel IsEnabledAdjustment { get; }

        public AutoAccSingleSideDesignTimeViewModel LeftSideViewModel { get; }
        public AutoAccSingleSideDesignTimeViewModel RightSideViewModel { get; }

        public FittingSide CurrentSide { get; }
        public FittingSide SupportedSide { get; }
        public FittingSide CrosTransmitterSide { get; }
        #endregion Public Methods

    }
}
