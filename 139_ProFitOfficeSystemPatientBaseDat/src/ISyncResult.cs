using System;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Data.Common
{
    /// <summary>
    /// Result of a single sync run, as returned by GetLastSyncResult.
    /// </summary>
    public interface ISyncResult
    {
        /// <summary>
        /// Status of the sync process.
        ///
        /// Likely values are Successful and Failed
        /// </summary>
        SyncStatus Status { get; set; }
        /// <summary>
        /// Local time when the sync started.
        /// </summary>
        DateTime StartTime { get; set; }
        /// <summary>
        /// Local time when the sync stopped.
        /// </summary>
        DateTime EndTime { get; set; }
        /// <summary>
        /// The count of downloaded changes applied.
        /// All data is always being downloaded.
        /// </summary>
        int DownloadChangesApplied { get; set; }
        /// <summary>
        /// The count of failed downloaded changes.
        /// These changes will be retried automatically
        /// on the next sync.
        /// </summary>
        int DownloadChangesFailed { get; set; }
        /// <summary>
        /// The count of uploaded changes applied.
        /// This count come from the local changes
        /// table.
        /// </summary>
        int UploadChangesApplied { get; set; }
        /// <summary>
        /// The count of failed uploaded changes.
        /// These changes will be retried automatically
        /// on the next sync.
        /// </summary>
        int UploadChangesFailed { get; set; }
        /// <summary>
        /// The error message associated with a failed
        /// sync.
        ///
        /// If the error is a merge conflict error, then
        /// that conflict will be in this error.  
        /// </summary>
        string Message { get; set; }
    }
}
