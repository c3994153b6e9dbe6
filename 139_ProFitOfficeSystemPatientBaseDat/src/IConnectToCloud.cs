/*
 * Declares the cloud-connection contract for a company's data; ResolveUserConflicts returns the
 * same list type that ConnectToCloud takes, so conflicts can be gathered before connecting.
 */
namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    using System;
    using System.Collections.Generic;
    using Zenrovio.PatientBase.Sync.Service.gRPC;

    public interface IConnectToCloud
    {
        int GetInitialDownloadRowCount(Guid companyId);
        /// <summary>
        /// Failures reach errorCallback wrapped as an AggregateException.
        /// </summary>
        void ConnectToCloud(Guid machineId, System.Guid companyId, string encryptionKey, List<IUserConflictData> userConflicts, Action<AggregateException> errorCallback);
        List<IUserConflictData> ResolveUserConflicts(System.Guid companyId);
        ISearchResult GetPreviewData(int startRow, int rowCount);
        void ConnectToCloudCancel();
        void ConnectToCloudCommit();

        int MergeErrorCount { get; }
        KeyValidationResult ValidateMachineKey(string machineKey);
        string GetTempDbConnectionString();
    }
}
