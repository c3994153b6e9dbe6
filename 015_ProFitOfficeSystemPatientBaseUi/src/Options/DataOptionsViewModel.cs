/*
 * Backs the Data tab of the options dialog, where the user picks, creates or imports a patient
 * database. The constructor reads the shared LocalSqlServersMetadata singleton to set the welcome
 * text, the three enable flags and whether legacy import is offered. The command handlers then
 * open dialogs and act on the database, and many of them end in ShowShutdownMessage, which stops
 * the application. The enable flags gate the commands through their CanExecute methods, and each
 * change to them is followed by OnPropertyChanged(null) so that the whole view re-reads.
 * ViewResult is public and is written by the handlers for callers to read.
 */
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Framework.MVVM;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.PatientBase.Sync.Service.Interface;
using Zenrovio.Shared.Controls.WPF;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

namespace ProFit.OfficeSystem.PatientBase.Ui.Options
{
    public class DataOptionsViewModel : OptionsViewModelBase
    {
        #region Fields
        /// <summary>
        /// Passed to the New Database dialog, and used directly by the Use path, which calls
        /// UseDatabase on it.
        /// </summary>
        private readonly SqlDatabaseManager _sqlDbManager;
        /// <summary>
        /// Created on the first ProHear import and reused afterwards; OnExitProHearImportWorkflow
        /// reads it, so it is already set whenever that callback runs.
        /// </summary>
        private ProHearImportDataWorkflow _dataWorkflow;
        /// <summary>
        /// Fixed at construction; it chooses the welcome text and how Use, New and ProHear import
        /// behave. For example, EmptyDatabase activates a database without a restart.
        /// </summary>
        private readonly DataOptionsStartupMode _dataOptionsStartupMode;
        #endregion Fields

        /// <summary>
        /// Fetched anew from ChooseLegacyDatabaseViewModel on every read, so the constructor's
        /// Count reflects the list at that moment.
        /// </summary>
        public ObservableCollection<ILocalDatabaseMetadata> UpgradableDatabases
        {
            get { return ChooseLegacyDatabaseViewModel.GetUpgradableDatabaseList(); }
        }

        /// <summary>
        /// Used to check and see if the Maintenance dialog should be reloaded from the controllers via the launching context bool parameter
        /// </summary>
        public string ViewResult = string.Empty;

