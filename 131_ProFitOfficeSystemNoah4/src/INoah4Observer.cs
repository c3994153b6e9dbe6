using Zenrovio.Shared.Controls.WPF;
using System;
using System.Windows;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.Interface;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.Noah4
{
    /// <summary>
    /// NOAH interface that provides limited access to specific NOAH UI methods as required by ProFit to
    /// perform operations its Noah4User instances.
    /// </summary>
    public interface INoah4Observer
    {
        /// <summary>
        /// Returns the path of the running executable.
        /// </summary>
        string ExecutablePath();

        /// <summary>
        /// Use this for UI work started from background threads; args are passed to the method in
        /// order.
        /// </summary>
        void ExecuteOnUIThread(Delegate method, params object[] args);

        /// <summary>
        /// Shuts down the NOAH application.
        /// </summary>
        void InvokeShutdown();

        void NavigateToWelcome();

        /// <summary>
        /// Gets a value indicating whether a fitting session is active.
        /// </summary>
        /// <returns><c>true</c> if a fitting session is active; otherwise, <c>false</c>.</returns>
        bool IsFittingSessionActive();

        /// <summary>
        /// Restores the cursor associated with the ProFit plugin's areas in NOAH's UI.
        /// </summary>
        /// <param name="cursorType">The type of cursor.</param>
        void RestoreCursor(CursorType cursorType);

        /// <summary>
        /// Sets the cursor associated with the ProFit plugin's areas in NOAH's UI.
        /// </summary>
        /// <param name="cursorType">The type of cursor.</param>
        void SetCursor(CursorType cursorType);

        /// <summary>
        /// Attempts to exit the current fitting session.
        /// </summary>
        /// <returns><c>true</c> if the session exited successfully; otherwise, <c>false</c>.</returns>
        /// <remarks>Will always return <c>true</c> if no session was opened.</remarks>
        bool AttemptExitSession(
            bool isShuttingDown = false,
            string savePromptMessage = null,
            string exitPromptMessage = null,
            string exitPromptCaption = null,
            CustomMessageBoxIcon? exitPromptIcon = null);

        /// <summary>
        /// Shows NOAH's custom system message box.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="caption">The text to be displayed in the title bar of the message box.</param>
        /// <param name="buttons">Specifies the buttons that are displayed on the message box.</param>
        /// <param name="icon">Specifies the icon that is displayed by the message box.</param>
        /// <returns>true if operation succeeded; else false</returns>
        bool ShowUIMessageBox(
            string message,
            string caption,
            MessageBoxButtons buttons,
            CustomMessageBoxIcon icon);

        /// <summary>
        /// The user picks one patient from the two candidates in the pair.
        /// </summary>
        OfficeSystem.OfflinePatient PromptForOfflinePatient(IReadOnlyPair<OfficeSystem.OfflinePatient> potentialOfflinePatients);

        /// <summary>
        /// Shown when remote programming cannot automatically select a patient; the argument gives
        /// the reason.
        /// </summary>
        void ShowRemoteProgrammingInitiationPatientSelectionError(Interfaces.SelectPatientResult autoSelectResult);

        void CloseSplashScreen();

        void PrintAudiogram();

        /// <summary>
        /// When didUpdateAudiogramData is false, callers leave the stored audiogram unchanged. The
        /// format describes updatedAudiogramData and must be passed on together with it.
        /// </summary>
        bool LaunchStandaloneAudiogramModule(
            byte[] audiogramData,
            out byte[] updatedAudiogramData,
            out bool didUpdateAudiogramData,
            out OfficeSystemAudiogramFormat audiogramFormat,
            out bool printAudiogram);

        /// <summary>
        /// Begin and End go in pairs around showing a window owned by another program.
        /// </summary>
        void ShowThirdPartyWindowBegin();
        void ShowThirdPartyWindowEnd();

        /// <summary>
        /// Returns the fitting report as bytes; session notes are added when the flag is true.
        /// </summary>
        byte[] SerializeFittingReport(bool autoIncludeSessionNotes);
    }
}
