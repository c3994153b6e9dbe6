/*
 * Starts a sync through the shared SyncStatusViewModel and then polls the last stored sync result
 * every five seconds. The dialog closes as soon as a result with a different end time from the one
 * captured at startup appears. A schema or general error first shows an error message box. Abort
 * stops the polling and closes the dialog without waiting.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.PatientBase.Sync.Service.Interface;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class SyncingDataViewModel : PatientBaseViewModelBase, IDisposable
    {
        private readonly DispatcherTimer _syncStatusTimer;
        private ISyncResult _lastSyncResult;
        private SqlPatientBaseDataProvider _dataProvider;
        public ICommand AbortCommand { get; }

        public SyncingDataViewModel()
        {
            AbortCommand = new DelegateCommand(ExecuteAbort);
            _dataProvider = new SqlPatientBaseDataProvider();
            // The baseline is read before the sync is triggered, so a finished run is recognised
            // by a changed EndTime.
            _lastSyncResult =_dataProvider.GetLastSyncResult();
            SyncStatusViewModel.Instance.SyncNowCommand.Execute(null);

            _syncStatusTimer = new DispatcherTimer();
            _syncStatusTimer.Tick += _syncStatusTimer_Tick;
            _syncStatusTimer.Interval = new TimeSpan(0, 0, 5);
            _syncStatusTimer.Start();
        }

        /// <summary>
        /// Dispose only detaches the tick handler; the timer itself is stopped by abort or by a
        /// tick that sees a new result.
        /// </summary>
        public void Dispose()
        {
            _syncStatusTimer.Tick -= _syncStatusTimer_Tick;
        }

        private void ExecuteAbort(object parameter)
        {
            _syncStatusTimer.Stop();
            Dialog?.Close();
        }

        private void _syncStatusTimer_Tick(object sender, EventArgs e)
        {
            var status = _dataProvider.GetLastSyncResult();
            if (status != null)
            {
                // A new result is one with no baseline or with an EndTime that compares unequal to
                // the baseline; a null status is skipped until the next tick.
                if (_lastSyncResult == null || _lastSyncResult.EndTime.CompareTo(status.EndTime) != 0)
                {
                    // Both branches stop the timer and close the dialog; the error branch first
                    // shows a modal message box.
                    if (status.Status == SyncStatus.SchemaError || status.Status == SyncStatus.GeneralError)
                    {
                        _syncStatusTimer.Stop();
                        SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ProHearImportErrorDialogDetails),
                            PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.ProHearImportErrorDialogTitle),
                            MessageBoxButtons.OK, CustomMessageBoxIcon.Error, "PatientBaseErrorDialog");
                        Dialog?.Close();
                    }
                    else
                    {
                        _syncStatusTimer.Stop();
                        Dialog?.Close();
                    }

                }
            }
        }
    }
}
