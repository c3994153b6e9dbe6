/*
 * Drives the upload dialog. The constructor creates a SyncManager and starts syncing at once.
 * Progress and completion events are posted onto the application dispatcher, where the
 * SyncingLocalChanges stage is turned into UploadCompletionPercentage and a Failure stage sets
 * ErrorOccurred. OK is enabled after an error or once the percentage reaches 100. Both buttons
 * dispose the sync manager before closing the dialog.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Ui.ConnectToCloud;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public class UploadDataViewModel : PatientBaseViewModelBase
	{
		private SyncManager _syncManager;
		private int _uploadCompletionPercentage;
		private bool _errorOccurred;

		public UploadDataViewModel()
		{
			OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
			CancelCommand = new DelegateCommand(ExecuteCancel);
			// The commands are created before syncing starts because the completion and error
			// paths call FireCanExecuteChanged on OkCommand.
			StartSync();
		}

		#region Private Methods
		private bool CanExecuteOk(object parameter)
		{
			// Because ErrorOccurred also enables OK, a failed upload can still be dismissed with
			// OK.
			return ErrorOccurred || UploadCompletionPercentage >= 100;
		}

		private void ExecuteOk(object parameter)
		{
			_syncManager.Dispose();
			((System.Windows.Window)this.Dialog).Close();
		}

		private void ExecuteCancel(object parameter)
		{
			_syncManager.Dispose();
			((System.Windows.Window)this.Dialog).Close();
		}
		#endregion

		#region Public Properties
		public ICommand OkCommand { get; private set; }
		public ICommand CancelCommand { get; private set; }

		public int UploadCompletionPercentage
		{
			get { return _uploadCompletionPercentage; }
			set
			{
				// Setting the percentage does not refresh the OK button; the completion handler
				// and the ErrorOccurred setter do that.
				SetProperty(ref _uploadCompletionPercentage, value, nameof(UploadCompletionPercentage));
			}
		}

		public bool ErrorOccurred
		{
			get
			{
				return _errorOccurred;
			}
			set
			{
				SetProperty(ref _errorOccurred, value, nameof(ErrorOccurred));
				((DelegateCommand)OkCommand).FireCanExecuteChanged();
			}
		}

		#endregion

		private void StartSync()
		{
			_syncManager = new SyncManager();
			_syncManager.SyncProgressEvent += HandleSyncProgress;
			_syncManager.SyncComplete += HandleSyncProgressComplete;
			_syncManager.StartSync();
		}

		private void SyncManagerOnSyncComplete(object sender, EventArgs eventArgs)
		{
			//complete!
			UploadCompletionPercentage = 100;
			((DelegateCommand)OkCommand).FireCanExecuteChanged();
		}

		private void HandleSyncProgress(object sender, SyncProgressEventArgs syncProgressEventArgs)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action(() => SyncManagerOnSyncProgressEvent(sender, syncProgressEventArgs)));
		}

		private void HandleSyncProgressComplete(object sender, EventArgs e)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
				new Action(() => SyncManagerOnSyncComplete(sender, e)));
		}

		private void SyncManagerOnSyncProgressEvent(object sender, SyncProgressEventArgs syncProgressEventArgs)
		{
			// Events with no items, or a null item list, are ignored.
			if (syncProgressEventArgs.ProgressItems != null && syncProgressEventArgs.ProgressItems.Count > 0)
			{

				var syncProgressItem = syncProgressEventArgs.ProgressItems.FirstOrDefault(
					pi =>
						pi.Progress ==
						Zenrovio.PatientBase.Sync.Service.Interface.SyncProgress.SyncingLocalChanges);
				// When a SyncingLocalChanges item is present, any Failure item in the same event
				// is not examined.
				if (syncProgressItem != null)
				{
					ComputeProgress(syncProgressItem);
				}
				else
				{
					if (
						syncProgressEventArgs.ProgressItems.FirstOrDefault(
							pi =>
								pi.Progress == Zenrovio.PatientBase.Sync.Service.Interface.SyncProgress.Failure) !=
						null)
					{
						ErrorOccurred = true;
					}
				}
			}
		}

		private void ComputeProgress(Zenrovio.PatientBase.Sync.Service.Interface.SyncProgressItem syncProgressItem)
		{
			Framework.Components.BasicLogManager.GetLogger(typeof(UploadDataViewModel)).Info("PB UploadDataViewModel - Progress = " + syncProgressItem.Progress + ", LocalBatchSpooledCount = " + syncProgressItem.LocalBatchSpooledCount + ", LocalBatchAppliedCount = " + syncProgressItem.LocalBatchAppliedCount + ", RemoteBatchSpooledCount = " + syncProgressItem.RemoteBatchSpooledCount + ", RemoteBatchAppliedCount = " + syncProgressItem.RemoteBatchAppliedCount + ", RemoteChangesAppliedCount = " + syncProgressItem.RemoteChangesAppliedCount, null);
			// The percentage is built in three phases. It is 2 once local batches are spooled and
			// none are applied yet, then 2 to 20 while batches are applied, then 20 to 100 as
			// remote changes are applied.
			if (syncProgressItem.LocalBatchSpooledCount > 0 && syncProgressItem.RemoteBatchAppliedCount == 0)
			{
				//applied not started yet, but there is something to send
				UploadCompletionPercentage = 2;
			}
			if (syncProgressItem.RemoteBatchAppliedCount > 0 && syncProgressItem.LocalBatchSpooledCount > 0)
			{
				// Example for the applying phase: 5 of 10 spooled batches applied gives 2 +
				// (int)(0.5*18) = 11.
				if (syncProgressItem.RemoteBatchAppliedCount != syncProgressItem.LocalBatchSpooledCount)
				{
					//applying changes
					UploadCompletionPercentage = 2 +
												 (int)
												 ((float)syncProgressItem.RemoteBatchAppliedCount /
												  (float)syncProgressItem.LocalBatchSpooledCount * 18f);
				}
				else
				{
					//changes are applied, processing the remaining progress
					var remainignBatches = (syncProgressItem.LocalBatchSpooledCount * 2) / 3;
					// Example for the last phase: 9 spooled batches give remainignBatches 6 by
					// integer division, and 3 applied changes give 20 + (int)(0.5*80) = 60.
					UploadCompletionPercentage = 20 + (int)(((float)syncProgressItem.RemoteChangesAppliedCount / remainignBatches) * 80);
				}
			}
		}
	}
}
