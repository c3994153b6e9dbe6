/*
 * Data holder for one sync run's outcome: its status, start and end times, applied and failed
 * change counts for download and upload, and a message.
 */
using System;
using Zenrovio.PatientBase.Sync.Service.Interface;
using ProFit.OfficeSystem.PatientBase.Data.Common;

namespace ProFit.OfficeSystem.PatientBase.Data
{
	public class SyncResult : ISyncResult
	{
		public SyncStatus Status { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		public int DownloadChangesApplied { get; set; }

		public int DownloadChangesFailed { get; set; }

		public int UploadChangesApplied { get; set; }

		public int UploadChangesFailed { get; set; }

		public string Message { get; set; }
	}
}
