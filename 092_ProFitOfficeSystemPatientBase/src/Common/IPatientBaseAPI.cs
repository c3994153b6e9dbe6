/*
 * Covers what a module does with the PatientBase database. That means connecting for a module,
 * logging in, choosing, searching and editing patients, reading and saving actions, linking
 * clients, and several dialogs. Because it is IDisposable, its owner disposes it when done.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Common
{
    /// <summary>
    /// The PatientBase database API the office system and its UI work through: the logged-on user, the patients, their sessions and actions.
    /// </summary>
    public interface IPatientBaseAPI : IDisposable
    {
        IPatientBaseDataProvider PatientBaseDataProvider { get; }
        IPatientBaseAPIVersion ClientVersion { get; }
        IPatientBasePatient CurrentPatient { get; }
        Guid SessionToken { get; }
        IPatientBaseUser CurrentUser { get; }
        IList<IPatientBaseModule> Modules { get; }

        IPatientBaseLaunchInfo GetLaunchInfo();
        IPatientBaseAction CreateAction(ItemRecordType type);
        void SetCurrentPatient(IPatientBasePatient patient);
        void Connect(int moduleId, StartupOperation pbStartupOperation);
        void Disconnect();
        void LaunchWithAction(IPatientBaseModule module, IPatientBaseAction action, out Action callback);
        /// <summary>
        /// Returns whether a patient was found for the given info; the patient comes back through
        /// the out parameter.
        /// </summary>
        bool SetPatientByInfo(int[] patientInfo, out IPatientBasePatient patient);
        byte[] GetSetupData(IPatientBaseModule module);
        void SetSetupData(IPatientBaseModule module, XmlDocument preferencesDocument);
        ILoginData Login(string username, string password);
        /// <summary>
        /// Paged search: start and count pick the page, and totalRows receives the full number of
        /// matches rather than the page size.
        /// </summary>
        IList<IPatientBasePatient> GetSearchPatientDataForRange(string searchText, int start, int count, out int totalRows);
        /// <summary>
        /// Uses the same paging as the search; the out parameter receives the total number of
        /// recent patients.
        /// </summary>
        IList<IPatientBasePatient> GetRecentPatientDataForRange(int start, int count, out int totalRecentPatientCount);
        IPatientBasePatientDataContainer GetPatientData(IPatientBasePatient patient);
        Guid AddNewPatient(IPatientBasePatientDataContainer patientData);
        void UpdatePatient(IPatientBasePatient patient, IPatientBasePatientDataContainer patientData);
        void DeactivatePatient(IPatientBasePatient patient);
        void SelectPatient(IPatientBasePatient patient);
        IList<IPatientBaseSession> GetSessions(Guid patientId);
        /// <summary>
        /// Takes an action header and returns an action that includes its blob data.
        /// </summary>
        IPatientBaseAction GetActionWithBlobData(IPatientBaseAction actionHeader);
        Guid SaveAction(IPatientBaseAction patientBaseAction);
        void MergeClient(Guid parentId, Guid childId);
        void UnLinkClient(Guid childId);
        void LinkClients(Guid parentId, Guid childId);
        IList<IPatientBasePatient> GetClientChildren(Guid clientId);
        string ChooseInactiveDatabaseDialog();
        string UpgradeLegacyInactiveDatabaseDialog();
        bool ShowLegacyDatabaseUpgradeDialog(string databaseName);
        void ShowRestartRequiredPopupMessage();
        /// <summary>
        /// All four values are passed by reference, so the dialog can change each of them in place.
        /// </summary>
        void ShowTargetAudienceLocaleDialog(ref string region, ref string country, ref string targetAudience, ref string locale);
        void UpdateTargetAudienceLocaleInDatabase(string targetAudience, string locale);
    }
}
