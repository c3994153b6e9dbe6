/*
 * Supplies fixed sample data for the experience manager views. It has two panel view models, one
 * for automatic and one for manual acclimation, and a single-side model for each. Every value is
 * hard-coded in a constructor or an expression-bodied property, and nothing raises change
 * notifications after construction. All commands return null, so a bound button has nothing to
 * execute. The manual single-side class uses the same three property names as
 * ManualAcclimationSingleSideViewModel, so bindings by those names find values here too.
 */
using System.Windows.Input;
using ProFit.Application.FittingViews.AdjustmentBinding.DesignTime;
using ProFit.Controls.General.WPF;
using ProFit.Framework.Components;
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.Application.FittingViews.ExperienceManager
{
    /// <summary>
    /// Sample model for the automatic acclimation panel. Each binaural adjustment gets the same
    /// choices three times, for the right, left and active sides, so whichever side a binding reads
    /// shows the same picture. The side values describe a binaural case, with CrosTransmitterSide
    /// set to Right.
    /// </summary>
    public class AutoAcclimationDesignTimeViewModel : PropertyChangedViewModel
    {
        public AutoAcclimationDesignTimeViewModel()
        {
            DurationAdjustment = new BinauralOptionAdjustmentDesignTimeViewModel();
            // Two duration units are offered, with Months flagged as selected. The IsSelected flag
            // on the list entry and the SelectedChoice set below are separate assignments, so
            // changing the sample means changing both.
            DurationAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "Days", IsEnabled = true });
            DurationAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "Months", IsEnabled = true, IsSelected = true });

            DurationAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "Days", IsEnabled = true });
            DurationAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "Months", IsEnabled = true, IsSelected = true });

            DurationAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "Days", IsEnabled = true });
            DurationAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "Months", IsEnabled = true, IsSelected = true });


            // SelectedChoice is set after the lists are filled. It is a separate object carrying
            // the same Name and flags as the entry marked IsSelected above.
            DurationAdjustment.RightAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice() { Name = "Months", IsEnabled = true, IsSelected = true };
            DurationAdjustment.LeftAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice() { Name = "Months", IsEnabled = true, IsSelected = true };
            DurationAdjustment.ActiveAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice() { Name = "Months", IsEnabled = true, IsSelected = true };

            StartingLevelAdjustment = new BinauralOptionAdjustmentDesignTimeViewModel();
            // Starting levels 1 and 2 are offered, with 2 selected both by the flag and by
            // SelectedChoice below.
            StartingLevelAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "1", IsEnabled = true });
            StartingLevelAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "2", IsEnabled = true, IsSelected = true });

            StartingLevelAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "1", IsEnabled = true });
            StartingLevelAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "2", IsEnabled = true, IsSelected = true });

            StartingLevelAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "1", IsEnabled = true });
            StartingLevelAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice() { Name = "2", IsEnabled = true, IsSelected = true });


            StartingLevelAdjustment.RightAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice() { Name = "2", IsEnabled = true, IsSelected = true };
            StartingLevelAdjustment.LeftAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice() { Name = "2", IsEnabled = true, IsSelected = true };
            StartingLevelAdjustment.ActiveAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice() { Name = "2", IsEnabled = true, IsSelected = true };

            // The on/off toggle is on and enabled for right, left and active alike.
            IsEnabledAdjustment = new BinauralBooleanAdjustmentDesignTimeViewModel();
            IsEnabledAdjustment.RightAdjustment.IsSelected = true;
            IsEnabledAdjustment.RightAdjustment.IsEnabled = true;
            IsEnabledAdjustment.LeftAdjustment.IsSelected = true;
            IsEnabledAdjustment.LeftAdjustment.IsEnabled = true;
            IsEnabledAdjustment.ActiveAdjustment.IsSelected = true;
            IsEnabledAdjustment.ActiveAdjustment.IsEnabled = true;

            // The two sides are distinct instances of the same sample class, so left and right
            // show identical values.
            LeftSideViewModel = new AutoAccSingleSideDesignTimeViewModel();
            RightSideViewModel = new AutoAccSingleSideDesignTimeViewModel();
            CurrentSide = FittingSide.Binaural;
            SupportedSide = FittingSide.Binaural;
            CrosTransmitterSide = FittingSide.Right;
        }

        /// <summary>
        /// These are read-only after construction, and the class never raises PropertyChanged for
        /// them, so the sample stays fixed.
        /// </summary>
        public BinauralOptionAdjustmentDesignTimeViewModel DurationAdjustment { get; }
        public BinauralOptionAdjustmentDesignTimeViewModel StartingLevelAdjustment { get; }
        public BinauralBooleanAdjustmentDesignTimeViewModel IsEnabledAdjustment { get; }

        public AutoAccSingleSideDesignTimeViewModel LeftSideViewModel { get; }
        public AutoAccSingleSideDesignTimeViewModel RightSideViewModel { get; }
        public FittingSide CurrentSide { get; }
        public FittingSide SupportedSide { get; }
        public FittingSide CrosTransmitterSide { get; }
    }

    /// <summary>
    /// Sample model for the manual acclimation panel. It is built like the automatic one, but holds
    /// a single experience-level adjustment.
    /// </summary>
    public class ManualAcclimationDesignTimeViewModel : PropertyChangedViewModel
    {
        public ManualAcclimationDesignTimeViewModel()
        {
            ExperienceManagerAdjustment = new BinauralOptionAdjustmentDesignTimeViewModel();

            // Levels are added in descending order (3, 2, 1) with 2 selected. A collection-bound
            // list shows entries in this insertion order.
            ExperienceManagerAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "3", IsEnabled = true });
            ExperienceManagerAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });
            ExperienceManagerAdjustment.RightAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });

            ExperienceManagerAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "3", IsEnabled = true });
            ExperienceManagerAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });
            ExperienceManagerAdjustment.LeftAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });

            ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "3", IsEnabled = true });
            ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true });
            ExperienceManagerAdjustment.ActiveAdjustment.AvailableChoices.Add(new OptionAdjustmentDesignTimeChoice { Name = "1", IsEnabled = true });


            ExperienceManagerAdjustment.RightAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };
            ExperienceManagerAdjustment.LeftAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };
            ExperienceManagerAdjustment.ActiveAdjustment.SelectedChoice = new OptionAdjustmentDesignTimeChoice { Name = "2", IsEnabled = true, IsSelected = true };

            LeftSideViewModel = new ManualAcclimationSingleSideDesignTimeViewModel();
            RightSideViewModel = new ManualAcclimationSingleSideDesignTimeViewModel();
            CurrentSide = FittingSide.Binaural;
            SupportedSide = FittingSide.Binaural;
            CrosTransmitterSide = FittingSide.Right;
        }

        public BinauralOptionAdjustmentDesignTimeViewModel ExperienceManagerAdjustment { get; }
        public ManualAcclimationSingleSideDesignTimeViewModel LeftSideViewModel { get; }
        public ManualAcclimationSingleSideDesignTimeViewModel RightSideViewModel { get; }
        /// <summary>
        /// Both capability flags are constant true, so the sample always reports initial fit and
        /// extra gain as supported.
        /// </summary>
        public bool IsInitialFitSupported => true;
        public bool IsExtraGainSupported => true;
        public FittingSide CurrentSide { get; }
        public FittingSide SupportedSide { get; }
        public FittingSide CrosTransmitterSide { get;  }
    }

    /// <summary>
    /// Sample counterpart of ManualAcclimationSingleSideViewModel. The live class derives
    /// IsExtraGainSupported and AutoAccIsOn from the side's gain acclimation feature; here they are
    /// constants, with extra gain supported and automatic mode off.
    /// </summary>
    public class ManualAcclimationSingleSideDesignTimeViewModel : PropertyChangedViewModel
    {
        public bool IsTransitionSupported => true;

        public bool IsExtraGainSupported => true;

        public bool AutoAccIsOn => false;
    }

    /// <summary>
    /// Sample single-side automatic acclimation state. The three state flags are all true at once
    /// and AutoAccState reads Setup, so every element keyed to any of the three states receives
    /// true in the sample.
    /// </summary>
    public class AutoAccSingleSideDesignTimeViewModel : PropertyChangedViewModel
    {
        public bool IsSyncEnabled;
        public bool AutoAccIsInSetup => true;
        public bool AutoAccIsInProgress => true;
        public bool AutoAccIsComplete => true;
        public string AutoAccState => "Setup";
        public string TimeRemainingInDays => "10 days";
        public bool StartLevelIsTwo => false;
        public double ProgressDegrees => 30;
        /// <summary>
        /// The four commands are null. A button bound to a null command stays enabled and does
        /// nothing when clicked.
        /// </summary>
        public ICommand SyncWithOtherSideCommand => null;
        public ICommand ResetCommand => null;
        public string PauseResumeButtonLabel => "Pause";
        public string PauseResumeButtonTooltip => string.Empty;
        public ICommand TogglePauseResumeCommand => null;
        public ICommand ToggleEnabledCommand => null;
    }
}
