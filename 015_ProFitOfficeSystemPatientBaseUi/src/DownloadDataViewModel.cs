/*
 * Runs the cloud download dialog. The constructor builds one progress row per download stage and
 * subscribes to the database manager's sync and import events, then starts the cloud connection.
 * Progress events are posted onto the application dispatcher, where they update the matching rows
 * and ProgressValue. OK stays disabled until every row reports IsComplete. OK and Cancel both
 * unsubscribe from the events before closing the dialog, and Result tells the caller which one was
 * used.
 */
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.PatientBase.Sync.Service.Interface;
using Zenrovio.Shared.Framework.MVVM;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.Generic;
using ProFit.OfficeSystem.PatientBase.Data;
using System.Linq;
using ProFit.OfficeSystem.PatientBase.Data.Import;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using System;
using System.Collections.ObjectModel;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
	public class DownloadDataViewModel : PatientBaseViewModelBase
	{
		private SqlDatabaseManager _dbManager;
		private ValidationData _keyValData;
		private Action<AggregateException> _errorHandler;
		private int _totalBatches;
		private int _progressValue;
		private int _progressBatchCount;
		/// <summary>
		/// Expected number of fitting-action rows for the company; the baseline for the download
		/// percentage estimate.
		/// </summary>
		private int _fittingActionRecordsToBeDownloaded;

		public DownloadDataViewModel(ValidationData keyValData, List<IUserConflictData> userConflictList, SqlDatabaseManager dbManager, Action<AggregateException> errorHandler)
		{
			OkCommand = new DelegateCommand(ExecuteOk, CanExecuteOk);
			CancelCommand = new DelegateCommand(ExecuteCancel);

			_dbManager = dbManager;
			_keyValData = keyValData;
			_errorHandler = errorHandler;

			// The rows must exist before the handlers are attached, because UpdateProgress
			// searches ProgressItems for the stage named in each event.
			ConstructProgressItemList();
			RegisterSyncEvents();

			// Read before ConnectToCloud so the count is in place when the first Downloading event
			// needs it.
			_fittingActionRecordsToBeDownloaded = _dbManager.GetInitialDownloadRowCount(_keyValData.CompanyId);

			// Runs after the handlers are registered, so progress raised once the connection
			// starts reaches them.
			dbManager.ConnectToCloud(_keyValData.MachineId, _keyValData.CompanyId, _keyValData.EncryptionKey, userConflictList, _errorHandler);
		}

		public ICommand OkCommand { get; private set; }
		public ICommand CancelCommand { get; private set; }
		public ObservableCollection<SyncProgressItemWrapper> ProgressItems { get; set; }
		public bool Result { get; private set; }

		public int ProgressValue
		{
			get { return _progressValue; }
			set { SetProperty(ref _progressValue, value, nameof(ProgressValue)); }
		}

		public int ProgressBatchCount
		{
			get { return _progressBatchCount; }
			set { SetProperty(ref _progressBatchCount, value, nameof(ProgressBatchCount)); }
		}

		/// <summary>
		/// Both subscriptions are skipped when no database manager was supplied.
		/// </summary>
		public void RegisterSyncEvents()
		{
			if (_dbManager != null)
			{
				_dbManager.InitialSyncProgress += HandleSyncProgress;
				_dbManager.ImportProgress += HandleMergeProgress;
			}
		}

		#region Private Methods

		private void UnregisterSyncEvents()
		{
			_dbManager.InitialSyncProgress -= HandleSyncProgress;
			_dbManager.ImportProgress -= HandleMergeProgress;
		}

		private void ExecuteOk(object parameter)
		{
			// Unsubscribing first means a late progress event cannot update the dialog after it
			// has been closed.
			UnregisterSyncEvents();
			Result = true;
			// The close is queued on the current dispatcher, so it runs after the command handler
			// returns rather than inside it.
			Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ((Window)Dialog).Close()));
		}

		private bool CanExecuteOk(object parameter)
		{
			// Rows that were never updated keep IsComplete false, so one stage that never reports
			// keeps OK disabled.
			return ProgressItems.All(i => i.IsComplete == true);
		}

		private void ExecuteCancel(object parameter)
		{
			UnregisterSyncEvents();
			Result = false;
			((Window)Dialog).Close();
		}

		private void ConstructProgressItemList()
		{
			ProgressItems = new ObservableCollection<SyncProgressItemWrapper>();

			// Enum.GetValues returns values in ascending numeric order, so rows appear in that
			// order. Failure, Connected, Complete and SyncingLocalChanges get no row.
			foreach (SyncProgress p in Enum.GetValues(typeof(SyncProgress)))
			{
				if (p != SyncProgress.Failure && p != SyncProgress.Connected && p != SyncProgress.Complete &&
					p != SyncProgress.SyncingLocalChanges)
				{
					var item = new SyncProgressItemWrapper(p);

					// Only the first row kept starts marked as in progress; later rows stay
					// NotStarted until an event names their stage.
					if (ProgressItems.Count == 0)
						item.InProgress = true;

					ProgressItems.Add(item);
				}
			}
		}


		private void HandleSyncProgress(object sender, SyncProgressEventArgs e)
		{
			try
			{
				// Both posts have the same priority, so the CanExecute refresh on the next line
				// runs after this progress update. Any exception thrown while posting is ignored.
				System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => UpdateProgress(e.ProgressItems)));
				System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => ((DelegateCommand)OkCommand).FireCanExecuteChanged()));
			}
			catch (Exception)
			{
			}
		}

		private void HandleMergeProgress(object sender, ImportProgressEventArgs e)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => MergeProgressHandler(sender, e)));
		}

		private void UpdateProgress(List<SyncProgressItem> syncProgressItems)
		{
			foreach (var syncProgressItem in syncProgressItems)
			{
				// A Failure item detaches only the sync progress handler and calls the error
				// handler with null. Later items in the same event are not processed, but
				// CheckProgressComplete still runs.
				if (syncProgressItem.Progress == SyncProgress.Failure)
				{
					_dbManager.InitialSyncProgress -= HandleSyncProgress;
					_errorHandler.Invoke(null);

					break;
				}

				var progressItem = ProgressItems.FirstOrDefault(pi => pi.Progress == syncProgressItem.Progress);

				// Stages that have no row, such as Connected, are skipped.
				if (progressItem != null)
				{
					progressItem.Update(syncProgressItem);
					progressItem.InProgress = true;

					// Only the Downloading stage drives ProgressValue; a completed download pins
					// it at 100.
					if (progressItem.Progress == SyncProgress.Downloading)
					{
						if (!progressItem.IsComplete)
						{
							ComputeDownloadProgress(progressItem);
						}
						else
						{
							ProgressValue = 100;
						}
					}
				}
			}

			CheckProgressComplete();
		}

		private void CheckProgressComplete()
		{
		}

		/// <summary>
		///     Estimates the download progress from the count of rows to be initially downloaded (fitting actions)
		///     instead of from the remote changes spooled.
		/// </summary>
		private void ComputeDownloadProgress(SyncProgressItemWrapper syncProgressItem)
		{
			// _totalBatches is computed once, at the first Downloading update with a positive
			// BatchSize. Example: BatchSize 1000 gives 55*1000/1000f = 55 (the multiplication is
			// done in int), and 5500 expected rows give 5500/55 = 100 batches.
			if (_totalBatches == 0 && syncProgressItem.BatchSize > 0)
			{
				var spooledChangesPerOnePercent = 55 * syncProgressItem.BatchSize / 1000f;

				_totalBatches = (int)(_fittingActionRecordsToBeDownloaded / spooledChangesPerOnePercent);
			}

			// Continuing the example, 25 spooled batches out of 100 give (int)(0.25*100) = 25.
			ProgressValue = (int)((float)syncProgressItem.RemoteBatchSpooledCount / _totalBatches * 100);
			ProgressBatchCount = syncProgressItem.RemoteBatchSpooledCount;
		}

		private void MergeProgressHandler(object sender, ImportProgressEventArgs e)
		{
			// The import percentage replaces the download one on the same bar; for example, 30 of
			// 120 items gives 25.
			ProgressValue = (int)((float)e.ItemCount / e.TotalItems * 100);
		}
		#endregion
	}
}
