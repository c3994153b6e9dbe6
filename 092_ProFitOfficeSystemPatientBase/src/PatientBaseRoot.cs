using System;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Data;
using ProFit.OfficeSystem.PatientBase.Data.Common;
using ProFit.OfficeSystem.PatientBase.Ui;
using ProFit.OfficeSystem.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.OfficeSystem.PatientBase.Ui.DataTracking;
using ProFit.Application.MVC;
using ProFit.Application.Main;
using ProFit.Controls.CustomMessageCore;
using Shared.Framework.MVVM;
using Microsoft.Win32;
using System.IO;
using PRINOZO.Common.Logging;
using System.Reflection;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Collections.Generic;
using Zenrovio.PatientBase.Sync.Service.gRPC;
using ProFitStringEnums;

namespace ProFit.OfficeSystem.PatientBase
{
    /// <summary>
    /// Implements <c>IOfficeSystemRoot</c> integration into Inspire for PatientBase.
    /// </summary>
    public class PatientBaseRoot : OfficeSystemRoot, ICloudOfficeSystemRoot
    {
        private static PatientBaseRoot _instance;
        private int _moduleId;
        private IPatientBaseAPI _patientBaseApi;
        private IModuleAPI _patientBaseOfficeSystem;
        private bool _canConnectToPatientBase = true;
        private const string ZENROVIOAUD_MODULE_NAME = "zenrovioaud";
        private const string ROOT_DESCRIPTION = "PatientBase Office System Root";
        private const string ALREADY_INITIALIZED = "The PatientBase Office System Root object has already been initialized.";
        private const string NOT_INITIALIZED = "The PatientBase Office System Root object has not been initialized properly.";

        #region Constructor

        private PatientBaseRoot()
        {
            IsLaunchedAsStandalone = false;
            Initialize();

            // Every later language change is written back to the database. The handler stays
            // subscribed for the lifetime of the singleton.
            TranslationContext.ContextChanged += delegate
                {
                    UpdateTargetAudienceLocaleInDatabase();
                };
        }

        protected override void Initialize()
        {
            base.Initialize();

            PatientBaseLibrary.CreateInstance();
        }

        #endregion

        #region UIObserver Callbacks
        /// <summary>
        /// Gets the logging callback that will be used by the PatientBase internal API.
        /// </summary>
        /// <param name="loggerType">Specifies the type that will be passed on to <see cref="BasicLogManager.GetLogger(Type)"/> to create the internal ILog instance to use.</param>
        /// <returns>A callback for PatientBase to use for logging purposes.</returns>
        private static Action<int, string, Exception> GetLogger(Type loggerType)
        {
            // Call GetLogger once in case Inspire doesn't cache the logger instance.
            IBasicLog logger = BasicLogManager.GetLogger(loggerType);

            // The returned callback captures one logger, so the lookup happens once and not per
            // message. The int level must map to a LogLevel value. Any value not listed throws
            // ArgumentOutOfRangeException, while None is silently ignored.
            return (logLevel, message, ex) =>
                       {
                           switch ((LogLevel)logLevel)
                           {
                               case LogLevel.Fatal:
                                   logger.Fatal(message, ex);
                                   break;
                               case LogLevel.Error:
                                   logger.Error(message, ex);
                                   break;
                               case LogLevel.Warning:
                                   logger.Warn(message, ex);
                                   break;
                               case LogLevel.Info:
                                   logger.Info(message, ex);
                                   break;
                               case LogLevel.Debug:
                                   logger.Debug(message, ex);
                                   break;
                               case LogLevel.None:
                                   // Do nothing by design (don't throw an exception since this property is settable and thus input validation may be done by the caller).
                                   break;
                               default:
                                   throw new ArgumentOutOfRangeException("logLevel", logLevel, null);
                           }
                       };
        }

        #endregion

        #region IOfficeSystemRoot Implementation

        /// <summary>
        /// Used by PatientBase internally to properly initialize Inspire when launching from PatientBase.
        /// </summary>
        /// <param name="initialSettings">Information passed in from PatientBase.</param>
        /// <param name="initializeCloudAvailabilityAndGetAutoSelectPatientId">A callback to initialize the cloud availability and return the patient to auto select.</param>
        /// <returns>True if initialization was successful, otherwise false.</returns>
        public override bool Initialize(object[] initialSettings, Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId)
        {
            // The settings array is positional. Index 0 is the module id (int), 1 is the
            // manufacturer GUID, 2 is the environment string and 3 is the action token. A wrong
            // type or a shorter array throws at the cast or index.
            int moduleID = (int)initialSettings[0];
            Guid loadSystemGUID = (Guid)initialSettings[1];
            string isEnvironmentProfessional = (string)initialSettings[2];
            IPatientBaseActionToken actionToken = (IPatientBaseActionToken)initialSettings[3];

            // Store the API instance passed in from PatientBase.
            PatientBaseApi = new PatientBaseAPI(moduleID, actionToken, isEnvironmentProfessional, UIObserver);
            // PatientBaseApi must be assigned before the private overload runs, because it calls
            // _patientBaseApi dialogs directly.
            return Initialize(moduleID, loadSystemGUID, initializeCloudAvailabilityAndGetAutoSelectPatientId);
        }

