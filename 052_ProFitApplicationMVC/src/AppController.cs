/*
 * Acts as the application-wide navigation controller, owning lazily created child controllers for
 * the welcome screen, session retrieval, the current session and counseling tools, and recreating
 * each on next access after its Dispose method clears it. InitializeOfficeSystemAndUserPreferences
 * attaches the localization hooks before the office system root starts, and
 * InitializeCommunications must run before exiting a session, disposing or creating fitting
 * controllers, since those use CommunicationsController. Leaving a session goes through
 * ExitSession, which reads its prompt, cancel and shutdown flags from the shared
 * _sessionExitContext set up by InitializeSessionExitContext or InitializeShutdownContextAsync. A
 * CancelException from that path aborts navigation or shutdown. Dialog views are shown modally
 * from OnViewChanging, and a forced end of fitting while a dialog is open is deferred until that
 * dialog unwinds.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Nito.AsyncEx;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingLogicCore.AutoFit;
using ProFit.Application.MVC.Controllers;
using ProFit.Application.MVC.ModelHelpers;
using ProFit.Application.MVC.ModelHelpers.FittingConditions;
using ProFit.Controls.CustomMessageCore;
using ProFit.DataTracking;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.CatalogOverride;
using ProFit.Framework.Communications.FittingInterfacesAndTypes;
using ProFit.Framework.Communications.ProgrammerManagement;
using ProFit.Framework.Components;
using IBeginInvoke = ProFit.Framework.Components.IBeginInvoke;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Utils;
using ProFit.Resources.GlobalResources;
using ProFitStringEnums;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using Zenrovio.Shared.Controls.WPF;
using Shared.Framework.Components;
using Shared.Framework.MVVM;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Application wide data object.  Provides access to localization, and most settings.
    /// Provides functionality / data for displaying stuff in the status bar / headers.
    /// </summary>
    public abstract class AppController : NavigationController, IAppController, IApplicationLifetimeServiceBag
    {
        #region Constructor / Initialization
        /// <summary>
        /// Created on first read of CloudPresetsManager, which subscribes the two preset events at
        /// the same moment, so they are attached once per instance.
        /// </summary>
        private ProFit.RemoteProgramming.Interfaces.ICloudPresetsManager _cloudPresetsManager = null;
        private readonly IViewFactory _ViewFactory;
        /// <summary>
        /// The child-controller fields are filled on first property access and set back to null by
        /// the matching Dispose method, so the next access builds a fresh controller.
        /// </summary>
        private WelcomeController _welcomeController = null;
        private RetrieveSessionController _retrieveSessionController = null;
        private SessionControllerBase _sessionController = null;
        /// <summary>
        /// Set only by InitializeSessionExitContext and InitializeShutdownContextAsync, and cleared
        /// by the context's dispose action; when null, ExitSession behaves as not shutting down
        /// with prompts and cancel allowed.
        /// </summary>
        private SessionExitContext _sessionExitContext = null;
        private CounselingToolsController _counselingToolsController = null;
        /// <summary>
        /// The dialog currently running ShowDialog inside OnViewChanging; the previous value is
        /// restored afterwards, so nested dialogs unwind back to the outer one.
        /// </summary>
        private IDialogView _activeDialogView = null;
        /// <summary>
        /// Set by PerformTerminateFittingNavigation when a dialog is open; OnViewChanging's finally
        /// block clears it and posts _NavigateAction once the dialog has closed.
        /// </summary>
        private bool _FittingWasTerminatedWhileShowingDialog;
        private Action _NavigateAction;

        public event EventHandler DialogCancel;
        /// <summary>
        /// Cleared by OnViewChanging on every view change except to the data log view.
        /// </summary>
        public bool ValidDatesWarningShown { get; set; }

        public abstract void OnTargetAudiencePreferenceMissing(ProFit.Framework.Preferences.UserPreferences.UserPreferencesManager.MissingTargetAudienceEventArgs e);
        public abstract IDisposable AcquireFullUIBlockingContext(bool blockClose = true, bool showBlockedCursor = false);
        public abstract IDisposable AcquireEventSuppressionContext(SuppressibleEvent suppressibleEvent);
        public abstract bool ShouldCancelExitDueToPausedTinnitusStimulus(string exitMessage);
        public abstract FittingController CreateFittingController(SessionControllerBase parent, ICommunicationsServiceProvider commServices);
        
        public abstract ProFit.RemoteProgramming.Interfaces.ICloudFeatureAvailabilityProvider CloudFeatureAvailabilityProvider { get; }
        public abstract ProFit.RemoteProgramming.Interfaces.ICloudServiceManager CloudServiceManager { get; }
        public abstract ProFit.RemoteProgramming.Interfaces.ICloudRemoteSessionManager CloudRemoteSessionManager { get; }

        public System.Collections.Specialized.StringDictionary CommandLineArguments { get; }

        /// <summary>
        /// Serializes TryShutDownAsync: a second caller waits, then sees IsShutDown already true
        /// and returns false instead of shutting down twice.
        /// </summary>
        private readonly AsyncLock _shutdownLock = new AsyncLock();
        
        protected AppController(IBeginInvoke beginInvoke, IViewFactory viewFactory, ApplicationSettingsBase applicationSettingsBase,
            System.Collections.Specialized.StringDictionary commandLineArguments, IGeneralDialogService generalDialogService)
        {
            
            this.BeginInvoke = beginInvoke;
            _ViewFactory = viewFactory;
            GeneralDialogService = generalDialogService;
            // Wrapped here and disposed again in Dispose through its IDisposable cast.
            AppSettingsManager = new AppSettingsManager(applicationSettingsBase);
            this.CommandLineArguments = commandLineArguments;

            // initialize the type resolver as early as possible so that we ensure ProFit assemblies
            // are the ones in memory for shared interfaces:
            OfficeSystemTypeResolver.ResolveTypeMappings();
        }

        public IBeginInvoke BeginInvoke { get; }

        public IGeneralDialogService GeneralDialogService { get; }

        /// <summary>
        /// Null until InitializeCommunications runs; ExitSession, Dispose, CreateFittingController
        /// and the default-screen navigation all dereference it.
        /// </summary>
        public CommunicationsController CommunicationsController { get; private set; }

        /// <summary>
        /// Installs the two warning callbacks and the localization handler before calling
        /// root.Initialize, so they are in place for anything the root raises during
        /// initialization. Returns false when the root fails to initialize, in which case
        /// OfficeSystemName is left unchanged.
        /// </summary>
        protected bool InitializeOfficeSystemAndUserPreferences(IOfficeSystemRoot root, object[] initializationArgs, Func<Guid?> initializeCloudAvailabilityAndGetAutoSelectPatientId)
        {
            var log = BasicLogManager.GetLogger(GetType());

            // The format argument inserts two line breaks into the translated message before it is
            // shown in a simple message box.
            UserPreferencesManager.WarnUserOnTargetAudienceNotSupported = () =>
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetFormattedString(ProFitStringKeys.Profit_TargetAudienceNotSupported, Environment.NewLine + Environment.NewLine),
                    UITranslator.GetString(ProFitStringKeys.Shared_TargetAudience));
            };
            UserPreferencesManager.WarnUserOnResetOfRegionCountryTALocale = () =>
            {
                SimpleCustomWpfMessageBox.Show(UITranslator.GetFormattedString(ProFitStringKeys.ProFit_RestorePreferences, Environment.NewLine + Environment.NewLine),
                    UITranslator.GetString(ProFitStringKeys.ProFit_Preferences));
            };

            // Order inside the handler matters: the target audience and locale are set on
            // TranslationContext first, then theme resources load, then the catalog ID derived
            // from the target audience is pushed to the data layer, and only then are extra brands
            // registered.
            root.BeginResourceLocalization += (a, c) =>
            {
                //get user TA preference and initialize the locale and catalog ID values
                UserPreferencesManager.TargetAudiencePreferenceMissing += UserPreferenceManager_TargetAudiencePreferenceMissing;
                // The missing-preference handler is subscribed only while the facade is
                // constructed, so a missing target audience found here is routed to
                // UserPreferenceManager_TargetAudiencePreferenceMissing, and later missing events
                // are not.
                var generalSettings = new GeneralTabUserPreferencesFacade();
                UserPreferencesManager.TargetAudiencePreferenceMissing -= UserPreferenceManager_TargetAudiencePreferenceMissing;
                var ta = generalSettings.TargetAudience;
                var locale = generalSettings.Locale;
                TranslationContext.SetContext(ta, locale);
            
                // load the theme resources
                ApplicationResourceManager.LoadResources(UIConfigurationManager.SkinName, false, AppPathManager.ConfigPath);

                // get major and minor version numbers.
                var versionProvider = VersionNumberProvider.Instance;

                // fetch catalog ID
                int catalogId = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetCatalogID(ta);

                // update our global data access object 
                NGDataUtils.SetCatalogId(catalogId);
                // Builds the catalog list from the ID just set, so the loop below sees the
                // catalogs for the current target audience.
                CatalogService.Default.CreateCatalogList(catalogId);

                // Repository used to map each catalog ID to its brand name.
                var ngDataUtils = NGDataUtils.RepositoryContainer.GetRepository<PRINOZO.TeldeLia.DataAccess.IInstrumentConfigurationProvider>();
                foreach (ICatalogDef catalog in CatalogService.Default.CatalogList)
                {
                    // Only catalogs that did not come from preferences add manufacturer info, so
                    // sessions for those extra brands are not filtered out.
                    if (!catalog.IsCatalogIdFromPreferences)
                    {
                        string brand = ngDataUtils.GetBrandOfCatalog(catalog.CatalogID);
                        ManufacturerInfos.Instance.AddAdditionalManufacturerInfoForFilteringSessions(brand);
                    }
                }

                // Logs the chosen target audience, locale and a short version report framed by
                // separator lines.
                log.Info($"Target Audience: {ta}");
                log.Info($"Locale: {locale}");
                log.Info("===============================================================\r\n");
                log.Info(versionProvider.GenerateSmallVersionNumberReport());
                log.Info("===============================================================\r\n");
            };

            if (!root.Initialize(initializationArgs, initializeCloudAvailabilityAndGetAutoSelectPatientId))
            {
                return false;
            }

            // Reached only after a successful root initialization.
            VersionNumberProvider.OfficeSystemName = root.OfficeSystemName;
            return true;
        }

        /// <summary>
        /// Chooses a fallback target audience and locale when the preference is missing. Both
        /// first-run values must be non-empty to be used, otherwise the default target audience and
        /// its default locale apply. Any exception is swallowed, and
        /// OnTargetAudiencePreferenceMissing runs in every case.
        /// </summary>
        private void UserPreferenceManager_TargetAudiencePreferenceMissing(object sender, UserPreferencesManager.MissingTargetAudienceEventArgs e)
        {
            //Check if Office System has First Run TA and Locale setting, this happens on a fresh machine execution
            try
            {
                // Example: a first-run target audience with an empty first-run locale takes this
                // branch, so the default pair is used rather than a mixed one.
                if (string.IsNullOrEmpty(OfficeSystemRoot.Instance.FirstRunTargetAudience) || string.IsNullOrEmpty(OfficeSystemRoot.Instance.FirstRunLocale))
                {
                    //this is the default TA and Locale
                    string ta = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.DefaultTargetAudience;
                    string locale = UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetDefaultLocale(ta);
                    TranslationContext.SetContext(ta, locale);
                }
                else
                {
                    //Update First Run TA and Locale preference
                    TranslationContext.SetContext(OfficeSystemRoot.Instance.FirstRunTargetAudience, OfficeSystemRoot.Instance.FirstRunLocale);
                }
            }
            catch (Exception)
            {
                // a crash during initialized TA/Locale preference is not worthy of error box, so just ignore problems
            }

            // Runs even if setting the context threw, so the subclass always gets the event.
            OnTargetAudiencePreferenceMissing(e);
        }


        /// <summary>
        /// Performs initialization of the Communications subsystem.
        /// </summary>
        public void InitializeCommunications(bool startSelectedProgrammers)
        {
            // Must run before ExitSession, Dispose or CreateFittingController, all of which use
            // CommunicationsController.
            CommunicationsController = new CommunicationsController(this);
            CommunicationsController.Initialize(startSelectedProgrammers);
        }

        /// <summary>
        /// Returns true only when this call performed the shutdown. It returns false if the app was
        /// already shut down or the user cancelled. Steps run in order: exit the session under a
        /// shutdown context, commit pending preference updates, shut down the office system root,
        /// then mark IsShutDown.
        /// </summary>
        public async Task<bool> TryShutDownAsync()
        {
            using (await _shutdownLock.LockAsync())
            {
                if (IsShutDown)
                {
                    return false;
                }

                BasicLogManager.GetLogger(GetType()).Info("AppController shutting down");

                try
                {
                    // The shutdown context is disposed after ExitSession, or when it throws, which
                    // clears _sessionExitContext so a cancelled shutdown leaves no stale context
                    // behind.
                    using (await InitializeShutdownContextAsync())
                    {
                        ExitSession();
                    }

                    // Pending preference writes are committed only after the session exit
                    // succeeded, so a cancel skips them.
                    UserPreferencesManagerProxy.Manager.CommitPendingUpdates(true);

                    try
                    {
                        // We shutdown the Office System (probably already done) because shutdown removes threads (e.g. the update thread).
                        OfficeSystemRoot.Instance.Shutdown();
                    }
                    catch (Exception e)
                    {
                        // This code shouldn't error out, but if it does, the problem should be ignored.
                        BasicLogManager.GetLogger(GetType()).Warn("Ignoring unexpected office system root shutdown error.", e);
                    }

                    BasicLogManager.GetLogger(GetType()).Info("AppController is shut down");
                    // Set only on the successful path, so a cancelled shutdown can be retried
                    // later.
                    IsShutDown = true;
                    return true;
                }
                catch (CancelException e)
                {
                    // Only CancelException is turned into false; any other exception propagates
                    // after the using block releases the lock.
                    BasicLogManager.GetLogger(GetType()).Info("User cancelled shutdown", e);
                    return false;
                }
            }
        }

        public bool IsShutDown { get; private set; }
        #endregion

        #region Properties
        /// <summary>
        /// Quick member to convert NavigationController into AppController.  Avoids having to do
        /// AppController.Instance everywhere it is used.
        /// </summary>
        public static AppController Instance => NavigationController.Instance as AppController;

        public IViewFactory ViewFactory => _ViewFactory;

        public WelcomeController WelcomeController =>_welcomeController ?? (_welcomeController = new WelcomeController(this));

        /// <summary>
        /// Nulling after Dispose makes the next WelcomeController read build a new instance instead
        /// of returning a disposed one.
        /// </summary>
        public void DisposeWelcome()
        {
            if (_welcomeController != null)
            {
                _welcomeController.Dispose();
                _welcomeController = null;
            }
        }

        public RetrieveSessionController RetrieveSessionController => _retrieveSessionController ?? (_retrieveSessionController = new RetrieveSessionController(this));

        public void DisposeRetrieveSession() 
        {
            if (_retrieveSessionController != null)
            {
                _retrieveSessionController.Dispose();
                _retrieveSessionController = null;
            }
        }

        /// <summary>
        /// The getter creates a SelectProductsSessionController when none exists and assigns it
        /// through the setter, so a read returns a controller and has the setter's side effects.
        /// The setter runs the benchmark check and refreshes the window title, including when
        /// DisposeSession assigns null.
        /// </summary>
        public SessionControllerBase SessionController 
        {
            get
            {
                if (_sessionController == null)
                {
                    SessionController = CreateSessionController();
                }

                return _sessionController;
            }
            protected set
            {
                BenchmarkController.CheckRunBenchmarks();
                _sessionController = value;
                UpdateMainWindowTitle();
            }
        }

        /// <summary>
        /// Tells us if we are in the context of running a fitting session.
        /// </summary>
        public bool IsInFittingSession => _sessionController?.IsModelInitialized ?? false;

        private SessionControllerBase CreateSessionController()
        {
            return new SelectProductsSessionController(this);
        }

        public virtual bool IsModalDialogOpen { get { return false; } }

        /// <summary>
        /// Uses an implicit save reason and passes the current exit context so the save can follow
        /// its prompt settings; nothing happens without a session.
        /// </summary>
        public void SaveOnExitingSession()
        {
            if (_sessionController != null)
            {
                _sessionController.AttemptSave(SessionSaveReason.Implicit, null, _sessionExitContext, null);
            }
        }

        /// <summary>
        /// Initializes this.SessionExitContext.  This should ALWAYS be wrapped by a using block.
        /// </summary>
        public SessionExitContext InitializeSessionExitContext(bool isShuttingDown = false, bool allowPrompts = true, bool allowCancel = true,
            SessionExitPrompt exitPrompt = null, string savePromptMessage = null, bool savePromptSuppressPendingWritesStatus = false)
        {
            // Nesting is rejected; callers must dispose the returned context, in a using block, so
            // its dispose action clears the field and the next call succeeds.
            if (_sessionExitContext != null)
            {
                // I think if we ever run into this exception we should just make it so that nested
                // contexts return and don't do anything.
                throw new InvalidOperationException("Session exit context has already been initialized.");
            }

            // The dispose action is what resets _sessionExitContext to null.
            _sessionExitContext = new SessionExitContext(
                disposeAction: () => { _sessionExitContext = null; },
                isShuttingDown,
                allowPrompts,
                allowCancel,
                exitPrompt,
                savePromptMessage,
                savePromptSuppressPendingWritesStatus);

            return _sessionExitContext;
        }

        /// <summary>
        /// Unlike InitializeSessionExitContext this never throws on an existing context; it waits
        /// for that context's DisposedEvent and then installs a context with shutdown set and
        /// prompts and cancel allowed.
        /// </summary>
        public async Task<SessionExitContext> InitializeShutdownContextAsync()
        {
            // If another context already exists, then wait for it to be disposed and let it execute its cleanup logic before attempting to replace it and performing
            // the shutdown.  Mind you, it's possible that someone is trying to replace an existing context with a "shutdown", but that's a rare case and it's simpler to ignore it rather than come up with complicated logic just to handle it.  Plus, trying to handle everything could be a no-win scenario.
            if (_sessionExitContext != null)
            {
                await _sessionExitContext.DisposedEvent.WaitAsync();
            }

            _sessionExitContext = new SessionExitContext(
                disposeAction: () => { _sessionExitContext = null; },
                isShuttingDown: true,
                allowPrompts: true,
                allowCancel: true,
                exitPrompt: null,
                savePromptMessage: null,
                savePromptSuppressPendingWritesStatus: false);

            return _sessionExitContext;
        }

        /// <summary>
        /// Turns a CancelException from ExitSession into false; other exceptions still propagate.
        /// </summary>
        public bool AttemptExitSession()
        {
            try
            {
                ExitSession();
                return true;
            }
            catch (CancelException)
            {
                return false;
            }
        }

        public void ExitSession()
        {
            // Without a context these flags default to not shutting down and prompts allowed.
            bool isShuttingDown = _sessionExitContext?.IsShuttingDown ?? false;
            bool allowPrompts = _sessionExitContext?.AllowPrompts ?? true;

            // The non-short-circuit | evaluates both operands; a blocking context is taken when a
            // session exists or the app is shutting down, otherwise using gets null and does
            // nothing. Example: no session and no shutdown means no UI blocking.
            using (_sessionController != null | isShuttingDown ? AcquireFullUIBlockingContext(isShuttingDown) : null)
            {
                if (allowPrompts)
                {
                    // The paused-stimulus check may cancel the exit only when both prompts and
                    // cancellation are allowed; the CancelException unwinds before anything is
                    // saved or disposed.
                    if ((_sessionExitContext?.AllowCancel ?? true) && ShouldCancelExitDueToPausedTinnitusStimulus(_sessionExitContext?.SavePromptMessage))
                    {
                        throw new CancelException();
                    }

                }

                if (CloudRemoteSessionManager != null)
                {
                    // Confirmation is required when shutting down, or when a session exists and
                    // prompts are allowed; if the end is not confirmed, a CancelException stops
                    // the exit here, before presets are updated or the session is saved.
                    EndRemoteSessionIfRequired(isShuttingDown || (_sessionController != null && allowPrompts));
                    // Runs the async preset update to completion on this path so presets are sent
                    // before the session is disposed below.
                    AsyncHelper.RunSyncWithoutBlockingDispatcher(async () => await UpdateCustomPresetsIfRequiredAsync(isUpdateOnExitSession: true).ConfigureAwait(false));
                }

                // Forced exits, with prompts off, skip the implicit save entirely.
                if (allowPrompts)
                {
                    SaveOnExitingSession();
                }

                //log
                BasicLogManager.GetLogger(GetType()).Info(String.Format(CultureInfo.InvariantCulture, "Exiting Session. (Shutting Down: {0})", isShuttingDown));

                // Real-time requests are stopped while the fitting model still exists, before the
                // view is cleared and the session disposed.
                FittingDataManager manager = IsInFittingSession ? _sessionController.FittingController.Model.FittingDataManager : null;
                manager?.RealTimeManager.StopAllRealTimeRequests();

                // Order: switch to the null view, dispose the session controller, then tell
                // communications the fitting ended.
                NavigateToNullView();
                DisposeSession();
                CommunicationsController.FittingEnded(isShuttingDown);
            }
        }

        public void DisposeSession()
        {
            // The setter is used for clearing so the window title is refreshed too.
            if (_sessionController != null)
            {
                _sessionController.Dispose();
                SessionController = null;
            }
        }

        /// <summary>
        /// Throws CancelException unless the remote session manager reports the end as confirmed;
        /// with no manager it returns without asking.
        /// </summary>
        private void EndRemoteSessionIfRequired(bool isConfirmationRequired)
        {
            if (CloudRemoteSessionManager == null)
            {
                return;
            }

            var isEndSessionConfirmed = false;

            AsyncHelper.RunSyncWithoutBlockingDispatcher(async () =>
            {
                isEndSessionConfirmed = await CloudRemoteSessionManager.TryEndRemoteSessionAsync(isConfirmationRequired);
            });

            if (!isEndSessionConfirmed)
            {
                throw new CancelException();
            }
        }

        /// <summary>
        /// Sends custom presets to the cloud data service only during an active remote fitting and
        /// when the model has presets to save. On session exit it then refreshes patient data, and
        /// a failed update is only logged.
        /// </summary>
        private async Task UpdateCustomPresetsIfRequiredAsync(bool isUpdateOnExitSession)
        {
            if (!IsRemoteFittingActive())
            {
                return;
            }
            var customPresets = SessionController.FittingController?.Model.GetCloudDataToSave(isUpdateOnExitSession);
            if (customPresets == null || !customPresets.Any())
            {
                return;
            }

            // True when no cloud user is signed in and either the remote session is active or
            // either instrument has a custom preset loaded or updated preset snapshots; passed
            // through to the update call.
            var isEndSessionRunning = CloudServiceManager.AuthenticationService.CurrentUser == null//Mobile Only
                                      && (CloudRemoteSessionManager.RemoteSessionStatus.IsActive()
                                          || SessionController.FittingController.Model.FittingInstruments.Either((x, _) => (x.CloudInformation?.IsCustomPresetLoaded ?? false)
                                                                                                                          || (x.CloudInformation?.HasUpdatedCustomPresetSnapshots ?? false)));
            var logger = BasicLogManager.GetLogger(GetType());
            logger.Info("Start update custom presets in remote fitting.");
            if (await CloudServiceManager.DataService.UpdateCustomPresetsAsync(customPresets, isEndSessionRunning).ConfigureAwait(false))
            {
                logger.Info("Update custom presets in remote fitting is completed successfully.");
            }
            else
            {
                logger.Warn("Update custom presets in remote fitting has been failed.");
            }

            // Patient data is refreshed only on session exit, not after the preset load and unload
            // events.
            if (isUpdateOnExitSession)
            {
                await CloudServiceManager.DataService.RefreshPatientDataAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Both preset event handlers push updates immediately, outside session exit, so patient
        /// data is not refreshed.
        /// </summary>
        private async void CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument(object sender, ProFit.RemoteProgramming.Args.CustomPresetLoadedIntoCurrentInstrumentEventArgs e)
        {
            await UpdateCustomPresetsIfRequiredAsync(isUpdateOnExitSession: false).ConfigureAwait(false); ;
        }

        private async void CloudPresetsManagerOnCustomPresetUnloadedFromCurrentInstrument(object sender, EventArgs e)
        {
            await UpdateCustomPresetsIfRequiredAsync(isUpdateOnExitSession: false).ConfigureAwait(false); ;
        }

        /// <summary>
        /// Built through the virtual CreateCounselingToolsController so subclasses can supply their
        /// own controller.
        /// </summary>
        public CounselingToolsController CounselingToolsController => _counselingToolsController ?? (_counselingToolsController = CreateCounselingToolsController());

        private void DisposeCounselingTools()
        {
            if (_counselingToolsController != null)
            {
                _counselingToolsController.Dispose();
                _counselingToolsController = null;
            }
        }

        public virtual CounselingToolsController CreateCounselingToolsController()
        {
            return new CounselingToolsController();
        }

        #endregion

        #region Public Methods

        #region Navigation
        public virtual void NavigateToNullView()
        {
            // Switching to a NullView is how ExitSession clears the screen before disposing the
            // session.
            NavigateToView(new NullView());
        }

        /// <summary>
        /// Leaves the current session first; if the exit is cancelled, navigation returns Cancelled
        /// and the current view stays.
        /// </summary>
        public NavigationResult NavigateToWelcome()
        {
            if (!AttemptExitSession())
            {
                return NavigationResult.Cancelled;
            }

            return NavigateToView(this.WelcomeController.CurrentView);
        }

        public NavigationResult NavigateToRetrieveSession()
        {
            if (!AttemptExitSession())
            {
                return NavigationResult.Cancelled;
            }

            return RetrieveSessionController.NavigateToView(RetrieveSessionViewType.Standard);
        }

        /// <summary>
        /// Selection and fitting navigation stay inside the current session, so unlike welcome,
        /// retrieval and simulator navigation they do not exit it first.
        /// </summary>
        public NavigationResult NavigateToSelection(SelectionViewType viewType)
        {
            return SessionController.NavigateToSelection(viewType);
        }

        /// <summary>
        /// Leaves the session first because the simulator is served by the counseling tools
        /// controller, not the session.
        /// </summary>
        public NavigationResult NavigateToHearingLossSimulator()
        {
            if (!AttemptExitSession())
            {
                return NavigationResult.Cancelled;
            }

            return CounselingToolsController.NavigateToHearingLossSimulator();
        }

        public NavigationResult NavigateToFitting(FittingViewType type)
        {
            return SessionController.NavigateToFitting(type);
        }

        /// <summary>
        /// Applies NavigateToDefaultScreenForItem of currently running OS
        /// </summary>
        public void PerformInitialNavigationFromOfficeSystem()
        {
            // Any failure in initial navigation is only logged at info level, so startup
            // continues.
            try
            {
                NavigateToDefaultScreenForItem(OfficeSystemManager.CurrentRoot.StartingItem);
            }
            catch (Exception exp)
            {
                BasicLogManager.GetLogger(GetType()).Info("Unable to perform initial navigation from OS", exp);
            }
        }

        /// <summary>
        /// Opens the fitting session behind an office system item. It exits the current session,
        /// resolves the session and chooses a live or simulation controller. Missing or empty
        /// sessions go to welcome, and a cancel or error ends in a forced exit without prompts.
        /// </summary>
        public void NavigateToDefaultScreenForItem(IOfficeSystemBaseItem startingItem, bool displayLoadSettingsPrompt = true)
        {
            // A null item while the welcome screen is already active needs no navigation.
            if (startingItem == null && ActiveController is WelcomeController)
            {
                return;
            }

            try
            {
                // A CancelException here is caught below, leaving the current session in place
                // unless the null view is showing.
                ExitSession();
                PairingAddressWasSetDuringSessionConnect = false;

                IOfficeSystemFittingSession session = null;

                using (AcquireFullUIBlockingContext(showBlockedCursor: true))
                {
                    // An item that is already a fitting session is used directly; a plain item is
                    // looked up in the library instead.
                    session = startingItem as IOfficeSystemFittingSession;

                    if (session == null)
                    {
                        if (startingItem is IOfficeSystemItem item)
                        {
                            // will get compare session for compare item, and regular session for non-compare item
                            session = OfficeSystemLibrary.Instance.GetSession(item);
                        }
                    }
                    // With no session, or a session with no fittings, the user is sent to the
                    // welcome screen and the settings prompt below is skipped.
                    if (session == null || !session.Fittings.Any())
                    {
                        NavigateToWelcome();
                        return;
                    }
                    else
                    {
                        // Non-fitting programmers are cleaned up on the thread pool without
                        // awaiting, so the UI proceeds.
                        Task.Run(() => CommunicationsController.CleanupAllNonFittingProgrammers());

                        // Simulation sessions get a select-products controller and all others a
                        // live controller; the setter refreshes the title.
                        SessionController = session.IsSimulation ? (SessionControllerBase)new SelectProductsSessionController(this, session)
                            : new LiveFittingSessionController(this, session);
                        NavigateToFitting(FittingViewType.Default);
                    }
                }
                // The load-settings prompt appears only when requested and the session type is or
                // was connected; Yes opens the apply-settings dialog.
                if (displayLoadSettingsPrompt && SessionController.FittingSessionType.IsOrWasConnected())
                {
                    if (GeneralDialogService.PromptToLoadRetrievedSettings(session.CreateDateUtc.ToLocalTime()) == global::Shared.Framework.MVVM.DialogResult.Yes)
                    {
                        GeneralDialogService.ShowApplySettingsDialog();
                    }
                }
            }
            catch (CancelException)
            {
                //This operation can be cancelled.  Just make sure we navigate to welcome view if the window wasn't
                //already open.
                if (ActiveView is NullView)
                {
                    // Forced exit only when the screen is already blank, so a cancelled exit with
                    // a visible view keeps that view.
                    ForceExitSessionWithoutPrompts();
                }
                return;
            }
            catch (InstrumentSerializationException ex)
            {
                // Serialization failures get the same error dialog and forced exit as other errors
                // but a distinct log message.
                GeneralDialogService.ShowInvalidSessionError();
                BasicLogManager.GetLogger(GetType()).Info("Unable to perform initial navigation - invalid session", ex);
                ForceExitSessionWithoutPrompts();
            }
            catch (Exception ex)
            {
                GeneralDialogService.ShowInvalidSessionError();
                BasicLogManager.GetLogger(GetType()).Info("Unable to perform initial navigation", ex);
                ForceExitSessionWithoutPrompts();
            }
        }

        public bool PairingAddressWasSetDuringSessionConnect { get; set; }

        /// <summary>
        /// Returns false while navigating, while a modal dialog is open or in test mode. Without a
        /// fitting controller, or outside fitting, it returns true; inside fitting it also needs no
        /// initialization or auto-fit run in progress and a current view.
        /// </summary>
        public virtual bool CanAutoLaunchRemoteProgrammingSession()
        {
            if (IsNavigating || IsModalDialogOpen || IsInTestMode)
            {
                return false;
            }

            var controller = SessionController?.FittingController;

            if (controller == null)
            {
                return true;
            }

            if (!controller.IsInFitting)
            {
                // If we're not in fitting, then we should be in session selection.  It shouldn't be
                // necessary to check every view.
                return true;
            }
            if (controller.Model.FittingDataManager.FBCInitializationManager.TalnoMexInProgress)
            {
                return false;
            }
            // Checks both sides; a run on either side blocks the launch.
            if (controller.Model.FittingDataManager.AutoFitManager.AutoFitResultCache.IsEitherSideRunningAutoFit())
            {
                return false;
            }

            if (!controller.HasCurrentView)
            {
                return false;
            }

            return true;
        }

        //**************************************************************************
        //** Handle Main Window Title
        //**************************************************************************
        public void UpdateMainWindowTitle()
        {
            // A missing setting is treated as false by GetValueOrDefault, so the title is left
            // alone.
            if (!AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault())
            {
                return;
            }

            // The title change is posted through BeginInvoke rather than set directly.
            BeginInvoke.BeginInvoke(() =>
            {
                System.Windows.Application.Current.MainWindow.Title = GetMainWindowTitle();
            });

        }

        /// <summary>
        /// The title gets an asterisk in a fitting session when the session is dirty, or when a
        /// fitting view is shown and the session has no items. Example: a null office system
        /// session makes Items.Any() null, and null != true holds, so the asterisk is shown.
        /// </summary>
        public static string GetMainWindowTitle()
        {
            /// If Technical Toolbox is on, then append indication of the status (Dirty/In-session)
            if (AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault())
            {
                if (Instance?.IsInFittingSession ?? false)
                {
                    if (Instance.SessionController.OfficeSystemFittingSession?.IsDirty ?? false)
                    {
                        return "Pro Fit*";
                    }
                    else if (Instance.ActiveView is IFittingView)
                    {
                        if (Instance.SessionController.OfficeSystemFittingSession?.Items.Any() != true)
                        {
                            return "Pro Fit*";
                        }
                    }
                }
            }

            return "Pro Fit";
        }
        #endregion

        #region Views / Dialogs / Overlays
        /// <summary>
        /// An open dialog takes precedence over the base active view, so ActiveController reports
        /// the dialog's controller while it is shown.
        /// </summary>
        public IView TopMostView => _activeDialogView ?? base.ActiveView;
        public override Controller ActiveController => TopMostView.GetController();

        /// <summary>
        /// Performs navigation for ProFit app.  See base class for details.
        /// </summary>
        protected override bool OnViewChanging(IView oldView, IView newView)
        {
            // Make sure the valid dates warning is cleared when the view
            // changes.
            if (!newView.IsViewType(FittingViewType.DataLog))
                ValidDatesWarningShown = false;

            // A dialog view is shown modally here and false is returned so the base navigation
            // does not replace the underlying view; other views return true and proceed normally.
            var dialogView = newView as IDialogView;
            if (dialogView != null)
            {
                // Captured before the dialog opens so tracking records when the visit began.
                var viewTime = DateTime.Now;
                var previousDialogView = _activeDialogView;
                try
                {
                    _activeDialogView = dialogView;
                    _activeDialogView.ShowDialog();
                    // Runs after ShowDialog returns, refreshing the graph for the view that was
                    // active underneath.
                    _sessionController?.FittingController?.UpdateGraphDisplay(oldView as IFittingView);
                }
                finally
                {
                    try
                    {
                        //Switching to another ADO dialog will auto dispose the previous ADO dialog
                        //Then Dispose this dialog for sure...
                        if (_activeDialogView != null && !_activeDialogView.IsDisposed)
                        {
                            // Disposal is skipped when the dialog was already disposed by
                            // switching to another dialog.
                            _activeDialogView.Dispose();
                        }
                    }
                    finally
                    {
                        // Restores the outer dialog, or null, so TopMostView is correct again
                        // after a nested dialog closes.
                        _activeDialogView = previousDialogView;
                        if(_FittingWasTerminatedWhileShowingDialog)
                        {
                            _FittingWasTerminatedWhileShowingDialog = false;
                            // The deferred terminate navigation is posted rather than run inline,
                            // so it happens after this dialog's call stack unwinds.
                            Instance.BeginInvoke.BeginInvoke(()=>
                            {
                                PerformTerminateFittingNavigation(_NavigateAction);
                            });
                        }
                        // Sits in the inner finally so the visit is tracked even if disposing the
                        // dialog throws.
                        TrackData.DialogVisited(newView.GetViewDescription(), viewTime);
                    }
                }

                return false;
            }

            return true;
        }

        // navigateAction may be null/nullable
        private void PerformTerminateFittingNavigation(Action navigateAction)
        {
            // With a dialog open, the action is stored and the dialog force-closed; OnViewChanging
            // runs it later through BeginInvoke. Otherwise it runs at once.
            if(_activeDialogView != null)
            {
                _FittingWasTerminatedWhileShowingDialog = true;
                _activeDialogView.ForceClose();
                _NavigateAction = navigateAction;
                return;
            }
            navigateAction();
        }
        #endregion

        public override void Dispose()
        {
            // Disposes child controllers first, then communications, settings and the office
            // system root, and finally the base controller.
            BasicLogManager.GetLogger(GetType()).Info("Disposing AppController");
            DisposeWelcome();
            DisposeSession();
            DisposeCounselingTools();
            CommunicationsController.Dispose();
            ((IDisposable)AppSettingsManager).Dispose();
            OfficeSystemRoot.Instance.Dispose();
            WeakDelegate.SetAutoCollect(false);
            base.Dispose();
        }

        public void BeginNewLiveFitting(BinauralFittingCondition fittingCondition)
        {
            // Replacing the controller through the setter triggers the benchmark check and title
            // refresh.
            SessionController = new LiveFittingSessionController(this, fittingCondition);

            if (fittingCondition.InitialSessionSaveModel != null)
            {
                //wait for fitting to load before we attempt the save
                BeginInvoke.InvokeNow(() =>
                    {
                        SessionController.AttemptSave(SessionSaveReason.ExplicitSave, fittingCondition.InitialSessionSaveModel);
                    });
            }
        }

        public void ForceExitSessionWithoutPrompts(Action navigateAction = null)
        {
            // Prompts are off, so the paused-stimulus check and the implicit save are skipped and
            // a remote session end is requested without confirmation.
            using (InitializeSessionExitContext(
                isShuttingDown: false,
                allowPrompts: false))           //forcing exit don't allow prompts or cancellation
            {
                ExitSession();
            }

            // Defaults to the welcome screen; its own exit attempt finds no session left after the
            // exit above.
            navigateAction = navigateAction ?? (() => { NavigateToWelcome(); });
            PerformTerminateFittingNavigation(navigateAction);
        }

        public FittingController CreateFittingController(SessionControllerBase parent)
        {
            // Depends on InitializeCommunications having created CommunicationsController.
            return CreateFittingController(parent, this.CommunicationsController.CommServices);
        }

        protected virtual void OnDialogCancel(EventArgs e)
        {
            DialogCancel?.Invoke(this, e);
        }
        #endregion

        #region Properties

        public bool IsNullView { [DebuggerStepThrough] get => ActiveView is NullView; }

        public bool AreWeInACloudConnectedFitting()
        {
            // IsInFittingSession is checked before reading SessionController so the getter does
            // not create a controller here.
            return ActiveController != null
                   && !(ActiveController is WelcomeController)
                   && IsInFittingSession
                   && SessionController.FittingController.Model.IsCloudConnectedFitting;
        }

        public bool IsRemoteFittingActive()
        {
            return IsFittingActive(FittingInstrumentSource.RemoteProgrammer);
        }

        private bool IsFittingActive(FittingInstrumentSource fittingInstrumentSource)
        {
            // Any null in the chain yields false; Either is true when either instrument came from
            // the given source.
            return IsInFittingSession && (SessionController.FittingController?.Model?.FittingInstruments?.Either((x, _) => x.Source == fittingInstrumentSource) ?? false);
        }

        public bool IsInAcousticOptions => TopMostView is IFittingView fittingView && fittingView.ViewType.IsAcousticOptionsView();

        public bool IsInUpdate => TopMostView.IsViewType(FittingViewType.UpdateFirmware) || TopMostView.IsViewType(FittingViewType.UpdateTier);

        public bool IsInSetToShipSettings => TopMostView.IsViewType(FittingViewType.SetToShipSettings);

        public bool IsInSwapFit => TopMostView.IsViewType(FittingViewType.SwapFit);

        public bool IsInAutoRealEar => TopMostView.IsViewType(FittingViewType.AutoRealEarMeasurement);

        public bool IsInTestMode => TopMostView.IsViewType(FittingViewType.TestMode);

        public bool IsNavigating => SessionController?.IsNavigating ?? false;

        public bool SuppressRecoveryDialog
        {
            get
            {
                // Recovery dialogs are suppressed during firmware or tier updates, set-to-ship,
                // swap fit and auto real-ear, or while the receiver-change flag is set.
                return IsInUpdate || IsInSetToShipSettings || IsInSwapFit || IsInAutoRealEar || SuppressRecoveryDialogDueToReceiverChange;
            }
        }

        public bool SuppressRecoveryDialogDueToReceiverChange { get; set; }

        /// <summary>
        /// Returns a side only for an initialized model whose CROS transmitter side is Left or
        /// Right; any other FittingSide value, no model or no fitting controller gives null.
        /// </summary>
        public Side? GetCrosTransmitterSideIfInFitting()
        {
            if (_sessionController?.FittingController != null)
            {
                FittingModel model = _sessionController.FittingController.Model;
                if (model != null && model.Initialized)
                {
                    FittingSide crosMode = model.CrosTransmitterSide;
                    if (crosMode == FittingSide.Left || crosMode == FittingSide.Right)
                    {
                        return crosMode.ToSide();
                    }
                }
            }

            return null;
        }

        public ProFit.RemoteProgramming.Interfaces.ICloudPresetsManager CloudPresetsManager
        {
            get
            {
                // The first read creates the manager and subscribes both preset handlers, so a
                // preset load or unload pushes updates to the cloud.
                if (_cloudPresetsManager == null)
                {
                    _cloudPresetsManager = new ProFit.RemoteProgramming.CloudPresetsManager();
                    _cloudPresetsManager.CustomPresetLoadedIntoCurrentInstrument += CloudPresetsManagerOnCustomPresetLoadedIntoCurrentInstrument;
                    _cloudPresetsManager.CustomPresetUnloadedFromCurrentInstrument += CloudPresetsManagerOnCustomPresetUnloadedFromCurrentInstrument;
                }

                return _cloudPresetsManager;
            }
        }

        public IAppSettingsManager AppSettingsManager { get; }

        protected delegate bool NavigationCallback();

        #endregion
    }
}
