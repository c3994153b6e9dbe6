/*
 * Collects the UI callbacks PatientBase calls on its host: login, database and session messages,
 * the patient browser, module launch, message boxes, dialogs and shutdown. The message box methods
 * return a bool. The keyed variants take resource keys instead of text, and the formatted one
 * fills its format key with formatArgs.
 */
using System;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The PatientBase host's UI, as the office system and its API call on it: login, patient browser, module launch and messages.
    /// </summary>
    public interface IPatientBaseObserver
    {
        ILoginData Login(ILogin patientBaseLogin, StartupOperation pbStartupOperation);
        bool ShowDisabledDatabaseDialog();
        void ShowSessionTimeOutMessage();
        void ShowDeactivatedDatabaseMessage();
        void CreatePatientBaseMenu();
        void CheckSyncStatusDisplay();
        /// <summary>
        /// Receives the API to browse with and returns a patient.
        /// </summary>
        IPatientBasePatient ShowPatientBrowser(IPatientBaseAPI patientBaseApi);
        /// <summary>
        /// Like IPatientBaseAPI.LaunchWithAction, this hands back a callback through an out
        /// parameter.
        /// </summary>
        void LaunchModule(IPatientBaseAPI patientBaseApi, IPatientBaseModule module, IPatientBaseAction action, out Action callback);
        bool ShowUIMessageBox(string message, string caption, MessageBoxButtons buttons, CustomMessageBoxIcon icon);
        void ShowIncompatiblePatientBaseMessageBox();
        bool ShowPatientBaseUiMessageBox(string messageKey, string captionKey, MessageBoxButtons buttons, CustomMessageBoxIcon icon);
        bool ShowFormattedPatientBaseUiMessageBox(string messageFormatKey, string captionKey, MessageBoxButtons buttons, CustomMessageBoxIcon icon, params string[] formatArgs);
        /// <summary>
        /// Unlike the parameterless API dialog of the same name, this one takes a startup mode.
        /// </summary>
        string ChooseInactiveDatabaseDialog(DataOptionsStartupMode presentStrippedDownOptions);
        string UpgradeLegacyInactiveDatabaseDialog();
        bool ShowLegacyDatabaseUpgradeDialog(string databaseName);
        void ShowRestartRequiredPopupMessage();
        void ShowTargetAudienceLocaleDialog(ref string region, ref string country, ref string targetAudience, ref string locale);
        void NavigateToWelcome();
        bool IsFittingSessionActive();
        bool AttemptExitSession();
        void InvokeShutdown();
    }
}
