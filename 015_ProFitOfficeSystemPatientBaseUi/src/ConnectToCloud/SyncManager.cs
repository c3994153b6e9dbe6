using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.Framework.Components;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.PatientBase.Sync.Service.Interface;

namespace ProFit.OfficeSystem.PatientBase.Ui.ConnectToCloud
{
	/// <summary>
	/// Polls sync progress on a thread-pool timer, so both events are raised off the UI thread and
	/// handlers must marshal to the dispatcher themselves.
	/// </summary>
	public class SyncManager : IDisposable
	{
		#region ** Private Variables

		readonly PatientBaseSyncServiceClient _client;

		readonly string _connectionString;

		Timer _timer;

		#endregion

		#region ** Public Events

		public event EventHandler<SyncProgressEventArgs> SyncProgressEvent;
		public event EventHandler SyncComplete;

		#endregion

		private DateTime _recentSync = DateTime.MinValue;

		#region ** Public Methods

		public SyncManager()
		{
			// setup the connection string
			_connectionString = string.Format(
				CultureInfo.InvariantCulture,
				PatientBaseConfigServiceClient.BaseConnectionString, 
				PatientBaseConfigServiceClient.SqlServerInstanceName,
				PatientBaseConfigServiceClient.ActiveDatabaseName,
				PatientBaseConfigServiceClient.SyncAccountUsername,
				PatientBaseSecurityServiceClient.DecryptFromBase64String(
				PatientBaseConfigServiceClient.SyncAccountPassword, 
					Convert.FromBase64String(Properties.Resources.EncryptionKey)));
			
			_client = new PatientBaseSyncServiceClient();
		}

		public void StartSync()
		{
			// The baseline must be read before the sync is triggered, otherwise the previous
			// completed report could be mistaken for this run's completion.
			GetMostRecentSync();
			SyncServiceHelper.SyncNow();
			StartProgressMonitor();
		}

		#endregion

		#region ** Private Methods

		void StartProgressMonitor()
		{
			var progressCallback = new TimerCallback(GetProgress);
			// Fires immediately and then every 2000 ms; each callback runs on a thread-pool thread
			// and can overlap a slow previous call.
			_timer = new Timer(progressCallback, null, 0, 2000);
		}

		/// <summary>
		/// This method gets the progress of the current sync process.
		/// </summary>
		/// <param name="obj">Not used.</param>
		void GetProgress(object obj)
		{
            BasicLogManager.GetLogger(typeof(SyncManager)).Debug("PB SyncManager.GetProgress()", null);

			try
			{
				// Dispose may clear _timer while this callback runs, so work on a local copy.
				var timer = _timer;

				// invoke the method to get the sync progress
				var progressItems = _client.GetSyncProgress(_connectionString);


				if (progressItems != null)
				{
					foreach (var pi in progressItems.Where(pi => pi.Progress == SyncProgress.CompleteProcess || pi.Progress == SyncProgress.NotStarted))
					{
						// Only a completed report newer than the baseline taken in StartSync
						// counts, so a stale completion from an earlier sync never raises
						// SyncComplete.
						if (pi.Progress == SyncProgress.CompleteProcess && pi.IsComplete && DateTime.FromBinary(pi.LastModifiedDate) > _recentSync)
						{
							// Passing -1 for both due time and period stops further callbacks
							// without disposing the timer.
							if (timer != null)
								timer.Change(-1, -1);
							OnSyncComplete();
						}

						if (pi.Progress == SyncProgress.NotStarted)
						{
							// stop the timer...sync not in progress
							if (timer != null)
								timer.Change(-1, -1);
						}
					}
					
					// raise the sync progress event
					OnSyncProgress(new SyncProgressEventArgs {ProgressItems = progressItems});
				}
			}
			catch (Exception ex)
			{
				BasicLogManager.GetLogger(typeof(SyncManager)).Error("PB SyncManager.GetProgress(): Error: " + ex.Message, ex);
				// Not rethrown: an exception from a timer callback is unhandled on a thread-pool
				// thread and would terminate the process.
			}
		}

		protected virtual void OnSyncProgress(SyncProgressEventArgs e)
		{
			if (SyncProgressEvent != null)
			{
				SyncProgressEvent(this, e);
			}
		}

		protected virtual void OnSyncComplete()
		{
			if (SyncComplete != null)
			{
				SyncComplete(this, EventArgs.Empty);
			}
		}

		#endregion

		#region ** Private Methods

		/// <inheritdoc />
		public void Dispose()
		{
			DisposeTimer();
		}

		/// <summary>
		/// This method stops the timer and disposes it.
		/// </summary>
		void DisposeTimer()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
		}

		private void GetMostRecentSync()
		{
			var progressItems = _client.GetSyncProgress(_connectionString);

			if (progressItems != null)
			{
				var syncReport = progressItems.FirstOrDefault(t => t.Progress == SyncProgress.CompleteProcess);
				if(syncReport != null)
				{
					// Stays DateTime.MinValue when no completed report exists, so any completed
					// report then counts as new.
					_recentSync = DateTime.FromBinary(syncReport.LastModifiedDate);
				}
			}
		}

		#endregion
	}
}
