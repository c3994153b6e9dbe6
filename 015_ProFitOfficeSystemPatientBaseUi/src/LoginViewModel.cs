/*
 * Runs the login dialog for the patient database: the constructor reads the active database's
 * cloud flag and name, the most recent username and an environment label, then starts a background
 * loop that re-announces the caps-lock state until CloseDialog sets _hasExited. A login first
 * tries the local credentials through ILogin; if that fails, it checks the cloud and may sync
 * before one retry. A successful login flows through CompleteLogin into the EULA, the cloud prompt
 * or ExitSetupWorkflow, and those steps read the LoginData that the last login call stored.
 * Progress and exit requests are recorded as flags on PatientBaseRoot.Instance.
 */
using System;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ProFit.Framework.Components;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Ui.Options;
using ProFitStringEnums;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;

namespace ProFit.OfficeSystem.PatientBase.Ui
{
    /// <summary>
    /// View model for the login window; it opens the follow-up dialogs (EULA, cloud prompt,
    /// welcome) with its own ShowModalDialog and closes the login dialog through CloseDialog.
    /// </summary>
    public class LoginViewModel : PatientBaseViewModelBase
    {
        /// <summary>
        /// Login entry point. ExecuteAdminLogin, ExitProHearWorkflowAndResetLogin and
        /// ExitAndResetLogin cast it to PatientBaseAPI to swap in a new data provider before
        /// logging in again.
        /// </summary>
        private readonly ILogin _patientBaseApi;

        /// <summary>
        /// Supplies the most recent username in the constructor; OnEulaAccept replaces it before
        /// recording the EULA acceptance.
        /// </summary>
        private SqlPatientBaseDataProvider _dataProvider;
        /// <summary>
        /// Only handed to ConnectToCloudWorkflow; CreateDatabase builds its own manager instead.
        /// </summary>
        private readonly SqlDatabaseManager _dbManager = new SqlDatabaseManager();
        /// <summary>
        /// True when started with StartupOperation.CreateDatabase, which disables the PBSupport
        /// branch in ExecuteLogin; ExitAndResetLogin clears it after a failed re-login.
        /// </summary>
        private bool _createDatabase;
        /// <summary>
        /// Copied from the active database's IsCloudEnabled and left false when that value or the
        /// database is null.
        /// </summary>
        private bool _isConnectedToCloud;
        /// <summary>
        /// Set by ShowEula whether or not the EULA was accepted; it makes ExitSetupWorkflow show
        /// the welcome view with the patient-records flag.
        /// </summary>
        private bool _isFirstLogin;
        /// <summary>
        /// Read by the caps-lock polling task started in the constructor; it is set only by
        /// CloseDialog, which ends that loop.
        /// </summary>
        private bool _hasExited;
        /// <summary>
        /// Fixed at construction from the same test as _createDatabase, but never cleared, so it
        /// keeps marking the first-launch path.
        /// </summary>
        private readonly bool _isInitialLaunch;
        private string _password;
        /// <summary>
        /// Starts true in the constructor; DoLogin and SyncCredentialsWithCloud overwrite it, and
        /// Login only retries when it is true.
        /// </summary>
        private bool _areCredentialsValid;
        /// <summary>
        /// Empty for production or when the sync service cannot be reached; otherwise it holds the
        /// upper-cased environment name.
        /// </summary>
        public string AppEnvironment { get; set; }
        public string Username { get; set; }

        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public bool AreCredentialsValid
        {
            get { return _areCredentialsValid; }
            set { SetProperty(ref _areCredentialsValid, value); }
        }

        /// <summary>
        /// Null until the first login call; CompleteLogin, ShowEula and the workflow exits
        /// dereference it, so they must only run after a login call has stored a result.
        /// </summary>
        public ILoginData LoginData { get; private set; }
        public ValidationData KeyValidationData { get; set; }
        public ICommand LoginCommand { get; }
        public ICommand CancelCommand { get; }
        public ICommand ChangePasswordCommand { get; }
        public ICommand ForgotPasswordCommand { get; }
        /// <summary>
        /// Has no setter, so ExitAndResetLogin raises the change notice itself after updating the
        /// backing field.
        /// </summary>
        public bool ConnectedToCloud
        {
            get { return _isConnectedToCloud; }
        }

