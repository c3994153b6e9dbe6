/*
 * Completes the preview API by implementing every IPatientBaseAPI member. The patient search
 * forwards to the data provider's client-management search and wraps each client as a patient.
 * Every other member throws, so callers of a preview must stay within the search or get a
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ProFit.OfficeSystem.Interface;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase
{
    /// <summary>
    /// The rest of the preview API: the preview of a database that is being imported or cloned only
    /// lists its patients (searched without a session, as the preview search of the data provider
    /// does, with their linked children); everything that needs a session, a module or a dialog is
    /// refused.
    /// </summary>
    public partial class PatientBasePreviewApi
    {
        /// <summary>
        /// Never returns null: a missing result or a missing client list yields an empty list.
        /// </summary>
        public IList<IPatientBasePatient> GetSearchPatientDataForRange(string searchText, int start, int count, out int totalRows)
        {
            // The cast throws InvalidCastException if the data provider does not implement
            // IPatientBaseClientManagement. The arguments go in as start, count, searchText, which
            // is not the order of this method's own parameters.
            ISearchResult result = ((IPatientBaseClientManagement)PatientBaseDataProvider).PerformPatientSearch(start, count, searchText);
            // A null result counts as zero matches.
            totalRows = result?.ResultCount ?? 0;
            // Example: a result with ResultCount 42 and a null client list gives totalRows 42 and
            // an empty list. Otherwise each client is wrapped by CreatePatient with this API, and
            // ToList builds the list at once.
            return result?.Clients?.Select(client => PatientBasePatient.CreatePatient(this, client)).ToList() ?? new List<IPatientBasePatient>();
        }

        /// <summary>
        /// Each refusal throws as soon as it is called. Out and ref parameters are never set or
        /// changed, because nothing runs before the throw.
        /// </summary>
        public IPatientBaseLaunchInfo GetLaunchInfo() => throw Refused();
        public IPatientBaseAction CreateAction(ItemRecordType type) => throw Refused();
        public void SetCurrentPatient(IPatientBasePatient patient) => throw Refused();
        public void Connect(int moduleId, StartupOperation pbStartupOperation) => throw Refused();
        public void Disconnect() => throw Refused();
        public void LaunchWithAction(IPatientBaseModule module, IPatientBaseAction action, out Action callback) => throw Refused();
        public bool SetPatientByInfo(int[] patientInfo, out IPatientBasePatient patient) => throw Refused();
        public byte[] GetSetupData(IPatientBaseModule module) => throw Refused();
        public void SetSetupData(IPatientBaseModule module, XmlDocument preferencesDocument) => throw Refused();
        public ILoginData Login(string username, string password) => throw Refused();
        public IList<IPatientBasePatient> GetRecentPatientDataForRange(int start, int count, out int totalRecentPatientCount) => throw Refused();
        public IPatientBasePatientDataContainer GetPatientData(IPatientBasePatient patient) => throw Refused();
        public Guid AddNewPatient(IPatientBasePatientDataContainer patientData) => throw Refused();
        public void UpdatePatient(IPatientBasePatient patient, IPatientBasePatientDataContainer patientData) => throw Refused();
        public void DeactivatePatient(IPatientBasePatient patient) => throw Refused();
        public void SelectPatient(IPatientBasePatient patient) => throw Refused();
        public IList<IPatientBaseSession> GetSessions(Guid patientId) => throw Refused();
        public IPatientBaseAction GetActionWithBlobData(IPatientBaseAction actionHeader) => throw Refused();
        public Guid SaveAction(IPatientBaseAction patientBaseAction) => throw Refused();
        public void MergeClient(Guid parentId, Guid childId) => throw Refused();
        public void UnLinkClient(Guid childId) => throw Refused();
        public void LinkClients(Guid parentId, Guid childId) => throw Refused();
        public string ChooseInactiveDatabaseDialog() => throw Refused();
        public string UpgradeLegacyInactiveDatabaseDialog() => throw Refused();
        public bool ShowLegacyDatabaseUpgradeDialog(string databaseName) => throw Refused();
        public void ShowRestartRequiredPopupMessage() => throw Refused();
        public void ShowTargetAudienceLocaleDialog(ref string region, ref string country, ref string targetAudience, ref string locale) => throw Refused();
        public void UpdateTargetAudienceLocaleInDatabase(string targetAudience, string locale) => throw Refused();

        /// <summary>
        /// A new exception is created for every refusal, always with the same message.
        /// </summary>
        private static NotSupportedException Refused() => new NotSupportedException("The preview of a PatientBase database only lists its patients.");
    }
}
