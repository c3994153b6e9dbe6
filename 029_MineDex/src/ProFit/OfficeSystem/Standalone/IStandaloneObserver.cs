using PRINOZO.VirtualFitting.ComponentFramework.Data;

using ProFit.OfficeSystem.Interface;
using ProFit.Framework.Components;
using ProFit.Controls.CustomMessageCore;

namespace ProFit.OfficeSystem.Standalone
{
    /// <summary>
    /// Callbacks the host supplies for hearing-test entry, patient prompts, printing and ending
    /// sessions.
    /// </summary>
    public interface IStandaloneObserver
    {
        /// <summary>
        /// Allows the standalone to launch audiogram entry, optionally passing in initial audiogram data (which may be null or zero-length).
        /// Note that you will not be able to access the status of the settings until AFTER the mode has been exited (it's run modally).
        /// </summary>
        bool LaunchStandaloneAudiogramModule(byte[] audiogramData, out byte[] updatedAudiogramData, out bool didUpdateAudiogramData, out OfficeSystemAudiogramFormat audiogramFormat, out bool printAudiogram,
                                              Pair<IAudiogram> nextGenAudiograms = null, bool displaySidebar = false, string filePath = null);
        /// <summary>
        /// Asks the user for a patient when no patient record is available.
        /// </summary>
        ProFit.OfficeSystem.OfficeSystem.OfflinePatient PromptForOfflinePatient();
        void PrintAudiogram();
        bool IsFittingSessionActive { get; }
        /// <summary>
        /// Returns whether the session was actually ended; optional text and icon customise the
        /// save and exit prompts.
        /// </summary>
        bool AttemptExitSession(bool isShuttingDown = false, string savePromptMessage = null, string exitPromptMessage = null, string exitPromptCaption = null, CustomMessageBoxIcon? exitPromptIcon = null);
        /// <summary>
        /// Returns the host to its welcome screen.
        /// </summary>
        void NavigateToWelcome();
    }
}