        /// <summary>
        /// Used by PatientBase internally to properly initialize Inspire when launching from PatientBase.
        /// </summary>
        /// <param name="moduleId">The module identifier of PatientBase internal data.</param>
        /// <param name="manufacturerGuid">The manufacturer for Inspire.</param>
        /// <param name="initializeCloudAvailabilityAndGetAutoSelectPatientId">A callback to initialize the cloud availability and return the patient to auto select.</param>
        /// <returns>True if initialization was successful, otherwise false.</returns>
        private bool Initialize(int moduleId, Guid manufacturerGuid, Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId)
        {
            // This method is single-shot: a second call throws. The flag is set before any check,
            // so an early return false still leaves the root marked as initialized. Only the
            // second try block resets it.
            if (IsInitialized)
                throw new OfficeSystemException(ALREADY_INITIALIZED);

            UserPreferencesManager.OfficeSystemIsPatientBase = true;
            SetInitialized(true);

            var pbStartupOperation = StartupOperation.None;

            // Get the manufacturer info Inspire will be using.
            var allManufacturerInfos = ManufacturerInfos.Instance;
            var pbManufacturerInfo = allManufacturerInfos.GetByModuleID(moduleId);

            // Store PatientBase manufacturer info, for use with Settings (mainly Option Sets).
            ManufacturerInfos.Instance.SetProFitManufacturerInfoByManufacturerGUID(pbManufacturerInfo.DocumentType_HIMSA_GUID);

            try
            {
                // Determine how to proceed with the startup sequence.

                SqlDatabaseManager databaseManager = new SqlDatabaseManager();
                pbStartupOperation = databaseManager.GetStartOperation();

                if (pbStartupOperation == StartupOperation.NoDatabasesDetected)
                {
                    // Cannot connect to any database so exit Inspire - there's no database to connect to.
                    string title = ProFitPatientBaseStringKeys.PB_DATABASE_ERROR_TITLE.ToString();
                    string message = ProFitPatientBaseStringKeys.PB_NO_DATABASES_DETECTED.ToString();
                    this.UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
		            return false;
                }

                if (pbStartupOperation == StartupOperation.NewDatabaseFoundSelectionRequired)
                {
                    // The dialog's string result is compared against the literal "RebootRequired".
                    // Any other value, including null, continues startup as Default.
                    if (_patientBaseApi.ChooseInactiveDatabaseDialog()== "RebootRequired")
                    {
                        return false;
                    }
                    else
                    {
                        pbStartupOperation = StartupOperation.Default;
                    }
                }

                // This operation is handled by the if/else-if chain below.
                // NewDatabaseFoundSelectionRequired was rewritten to Default above, so it falls
                // through to the final else branch with the other operations.
                if (pbStartupOperation == StartupOperation.LegacyDatabaseFoundForUpgradeNewDatabaseRequired) 
                {
                    // Three cases are handled here: a single known database to upgrade, several
                    // candidates, or none reachable. If MultipleInactiveDatabasesToUpgradeAtStart
                    // is null, no branch runs and pbStartupOperation keeps its upgrade value.
                    if (databaseManager.DatabaseToUpgradeAtStart != null)
                    { 
                        ILocalDatabaseMetadata inactiveDatabase = databaseManager.DatabaseToUpgradeAtStart;

                        if (_patientBaseApi.ShowLegacyDatabaseUpgradeDialog(inactiveDatabase.DatabaseName))
                        {
                            #region Legacy database upgrade step
                            // The database is activated before the list is refreshed, so the
                            // default server's cached list includes it as active.
                            PatientBaseConfigServiceClient.ActivateDatabase(inactiveDatabase.DatabaseName);

                            LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList();
                            #endregion

                            // A cloud-enabled database needs a restart after activation, so
                            // startup stops here and returns false.
                            if (inactiveDatabase.IsCloudEnabled == true)
                            {
                                //  Tell the user to restart Inspire.
                                _patientBaseApi.ShowRestartRequiredPopupMessage();
                                return false;
                            }
                        }
                        else
                        {
                            // A Yes answer means a new database is created instead. Startup then
                            // goes on as ConnectToProduction, and the language is asked for first
                            // because no database locale exists yet.
                            bool continueStartup = LegacyDatabaseUpgradeFailed();
                            if (continueStartup)
                            {
                                // Db admin chose to create a new database, so set the startup operation to reflect this, and connect to production.
                                pbStartupOperation = StartupOperation.ConnectToProduction;
                                PromptForStartupSequenceLocale();
                            }
                            else
                            {
                                return continueStartup;
                            }
                        }
                    }
                    else if (databaseManager.MultipleInactiveDatabasesToUpgradeAtStart == true)
                    {
                        string selectedDatabaseName = _patientBaseApi.UpgradeLegacyInactiveDatabaseDialog();
                        // A null name means the selection dialog gave no database, which is
                        // treated the same as a failed upgrade.
                        if (selectedDatabaseName == null)
                        {
                            bool continueStartup = LegacyDatabaseUpgradeFailed();
                            if (continueStartup)
                            {
                                // Db admin chose to create a new database, so set the startup operation to reflect this, and connect to production.
                                pbStartupOperation = StartupOperation.ConnectToProduction;
                                PromptForStartupSequenceLocale();
                            }
                            else
                            {
                                return continueStartup;
                            } 
                        }
                        else
                        {
                            PatientBaseConfigServiceClient.ActivateDatabase(selectedDatabaseName);

                            LocalSqlServersMetadata.Instance.DefaultServer.RefreshDatabaseList();
                        }
                    }
                    else if (databaseManager.MultipleInactiveDatabasesToUpgradeAtStart == false)
                    {
                        // Our databaseManager has no inactive databases to upgrade that were available on the server.
                        // So just connect to production, creating a new database, perhaps. 
                        LegacyDatabaseUpgradeServerNotAvailable();
                        pbStartupOperation = StartupOperation.ConnectToProduction;
                        PromptForStartupSequenceLocale();
                    }
                }
                else if (pbStartupOperation == StartupOperation.NoMatch)
                {
                    string title = ProFitPatientBaseStringKeys.PB_DATABASE_ERROR_TITLE.ToString();
                    string message = ProFitPatientBaseStringKeys.PB_DATABASE_STARTUP_ERROR.ToString();
                    this.UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
                    return false;
                }
                else
                {
                    #region Determine whether to continue with current database selection
                    // A ConnectToProduction start prompts for the language directly. Every other
                    // operation tries to read the stored locale from PatientBase.
                    if (pbStartupOperation != StartupOperation.ConnectToProduction)
                    {
                        if (IsPatientBaseAvailable())
                        {
                            SetStartupSequenceLocale();
                        }
                        else 
                        {
                            // Communication with PatientBase has failed.
                            string title = ProFitPatientBaseStringKeys.PB_COMMUNICATION_FAILURE.ToString();
                            string message = ProFitPatientBaseStringKeys.PB_LAUNCH_FAILURE_QUERY.ToString();
                            bool retry = this.UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.RetryCancel, CustomMessageBoxIcon.Information);
                            if (!retry)
                            {
                                return false;
                            }

                            // When PatientBase is not reachable but the user chose Retry, a fresh
                            // wrapper is still created and _moduleId is stored.
                            // _canConnectToPatientBase is then set to false, which skips the
                            // connect block below and makes ShowPatientBrowser return false for
                            // the rest of the session.
                            GetNewModuleAPIWrapper();
                            _moduleId = moduleId;
                            _canConnectToPatientBase = false;
                            IsConnectedToPatientBaseOfficeSystem = false;
                        }
                    #endregion

                        // This check runs whether or not PatientBase was reachable. A clone
                        // connection requires the admin's confirmation, and accepting switches to
                        // ConnectToProduction.
                        if (pbStartupOperation == StartupOperation.ConnectedToClone)
                        {
                            // Prompt PatientBase Admin whether to switch to Clone or cancel.
                            if (!this.UIObserver.ShowDisabledDatabaseDialog())
                            {
                                return false;
                            }
                            else
                            {
                                pbStartupOperation = StartupOperation.ConnectToProduction;
                            }
                        }
                    }
                    else
                    {
                        // This must be the new database currently chosen.
                        PromptForStartupSequenceLocale();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while working out the startup operation ends initialization with
                // false. IsInitialized stays true from the earlier SetInitialized call.
                BasicLogManager.GetLogger(typeof(PatientBaseRoot)).Error(string.Format(CultureInfo.InvariantCulture, "PB Error getting database start up settings: {0}", ex.Message), ex);
                string title = ProFitPatientBaseStringKeys.PB_DATABASE_ERROR_TITLE.ToString();
                string message = ProFitPatientBaseStringKeys.PB_DATABASE_STARTUP_ERROR.ToString();
                this.UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
                return false;
            }

            try
            {
                if (_canConnectToPatientBase)
                {
                    // After we know pbStartupOperation has a reasonable value connect to it.
                    GetNewModuleAPIWrapper();
                    _moduleId = moduleId;
                    IsConnectedToPatientBaseOfficeSystem = false;
                    if (!ConnectToPatientBaseOfficeSystem(true, false, false, pbStartupOperation))
                        return false;

                    // Override the app info using the one from launch info, if available.
                    if (_patientBaseOfficeSystem.GetLaunchInfoModuleID().HasValue)
                    {
                        // Launch info can name a different module than the one passed in. An
                        // unknown id comes back with ModuleID Int32.MinValue, and in that case the
                        // fixed fallback id is used.
                        pbManufacturerInfo = allManufacturerInfos.GetByModuleID(_patientBaseOfficeSystem.GetLaunchInfoModuleID().Value);

                        // Is unknown, so revert to default (module ID 590092).
                        if (pbManufacturerInfo.ModuleID == Int32.MinValue)
                        {
                            pbManufacturerInfo = allManufacturerInfos.GetByModuleID(590092);
                        }
                    }
                }

                // Store PatientBase manufacturer info, for use with Settings (mainly Option Sets).
                ManufacturerInfos.Instance.SetProFitManufacturerInfoByManufacturerGUID(pbManufacturerInfo.DocumentType_HIMSA_GUID);

                IOfficeSystemUser systemUser = new PatientBaseOfficeSystemUser();
                SetCurrentUser(systemUser);

                // Now, represent that we are starting to localize this System.
                OnBeginResourceLocalization(EventArgs.Empty);

                // After setting the user, set up the client.
                SetCurrentClient();

                // Check for a patient to select automatically.
                if (initializeCloudAvailabilityAndGetAutoSelectPatientId?.Invoke() is Guid patientId && SelectPatientUsingIdentifier(patientId.ToString()) == SelectPatientResult.Activated)
                {
                    // Patient is now selected.
                }
                else if (!PromptForCurrentPatientIfNecessary(false))
                {
                    // Show warning about the patient cannot be null.
                    UIObserver.ShowUIMessageBox(UITranslator.GetString(ProFitStringKeys.COREUI_EXPORT_TITLE), UITranslator.GetString(ProFitStringKeys.ERROR_PATIENT_BASE_CANCEL_CLIENT), MessageBoxButtons.OK, CustomMessageBoxIcon.Information);
                    // Returning false without resetting initialization means the caller must treat
                    // this as an aborted launch.
                    return false;
                }

                // This is raised once after either selection path, so listeners see the initial
                // patient.
                RaisePatientChangedEvent();

                // specific initialization needed for patientbase.
                if (IsConnectedToPatientBaseOfficeSystem)
                {
                    SetVersion(PatientBaseLibrary.GetPatientBaseVersion());
                    object obj = _patientBaseOfficeSystem.GetLaunchInfoAction();
                    IAction patientBaseAction = obj as IAction;
                    if (patientBaseAction != null)
                    {
                        // The record is disposed once the item has been created. TryCreateItem may
                        // return null, and that null is passed to SetStartingItem.
                        using (var record = new PatientBaseActionItemRecord(patientBaseAction))
                        {
                            SetStartingItem(OfficeSystemLibrary.Instance.ItemFactory.TryCreateItem(record));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is rethrown after the initialized flag is cleared, so a later
                // Initialize call is not rejected as a duplicate.
                BasicLogManager.GetLogger(typeof(PatientBaseRoot)).Error(
                        string.Format(CultureInfo.InvariantCulture,
                                     "PB Initialization error: {0}", 
                                      ex.Message), null);
                SetInitialized(false);
                throw;
            }
            return true;
        }

        private bool LegacyDatabaseUpgradeFailed()
        {
            string title = ProFitPatientBaseStringKeys.PB_DATABASE_ERROR_TITLE.ToString();
            string message = ProFitPatientBaseStringKeys.ErrorUpgradingLegacyDatabaseCreateNewNow.ToString();

            bool continueStartup = this.UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.YesNo, CustomMessageBoxIcon.Error);
            return continueStartup;
        }

        private void LegacyDatabaseUpgradeServerNotAvailable()
        {
            string title = ProFitPatientBaseStringKeys.PB_DATABASE_ERROR_TITLE.ToString();
            string message = ProFitPatientBaseStringKeys.LegacyDatabaseFoundANewDatabaseWillBeCreated.ToString();
            this.UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
        }

        #endregion

        /// <summary>
        /// Whether the PatientBase screens trace the user's steps to the log.
        /// </summary>
        public static bool TraceEnabled { get; set; }

        [Obfuscation(Exclude = true)]
        public static PatientBaseRoot Instance
        {
            get
            {
                // This lazy creation is not synchronized. The constructor runs Initialize and
                // subscribes to language changes, so it must happen only once per instance.
                if (_instance == null)
                    _instance = new PatientBaseRoot();

                return _instance;
            }
        }

        public bool UserIsLoggedIn { get; private set; }

        public PatientBaseRole CurrentUserRole
        {
            get
            {
                // Returns None while no API or no logged-in user is present, so callers never need
                // a null check.
                return PatientBaseApi != null && PatientBaseApi.CurrentUser != null ? PatientBaseApi.CurrentUser.Role : PatientBaseRole.None;
            }
        }

        public IPatientBaseObserver UIObserver { get; set; }

        private PatientBaseDataTrackingManager _dataTrackingManager;

        public PatientBaseDataTrackingManager DataTrackingManager
        {
            get
            {
                if (_dataTrackingManager == null)
                    _dataTrackingManager = new PatientBaseDataTrackingManager();

                return _dataTrackingManager;
            }
        }


        #region IOfficeSystemRoot Implementation

        /// <summary>
        /// Gets the name, i.e. key, of this <c>IOfficeSystemRoot</c>.
        /// </summary>
        public override OfficeSystemName OfficeSystemName { get { return OfficeSystemName.PatientBase; } }

        /// <summary>
        /// Gets the localized display name of this <c>IOfficeSystemRoot</c>.
        /// </summary>
        public override string OfficeSystemDisplayName { get { return (string)this.OfficeSystemName; } }

        /// <summary>
        /// Gets whether this <c>IOfficeSystemRoot</c> supports switching between multiple clients, within the same system.
        /// </summary>
        public override bool SupportsSwitchingClients { get { return true; } }

        #endregion

        #region IPatientBaseOfficeSystemRoot Implementation

        /// <summary>
        /// Gets whether this Office System was launched from a GUI environment (such as Windows), or command line (supporting scenarios such as Linux, Kiosk, etc).
        /// </summary>
        public override bool IsLaunchedAsStandalone { get { return false; } }

        /// <summary>
        /// Gets whether this Office System supports Noah Aud.
        /// </summary>
        public override bool OfficeSystemSupportsNoahAudModule { get { return true; } }

        /// <summary>
        /// Gets whether Noah Aud is currently installed.
        /// </summary>
        public override bool OfficeSystemHasNoahAudModuleInstalled
        {
            get
            {
                #region Sanity checks

                if (PatientBaseApi != null)
                {
                    foreach (var reg in PatientBaseApi.Modules)
                    {
                        // Matching is a case-insensitive substring test, so any module whose name
                        // contains the audiogram module name counts as installed.
                        if (reg.Name.ToLowerInvariant().Contains(ZENROVIOAUD_MODULE_NAME))
                        {
                            return true;
                        }
                    }
                }
                return false;

                #endregion
            }
        }

        #endregion

        #region Public Methods

        public bool IsConnectedToPatientBaseOfficeSystem { get; set; }

        internal IModuleAPI PatientBaseOfficeSystem
        {
            get
            {
                #region Sanity checks

                // Access before Initialize throws rather than returning a wrapper that may not
                // exist yet.
                if (!IsInitialized)
                    throw new OfficeSystemException(PatientBaseRoot.NOT_INITIALIZED);

                #endregion

                return _patientBaseOfficeSystem;
            }
        }

        internal bool PatientHasChanged { get; set; }

        public bool InitialLoginWasCancelled { get; set; }

        public bool ExitApplication { get; set; }

        public Guid SessionToken
        {
            get { return PatientBaseApi.SessionToken; }
        }

        public IPatientBaseUser CurrentPatientBaseUser
        {
            get
            {
              return PatientBaseApi.CurrentUser;
            }
        }

        public IPatientBaseAPI PatientBaseApi { get => _patientBaseApi; set => _patientBaseApi = value; }

        #endregion

        #region IHiProOfficeSystemRoot Members

        /// <summary>
        /// Gets whether the given string representing a universally-recognized patient identifier, i.e. GUID, is indeed in use by this
        /// <c>IOfficeSystemRoot</c>.
        /// </summary>
        /// <param name="identifier">Must be the string-representation of a GUID. The parsing should be handled using <c>Guid.TryParse()</c>.</param>
        /// <returns>True if the given identifier is in use, otherwise false.</returns>
        public bool IsIdentifierInUse(string identifier)
        {
            // This is a problem in this PatientBaseRoot implementation, because the 
            // identifier has no association with a patient until a patient has been selected, 
            // so we can never positively identify a patient prior to selecting one.
            return false;
        }

        /// <summary>
        /// Selects a patient using the given identifier.
        /// </summary>
        /// <param name="identifier">The string-representation of a GUID. The parsing should be handled using <c>Guid.TryParse()</c>.</param>
        /// <returns>If successful, an enum representing the identifier value (success or failure, and a reason why it failed (not found, no access, etc...)).</returns>
        public SelectPatientResult SelectPatientUsingIdentifier(string identifier)
        {
            if (identifier == null)
            {
                return SelectPatientResult.NotFound;
            }

            int count;
            // Passing range 0 to -1 requests the recent-patient list. The match is done on the
            // ID's string form, so the identifier must use the same GUID format as
            // Guid.ToString(), for example lower-case "D" format.
            IList<IPatientBasePatient> patients = _patientBaseApi.GetRecentPatientDataForRange(0,-1, out count);
            IPatientBasePatient patient = null;

            foreach (IPatientBasePatient pbPatient in patients)
            {
                if (pbPatient.ID.ToString() == identifier)
                {
                    patient = pbPatient;
                    break;
                }
            }

            if (patient != null)
            {
                // The patient is set in PatientBase before the client is fetched, so Fetch reads
                // the newly selected patient.
                _patientBaseApi.SetCurrentPatient(patient);
                PatientBaseClient.Instance.Fetch();
                SetCurrentClient(PatientBaseClient.Instance);
                RaisePatientChangedEvent();
            }

            return patient != null ? SelectPatientResult.Activated : SelectPatientResult.NotFound;
        }

        /// <summary>
        /// Gets whether this <c>IOfficeSystemRoot</c> supports remote programming integration.
        /// </summary>
        public override bool SupportsRemoteProgrammingIntegration { get { return true; } }

        /// <summary>
        /// Gets whether a patient is currently selected for the client
        /// </summary>
        public bool IsPatientSelected { get { return HasCurrentClient; } }

        /// <summary>
        /// Gets the string representation of the unique identifier of the office system that has initiated the launch.
        /// </summary>
        public string LaunchModuleIdentifier
        {
            // Invariant culture keeps the id free of group separators, for example 12345 rather
            // than "12,345".
            get { return this._moduleId.ToString(CultureInfo.InvariantCulture); }
        }
        #endregion

        #region ICloudOfficeSystemRoot members

        /// <summary>
        /// Gets the office system name for tagging private cloud datas.
        /// </summary>
        public string CloudOfficeSystemName => "PB";

        /// <summary>
        /// Gets the cloud client associated to a private data set.
        /// </summary>
		public ICloudOfficeSystemClient CloudClient => (PatientBasePatientWrapper)_patientBaseOfficeSystem.CurrentPatient;

		#endregion


		#region Static Methods
		/// <summary>
		/// Returns True if a PatientBase database is installed within the registry.
		/// </summary>
		/// <returns>Returns true if PatientBase is installed and false if not.</returns>
		public static bool CheckIfPatientBaseInstalled()
		{
			if (!CheckRegistryIfPatientBaseInstalled())
			{
				MessageBox.Show(ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.ERROR_PATIENT_BASE_NOT_INSTALLED) + Environment.NewLine + Environment.NewLine + ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.ERROR_PATIENT_BASE_NOT_INSTALLED_FOOTER), 
							    ProFit.Framework.Components.UITranslator.GetString(ProFitStringKeys.COREUI_NO_PATIENTBASE_FOLDER_TITLE), 
							    MessageBoxButton.OK, 
							    MessageBoxImage.Error);
				return false;
			}
			return true;
		}

        /// <summary>
        /// Checks the Registry for PatientBase installed in this computer.
        /// </summary>
        /// <returns>Returns a bool indicating the need for install or not.</returns>
        private static bool CheckRegistryIfPatientBaseInstalled()
        {
            // This reads the 32-bit registry view. Only the presence of the value matters, not its
            // content.
            return (OfficeSystemRoot.Get32BitRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Zenrovio\PatientBase", @"UninstallKey.DB") != null);
       }
        
        public static void DisposeCurrentInstance()
        {
            if (_instance != null)
            {
                // The field is cleared after disposal so the next Instance access builds a new
                // root.
                _instance.Dispose();
                _instance = null;
            }
        }

        public override bool TryGetExceptionCause(Exception ex, out string exceptionCause)
        {
            // The message of an access-denied error is shown as the cause as it is. Everything
            // else goes to the base rules.
            if (ex is UnauthorizedAccessException)
            {
                exceptionCause = ex.Message;
                return true;
            }
            else
            {
                return base.TryGetExceptionCause(ex, out exceptionCause);
            }
        }

        #endregion

        #region Private Methods

        public override string ToString()
        {
            return PatientBaseRoot.ROOT_DESCRIPTION;
        }
        #endregion

        #region Patient Selection
        public override bool PromptForCurrentPatientIfNecessary(bool isInitializing = false)
        {
            // Short-circuits: the browser opens only when no client is selected yet.
            return HasCurrentClient || PromptForCurrentPatient();
        }

        public override bool PromptForCurrentPatient(bool isInitializing = false)
        {
            // Session selection is turned off so the browser returns a patient only, not a session
            // to navigate to.
            IsPatientBrowserSessionSelectionEnabled = false;
            return ShowPatientBrowser();
        }

        #endregion Patient Selection

        #region Invoke Methods

        public override bool InvokeAudiogram()
        {
            try
            {
                #region Sanity checks

                if (!HasCurrentClient)
                {
                    // Without a patient there is nothing to attach an audiogram to. Cancelling the
                    // browser aborts the launch.
                    IsPatientBrowserSessionSelectionEnabled = false;

                    if (!ShowPatientBrowser())
                        return false;
                }

                #endregion

                Action launchingAction;
                if (_patientBaseOfficeSystem.LaunchWithAction(ZENROVIOAUD_MODULE_NAME, out launchingAction))
                {
                    // Listeners are told about the audiogram before the module's own launching
                    // action runs.
                    PatientBaseAudiogram.Instance.OnAudiogramChanged();

                    if (launchingAction != null)
                    {
                        launchingAction();
                    }

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // The full exception is formatted into the message, and the exception is rethrown
                // for the caller to handle.
                BasicLogManager.GetLogger(this.GetType()).Error(string.Format(CultureInfo.InvariantCulture, "Unable to open {0}, exception={1}", ZENROVIOAUD_MODULE_NAME, ex), null);
                throw;
            }
        }

        public IPatientBaseAction PatientBrowserSessionAction { get; set; }

        public bool PatientBrowserSessionSelected { get; set; }

        public bool IsPatientBrowserSessionSelectionEnabled { get; set; }

        public override void InvokeClient()
        {
            if (!IsConnectedToPatientBaseOfficeSystem)
            {
                // Unlike ShowPatientBrowser, this connection shows the preferences warning after a
                // successful connect.
                ConnectToPatientBaseOfficeSystem(false, true, true, StartupOperation.Default);

                // still not connected
                if (!IsConnectedToPatientBaseOfficeSystem)
                {
                    UIObserver.ShowPatientBaseUiMessageBox("Login_UnableToConnect", "PatientBaseMenu_MainMenuItem", MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
                    return;
                }
            }

            IsPatientBrowserSessionSelectionEnabled = true;
            
            bool isFittingSessionActive = UIObserver.IsFittingSessionActive();
            if (isFittingSessionActive)
            {
                // An active fitting session must be exited first. If the user refuses, nothing
                // changes.
                if (!UIObserver.AttemptExitSession())
                {
                    return;
                }
            }

            if (ShowPatientBrowser())
            {
                // A chosen session navigates straight to its item. The selection state is cleared
                // afterwards, so a later browse does not reuse it.
                if (PatientBrowserSessionSelected && PatientBrowserSessionAction != null)
                {
                    using (var record = new PatientBaseActionItemRecord(new PatientBaseActionWrapper(PatientBrowserSessionAction)))
                    {
                        IOfficeSystemItem item = OfficeSystemLibrary.Instance.ItemFactory.TryCreateItem(record);
                        if (item != null)
                        {
                            ProFitController.Instance.NavigateToDefaultScreenForItem((IOfficeSystemBaseItem)item, true);
                        }
                    }
                    PatientBrowserSessionSelected = false;
                    PatientBrowserSessionAction = null;
                }
                else if (isFittingSessionActive)
                {
                    UIObserver.NavigateToWelcome();
                }
            }
            else
            {
                Controller currentController = ProFitController.Instance.ActiveController;
                IView viewPage = ProFitController.Instance.ActiveView;

                // After a cancelled browse with no active controller or view, the welcome screen
                // is shown only if a fitting session had been open.
                if ((currentController == null) || (viewPage == null))
                {
                    if (isFittingSessionActive)
                    {
                        UIObserver.NavigateToWelcome();
                    }
                }
            }
        }

        public override void Shutdown()
        {
            // Disconnect is requested only when a connection exists, so repeated Shutdown calls
            // are no-ops.
            if (_patientBaseOfficeSystem != null && IsConnectedToPatientBaseOfficeSystem)
            {
                BasicLogManager.GetLogger(this.GetType()).Info("PatientBase Shutdown: Inspire requesting disconnection from PatientBase...", null);
                DisconnectFromPatientBaseOfficeSystem();
                BasicLogManager.GetLogger(this.GetType()).Info("PatientBase Shutdown: Disconnected.", null);
            }
        }
        #endregion

        #region Platform Connection Methods

        public override bool ConnectToOfficeSystem()
        {
            // Already connected with a client means no browser is shown.
            if (IsConnectedToPatientBaseOfficeSystem && HasCurrentClient)
                return true;

            IsPatientBrowserSessionSelectionEnabled = true;

            if (ShowPatientBrowser())
            {
                if (PatientBrowserSessionSelected && PatientBrowserSessionAction != null)
                {
                    using (var record = new PatientBaseActionItemRecord(new PatientBaseActionWrapper(PatientBrowserSessionAction)))
                    {
                        // The selection fields are cleared before the item is built, so they are
                        // reset even if item creation throws.
                        PatientBrowserSessionSelected = false;
                        PatientBrowserSessionAction = null;

                        IOfficeSystemItem item = OfficeSystemLibrary.Instance.ItemFactory.TryCreateItem(record);
                        if (item != null)
                        {
                            ProFitController.Instance.NavigateToDefaultScreenForItem((IOfficeSystemBaseItem)item, true);
                        }
                    }
                    // The session item was handled by navigation, so false tells the caller not to
                    // continue its own flow.
                    return false;
                }

                return true;
            }

            return false;
        }

        internal bool ShowPatientBrowser()
        {
            #region Sanity checks

            // Once the reachability check has failed during startup, the browser never opens in
            // this session.
            if (!_canConnectToPatientBase)
                return false;

            if (!IsConnectedToPatientBaseOfficeSystem)
            {
                ConnectToPatientBaseOfficeSystem(false, false, true, StartupOperation.Default);

                // still not connected
                if (!IsConnectedToPatientBaseOfficeSystem)
                {
                    UIObserver.ShowPatientBaseUiMessageBox("Login_UnableToConnect", "PatientBaseMenu_MainMenuItem", MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
                    return false;
                }
            }
            #endregion

            IPatient temppatient;
            // A null info asks PatientBase to show its own selection UI. A null result patient
            // means the user cancelled.
            _patientBaseOfficeSystem.SetPatientByInfo(null, out temppatient);
            if (temppatient == null)
            {
                return false;
            }
            // Same order as in SelectPatientUsingIdentifier: fetch, set the client, notify about
            // the audiogram, then raise the patient change.
            PatientBaseClient.Instance.Fetch();
            SetCurrentClient(PatientBaseClient.Instance);
            PatientBaseAudiogram.Instance.OnAudiogramChanged();
            RaisePatientChangedEvent();

            return true;
        }
        #endregion

        #region Private Field Methods

        private string GetVersionString()
        {
           
            // The entry assembly can be null, for example when the code is hosted from unmanaged
            // code, so the executing assembly is used instead.
            Assembly callingAssembly = Assembly.GetEntryAssembly();
            if (callingAssembly == null)
            {
                callingAssembly = Assembly.GetExecutingAssembly();
            }
            return callingAssembly.GetName().Version.ToString();
        }

        private void SetCurrentClient()
        {
            IOfficeSystemClient currentClient = null;

            #region Launch to Local Client?

            IPatient pbPatient = null;

            // IsLaunchedAsStandalone is overridden to return false, so this block is skipped.
            if (IsConnectedToPatientBaseOfficeSystem && this.IsLaunchedAsStandalone)
            {
                try
                {
                    pbPatient = Instance.PatientBaseOfficeSystem.CurrentPatient;
                }
                catch
                {
                    // We dont really care, because this does not mean inspire should not start properly.
                }

                if (pbPatient.IsSet())
                {
                    string patientNameMessage = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringKeys.LOGIN_LAUNCH_TO_LOCAL_CLIENT), pbPatient.LastName, pbPatient.FirstName);
                    this.UIObserver.ShowUIMessageBox(patientNameMessage, UITranslator.GetString(ProFitStringKeys.LOGIN_CLIENT_SELECTED), MessageBoxButtons.YesNo, CustomMessageBoxIcon.Question);
                }
            }
            #endregion

            try
            {
                // A failed fetch leaves no current client instead of failing startup.
                // PromptForCurrentPatientIfNecessary then opens the browser.
                PatientBaseClient.Instance.Fetch();
                currentClient = PatientBaseClient.Instance;
            }
            catch (Exception)
            {
                BasicLogManager.GetLogger(this.GetType()).SwallowedExceptionDebug(1, "", null);
                currentClient = null;
            }

            SetCurrentClient(currentClient);
        }

        private void GetNewModuleAPIWrapper()
        {
            // The old wrapper is disconnected and disposed before it is replaced, so no two
            // wrappers hold a connection at once.
            if (_patientBaseOfficeSystem != null)
            {
                _patientBaseOfficeSystem.Disconnect();
                _patientBaseOfficeSystem.Dispose();
            }
            _patientBaseOfficeSystem = new PatientBaseOfficeSystemWrapper(this.PatientBaseApi);
        }

        private bool IsPatientBaseAvailable()
        {
            return PatientBaseAPI.CanConnectToPatientBase();
        }

        private bool ConnectToPatientBaseOfficeSystem(bool showErrorPrompt, bool showPreferencesWarningOnConnect, bool createMenu, StartupOperation pbStartupOperation)
        {
            try
            {
                if (IsConnectedToPatientBaseOfficeSystem)
                {
                    return true;
                }

                try
                {
                    // Reflection on this instance's own type. If either the FirstRunTargetAudience
                    // or the FirstRunLocale property cannot be found, the incompatibility box is
                    // shown and the connection is not attempted. A failure in the check itself is
                    // only logged, and the connection then goes ahead.
                    if ((GetType().GetProperty("FirstRunTargetAudience") == null) || (GetType().GetProperty("FirstRunLocale") == null))
                    {
                        UIObserver.ShowIncompatiblePatientBaseMessageBox();
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    BasicLogManager.GetLogger(this.GetType()).Warn(string.Format(CultureInfo.InvariantCulture, "PatientBase - Error connecting to PatientBase, exception={0}", ex), null);
                }

                // The module id and startup operation must be set before this call. Initialize
                // assigns _moduleId just before connecting, so a later reconnect uses the id from
                // launch. The connected flag is set only after Connect returns, so a throwing
                // Connect leaves it false.
                _patientBaseOfficeSystem.Connect(_moduleId, pbStartupOperation);
                IsConnectedToPatientBaseOfficeSystem = true;
                ConnectionOccured = true;

                if (createMenu)
                {
                    UIObserver.CreatePatientBaseMenu();
                }

                UIObserver.CheckSyncStatusDisplay();

                if (showPreferencesWarningOnConnect)
                {
                    string title = ProFitPatientBaseStringKeys.PB_CONNECT_WARNING_TITLE.ToString();
                    string message = ProFitPatientBaseStringKeys.PB_CONNECT_DROP_WARNING.ToString();
                    UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.OK, CustomMessageBoxIcon.Information);
                }
            }
            catch (Exception e)
            {
                BasicLogManager.GetLogger(this.GetType()).Error(string.Format(CultureInfo.InvariantCulture, "PatientBase - Error connecting to PatientBase, exception={0}", e), null);
                IsConnectedToPatientBaseOfficeSystem = false;

                if (InitialLoginWasCancelled)
                    return true;

                if (ExitApplication)
                    return false;

                if (showErrorPrompt)
                {
                    #region Determine whether to continue loading Inspire

                    string title = ProFitPatientBaseStringKeys.PB_COMMUNICATION_FAILURE.ToString();
                    string message = ProFitPatientBaseStringKeys.PB_LAUNCH_FAILURE_QUERY.ToString();

                    // Retry maps to true and Cancel to false. On true, startup continues while
                    // still disconnected.
                    return UIObserver.ShowPatientBaseUiMessageBox(message, title, MessageBoxButtons.RetryCancel, CustomMessageBoxIcon.Information);
                    #endregion
                }
            }
            return true;
        }

        private void DisconnectFromPatientBaseOfficeSystem()
        {
            if (_patientBaseOfficeSystem != null)
            {
                _patientBaseOfficeSystem.Disconnect();
            }
            IsConnectedToPatientBaseOfficeSystem = false;
        }

        /// <summary>
        /// Sets the culture for the end user for startup. If startup locale cannot be determined, the user will be prompted.
        /// </summary>
        public void SetStartupSequenceLocale()
        {
            string targetAudience = string.Empty;
            string locale = string.Empty;

            // The first read uses false for the last flag. If either value is empty, it is read
            // once more with true.
            PatientBaseAPI.GetTargetAudienceLocaleFromDatabase(ref targetAudience, ref locale, false);

            if (String.IsNullOrEmpty(targetAudience) || String.IsNullOrEmpty(locale))
            {
                PatientBaseAPI.GetTargetAudienceLocaleFromDatabase(ref targetAudience, ref locale, true);
            }

            // prompt if we still don't have values
            if (String.IsNullOrEmpty(targetAudience) || String.IsNullOrEmpty(locale))
            {
                PromptForStartupSequenceLocale();
            }
            else
            {
                try
                {
                    // If the culture files are missing, the code falls back to the "Default"/"en"
                    // context, warns the user, and then offers the prompt.
                    TranslationContext.SetContext(targetAudience, locale);
                }
                catch (FileNotFoundException)
                {
                    // the culture could not be loaded (missing localize equipment files?), proceed with the default culture and show a warning that the user will have limited UI
                    // and/or equipment support 
                    TranslationContext.SetContext("Default", "en");
                    UIObserver.ShowFormattedPatientBaseUiMessageBox(ProFitPatientBaseStringKeys.PB_UNABLE_TO_LOAD_CULTURE.ToString(), 
                                                                     ProFitPatientBaseStringKeys.WMESSAGE_CAPTION.ToString(), 
                                                                     MessageBoxButtons.OK, 
                                                                     CustomMessageBoxIcon.Warning, 
                                                                     Environment.NewLine + Environment.NewLine);

                    // set the current culture for user based on the selected values
                    PromptForStartupSequenceLocale();
                }
            }
        }

        private void PromptForStartupSequenceLocale()
        {
            // Display the user UI for select a startup sequence.

            if (String.IsNullOrEmpty(FirstRunTargetAudience) || String.IsNullOrEmpty(FirstRunLocale))
            {
                // display user prompt for culture localization
                string region = String.Empty;
                string country = String.Empty;
                string targetAudience = String.Empty;
                string locale = String.Empty;

                _patientBaseApi.ShowTargetAudienceLocaleDialog(ref region, ref country, ref targetAudience, ref locale);
                // The context is set before the first-run values are stored. That triggers
                // ContextChanged, which writes the choice to the database.
                TranslationContext.SetContext(targetAudience, locale);

                SetFirstRunRegion(region);
                SetFirstRunCountry(country);
                SetFirstRunTargetAudience(targetAudience);
                SetFirstRunLocale(locale);
            }
            // else you already have the Locale info, because the user made a selection before prior to starting the patient database.
        }

        private void UpdateTargetAudienceLocaleInDatabase()
        {
            try
            {
                string targetAudience = TranslationContext.CurrentTargetAudience;
                string locale = TranslationContext.CurrentLocale;

                // Failures here are swallowed because this runs inside the ContextChanged handler.
                // A write failure must not interrupt a language switch.
                _patientBaseApi.UpdateTargetAudienceLocaleInDatabase(targetAudience,locale);
            }
            catch
            {
            }
        }
        #endregion
    }
}
