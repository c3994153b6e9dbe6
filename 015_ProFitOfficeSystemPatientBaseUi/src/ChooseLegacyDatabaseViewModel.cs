/*
 * Builds the list of local databases that can be upgraded and runs the upgrade for the one the
 * user picks. Databases calls GetUpgradableDatabaseList, which merges two groups: cloud-enabled
 * databases from the upgradable instance that the default instance lacks, and the non-cloud ones.
 * ImportDatabaseCommand takes the chosen metadata and opens a nested upgrade dialog through the
 * base class. On success it either closes at startup, or offers to switch to the upgraded database
 * and sets NeedsRestart. Dialog must be set by whoever shows this view model before either command
 * runs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ProFit.Controls.CustomMessageCore;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    public class ChooseLegacyDatabaseViewModel : PatientBaseViewModelBase
    {
        /// <summary>
        /// True when opened at application start. It makes the child dialog use the stacked
        /// TopMostDialog path, and it makes a successful upgrade close this dialog without asking
        /// about a restart.
        /// </summary>
        private readonly bool _launchedAtStartup;

        public ICommand CloseCommand { get; private set; }

        public ICommand ImportDatabaseCommand { get; private set; }

        /// <summary>
        /// Set only after the user accepts switching to the upgraded database. It stays false at
        /// startup and when the restart prompt is declined.
        /// </summary>
        public bool NeedsRestart { get; private set; }

        public string SuccessfullyUpgradedDatabaseName { get; private set; }

        public ChooseLegacyDatabaseViewModel(bool launchedAtStartup = false)
        {
            _launchedAtStartup = launchedAtStartup;
            CloseCommand = new DelegateCommand(ExecuteClose);
            ImportDatabaseCommand = new DelegateCommand(ExecuteImportDatabase);
        }

        public ObservableCollection<ILocalDatabaseMetadata> Databases
        {
            // Each read rebuilds a new collection from the server metadata, since nothing is
            // cached.
            get { return GetUpgradableDatabaseList(); }
        }

        internal static ObservableCollection<ILocalDatabaseMetadata> GetUpgradableDatabaseList()
        {
            // First, find the cloud enabled databases from the Default instance
            // and see if they also exist in the current instance
            var upgradables = LocalSqlServersMetadata.Instance.NextInstanceWhichHasValidUpgradableDatabase
                .LocalSqlServerDatabases.Values;

            var defaultInstanceDatabases =
                LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDatabases.Where(db => db.Value.IsCloudEnabled.GetValueOrDefault());

            // IsCloudEnabled is nullable, so a database whose flag is null matches neither filter
            // and is left out of the result.
            var upgradableOld = upgradables.Where(db => db.IsCloudEnabled == false);
            var upgradableNew = upgradables.Where(db => db.IsCloudEnabled == true);

            // Keyed by DatabaseName. Add throws ArgumentException if the same name comes up twice
            // across both loops.
            var combinedList = new Dictionary<string, ILocalDatabaseMetadata>();

            //// First, add the "cloud enabled" databases not already in the Default instance
            foreach (var database in upgradableNew)
            {
                // Matches on WebAdminComputerFriendlyName, not DatabaseName. An upgradable
                // database whose friendly name already belongs to a cloud-enabled default-instance
                // database is skipped, even if its DatabaseName differs.
                if (!defaultInstanceDatabases.Any(db => db.Value.WebAdminComputerFriendlyName == database.WebAdminComputerFriendlyName))
                {
                    combinedList.Add(database.DatabaseName, database);
                }
            }

            //// Then, add the old databases
            foreach (var database in upgradableOld)
            {
                combinedList.Add(database.DatabaseName, database);
            }

            return new ObservableCollection<ILocalDatabaseMetadata>(combinedList.Values);
        }

        private void ExecuteClose(object parameter)
        {
            Dialog.Close();
        }

        private void ExecuteImportDatabase(object parameter)
        {
            // The parameter is the list item bound to the command; null or any other type is
            // ignored.
            var databaseMetadata = parameter as ILocalDatabaseMetadata;
            if (databaseMetadata == null)
                return;

            var viewModel = new UpgradeLegacyDatabaseViewModel(databaseMetadata.DatabaseName);
            // Blocks until the upgrade dialog closes. Afterwards a null
            // SuccessfullyUpgradedDatabaseName on the child is treated as no upgrade.
            ShowModalDialog(new UpgradeLegacyDatabaseView(), viewModel, PatientBaseTranslator.GetString(ProFitStringEnums.ProFitPatientBaseStringKeys.PatientBase_WinxTitle), useInspireModalProcessing: !_launchedAtStartup);

            if (viewModel.SuccessfullyUpgradedDatabaseName != null)
            {
                SuccessfullyUpgradedDatabaseName = viewModel.SuccessfullyUpgradedDatabaseName;

                if (_launchedAtStartup)
                {
                    Dialog.Close();
                }
                else
                {
                    if (SimpleCustomWpfMessageBox.Show(
                        topMostDialogOwner: Dialog,
                        message:
                            PatientBaseTranslator.GetString(
                                ProFitStringEnums.ProFitPatientBaseStringKeys.PatientBase_UpgradeChooseLegacyRestart),
                        caption: "",
                        buttons: MessageBoxButtons.YesNo,
                        icon: CustomMessageBoxIcon.Question) == CustomMessageBoxResult.Yes)
                    {
                        // Switches to the upgraded database before closing, so NeedsRestart
                        // reports a change that has already been applied.
                        new SqlDatabaseManager().UseDatabase(viewModel.SuccessfullyUpgradedDatabaseName);
                        PatientBaseRoot.Instance.DataTrackingManager.TrackDatabaseAction("Upgrade Legacy after Choose");
                        NeedsRestart = true;
                        Dialog.Close();
                    }

                }
            }
        }
    }
}
