namespace ProFit.Framework.Communications
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.HearingAid;
    using ProFit.Framework.Communications.Interfaces;
    using ProFit.Framework.Communications.RemoteDeviceConnection;
    using ProFit.Framework.Components;
    using ProFit.Framework.Preferences.UserPreferences;
    using ProFit.OfficeSystem;
    using Shared.Framework.MVVM;
    using System;
    using System.Collections.Specialized;
    using System.Threading.Tasks;
    using Zenrovio.Shared.Controls.WPF;
    /// <summary>
    /// The UI surface used by communications code. It also decides reconnection retries through the
    /// inherited handler.
    /// </summary>
    public interface ICommunicationsUI : IDefaultReconnectionPlanRetryHandler
    {
        /// <summary>
        /// Provides access to UI feedback functionality for message display. An instance of this interface
        /// provides system feedback to the user for specific messages.
        /// </summary>
        IMessageUIProvider MessageProvider { get; }

        /// <summary>
        /// Built per communications manager, so services are tied to that manager's fitting.
        /// </summary>
        IStateMachineFittingServices CreateWorkflowFittingServices(ICommunicationsManager communicationsManager);

        void DisplayRecoverySucceeded(FittingSide side);
        /// <summary>
        /// The result tells the caller how the user answered. isProgrammerInstalled defaults to
        /// true.
        /// </summary>
        DialogResult DisplayProgrammerFailure(string programmerName, bool isProgrammerInstalled = true);
        DialogResult DisplayProgrammerRecoveryFailed();

        /// <summary>
        /// Cancels all open fitting dialogs.
        /// </summary>
        void CancelAllOpenFittingDialogs();

        /// <summary>
        /// Displays a modal or model-less error message depending on UI implementation.
        /// </summary>
        /// <param name="messageText">A string, usually defined in the resx resource file of the calling assembly, containing the message to display.</param>
        /// <param name="messageCaption">A string, usually defined in the resx resource file of the calling assembly, containing caption to display.</param>
        void ShowErrorMessage(string messageText, string messageCaption = null);

        /// <summary>
        /// Shows UI indicating that a monaural pair should not be worn in the office.
        /// </summary>
        /// <param name="side">The monaural (wireless only) side</param>
        /// <returns>Whether to open the Zenrovio website</returns>
        bool ShowReceiverSideMessageMonarual(Side side);

        /// <summary>
        /// The return value reports the user's choice, the same as the monaural variant.
        /// </summary>
        bool ShowReceiverSideMessageBinaural();

        /// <summary>
        /// Shows UI indicating that there is a conflicting serial number
        /// </summary>
        void ShowReceiverSideMessageConflictingReceivers(FittingSide side);

        /// <summary>
        /// Tells the user that the receiver on the given side is no longer detected.
        /// </summary>
        void ShowReceiverDisconnectedMessage(FittingSide side);

        void ShowReceiverInwardFacingMicrophoneMismatchMessage();

        /// <summary>
        /// Should be called when we are about to enter a live fitting for the first time
        /// </summary>
        void OnLiveFittingStarted(FittingSide fittingSide);

        /// <summary>
        /// The sides this UI can fit. Callers should limit prompts and fittings to these sides.
        /// </summary>
        FittingSide SupportedSide { get; }

        /// <summary>
        /// Returns whether fitting should continue after the user has been asked to resolve the
        /// pairing conflict.
        /// </summary>
        bool PromptToResolveWirelessPairingConflicts(E2EPairingResult pairingResult, bool addingNewInstrument,
            FittingSide side);

        /// <summary>
        /// Lets callers tell when the patient's birthdate is only a default value.
        /// </summary>
        bool IsUsingDefaultBirthdate { get; }

        /// <summary>
        /// Both prompts return the user's answer; callers should act only on true.
        /// </summary>
        bool PromptToClearPediatricGroup(FittingSide side);
        bool PromptToLaunchAutoPathForNewPediatricGroup(PatientAgeGroup officeSystemGroup);

        PatientAgeGroup OfficeSystemPediatricGroup { get; }

        /// <summary>
        /// The Untruncated variant gives the full name where the other may be shortened for
        /// display.
        /// </summary>
        string TargetPatientNameForHearingAids { get; }
        string TargetPatientNameForHearingAidsUntruncated { get; }

        bool IsInFittingSession { get; }

        /// <summary>
        /// Null when the current start is not a continuation of an earlier fitting type.
        /// </summary>
        FittingType? StartFittingContinuationType { get; }

        /// <summary>
        /// Provides access to all hosted virtual hearing aid objects for a given side. These
        /// are provided by the UI layer. This is required for live fitting setup.
        /// </summary>
        IVirtualHearingAid GetHostVirtualHearingAid(FittingSide side);

        void ShowCrosPairFailedDialog();

        /// <summary>
        /// Closes the current fitting session as well as 
        /// all windows associated with the fitting session.
        /// </summary>
        /// <param name="navigateToNullView">
        /// A value indicating whether to navigate to the "null" view.
        /// </param>
        /// <remarks>
        /// This is defined because it is the only way to get any continuation
        /// point calls to bubble up to the UI controller. This allows the UI
        /// a chance to do things with certain tasks that are hosted in the UI
        /// that require post-fitting cleanup.
        /// </remarks>
        void CloseSession(bool navigateToNullView);

        /// <summary>
        /// Should be called when the fitting is aborted in response
        /// to a communications failure, rather than when the user
        /// explicitly exits the fitting.
        /// </summary>
        void AbortFittingWithoutExitingSession();

        /// <summary>
        /// Should not be called when a null programmer is present.
        /// </summary>
        void AbortFitting();

        /// <summary>
        /// bookmarkName selects the help or message target shown with the warning.
        /// </summary>
        void ShowAidInTestModeWarning(string bookmarkName);

        Task RefreshExitTestModeAsync(Side side);

        /// <summary>
        /// setCursor turns the given cursor type on or off.
        /// </summary>
        void UpdateCursor(bool setCursor, CursorType cursorType);

        /// <summary>
        /// currentResetSide is null when no reset side has been chosen yet.
        /// </summary>
        bool ShowFactoryResetDialog(FittingSide supportedResetSide, FittingSide? currentResetSide = null);

        void AlertToInvalidAudiogram();

        void AlertToVoiceIndicatorUpdateNeeded(FittingSide affectedSide);

        void LogAndDataTrackSessionConnectValues(DateTime sessionDate);

        /// <summary>
        /// The flag changes the completion message depending on whether feedback cancellation ran
        /// on every device.
        /// </summary>
        void DisplaySessionConnectCompletionMsg(DateTime sessionDate, bool feedbackCancellerHasRunOnAllDevices);

        /// <summary>
        /// Returns the side to continue with, which may be narrower than the side passed in.
        /// </summary>
        FittingSide PreprocessFittingFormulaConflict(FittingSide fittingSide);

        void AttemptWirelessRecovery();

        /// <summary>
        /// invokeNow asks for the dialog to be shown at once instead of being queued. Calls should
        /// be paired with HideWaitDialog for the same type.
        /// </summary>
        void ShowWaitDialog(WaitDialogType waitDialogType, bool invokeNow = false);
        void HideWaitDialog(WaitDialogType waitDialogType);

        void ShowRemoteProgrammingError(string remoteProgrammingError);

        /// <summary>
        /// binauralGuid is optional; null means no binaural link is supplied.
        /// </summary>
        void ApplyInitialBestFit(FittingSide side, bool setEnvironmentsToDefaults, Guid? binauralGuid = null);

        void ShowUnableToStartFittingDueToBadDevice(FittingSide side);

        /// <summary>
        /// The result is a dialog-specific enumeration, not a plain boolean.
        /// </summary>
        ProgramReceiverDialogResult ShowProgramReceiverDialog();

        void ClearAutoRealEarMeasurement(FittingSide sidesToClear);

        /// <summary>
        /// Carries the previous type so the new fitting knows where it continues from.
        /// </summary>
        void StartContinuationFitting(FittingType previousFittingType, FittingType newFittingType,
            IReadOnlyPair<IStartFittingAid> startFittingAids);

        /// <summary>
        /// selectedSession and continuationFromFittingType are optional. A null continuation type
        /// means a fresh start.
        /// </summary>
        void StartNewFitting(
            FittingType fittingType,
            IReadOnlyPair<IStartFittingAid> startFittingAids,
            IOfficeSystemFittingSession selectedSession = null,
            FittingType? continuationFromFittingType = null);

        /// <summary>
        /// Returns Unavailable, Pending, Canceling or Canceled instead of throwing.
        /// </summary>
        CancelResult TryCancelStartFittingStateMachine();

        /// <summary>
        /// The beginInvoke argument controls which thread runs the remote-fitting callbacks.
        /// </summary>
        void StartRemoteFitting(IRemoteDevicesInformationProvider remoteDevicesInformationProvider,
            IBeginInvoke beginInvoke);

        void ShowInstallStandardReceiverMessage(FittingSide invalidSide);

        /// <summary>
        /// Uses StringDictionary, so argument keys are compared without regard to case.
        /// </summary>
        StringDictionary CommandLineArguments { get; }

        /// <summary>
        /// Raised with the new value whenever PauseConnectTimeout changes.
        /// </summary>
        event EventHandler<bool> PauseConnectTimeoutChanged;
        bool PauseConnectTimeout { get; }

        /// <summary>
        /// Connect timeouts stay paused while the returned scope is alive. Disposing the scope
        /// releases it.
        /// </summary>
        IDisposable AcquirePauseConnectTimeoutScope();
    }
}
