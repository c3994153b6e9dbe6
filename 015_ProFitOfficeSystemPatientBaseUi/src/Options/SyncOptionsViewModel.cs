/*
 * Backs the sync settings page: cloud connection state, last sync time, service and network
 * status, the chosen sync interval, and the connect, sync-now and restart actions. The constructor
 * reads the active database metadata once. It subscribes to a 30-second service poll, to network
 * availability changes and, when already cloud-enabled, to last-sync updates; Dispose detaches
 * those handlers. Connecting validates the typed machine key through SqlDatabaseManager and on
 * success hands off to ConnectToCloudWorkflow, whose exit callbacks all run
 * ExitConnectToCloudWorkflow to re-read the cloud state. SyncInterval pairs a label with an
 * interval value for the schedule list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.PatientBase.Sync.Service.Interface;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;


namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class SyncOptionsViewModel : OptionsViewModelBase, IDisposable
    {
        /// <summary>
        /// Shared by key validation and the cloud workflow, which receives this same instance.
        /// </summary>
        private readonly SqlDatabaseManager _sqlDbManager;
        private bool _isConnectedToCloud;
        private string _computerName;
        private bool _isInternetConnectionAvailable;
        /// <summary>
        /// Backing field for SelectedSyncScheduleValue, seeded from
        /// PatientBaseConfigServiceClient.SyncInterval at construction.
        /// </summary>
        private int _selectSyncInterval;
        private ConnectToCloudWorkflow _connectToCloudWorkflow;
        /// <summary>
        /// Polls the sync service every 30 seconds so IsSyncServiceRunning stays current while the
        /// page is open.
        /// </summary>
        private DispatcherTimer _syncServiceStatusTimer;
        private bool _showInformationPopup;
        public ICommand ShowInformationCommand { get; private set; }

        public SyncOptionsViewModel()
        {
            ShowInformationCommand = new DelegateCommand(ExecuteShowInformation);
            // Starts as valid so that no key error shows before the user has tried to connect.
            IsMachineKeyValid = true;
            _sqlDbManager = new SqlDatabaseManager();
            _selectSyncInterval = PatientBaseConfigServiceClient.SyncInterval;
            _isInternetConnectionAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

            IsSyncServiceRunning = SyncServiceHelper.IsServiceAvailable();
            _syncServiceStatusTimer = new DispatcherTimer();
            _syncServiceStatusTimer.Tick += CheckSyncServiceStatus;
            // TimeSpan(hours, minutes, seconds), so this is 30 seconds.
            _syncServiceStatusTimer.Interval = new TimeSpan(0, 0, 30);
            _syncServiceStatusTimer.Start();
            // A failure while reading the website setting is ignored and leaves WebAddress null.
            try
            {
                WebAddress = ConfigurationManager.AppSettings["PatientBaseWebsite"];
            }
            catch (Exception)
            {
            }
            
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            ConnectToCloudCommand = new DelegateCommand(ExecuteConnectToCloud);
            SyncNowCommand = new DelegateCommand(ExecuteSyncNow);
            RestartServiceCommand = new DelegateCommand(ExecuteRestartService);
            // Server metadata is refreshed before the active database is read, so the cloud flag
            // reflects the current state.
            LocalSqlServersMetadata.Instance.RefreshAllServers();
            ILocalDatabaseMetadata activeDbInfo = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
            // GetValueOrDefault treats a missing flag as false. When the database is not
            // cloud-enabled, the computer name and last sync text stay null and no last-sync
            // handler is attached.
            if (activeDbInfo != null && activeDbInfo.IsCloudEnabled.GetValueOrDefault())
            {
                _isConnectedToCloud = activeDbInfo.IsCloudEnabled.Value;
                _computerName = activeDbInfo.WebAdminComputerFriendlyName;
                // Called directly once to fill LastSyncDateTime before the event starts delivering
                // updates.
                UpdateLastSyncTime(null, null);
                SyncStatusViewModel.Instance.LastSyncTimeChanged += UpdateLastSyncTime;
            }
            CreateSyncScheduleOptions();
        }

        /// <summary>
        /// Detaches the handlers added in the constructor. Removing the last-sync handler does
        /// nothing when it was never added, because unsubscribing a delegate that is not attached
        /// has no effect.
        /// </summary>
        public void Dispose()
        {
            if (_syncServiceStatusTimer != null)
            {
                _syncServiceStatusTimer.Tick -= CheckSyncServiceStatus;
                _syncServiceStatusTimer = null;
            }
            System.Net.NetworkInformation.NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
            SyncStatusViewModel.Instance.LastSyncTimeChanged -= UpdateLastSyncTime;
        }

        private void ExecuteShowInformation(object parameter)
        {
            ShowInformationPopup = true;
        }

        public bool ShowInformationPopup
        {
            get
            {
                return _showInformationPopup;
            }
            set
            {
                SetProperty(ref _showInformationPopup, value, nameof(ShowInformationPopup));
            }
        }

        /// <summary>
        /// MessagePart1 and MessagePart2 split the translated message around its {0} placeholder so
        /// the view can place something between the two parts; for "A {0} B" they give "A " and "
        /// B". With no placeholder both return the whole text, and with several placeholders only
        /// the first and last pieces are used.
        /// </summary>
        public string MessagePart1
        {
            get
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_RegisterLocationInformationMessage).Split(new[] { "{0}" }, StringSplitOptions.None).FirstOrDefault();
            }
        }

        public string MessagePart2
        {
            get
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_RegisterLocationInformationMessage).Split(new[] { "{0}" }, StringSplitOptions.None).LastOrDefault();
            }
        }

        /// <summary>
        /// Timer tick handler. IsSyncServiceRunning is an auto-property with no notification, so
        /// the change is raised explicitly here.
        /// </summary>
        private void CheckSyncServiceStatus(object sender, EventArgs e)
        {
            IsSyncServiceRunning = SyncServiceHelper.IsServiceAvailable();
            OnPropertyChanged(nameof(IsSyncServiceRunning));
        }

        public string WebAddress { get; private set; }

        public bool IsConnectedToCloud
        {
            get
            {
                return _isConnectedToCloud;
            }
            set
            {
                SetProperty(ref _isConnectedToCloud, value, nameof(IsConnectedToCloud));                
            }
        }

        /// <summary>
        /// Read live from the shared SyncStatusViewModel, so it reflects whatever that singleton
        /// holds when it is read.
        /// </summary>
        public bool NeedsRestart
        {
            get
            {
                return SyncStatusViewModel.Instance.NeedToRestart;
            }
        }

        public ObservableCollection<SyncInterval> SyncScheduleOptions { get; set; }

        /// <summary>
        /// Every set writes the interval to the config client and resets the sync service settings,
        /// even when the value is unchanged. No property change is raised.
        /// </summary>
        public int SelectedSyncScheduleValue
        {
            get
            {
                return _selectSyncInterval;
            }
            set
            {
                _selectSyncInterval = value;
                PatientBaseConfigServiceClient.SyncInterval = _selectSyncInterval;
                SyncServiceHelper.ResetSyncServiceSettings();
            }
        }
        
        public bool IsSyncServiceRunning { get; set; }

        public bool IsMachineKeyValid { get; set; }

        public string MachineKey { get; set; }

        public KeyValidationResult KeyValidationResult { get; private set; }
                
        #region Commands
        public ICommand ConnectToCloudCommand { get; private set; }       

        public ICommand SyncNowCommand { get; private set; }

        public ICommand RestartServiceCommand { get; private set; }
        #endregion

        public string LastSyncDateTime { get; set; }

        public string ComputerName
        {
            get
            {
                return _computerName;
            }
            set
            {
                SetProperty(ref _computerName, value, nameof(ComputerName));
            }
        }

        public bool IsInternetConnectionAvailable
        {
            get
            {
                return _isInternetConnectionAvailable;
            }
        }

        /// <summary>
        /// When a last result exists, its StartTime is converted to local time, formatted in the
        /// current culture and placed into the translated template. Otherwise the template gets
        /// "---".
        /// </summary>
        private void UpdateLastSyncTime(object sender, EventArgs e)
        {
            if (SyncStatusViewModel.Instance.LastSyncResult != null)
            {
                LastSyncDateTime = string.Format(System.Globalization.CultureInfo.CurrentCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_LastSyncValue), (SyncStatusViewModel.Instance.LastSyncResult.StartTime).ToLocalTime().ToString(System.Globalization.CultureInfo.CurrentCulture));
            }
            else
            {
                LastSyncDateTime = string.Format(System.Globalization.CultureInfo.InvariantCulture, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_LastSyncValue), "---");
            }
            OnPropertyChanged();
        }

        /// <summary>
        /// Keeps IsInternetConnectionAvailable in step with the system network state after
        /// construction; the property has no setter, so the field is written here.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, System.Net.NetworkInformation.NetworkAvailabilityEventArgs e)
        {
            _isInternetConnectionAvailable = e.IsAvailable;
            OnPropertyChanged();
        }

        /// <summary>
        /// Builds the eight interval choices in display order. The values match minutes in their
        /// labels: 60 for hourly, 1440 (24 × 60) for daily and 10080 (7 × 1440) for weekly, while 0
        /// stands for manual.
        /// </summary>
        private void CreateSyncScheduleOptions()
        {
            SyncScheduleOptions = new ObservableCollection < SyncInterval>();            
            SyncInterval twoMinutesSync = new SyncInterval
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_TwoMinutes),
                Value = 2
            };
            SyncInterval fiveMinutesSync = new SyncInterval
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_FiveMinutes),
                Value = 5
            };
            SyncInterval fifteenMinutesSync = new SyncInterval
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_FifteenMinutes),
                Value = 15
            };
            SyncInterval thirtyMinutesSync = new SyncInterval
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_ThirtyMinutes),
                Value = 30
            };
            SyncInterval hourlySync = new SyncInterval
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_Hourly),
                Value = 60
            };
            SyncInterval dailySync = new SyncInterval
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_Daily),
                Value = 1440
            };
            SyncInterval weeklySync = new SyncInterval()
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_Weekly),
                Value = 10080
            };
            SyncInterval manualSync = new SyncInterval()
            {
                DisplayName = PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_Manual),
                Value = 0
            };
            SyncScheduleOptions.Add(twoMinutesSync);
            SyncScheduleOptions.Add(fiveMinutesSync);
            SyncScheduleOptions.Add(fifteenMinutesSync);
            SyncScheduleOptions.Add(thirtyMinutesSync);
            SyncScheduleOptions.Add(hourlySync);
            SyncScheduleOptions.Add(dailySync);
            SyncScheduleOptions.Add(weeklySync);
            SyncScheduleOptions.Add(manualSync);
        }

        private void ExecuteSyncNow(object obj)
        {
            // The using block disposes the dialog's view model once ShowModalDialog returns.
            using (SyncingDataViewModel syncNowDialog = new SyncingDataViewModel())
            {
                this.ShowModalDialog(new SyncingDataView(), syncNowDialog, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Sync_Title), true, false, true);
            }
        }

        /// <summary>
        /// Validates MachineKey and either starts the cloud workflow or shows an error. An empty
        /// key, a null validation result or a key result that is not Ok sets IsMachineKeyValid to
        /// false and shows the generic connect error. A database version mismatch shows its own
        /// warning and resets through ExitConnectToCloudWorkflow instead.
        /// </summary>
        private void ExecuteConnectToCloud(object parameter)
        {
            // The sync service client is checked first, even when the key is empty.
            SyncServiceHelper.CheckSyncServiceClientStatus();
            if (!String.IsNullOrEmpty(MachineKey))
            {
                try
                {
                    KeyValidationResult = _sqlDbManager.ValidateMachineKey(MachineKey);
                }
                catch (Exception ex)
                {
                    // The full exception is logged as a warning and the key is marked invalid.
                    BasicLogManager.GetLogger(this.GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during machine key validation, exception={0}", ex), null);
                    IsMachineKeyValid = false;
                }                
                if (KeyValidationResult != null)
                {
                    // The version mismatch is tested before the key result, so it takes precedence
                    // even when the key itself validated.
                    if (KeyValidationResult.DatabaseVersionMismatch)
                    {
                        SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_KeyValidationDatabaseMismatchContent),
                            PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_KeyValidationDatabaseMismatchHeader), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning, string.Empty, (ITopMostDialogOwner)this.Dialog);
                        ExitConnectToCloudWorkflow();
                    }
                    else if (KeyValidationResult.KeyValidation != null && KeyValidationResult.KeyValidation.Result == ValidationResult.Ok)
                    {
                        // The tracking flags are set before the workflow starts, and
                        // TrackJoinTheCloud runs only after ContinueConnectToCloudWorkflow
                        // returns.
                        PatientBaseRoot.Instance.DataTrackingManager.JoiningTheCloud = true;
                        PatientBaseRoot.Instance.DataTrackingManager.JoinCloudStartedFromMenu = true;
                        // ExitConnectToCloudWorkflow fills three callback slots, so whichever of
                        // them the workflow invokes, the key and cloud state are reset the same
                        // way.
                        _connectToCloudWorkflow = new ConnectToCloudWorkflow(_sqlDbManager, KeyValidationResult.KeyValidation.Data, ExitConnectToCloudWorkflow,
                            ExitConnectToCloudWorkflow, true, ExitConnectToCloudWorkflow);
                        _connectToCloudWorkflow.ContinueConnectToCloudWorkflow();
                        PatientBaseRoot.Instance.DataTrackingManager.TrackJoinTheCloud();
                    }
                    else
                    {
                        IsMachineKeyValid = false;
                        SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudWorkflowErrorContent),
                        PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudWorkflowErrorHeader), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning, "", (ITopMostDialogOwner)this.Dialog);
                    }
                }
                else
                {
                    IsMachineKeyValid = false;
                    SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudWorkflowErrorContent),
                        PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudWorkflowErrorHeader), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning, "", (ITopMostDialogOwner)this.Dialog);
                }
            }
            else
            {
                IsMachineKeyValid = false;
                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudWorkflowErrorContent),
                        PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudWorkflowErrorHeader), MessageBoxButtons.OK, CustomMessageBoxIcon.Warning, "", (ITopMostDialogOwner)this.Dialog);
            }
            OnPropertyChanged();
        }
       
        private void ExecuteRestartService(object obj)
        {
            SyncServiceHelper.RestartSyncService();
        }

        /// <summary>
        /// Supplies the restart message key to the options base class.
        /// </summary>
        protected override ProFitStringEnums.ProFitPatientBaseStringKeys ShutdownMessageContent
        {
            get { return ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_ConnectToCloudRestartContent; }
        }

        /// <summary>
        /// Clears the entered key, restores the valid flag, refreshes the database list and
        /// re-reads the active database; a missing database or an unset flag counts as not
        /// connected. The shutdown message appears only when the refreshed state is connected and
        /// the shared status says a restart is needed.
        /// </summary>
        private void ExitConnectToCloudWorkflow()
        {
            MachineKey = string.Empty;
            IsMachineKeyValid = true;
            LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList();
            ILocalDatabaseMetadata activeDbInfo = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();            
            // Written to the field directly, bypassing the SetProperty in IsConnectedToCloud; the
            // closing OnPropertyChanged call provides the notification here.
            _isConnectedToCloud = (activeDbInfo != null && activeDbInfo.IsCloudEnabled.HasValue) ? activeDbInfo.IsCloudEnabled.Value : false;
            if (IsConnectedToCloud && NeedsRestart)
            {
                ShowShutdownMessage();
            }            
            OnPropertyChanged();
        }

        public override string DisplayName
        {
            get
            {
                return PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.Settings_SyncOptionsTitle);
            }
        }

        /// <summary>
        /// Identifies this page to the options base as the sync section.
        /// </summary>
        public override MaintenanceMode Mode
        {
            get
            {
                return MaintenanceMode.Sync;
            }
        }
   
    }

    /// <summary>
    /// One entry in the interval list: a translated label for display and an interval number, where
    /// 0 means manual.
    /// </summary>
    public class SyncInterval
    {
        public string DisplayName { get; set; }
        public int Value { get; set; }        

    }
}
