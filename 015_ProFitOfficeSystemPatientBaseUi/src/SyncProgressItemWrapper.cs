/*
 * Bindable copy of one sync stage's progress. DownloadDataViewModel creates one instance per stage
 * and refreshes it through Update with each incoming SyncProgressItem. The view reads
 * SyncProgressItemStatus, a value derived from InProgress and IsComplete. A change-notification
 * for that derived value is raised whenever either of those two flags is set.
 */
using Zenrovio.PatientBase.Sync.Service.Interface;
using Zenrovio.Shared.Framework.MVVM;
using System;

namespace ProFit.OfficeSystem.PatientBase.Ui
{


	public class SyncProgressItemWrapper : PropertyChangedViewModel
	{
		#region Private Members

		private bool _inProgress;
		private SyncProgress _progress;
		private bool _isComplete;
		private string _message;
		private int _batchSize;
		private int _localBatchSpooledCount;
		private int _localBatchAppliedCount;
		private int _remoteBatchSpooledCount;
		private int _remoteBatchAppliedCount;
		/// <summary>
		/// Update does not copy this count, so on this type it stays at its constructor value.
		/// </summary>
		private int _remoteChangesAppliedCount;
		private DateTime _lastModifiedDate;

		#endregion

		#region Constructor(s)

		public SyncProgressItemWrapper(SyncProgress syncProgress)
		{
		    // The stage identity is fixed here; Update never changes it.
		    Progress = syncProgress;
			IsComplete = false;
			Message = string.Empty;
			BatchSize = 0;
			LocalBatchSpooledCount = 0;
			LocalBatchAppliedCount = 0;
			RemoteBatchSpooledCount = 0;
			RemoteBatchAppliedCount = 0;
			RemoteChangesAppliedCount = 0;
			// DateTime.MinValue marks a stage that has not yet received an update.
			LastModifiedDate = DateTime.MinValue;
		}

		#endregion

		#region Public Properties

		public SyncProgressItemStatus SyncProgressItemStatus
		{
			get
			{
				// A stage that has not started reads NotStarted even if IsComplete is already
				// true.
				if (InProgress == false)
					return SyncProgressItemStatus.NotStarted;

				// Otherwise the stage has started, and IsComplete alone separates InProgress from
				// Complete.
				if (InProgress == true && IsComplete == false)
					return SyncProgressItemStatus.InProgress;

				return SyncProgressItemStatus.Complete;
			}
		}

		public bool InProgress
		{
			get { return _inProgress; }
			set
			{
				SetProperty(ref _inProgress, value, nameof(InProgress));
				// The derived status has no field of its own, so its change is announced here by
				// hand. The same happens in the IsComplete setter.
				OnPropertyChanged(nameof(SyncProgressItemStatus));
			}
		}

		public SyncProgress Progress
		{
			get { return _progress; }
			set { SetProperty(ref _progress, value, nameof(Progress)); }
		}

		public bool IsComplete
		{
			get { return _isComplete; }
			set
			{
				SetProperty(ref _isComplete, value, nameof(IsComplete));
				OnPropertyChanged(nameof(SyncProgressItemStatus));
			}
		}

		public string Message
		{
			get { return _message; }
			set { SetProperty(ref _message, value, nameof(Message)); }
		}

		public int BatchSize
		{
			get { return _batchSize; }
			set { SetProperty(ref _batchSize, value, nameof(BatchSize)); }
		}

		public int LocalBatchSpooledCount
		{
			get { return _localBatchSpooledCount; }
			set { SetProperty(ref _localBatchSpooledCount, value, nameof(LocalBatchSpooledCount)); }
		}

		public int LocalBatchAppliedCount
		{
			get { return _localBatchAppliedCount; }
			set { SetProperty(ref _localBatchAppliedCount, value, nameof(LocalBatchAppliedCount)); }
		}

		public int RemoteBatchSpooledCount
		{
			get { return _remoteBatchSpooledCount; }
			set { SetProperty(ref _remoteBatchSpooledCount, value, nameof(RemoteBatchSpooledCount)); }
		}

		public int RemoteBatchAppliedCount
		{
			get { return _remoteBatchAppliedCount; }
			set { SetProperty(ref _remoteBatchAppliedCount, value, nameof(RemoteBatchAppliedCount)); }
		}

		public int RemoteChangesAppliedCount
		{
			get { return _remoteChangesAppliedCount; }
			set { SetProperty(ref _remoteChangesAppliedCount, value, nameof(RemoteChangesAppliedCount)); }
		}

		public DateTime LastModifiedDate
		{
			get { return _lastModifiedDate; }
			set { SetProperty(ref _lastModifiedDate, value, nameof(LastModifiedDate)); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Copies the service snapshot into the bindable properties. InProgress, Progress and
		/// RemoteChangesAppliedCount are left as they were.
		/// </summary>
		public void Update(SyncProgressItem syncProgressItem)
		{
			IsComplete = syncProgressItem.IsComplete;
			Message = syncProgressItem.Message;
			BatchSize = syncProgressItem.BatchSize;
			LocalBatchSpooledCount = syncProgressItem.LocalBatchSpooledCount;
			LocalBatchAppliedCount = syncProgressItem.LocalBatchAppliedCount;
			RemoteBatchSpooledCount = syncProgressItem.RemoteBatchSpooledCount;
			RemoteBatchAppliedCount = syncProgressItem.RemoteBatchAppliedCount;
			// The source date is a DateTime in DateTime.ToBinary form, which FromBinary turns back
			// into a DateTime.
			LastModifiedDate = DateTime.FromBinary(syncProgressItem.LastModifiedDate);
		}
		#endregion
	}
}
