/*
 * Fixed sample values for one ear of the automatic acclimation panel, for a designer preview: all
 * three state flags are true at once, progress is 30 degrees, the commands are null, and every
 * getter returns a constant, so no change notification is ever raised.
 */
using ProFitStringEnums;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows.Input;

namespace ProFit.Application.FittingViews.GainAcclimation
{
    public class AutoAccSingleSideDesignTimeViewModel : PropertyChangedViewModel
    {
        public bool AutoAccIsInSetup => true;
        public bool AutoAccIsInProgress => true;
        public bool AutoAccIsComplete => true;

        public string AutoAccState => "Setup";
        public string TimeRemainingInDays => "10 days";
        public bool StartLevelIsTwo => false;
        public double ProgressDegrees => 30;
        public ICommand SyncWithOtherSideCommand { get; } = null;
        public ICommand ResetCommand { get; } = null;
        public string PauseResumeButtonLabel => "Pause";
        public string PauseResumeButtonTooltip { get; } = string.Empty;
        public ICommand TogglePauseResumeCommand { get; } = null;
        public ICommand ToggleEnabledCommand { get; } = null;
        public bool IsSyncEnabled = false;
    }
}