        public string ActiveDatabase { get; }

        /// <summary>
        /// Reads the keyboard state on every get; the polling loop in the constructor raises its
        /// change notice so bindings pick up a toggle.
        /// </summary>
        public bool CapsLockToggled
        {
            get { return Keyboard.IsKeyToggled(Key.CapsLock); }
        }

        /// <summary>
        /// Reads every initial state before returning: the cloud flag, the database name, the
        /// username and the environment, and then starts caps-lock polling.
        /// </summary>
        public LoginViewModel(ILogin patientBaseApi, StartupOperation pbStartupOperation)
        {
            _patientBaseApi = patientBaseApi;
            _createDatabase = pbStartupOperation == StartupOperation.CreateDatabase;
            // Both flags come from the same comparison; only _createDatabase can later change.
            _isInitialLaunch = pbStartupOperation == StartupOperation.CreateDatabase;

            if (_isInitialLaunch)
            {
                PatientBaseRoot.Instance.DataTrackingManager.FirstLaunch = true;
            }

            LoginCommand = new DelegateCommand(ExecuteLogin);
            CancelCommand = new DelegateCommand(ExecuteCancel);
            ChangePasswordCommand = new DelegateCommand(ExecuteChangePassword);
            ForgotPasswordCommand = new DelegateCommand(ExecuteForgotPassword);

            AreCredentialsValid = true;

            // The active database can be null, in which case cloud stays off and ActiveDatabase
            // stays null.
            var activeDatabase = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
            if (activeDatabase != null)
            {
                if (activeDatabase.IsCloudEnabled != null) _isConnectedToCloud = activeDatabase.IsCloudEnabled.Value;
            }

            //Set Database Name
            if (activeDatabase != null)
                if (activeDatabase.DatabaseName != null)
                {
                    ActiveDatabase = activeDatabase.DatabaseName;
                    // ActiveDatabase is get-only with no notification of its own, so the change is
                    // announced by hand.
                    OnPropertyChanged("ActiveDatabase");
                }

            _dataProvider = new SqlPatientBaseDataProvider();
            try
            {
                // Any exception from the provider is swallowed and Username stays unset, so the
                // field is left blank rather than blocking the dialog.
                if (_dataProvider != null && !string.IsNullOrEmpty(_dataProvider.GetMostRecentUsername()))
                {
                    Username = _dataProvider.GetMostRecentUsername();
                }
            }
            catch
            {
            }


            // Default shown when the environment lookup fails or reports production.
            AppEnvironment = string.Empty;

            try
            {
                var client = new PatientBaseSyncServiceClient();
                var env = client.GetEnvironment();

                // The comparison ignores case, so "Prod" leaves the label empty, while a value
                // such as "qa" becomes "QA".
                if (!string.IsNullOrEmpty(env) &&
                    string.Compare(env, "prod", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    AppEnvironment = env.ToUpperInvariant();
                }

            }
            catch (Exception ex)
            {
                // A failure to reach the sync service is only logged; the login dialog still
                // opens.
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during login, exception={0}", ex), null);
            }


            //Run this in a loop, wait 250 ms for CAPS toggle 
            // Force the UI thread to reevaluate and update capslock
            OnPropertyChanged(null);

            // Fire-and-forget task that raises the caps-lock notice every 250 ms; it stops within
            // one sleep after CloseDialog sets _hasExited.
            System.Threading.Tasks.Task.Run(() =>
            {
                while (!_hasExited)
                {
                    OnPropertyChanged("CapsLockToggled");
                    System.Threading.Thread.Sleep(250);
                }
            });
        }

        /// <summary>
        /// Displays the Password Change dialog
        /// </summary>
        /// <param name="parameter">N/A</param>
        private void ExecuteChangePassword(object parameter)
        {
            // The change-password dialog is pre-filled with the name currently typed into the
            // login form.
            var vM = new ChangePasswordOverlayViewModel { Username = Username };
            ShowModalDialog(new ChangePasswordOverlayView(), vM,
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.LoginWindowTitle), false, false);
        }

