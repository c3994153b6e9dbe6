/*
 * Gathers the app's navigation entry points behind one interface: a URI command resolver, a way to
 * block the UI while an action runs, and one ICommand for each target screen or dialog. Callers
 * bind to these commands or execute them instead of switching views themselves, so the
 * implementation decides how each navigation is carried out.
 */
using ProFit.Framework.Components;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using System;
using System.Windows.Input;

namespace ProFit.Controls.General.WPF
{
    public interface INavigationServices
    {
        IUriCommandResolver UriCommandResolver { get; }
        /// <summary>
        /// The returned IDisposable marks the end of the blocking context, so dispose it, for
        /// example with a using block, once the action finishes. releaseButtonViewModel defaults to
        /// null, so callers need not supply a button.
        /// </summary>
        IDisposable AcquireUIBlockingContext(UIActionCategory uiActionCategory, IButtonViewModel releaseButtonViewModel = null);

        /// <summary>
        /// Each property from here down exposes one navigation target as an ICommand, so views can
        /// bind buttons and menu items to it directly. Adding a destination means adding a property
        /// here and in every implementation.
        /// </summary>
        ICommand NavigateToAutoFit { get; }
        ICommand NavigateToFeedbackCanceller { get; }
        ICommand NavigateToMemories { get;  }
        ICommand NavigateToIndicators { get; }
        ICommand NavigateToSoundManager { get; }
        ICommand NavigateToUserControlsAssignUserControls { get; }
        ICommand NavigateToUserControlsPowerOnDelay { get; }
        ICommand NavigateToFrequencyTranslation { get; }
        ICommand NavigateToTinnitus { get; }
        ICommand NavigateToFittingSummary { get; }
        ICommand NavigateToCros { get; }
        ICommand NavigateToPatientToolsSelfCheck { get; }
        ICommand NavigateToWirelessConfigurationAccessories { get; }
        ICommand NavigateToAudioStreaming { get; }
        ICommand NavigateToExperienceManager { get; }
        ICommand NavigateToQuickFit { get; }
        ICommand NavigateToFineTuningSliders { get; }
        ICommand NavigateToFineTuning { get; }
        ICommand NavigateToFineTuningTables { get; }
        ICommand NavigateToMusicFineTuningTables { get; }
        ICommand NavigateToAudioStreamingQuickFit { get; }
        ICommand NavigateToAudioStreamingFineTuningTables { get; }
        ICommand NavigateToAudioStreamingFineTuningSliders { get; }
        ICommand NavigateToRealEarMeasurement { get; }
        ICommand NavigateToTinnitusFittingWizard { get; }
        ICommand NavigateToScifModeDialog { get; }
        ICommand NavigateToBluetoothCommunicationDialog { get; }
        ICommand NavigateToMidFrequencyManagementSettings { get; }
        ICommand NavigateToSoundEnhancementDetails { get; }
        ICommand NavigateToFastCompressorDetails { get; }
        ICommand NavigateToAcousticAnalyzerComfortDetails { get; }
        ICommand NavigateToAcousticAnalyzerDirectionalityDetails { get; }
        ICommand NavigateToParisBluetoothStreamingAccessoryPairingInstructions { get; }
        ICommand NavigateToLEAudioAccessoryPairingInstructions { get; }
        ICommand NavigateToAcousticModelUpdated { get; }
        ICommand NavigateToSimulateFbcSettingsDialog { get; }
        ICommand NavigateToSimulateAutoFitSettingsDialog { get; }
    }
}
