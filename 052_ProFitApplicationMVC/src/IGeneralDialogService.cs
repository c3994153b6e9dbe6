using System;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Framework.UnhandledExceptions;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using ProFit.OfficeSystem;
using ProFit.Application.FittingLogicCore;
using PRINOZO.VirtualFitting.HearingAid;
using ProFit.Application.MVC.Controllers;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Central dialog service for sessions and fittings; it extends the wait-dialog service.
    /// </summary>
    public interface IGeneralDialogService : IWaitDialogService
    {
        IExceptionHandler ExceptionDialogHandler { get; }

        void ShowAboutBox();

        void DisplayIncompatibleSessionError(bool isBinaural, bool incompatibleDueToCros);

        /// <summary>
        /// Asks how to resolve a patient name mismatch between the office system and the devices,
        /// and returns which side to reset.
        /// </summary>
        FittingSide PromptForPatientNameConflictAndGetSideToReset(string officeClientName, string targetDeviceClientName, IPair<string> deviceClientNames, bool isAnyDeviceStandard);

        /// <summary>
        /// Lets callers tell whether the audiogram conflict prompt is open so they can cancel it
        /// with CancelAudiogramConflictDialog.
        /// </summary>
        bool IsAudiogramConflictDialogVisible { get; }

        bool IsPromptToLaunchAutoPathForNewPediatricGroupVisible { get; set; }

        void CancelAudiogramConflictDialog();

        /// <summary>
        /// Prompts the user to apply an audiogram or accept the current audiogram.
        /// </summary>
        /// <param name="hearingAidAudiogram">The audiogram from the hearing aid.</param>
        /// <param name="comparisonAudiogram">The audiogram in the selections or current fitting. Pass <see langword="null"/> if it is the same as <paramref name="hearingAidAudiogram"/>.</param>
        /// <param name="haFittingFormula">The fitting formula from the hearing aid.</param>
        /// <param name="bIsHAAudiogramInSitu">Whether the HA audiogram is insitu. This is ignored if <paramref name="comparisonAudiogram"/> is <see langword="null"/>.</param>
        /// <param name="side">The side of the device in question.</param>
        /// <returns>The resolved audiogram to use. This can be <see langword="null"/> if cancelled.</returns>
        AudiogramConflictResolution PromptToResolveAudiogramConflict(
            IAudiogram hearingAidAudiogram,
            IAudiogram comparisonAudiogram,
            string haFittingFormula,
            bool bIsHAAudiogramInSitu,
            PRINOZO.Common.ComponentFramework.Data.Side side
        );

        /// <summary>
        /// The result is null when the user makes no choice; the out parameter returns the save
        /// model the user picked.
        /// </summary>
        bool? PromptToResolveNewerFittingTime(IReadOnlyPair<IDeviceModel> deviceModels, bool allowSave, out SessionSaveModel initialSessionSaveModel);

        /// <summary>
        /// Asks for a lock code and returns the fitting type it unlocks, or null if none was
        /// entered.
        /// </summary>
        FittingType? ShowHearingAidLockCodeEntry(FittingType targetFittingType, IReadOnlyPair<string> lockCodes);

        void AlertToUnableToSave(Exception ex);

        void NotifyThatSaveSucceededAfterReconnect();

        /// <summary>
        /// Returns true if the user chooses to continue after a cloud request was refused as
        /// unauthorized.
        /// </summary>
        bool PromptForCloudRequestUnauthorized();

        /// <summary>
        /// Returns true to retry the cloud save; isExitingSession changes the prompt when the
        /// session is closing.
        /// </summary>
        bool PromptForCloudSaveErrorRetry(string dialogTitle, string errorMessage, bool isExitingSession = false);

        /// <summary>
        /// Returns true if the user saves; allowAutoClose lets the dialog close by itself.
        /// </summary>
        bool PromptForSave(SessionSaveModel saveModel, bool allowAutoClose = false);

        void PromptToReconnectAidsToSave();

        /// <summary>
        /// The session is optional and defaults to null.
        /// </summary>
        bool ShowApplySettingsDialog(IOfficeSystemFittingSession session = null);

        void ShowInvalidSessionError();

        void ShowOldSessionError();

        Shared.Framework.MVVM.DialogResult PromptToLoadRetrievedSettings(DateTime dateTime);

        /// <summary>
        /// Shows an alert to the user that a voice indicator update is necessary, and walks them through it.
        /// </summary>
        /// <param name="affectedSide">The side that needs an update.</param>
        void AlertToVoiceIndicatorUpdateNeeded(FittingSide affectedSide);

        /// <summary>
        /// Performs any action needed for all dialogs that could be visible during a 
        /// fitting (cancellable progress bars, "unable to connect" dialogs, etc.) when the fitting session is being exited.
        /// </summary>
        void CancelAllFittingDialogs();

        void DisplayAidInTestModeWarning(string bookmarkName);

        /// <summary>
        /// Reports a programmer failure; whether the programmer is installed and whether the
        /// fitting is live shape the message.
        /// </summary>
        Shared.Framework.MVVM.DialogResult DisplayProgrammerFailure(string programmerName, bool isProgrammerInstalled, bool isLiveFitting);

        Shared.Framework.MVVM.DialogResult DisplayProgrammerRecoveryFailed();

        /// <summary>
        /// Reports that the connection finished, noting whether the feedback canceller ran on every
        /// device.
        /// </summary>
        void DisplaySessionConnectCompletionMsg(DateTime dateTime, bool feedbackCancellerHasRunOnAllDevices);

        /// <summary>
        /// When Starting a new ADS fitting starting during a Pediatric Fitting, prompts user asking if they would like to clear or keep the pediatric group with respect to currentPediatricSide.
        /// </summary>
        /// <param name="currentPediatricSide"></param>
        /// <returns><see langword="True"/> if user chooses to clear pediatric data otherwise <see langword="false"/></returns>
        bool PromptToClearPediatricGroup(FittingSide currentPediatricSide);

        /// <summary>
        /// When user attempts to live connect to device where age group doesn't match office system group, prompts 
        /// user asking if they would like to launch ADS for appropriate to ADS for appropriate to patient age, to ADS for pediatric, or to ADS for the office system age group
        /// </summary>
        /// <param name="officeSystemGroup"> the group of the fitting</param>
        /// <returns><see langword="True"/> if user chooses to launch an auto path matching the officepatient's age otherwise <see langword="false"/></returns>
        bool PromptToLaunchAutoPathForNewPediatricGroup(PatientAgeGroup officeSystemGroup);

        /// <summary>
        /// Prompts the user for the resolution of wireless pairing conflicts, if there are any.
        /// </summary>
        /// <param name="pairingResult">The wireless pairing result.</param>
        /// <param name="addToFitting">Whether we are adding devices to the current fitting.</param>
        /// <param name="fittingSide">The impacted side in binaural wireless fitting or <see cref="FittingSide.None"/> if both are impacted.</param>
        /// <param name="fittingType">The fitting type.</param>
        /// <returns><see langword="True"/> if we should proceed, or <see langword="false"/> if cancelled.</returns>
        bool PromptToResolveWirelessPairingConflicts(E2EPairingResult pairingResult, bool addToFitting, FittingSide fittingSide, FittingType fittingType);

        /// <summary>
        /// supportedResetSide limits which sides can be reset; currentResetSide is null when no
        /// side is chosen yet.
        /// </summary>
        bool ShowFactoryResetDialog(FittingSide supportedResetSide, FittingSide? currentResetSide, ProFit.Framework.Communications.FittingInterfacesAndTypes.ICommunicationsServiceProvider communicationsServices);

        ProgramReceiverDialogResult ShowProgramReceiverDialog();

        void ShowUnableToStartFittingDueToBadDevice();

        void AlertToInvalidAudiogram();
    }
}