        /// <summary>
        /// Handles the Forgot Password button click event
        /// </summary>
        /// <param name="obj">N/A</param>
        private void ExecuteForgotPassword(object obj)
        {
            // Cloud databases only get an informational message; local databases record the click
            // for tracking and go to key validation through the tech-support dialog.
            if (ConnectedToCloud)
            {
                SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ForgottenPasswordMessageBoxContent),
                                               PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ForgottenPasswordMessageBoxHeader), MessageBoxButtons.Ok, CustomMessageBoxIcon.None, string.Empty, Dialog);
            }
            else
            {
                PatientBaseRoot.Instance.DataTrackingManager.ForgotPasswordClicked = true;
                DisplayTechSupportDialog();
            }
        }

        private bool showPassword;

        public bool ShowPassword
        {
            get
            {
                return showPassword;
            }
            set
            {
                SetProperty(ref showPassword, value);
            }
        }

        /// <summary>
        /// Created on first access by the property below and reused afterwards.
        /// </summary>
        private DelegateCommand switchDatabaseCommand;

        /// <summary>
        /// Command to switch databases
        /// </summary>
        public DelegateCommand SwitchDatabaseCommand
        {
            get
            {
                if (switchDatabaseCommand == null)
                {
                    switchDatabaseCommand = new DelegateCommand((str) =>
                    {
                        ExecuteSwitchDatabase();
                    });
                }

                return switchDatabaseCommand;
            }
        }

        /// <summary>
        /// Executes the switch database workflow.
        /// </summary>
        public void ExecuteSwitchDatabase()
        {
            // Opens data options in Login mode as a modal dialog and blocks until it closes, then
            // inspects its ViewResult.
            var vm = new DataOptionsViewModel(DataOptionsStartupMode.Login);
            vm.ShowModalDialog(new DataOptionsView(), vm,
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.SwitchDatabase), false, true, false);

            // For "RebootRequired" the login dialog is closed, the exit flag is set, and the root
            // shuts down before the UI observer is told to shut down; any other result leaves the
            // login dialog open.
            if (vm.ViewResult == "RebootRequired")
            {
                CloseDialog();
                PatientBaseRoot.Instance.ExitApplication = true;
                ((OfficeSystemRoot)PatientBaseRoot.Instance).Shutdown();
                PatientBaseRoot.Instance.UIObserver.InvokeShutdown();
            }
        }

        /// <summary>
        /// Handles the Login command
        /// </summary>
        /// <param name="parameter">N/A</param>
        private void ExecuteLogin(object parameter)
        {
            // The PBSupport name matches in any case, for example "pbsupport". It only takes this
            // branch when no database is being created and the database is not cloud-connected;
            // the tech-support dialog then runs and the application is flagged to exit afterwards.
            if (!_createDatabase && string.Compare(Username, "PBSupport", StringComparison.InvariantCultureIgnoreCase) == 0 && !ConnectedToCloud)
            {
                DisplayTechSupportDialog();
                PatientBaseRoot.Instance.ExitApplication = true;
            }
            else Login();
        }

        /// <summary>
        /// Shows the tech-support key validation dialog modally and returns once it closes.
        /// </summary>
        public void DisplayTechSupportDialog()
        {
            var vM = new TechSupportKeyValidationViewModel();

            ShowModalDialog(new TechSupportKeyValidationView(), vM,
                PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.CloudValidateKeyHeader), false,
                false);
        }

        /// <summary>
        /// Performs the login action
        /// </summary>
        private void Login()
        {
            // The first attempt uses the local credentials; on success the dialog closes before
            // CompleteLogin opens any follow-up dialogs.
            if (DoLogin())
            {
                CloseDialog();
                CompleteLogin();
            }
            else
            {
                // This call leaves AreCredentialsValid true only after a cloud check and sync, so
                // the retry below happens only then. A second failure leaves the dialog open for
                // another attempt.
                SyncCredentialsWithCloud();

                if (AreCredentialsValid && DoLogin())
                {
                    CloseDialog();
                    CompleteLogin();
                }
            }

            // Refreshes every binding so the view reflects the final AreCredentialsValid and
            // LoginData state.
            OnPropertyChanged(null);
        }

        /// <summary>
        /// Handles executing an admin login to the system
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="firstName">First name.</param>
        /// <param name="lastName">Last name.</param>
        public void ExecuteAdminLogin(string username, string password, string firstName, string lastName)
        {
            // CreateDatabase rethrows any failure after closing the dialog, so the login below is
            // skipped in that case.
            CreateDatabase(username, password, firstName, lastName);

            //Re-connect to the local database
            //yes, this is stupid, but it's how you're supposed to change user/password credentials namely by setting
            //the data provider before login is called.
            var pbApi = _patientBaseApi as PatientBaseAPI;
            // The provider is replaced only when the API is a PatientBaseAPI that already has one,
            // so the next Login uses a fresh connection to the new database.
            if (pbApi != null)
                if (pbApi.PatientBaseDataProvider != null)
                    pbApi.PatientBaseDataProvider = new SqlPatientBaseDataProvider();

            Login();
        }

        /// <summary>
        /// Create database
        /// </summary>
        /// <param name="username">User Name</param>
        /// <param name="password">Password</param>
        /// <param name="firstName">First Name</param>
        /// <param name="lastName">Last Name</param>
        private void CreateDatabase(string username, string password, string firstName, string lastName)
        {
            try
            {
                // The busy cursor is restored in finally, so the cursor is restored whether
                // creation succeeds or throws.
                ApplicationCursorManager.SetCursor(CursorType.Busy);

                var dbManager = new SqlDatabaseManager();
                dbManager.CreateDatabase(username, password, firstName, lastName);
            }
            catch (System.Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Error(string.Format(CultureInfo.InvariantCulture, "PB PatientBase -  error creating database, exception={0}", ex), null);

                // The dialog is closed before the wrapped exception propagates to the
                // ExecuteAdminLogin caller.
                CloseDialog();

                throw new Exception("Unable to create database", ex);
            }
            finally
            {
                ApplicationCursorManager.RestoreFromCursor(CursorType.Busy);
            }
        }

        /// <summary>
        /// Performs the login action
        /// </summary>
        /// <returns>bool</returns>
        private bool DoLogin()
        {
            try
            {
                // On an exception the method returns false but leaves AreCredentialsValid as it
                // was; for example, it stays true from the constructor on a first attempt.
                LoginData = _patientBaseApi.Login(Username, Password);
                AreCredentialsValid = LoginData.LoginResult;
                return LoginData.LoginResult;
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PB PatientBase -  exception occurred during login, exception={0}", ex), null);
            }

            return false;
        }

        /// <summary>
        /// Completes the login process
        /// </summary>
        private void CompleteLogin()
        {
            // The order is fixed: an unsigned EULA is handled first, then the cloud prompt, and
            // only otherwise does setup end directly.
            PatientBaseRoot.Instance.DataTrackingManager.DatabaseId = LoginData.DatabaseId;
            PatientBaseRoot.Instance.InitialLoginWasCancelled = false;

            if (!LoginData.EulaSigned)
            {
                ShowEula();
                return;
            }

            // The cloud prompt needs all four conditions: the server asks for it, a network is
            // available, the database is not already in the cloud, and this is not the initial
            // launch.
            if (LoginData.ShowCloudDialog && NetworkInterface.GetIsNetworkAvailable() && !ConnectedToCloud && !_isInitialLaunch)
            {
                ConnectToCloud();
                return;
            }

            ExitSetupWorkflow();
        }

        /// <summary>
        /// Decides whether or not to show the Eula
        /// </summary>
        private void ShowEula()
        {
            // Sets the startup locale before the agreement text is loaded.
            PatientBaseRoot.Instance.SetStartupSequenceLocale();
            var vM = new UserAgreementViewModel();

            ShowModalDialog(new UserAgreementView(), vM, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.EulaTitle), false, false);

            // Stores the user's answer so the branch below and later readers of LoginData see it.
            LoginData.EulaSigned = vM.Signed;

            _isFirstLogin = true;

            if (LoginData.EulaSigned)
            {
                OnEulaAccept();
            }
            else
            {
                OnEulaCancel();
            }
        }

        /// <summary>
        /// Sync credentials with cloud
        /// </summary>
        private void SyncCredentialsWithCloud()
        {
            // Stays false if the cloud check throws, which forces the else branch below.
            var areCredentialsValidInCloud = false;
            try
            {
                areCredentialsValidInCloud = new PatientBaseUserManager().CheckUserCredentialsInCloud(Username, Password);
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred checking user credentials in cloud database, exception={0}", ex), null);
            }

            // This is the only path that marks credentials valid here. It requires cloud mode, a
            // network, a failed local login and valid cloud credentials.
            if (ConnectedToCloud && NetworkInterface.GetIsNetworkAvailable() && !AreCredentialsValid && areCredentialsValidInCloud)
            {
                AreCredentialsValid = true;
                // The syncing view model is disposed as soon as its modal dialog returns.
                using (var vM = new SyncingDataViewModel())
                {
                    ShowModalDialog(new SyncingLoginDataView(), vM,
                        PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.UpdatingLoginTitle), false,
                        false);
                }
            }
            else
            {
                // Also reached when the local login had not marked the credentials invalid, for
                // example after DoLogin threw.
                AreCredentialsValid = false;
            }
        }

        /// <summary>
        /// Exits the prohear workflow.
        /// </summary>
        private void ExitProHearWorkflow()
        {
            // Continues after a failed ProHear import by repeating CompleteLogin's
            // cloud-prompt-or-finish step.
            if (LoginData.ShowCloudDialog && NetworkInterface.GetIsNetworkAvailable() && !ConnectedToCloud && !_isInitialLaunch)
            {
                ConnectToCloud();
                return;
            }

            ExitSetupWorkflow();
        }

        /// <summary>
        /// Handed to ProHearImportDataWorkflow as its completion callback; it logs in again with a
        /// fresh provider before finishing setup.
        /// </summary>
        private void ExitProHearWorkflowAndResetLogin()
        {
            if (LoginData.ShowCloudDialog && NetworkInterface.GetIsNetworkAvailable() && !ConnectedToCloud && !_isInitialLaunch)
            {
                ConnectToCloud();
                return;
            }

            try
            {
                // When the API is not a PatientBaseAPI or the login throws, LoginData keeps its
                // earlier value and the check below uses that.
                var pbApi = _patientBaseApi as PatientBaseAPI;
                if (pbApi != null)
                {
                    pbApi.PatientBaseDataProvider = new SqlPatientBaseDataProvider();
                    LoginData = _patientBaseApi.Login(Username, Password);
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during login, exception={0}", ex), null);
            }

            // A failed re-login ends here without closing the dialog.
            if (LoginData.LoginResult)
                ExitSetupWorkflow();
        }

        /// <summary>
        /// Called when eula is accepted
        /// </summary>
        private void OnEulaAccept()
        {
            // Records the acceptance through a new provider, using the session token and user id
            // from the login result.
            _dataProvider = new SqlPatientBaseDataProvider();

            //Save that the eula has been accepted
            _dataProvider.AcceptEulaForUser(LoginData.SessionToken, LoginData.UserId);

            // The workflow gets ExitProHearWorkflowAndResetLogin to call when it finishes.
            var proHearDataWorkflow = new ProHearImportDataWorkflow(ExitProHearWorkflowAndResetLogin, true, LoginData.UserId);

            // The import is attempted only on the initial launch when the workflow reports data to
            // import; otherwise the normal cloud-or-finish step runs.
            if (proHearDataWorkflow.IsImportAvailable && _isInitialLaunch)
            {
                PatientBaseRoot.Instance.DataTrackingManager.FoundProHear = true;

                try
                {
                    //This fills the PatientBase database with the data
                    proHearDataWorkflow.ContinueProHearImportDataWorkflow();
                }
                catch (Exception ex)
                {
                    // The import is cancelled before the warning is shown, and login then
                    // continues without the imported data.
                    proHearDataWorkflow.CancelImport();

                    BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during ProHearImport, exception={0}", ex), null);

                    var messageBody = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ProHearImportMessageBoxContent);
                    var messageHeader = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.ProHearImportMessageBoxHeader);
                    var messageButtons = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.OkMessage);

                    SimpleCustomWpfMessageBox.ShowWithCustomButtons(messageHeader, messageBody, messageButtons, true,
                        CustomMessageBoxIcon.Warning, "", Dialog);


                    ExitProHearWorkflow();
                }
            }
            else
            {
                if (LoginData.ShowCloudDialog && NetworkInterface.GetIsNetworkAvailable() && !ConnectedToCloud && !_isInitialLaunch)
                {
                    ConnectToCloud();
                    return;
                }

                ExitSetupWorkflow();
            }
        }

        /// <summary>
        /// Handles eula cancellation
        /// </summary>
        private void OnEulaCancel()
        {
            // Marks the login as failed and flags the cancellation on the root before closing, so
            // startup code can tell a declined EULA from a completed login.
            LoginData.LoginResult = false;
            PatientBaseRoot.Instance.InitialLoginWasCancelled = true;
            CloseDialog();
        }

        /// <summary>
        /// Prompt user to connect to cloud.
        /// </summary>
        private void ConnectToCloud()
        {
            // The login dialog closes first, so the cloud prompt replaces it instead of stacking
            // on top of it.
            CloseDialog();

            // The prompt view model receives this instance, which gives it access to this view
            // model (for example, KeyValidationData).
            var connectCloudViewModel = new ConnectToCloudViewModel(this);
            ShowModalDialog(new ConnectToCloudView
            {
                Width = 738,
                Height = 570
            }, connectCloudViewModel, PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.AskToConnectToCloudHeader), false, false);


            // Declining still finishes setup, just without joining the cloud.
            if (connectCloudViewModel.Result)
                OnConnectToCloudAccept();
            else
                ExitSetupWorkflow();
        }

        /// <summary>
        /// Connect to cloud options was accepted, perform validation and result handling
        /// </summary>
        private void OnConnectToCloudAccept()
        {
            // The prompt confirmation is tracked only on the initial launch; the joining flags
            // below are set on every accept.
            if (_isInitialLaunch)
                PatientBaseRoot.Instance.DataTrackingManager.JoinTheCloudPromptConfirmation = true;

            //Sync Data use cases which would use JoinTheCloud
            PatientBaseRoot.Instance.DataTrackingManager.JoiningTheCloud = true;
            PatientBaseRoot.Instance.DataTrackingManager.JoinCloudStartedFromMenu = false;

            // The workflow receives ExitSetupWorkflow, ExitAndResetLogin and ConnectToCloud as
            // callbacks, so control can come back to any of them, including a re-shown cloud
            // prompt.
            var validationWorkflow = new ConnectToCloudWorkflow(_dbManager, KeyValidationData, ExitSetupWorkflow, ExitAndResetLogin, false, ConnectToCloud);
            validationWorkflow.ContinueConnectToCloudWorkflow();
        }

        /// <summary>
        /// Handles the Cancel command: informs the user, closes the dialog and exits the application.
        /// </summary>
        /// <param name="parameter">N/A</param>
        private void ExecuteCancel(object parameter)
        {
            // The message is shown before the dialog closes so it can use the dialog as its owner.
            SimpleCustomWpfMessageBox.Show(PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.LoginCancelledMessageBoxContent),
                                           PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.LoginCancelledMessageBoxHeader), MessageBoxButtons.Ok, CustomMessageBoxIcon.None, "", Dialog);

            if (Dialog != null)
                CloseDialog();

            // This only sets the exit flag; the actual shutdown is left to whoever reads it.
            ExitApplication();
        }

        /// <summary>
        /// Flags the application for exit
        /// </summary>
        private void ExitApplication()
        {
            // Shared by cancel; ExecuteLogin and ExecuteSwitchDatabase set the same flag directly.
            PatientBaseRoot.Instance.ExitApplication = true;
        }

        /// <summary>
        /// Called after setup workflow is complete
        /// </summary>
        private void ExitSetupWorkflow()
        {
            // The first-launch-finished tracking flag is set only when this run started by
            // creating a database.
            if (_isInitialLaunch)
            {
                PatientBaseRoot.Instance.DataTrackingManager.FirstLaunchFinished = true; //Set the flag for First Launch Data Tracking to true
            }

            CloseDialog();

            // After a first login the welcome view gets true when there are no patient records;
            // for example, an empty new database shows the empty-database variant. Otherwise it
            // appears only when the server requests it.
            if (_isFirstLogin)
                ShowModalDialog(new WelcomeView(),
                    new WelcomeViewModel(!LoginData.HasPatientRecords), string.Empty, false, false);
            else if (LoginData.ShowWelcomeDialog)
                ShowModalDialog(new WelcomeView(), new WelcomeViewModel(false), string.Empty, false, false);

            // Clears the stored welcome request every time setup ends, so it is not shown again on
            // the next login.
            var prov = new SqlPatientBaseDataProvider();
            prov.SetShowWelcomeDialog(false);
        }

        /// <summary>
        /// Exits the app and resets login
        /// </summary>
        private void ExitAndResetLogin()
        {
            //Re-connect to the local database.
            //yes, this is stupid, but it's how you're supposed to change user/password credentials namely by setting
            //the data provider before login is called.
            try
            {
                // Same re-login sequence as ExitProHearWorkflowAndResetLogin: replace the
                // provider, then log in with the stored credentials.
                var pbApi = _patientBaseApi as PatientBaseAPI;
                if (pbApi != null)
                {
                    pbApi.PatientBaseDataProvider = new SqlPatientBaseDataProvider();
                    LoginData = _patientBaseApi.Login(Username, Password);
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase -  exception occurred during login, exception={0}", ex), null);
            }

            // A successful re-login finishes setup; the steps below run only after a failure.
            if (LoginData.LoginResult)
            {
                ExitSetupWorkflow();
                return;
            }

            //This should only occur if the login fails, but user created DB
            _createDatabase = false;
            var activeDatabase = LocalSqlServersMetadata.Instance.DefaultServer.GetActiveDatabase();
            if (activeDatabase != null)
            {
                if (activeDatabase.IsCloudEnabled != null)
                {
                    _isConnectedToCloud = activeDatabase.IsCloudEnabled.Value;
                    // The backing field was written directly, so the change notice is raised here.
                    RaisePropertyChanged("ConnectedToCloud");
                    // Recomputes AreCredentialsValid against the cloud with the current
                    // credentials.
                    SyncCredentialsWithCloud();
                }
            }
        }

        /// <summary>
        /// Closes the dialog and stops the caps lock polling.
        /// </summary>
        public void CloseDialog()
        {
            // Besides closing the window, this ends the caps-lock polling task after at most one
            // more 250 ms sleep.
            Dialog?.Close();
            _hasExited = true;
        }
    }
}