        #region Constructors
        public DataOptionsViewModel(DataOptionsStartupMode dataOptionsStartupMode)
        {
            _sqlDbManager = new SqlDatabaseManager();
            _dataOptionsStartupMode = dataOptionsStartupMode;

            NewDatabaseCommand = new DelegateCommand(ExecuteNewDatabase, CanExecuteNewDatabaseCommand);
            ImportProHearCommand = new DelegateCommand(ExecuteImportProHear, CanExecuteImportProHearCommand);
            ImportLegacyCommand = new DelegateCommand(ExecuteImportLegacyCommand, CanExecuteImportLegacyCommand);

            if (dataOptionsStartupMode == DataOptionsStartupMode.EmptyDatabase)
            {
                FirstWelcomeText = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_StartupMode_NoDatabase);
            }
            else if (dataOptionsStartupMode == DataOptionsStartupMode.UnsupportedDatabase)
            {
                FirstWelcomeText = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_StartupMode_UnsupportedDatabase);
            }
            else if(dataOptionsStartupMode == DataOptionsStartupMode.Normal)
            {
                FirstWelcomeText = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_StartupMode_Normal);
            }

            UseDatabaseCommand = new DelegateCommand(ExecuteUseDatabase, CanExecuteUseDatabaseCommand);

            // Once any database is upgradable, using, creating and importing a
            // database are all disabled.
            if (Databases.Any(db => db.DatabaseStatus == DbStatus.Upgradable))
            {
                AllowDatabaseCreation(false);
            }
            else
            {
                AllowDatabaseCreation(true);
            }

            // Legacy import is offered only when an earlier-version SQL instance exists, can be
            // connected to and has a valid upgradable database, and the count is above zero. For
            // example, a reachable instance with 3 upgradable databases gives "3 " plus the found
            // suffix and enables import.
            int updateableDbCountOverall = 0;

            if (LocalSqlServersMetadata.Instance.FirstNextAvailableEarlierVersionSqlInstance != null)
            {
                if (LocalSqlServersMetadata.Instance.FirstNextAvailableEarlierVersionSqlInstance.CanConnectToThisLocalSqlServer)
                {
                    if (LocalSqlServersMetadata.Instance.NextInstanceWhichHasValidUpgradableDatabase != null)
                    {
                        updateableDbCountOverall = UpgradableDatabases.Count;
                    }

                    if (updateableDbCountOverall == 0)
                    {
                        UpgradeCountText = "";
                        CanExecuteImportLegacy = false;
                        return;
                    }
                    UpgradeCountText = updateableDbCountOverall + " " + PatientBaseTranslator.GetString("DataTabView_FoundSuffix");
                    CanExecuteImportLegacy = true;
                    return;
                }
                // If the instance exists but cannot be connected to, the constructor returns here
                // without setting UpgradeCountText or CanExecuteImportLegacy, so they keep their
                // defaults of null and false.
                return;
            }
            // There is no earlier-version instance at all, so the count is cleared and legacy
            // import is disabled.
            UpgradeCountText = "";
            CanExecuteImportLegacy = false;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// Builds a new collection from the default server's database dictionary on each read, so
        /// raising a change for Databases makes the view fetch the current list.
        /// </summary>
        public ObservableCollection<ILocalDatabaseMetadata> Databases
        {
            get
            {
                return new ObservableCollection<ILocalDatabaseMetadata>(LocalSqlServersMetadata.Instance.DefaultServer.LocalSqlServerDatabases.Values);
            }
        }

        /// <summary>
        /// True when any of the three flags is off; within this class they are only set together by
        /// AllowDatabaseCreation.
        /// </summary>
        public bool DisplayRestartMessage
        {
            get
            {
                return !CanExecuteNewDatabase || !CanExecuteUse || !CanExecuteImportProHear;
            }
        }

        public bool DataStartupMode_Normal
        {
            get { return _dataOptionsStartupMode == DataOptionsStartupMode.Normal; }
        }

        /// <summary>
        /// Holds null, an empty string, or a count followed by the translated suffix; it is set
        /// only in the constructor.
        /// </summary>
        public string UpgradeCountText { get; private set; }

        #endregion Properties

        #region Commands
        public ICommand NewDatabaseCommand { get; private set; }

        public ICommand ImportProHearCommand { get; private set; }        

        public ICommand UseDatabaseCommand { get; private set; }

        public ICommand ImportLegacyCommand { get; private set; }
        #endregion Commands

        #region Observable Properties
        // Used to track if the databases are in a state to allow for switching or else there will be crashes on trying to properly upgrade a 'V1' database
        public bool CanExecuteNewDatabase { get; set; }
        public bool CanExecuteImportProHear { get; set; }
        public bool CanExecuteUse { get; set; }

        public bool CanExecuteImportLegacy { get; set; }

        public string FirstWelcomeText { get; set; }
        #endregion Observable Properties

        #region Command Implementations
        /// <summary>
        /// Use is gated by CanExecuteNewDatabase; within this class that flag and CanExecuteUse are
        /// only set together, by AllowDatabaseCreation, so they hold the same value.
        /// </summary>
        private bool CanExecuteUseDatabaseCommand(object parameter)
        {
            return CanExecuteNewDatabase;
        }

        private bool CanExecuteImportProHearCommand(object parameter)
        {
            return CanExecuteImportProHear;
        }

        private bool CanExecuteNewDatabaseCommand(object parameter)
        {
            return CanExecuteNewDatabase;
        }

        private bool CanExecuteImportLegacyCommand(object parameter)
        {
            return CanExecuteImportLegacy;
        }

        private void ExecuteNewDatabase(object parameter)
        {
            NewDatabaseViewModel vm = new NewDatabaseViewModel(_sqlDbManager);
            ShowModalDialog(new NewDatabaseView(), vm, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_Options_NewDb_Header),
                (_dataOptionsStartupMode == DataOptionsStartupMode.Normal), false, true);

            // This must be set before OnNewDatabaseOk, because OnNewDatabaseConfirmed reads it to
            // decide on the shutdown message. If no database was created, it becomes
            // RebootNotRequired and only the Databases refresh follows.
            ViewResult = "RebootRequired"; // default to RS when opening this dialog

            if (vm.NewDataBaseCreated)
            {
                OnNewDatabaseOk();
            }
            else
            {
                ViewResult = "RebootNotRequired";
            }

            // Re-reads the database list so that a newly created database appears.
            RaisePropertyChanged("Databases");
        }

        /// <summary>
        /// The workflow is built once, with OnExitProHearImportWorkflow as its exit callback; later
        /// runs reuse it after resetting the ProHear database path to its default.
        /// </summary>
        private void ExecuteImportProHear(object parameter)
        {
            if (_dataWorkflow == null)
            {
                _dataWorkflow = new ProHearImportDataWorkflow(OnExitProHearImportWorkflow, false, PatientBaseRoot.Instance.CurrentPatientBaseUser.Id); // read only.
            }
            else
            {
                _dataWorkflow.ResetProHearDatabasePathToDefault();
            }

            // On any exception the import is cancelled, logged as a warning and reported in an
            // error box, and the exit callback runs directly. The exception is not rethrown, so
            // the completion check and the tracking call below run in both cases.
            try
            {
                _dataWorkflow.ContinueProHearImportDataWorkflow();
            }
            catch (Exception ex)
            {
                _dataWorkflow.CancelImport();
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during ProHear import, exception={0}", ex), null);

                string Title = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ImportV1_ConversionFailure_Title);
                string Message = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_ProHearImport_ExceptionMessageTemplate);
                string CloseStr = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CommonButton_Close);
                SimpleCustomWpfMessageBox.ShowWithCustomButtons(Message, Title, CloseStr,
                    true, CustomMessageBoxIcon.Error, "", Dialog);
                OnExitProHearImportWorkflow();
            }

            if (_dataWorkflow.IsImportComplete)
            {
                ShowShutdownMessage();
            }
            PatientBaseRoot.Instance.DataTrackingManager.TrackProHearImport();
        }

        /// <summary>
        /// Passed to the workflow as its exit callback and also called from the catch in
        /// ExecuteImportProHear. A finished import leads to shutdown; otherwise Use, New and
        /// ProHear import are enabled again.
        /// </summary>
        private void OnExitProHearImportWorkflow()
        {
            CloseOverlay();

            if (_dataWorkflow.IsImportComplete)
            {
                ShowShutdownMessage();
            }
            else
            {
                // Enable switching of databases.
                AllowDatabaseCreation(true);
            }
        }

        /// <summary>
        /// Force the user to be locked into the Options window and if they have pushed OK to make a new database the user will be forced to restart ProFit
        /// Otherwise they can Cancel...
        /// </summary>
        /// <param name="parameter"></param>
        private void ExecuteUseDatabase(object parameter)
        {
            // A null or non-ILocalDatabaseMetadata parameter ends the command with no effect.
            ILocalDatabaseMetadata db = parameter as ILocalDatabaseMetadata;

            if (db == null)
            {
                return;
            }

            // Normal and UnsupportedDatabase ask for confirmation first; any other mode activates
            // the database at once and closes the overlay.
            if (_dataOptionsStartupMode == DataOptionsStartupMode.Normal || _dataOptionsStartupMode == DataOptionsStartupMode.UnsupportedDatabase)
            {
                string useMessage = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_Options_UseDb_Message_Line1) + Environment.NewLine + Environment.NewLine
                    + PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_Options_UseDb_Message_Line2);

                string OKAndRestartLabel = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CommonButton_Close);
                string CancelLabel = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CommonButton_Cancel);

                // The box returns the label of the pressed button, so the answer is compared with
                // the same strings passed in; the confirming button shows the Close text.
                string answer =
                    SimpleCustomWpfMessageBox.ShowWithCustomButtons(useMessage, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_Options_Database_Select_Heading),
                     OKAndRestartLabel, true, CancelLabel, false, CustomMessageBoxIcon.Warning);

                if (_dataOptionsStartupMode == DataOptionsStartupMode.EmptyDatabase)
                {
                    ViewResult = "RebootNotRequired";
                }
                else { ViewResult = "RebootRequired"; }

                // Confirming switches the database and shuts down through OnUseDatabaseOk. Any
                // other answer closes the overlay, except that Cancel in UnsupportedDatabase mode
                // leaves the options open.
                if (answer == OKAndRestartLabel)
                {
                    OnUseDatabaseOk(db);
                }
                else
                {
                    if (_dataOptionsStartupMode == DataOptionsStartupMode.UnsupportedDatabase && answer == CancelLabel)
                    {
                        return; //do not close window
                    }

                    CloseOverlay();
                }
            }
            else
            {
                OnUseDatabaseOk(db);
                CloseOverlay();
            }

            return;
        }

        /// <summary>
        /// ChooseLegacyDatabaseViewModel shows its own dialog. If it reports NeedsRestart the app
        /// shuts down; otherwise the default server's list is reloaded before Databases is raised,
        /// because that property builds its collection from this list.
        /// </summary>
        private void ExecuteImportLegacyCommand(object parameter)
        {
            var vm = new ChooseLegacyDatabaseViewModel(false);
            vm.ShowModalDialog(new ChooseLegacyDatabaseView(), vm, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.UpgradeV1_Window_Title), true, false, true);

            if (vm.NeedsRestart)
            {
                ShowShutdownMessage();
                return;
            }

            LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList();
            OnPropertyChanged("Databases"); //to ensure the overall status of the DBs updates if a selected DB is migrated to this local instance (from .. say a legacy serve)
        }
        #endregion Command Implementations

        /// <summary>
        /// Sets the specified database as the one to be used by ProFit.
        /// </summary>
        /// <param name="db"></param>
        private void OnUseDatabaseOk(ILocalDatabaseMetadata db)
        {
            // EmptyDatabase activates the database through the config service and refreshes all
            // servers, then closes the overlay without a restart. The other modes switch through
            // the SQL manager, record a tracking event and shut down.
            if (_dataOptionsStartupMode == DataOptionsStartupMode.EmptyDatabase)
            {
                PatientBaseConfigServiceClient.ActivateDatabase(db.DatabaseName);
                LocalSqlServersMetadata.Instance.RefreshAllServers();
                CloseOverlay();
            }
            else
            {
                _sqlDbManager.UseDatabase(db.DatabaseName);
                PatientBaseRoot.Instance.DataTrackingManager.TrackDatabaseAction("Manually Set Active");
                ShowShutdownMessage();
            }
        }

        /// <summary>
        /// Requests the user to wait while the database is created... after which they must shut down ProFit and open it again
        /// </summary>
        private void OnNewDatabaseOk()
        {
            // Normal and UnsupportedDatabase close the options dialog before the info box, which
            // is still passed Dialog as its owner.
            PatientBaseRoot.Instance.DataTrackingManager.TrackDatabaseAction("New");

            if (_dataOptionsStartupMode == DataOptionsStartupMode.Normal || _dataOptionsStartupMode == DataOptionsStartupMode.UnsupportedDatabase)
            {
                Dialog?.Close();
            }

            SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_Options_NewDb_Message),
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.DataTabView_Options_NewDb_Warning_Heading), MessageBoxButtons.OK,
                CustomMessageBoxIcon.Information, string.Empty, Dialog);
            OnNewDatabaseConfirmed();
        }

        /// <summary>
        /// Disables all three options... At this stage the DataContext is closing...
        /// </summary>
        private void OnNewDatabaseConfirmed()
        {
            // Reached only through OnNewDatabaseOk, after ExecuteNewDatabase has set ViewResult to
            // RebootRequired.
            AllowDatabaseCreation(false);
            OnPropertyChanged(null); //this ensures that the binding on this instance are refreshed properly

            if (ViewResult == "RebootRequired") //ViewResult is based on whether or not the user has agreed to a restart.
            {
                ShowShutdownMessage();
            }
        }

        /// <summary>
        /// Closes the modal dialog containint the user control with the Option views in it...
        /// </summary>
        private void CloseOverlay()
        {
            Dialog?.Close();
            OnPropertyChanged(null); //this ensures that the binding on this instance are refreshed properly
        }

        /// <summary>
        /// Sets Use, New and ProHear import together; legacy import has its own flag and is left
        /// unchanged.
        /// </summary>
        private void AllowDatabaseCreation(bool allow)
        {
            CanExecuteUse = allow;
            CanExecuteNewDatabase = allow;
            CanExecuteImportProHear = allow;
            OnPropertyChanged(null); //this ensures that the binding on this instance are refreshed properly
        }

        /// <summary>
        /// Mode Data lets OptionsContainerViewModel select this tab when it opens in Data
        /// maintenance mode.
        /// </summary>
        public override string DisplayName
        {
            get { return PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.Options_TabHeader_Data); }
        }
        public override MaintenanceMode Mode { get { return MaintenanceMode.Data; } }
    }
}
