/*
 * Drives the dialog that upgrades a legacy database onto a SQL Server instance. The constructor
 * records the database name and the instance reported as holding an upgradable database. Continue
 * disables both commands, runs the upgrade on a worker task while its progress callback updates
 * ProgressValue, then shows success and closes. A failure is logged and its message shown, and the
 * dialog stays open. Both commands are re-enabled after either outcome through the shared
 * _buttonsEnabled flag.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.Framework.Components;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using ProFitStringEnums;


namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class UpgradeLegacyDatabaseViewModel : PatientBaseViewModelBase
    {
        private int _progressValue;

        public DelegateCommand ContinueCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }

        public string SuccessfullyUpgradedDatabaseName { get; private set; }
        public string DatabaseName { get; private set; }
        public LocalSqlServerMetadata SourceSqlInstance { get; private set; }

        /// <summary>
        /// Raises PropertyChanged on every set, so a bound progress bar follows each update from
        /// the upgrade callback.
        /// </summary>
        public int ProgressValue {
            get
            {
                return _progressValue;
            }
            private set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// Read by CanExecuteCommand for both commands, so Continue and Cancel are always enabled
        /// or disabled together.
        /// </summary>
        bool _buttonsEnabled = true;

        public UpgradeLegacyDatabaseViewModel(string databaseName)
        {
            DatabaseName    = databaseName;
            // The as cast leaves SourceSqlInstance null when the reported instance is not a
            // LocalSqlServerMetadata.
            SourceSqlInstance = LocalSqlServersMetadata.Instance.NextInstanceWhichHasValidUpgradableDatabase as LocalSqlServerMetadata;
            ContinueCommand = new DelegateCommand(ExecuteOk, CanExecuteCommand);
            CancelCommand = new DelegateCommand(ExecuteCancel, CanExecuteCommand);
        }

        private bool CanExecuteCommand(object o)
        {
            return _buttonsEnabled;
        }

        private void ExecuteCancel(object parameter)
        {
            Dialog.Close();
        }

        private async void ExecuteOk(object parameter)
        {
            _buttonsEnabled = false;
            // FireCanExecuteChanged makes the bound buttons query CanExecuteCommand again;
            // changing the flag alone would leave them clickable during the upgrade.
            ContinueCommand.FireCanExecuteChanged();
            CancelCommand.FireCanExecuteChanged();

            try
            {
                // The bar shows 10 straight away, before the upgrade reports any progress of its
                // own.
                ProgressValue = 10;

                // The await resumes on the calling context, so the message boxes and Close below
                // run back on the dialog's thread while the upgrade itself runs on the worker.
                await Task.Run(() =>
                {
                    // The same DatabaseName is passed for both name arguments, and the instance is
                    // read again from LocalSqlServersMetadata rather than from SourceSqlInstance.
                    SuccessfullyUpgradedDatabaseName = PatientBaseSqlServer.UpgradeLegacyDatabase(LocalSqlServersMetadata.Instance.NextInstanceWhichHasValidUpgradableDatabase, DatabaseName, DatabaseName, UpdateProgressBar);
                    SuccessfullyUpgradedDatabaseName = DataUtilities.ReplaceProblemCharsInStringDatabaseName(SuccessfullyUpgradedDatabaseName);
                });

                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DatabasedUpgradedSqlServer), string.Empty, MessageBoxButtons.Ok, CustomMessageBoxIcon.Success, string.Empty, Dialog);
                           
                Dialog.Close();
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(this.GetType()).Error(String.Format(CultureInfo.InvariantCulture, "PatientBase - Error upgrading legacy database, exception={0}", ex));

                // Unlike the new-database dialog, the raw exception message is shown to the user.
                SimpleCustomWpfMessageBox.Show("ERROR:  " + ex.Message, string.Empty, MessageBoxButtons.Ok, CustomMessageBoxIcon.Error, string.Empty, Dialog);
            }

            // Reached after both success and failure, so the commands are re-enabled even when the
            // dialog has already closed.
            _buttonsEnabled = true;
            ContinueCommand.FireCanExecuteChanged();
            CancelCommand.FireCanExecuteChanged();
        }

        /// <summary>
        /// Passed to the upgrade as its progress callback, which calls it from the worker task.
        /// </summary>
        private void UpdateProgressBar(int value)
        {
            ProgressValue = value;
        }
    }

}
