using System;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// The sync status of the active database, shared by the PatientBase screens: whether it is
    /// joined to the cloud, the last sync result, and the Sync Now command.
    /// </summary>
    public class SyncStatusViewModel : PropertyChangedViewModel
    {
        private static readonly Lazy<SyncStatusViewModel> LazyInstance = new Lazy<SyncStatusViewModel>(() => new SyncStatusViewModel());

        private readonly DispatcherTimer _syncStatusTimer;
        private bool _isConnectedToCloud;
        private bool _needToRestart;
        private bool _isDemo;
        private ISyncResult _lastSyncResult;

        public static SyncStatusViewModel Instance => LazyInstance.Value;

        public event EventHandler LastSyncTimeChanged;

        private SyncStatusViewModel()
        {
            SyncNowCommand = new DelegateCommand(ExecuteSyncNow);
            _syncStatusTimer = new DispatcherTimer { Interval = new TimeSpan(0, 0, 30) };
            _syncStatusTimer.Tick += (sender, e) => UpdateLastSyncResult();
        }

        public ICommand SyncNowCommand { get; }

        public bool IsConnectedToCloud
        {
            get { return _isConnectedToCloud; }
            private set { SetProperty(ref _isConnectedToCloud, value, nameof(IsConnectedToCloud)); }
        }

        public ISyncResult LastSyncResult
        {
            get { return _lastSyncResult; }
            private set { SetProperty(ref _lastSyncResult, value, nameof(LastSyncResult)); }
        }

        public bool NeedToRestart
        {
            get { return _needToRestart; }
            set { SetProperty(ref _needToRestart, value, nameof(NeedToRestart)); }
        }

        public bool IsDemo
        {
            get { return _isDemo; }
            set { SetProperty(ref _isDemo, value, nameof(IsDemo)); }
        }

        /// <summary>
        /// Reads the active database's cloud flag; while it is joined, the last sync result is read
        /// now and then every 30 seconds.
        /// </summary>
        public void CheckSyncStatusDisplay()
        {
            ILocalDatabaseMetadata activeDatabase = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
            IsConnectedToCloud = activeDatabase != null && activeDatabase.IsCloudEnabled.GetValueOrDefault();
            if (IsConnectedToCloud)
            {
                UpdateLastSyncResult();
                _syncStatusTimer.Start();
            }
            else
            {
                _syncStatusTimer.Stop();
            }
        }

        private void ExecuteSyncNow(object parameter)
        {
            SyncServiceHelper.SyncNow();
        }

        /// <summary>
        /// Raises LastSyncTimeChanged when a sync has ended since the result read before.
        /// </summary>
        private void UpdateLastSyncResult()
        {
            ISyncResult result = new SqlPatientBaseDataProvider().GetLastSyncResult();
            bool changed = result != null && (LastSyncResult == null || LastSyncResult.EndTime != result.EndTime);
            LastSyncResult = result;
            if (changed)
            {
                LastSyncTimeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
