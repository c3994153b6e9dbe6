/*
 * Runs the main application controller. It builds the UI, can host a loopback gRPC automation
 * endpoint, starts usage data tracking with delayed background statistics, and settles the
 * first-run target audience and locale. It also creates the cloud services, the remote session
 * manager and the audio device notifier on first use, and wires their events. Most lazily created
 * members attach event handlers when they are built, and Dispose detaches them, so a new lazily
 * created service with handlers needs a matching step there. Event suppression keeps a locked list
 * of contexts and rebuilds the union of their flags on every acquire and release. It then adds or
 * removes the cloud user-changed handler according to how the flags changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using ProFit.DataTracking;
using ProFit.DataTracking.DataTrackingObjects;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.HearingAid;
using NAudio.CoreAudioApi;
using ProFit.Application.CounselingTools;
using ProFit.Application.FittingLogicCore;
using ProFit.Application.FittingViews;
using ProFit.Application.GlobalViews;
using ProFit.Application.GlobalViews.Cloud.DatabaseEnvironmentSelection;
using ProFit.Application.GlobalViews.Dialogs;
using ProFit.Application.GlobalViews.RenewalCode;
using ProFit.Application.GlobalViews.TopLevelView;
using ProFit.Application.Main.Automation;
using ProFit.Application.Main.Cloud;
using ProFit.Application.Main.Directors;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Application.MVC;
using ProFit.Application.MVC.Controllers;
using ProFit.Controls.CustomMessageCore;
using ProFit.Framework.Components;
using ProFit.Framework.Components.LicenseRenewal;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming;
using ProFit.RemoteProgramming.Args;
using ProFit.RemoteProgramming.Data;
using ProFit.RemoteProgramming.Data.Enums;
using ProFit.RemoteProgramming.Data.Firebase;
using ProFit.RemoteProgramming.Data.Interfaces;
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Utils;
using ProFit.Resources.GlobalResources;
using Zenrovio.Shared.Controls.WPF;
using ProFitController = ProFit.Application.Main.ProFitController;
using IBeginInvoke = ProFit.Framework.Components.IBeginInvoke;

#pragma warning disable S101 // Types should be named in PascalCase

namespace ProFit.Application.Main
{
    /// <summary>
    /// Overrides the base controller's hooks for view changes, exit checks, remote session launch
    /// checks and controller creation, and holds the cloud and audio objects. The cloud and audio
    /// objects are built on first access, and the exit path releases them.
    /// </summary>
    public class ProFitController : AppController
    {
        #region Private Members

        /// <summary>
        /// Assigned by the constructor, so the most recently constructed controller is the one
        /// returned by Instance.
        /// </summary>
        private static ProFitController _Instance;

        private readonly ProFitView _InspireView;
        private readonly IExceptionHandler _exceptionHandler;
        /// <summary>
        /// Set once in CreateUI from the office system type and possibly relabelled in Dispose just
        /// before it is tracked. It stays null when the office system matches none of the three
        /// branches, and then Dispose sends no connection record.
        /// </summary>
        private string _dataTrackingOfficeConnection;
        private ICloudDatabaseEnvironmentManager _cloudDatabaseEnvironmentManager;
        private CloudServiceManager _cloudServiceManager;
        private ICloudModelManager _cloudModelManager;
        private ICloudRemoteSessionManager _cloudRemoteSessionManager;
        private ICloudFeatureAvailabilityProvider _cloudFeatureAvailabilityProvider;
        private AudioDeviceChangeNotifier _audioDeviceChangeNotifier;
        /// <summary>
        /// Assigned only when the automation setting is enabled; otherwise it stays null for the
        /// controller's lifetime.
        /// </summary>
        private readonly WebApplication _gRpcServer;
        /// <summary>
        /// Guard that makes InitializeDataTracking do its setup at most once, whether or not
        /// tracking was actually turned on.
        /// </summary>
        private bool _dataTrackingStarted;
        /// <summary>
        /// Held only while a remote session is initiating; disposing it lifts the UI block taken in
        /// CloudRemoteSessionManager_PropertyChanged.
        /// </summary>
        private IDisposable _remoteSessionInitiationUIBlockingContext;
        /// <summary>
        /// Bitwise union of the flags of all active suppression contexts, read and written only
        /// under _lockSuppressEventContexts.
        /// </summary>
        private SuppressibleEvent _suppressibleEvents;

        #endregion
        #region Public Properties

        public static ProFitController Instance
        {
            get
            {
                return _Instance;
            }
        }

        public ProFitView View
        {
            get
            {
                return _InspireView;
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Publishes this instance as the static singleton and creates the view before anything
        /// else runs. When the automation setting is on, it also builds and starts an embedded web
        /// host. The host serves the automation gRPC service, which receives this controller so it
        /// can drive the application.
        /// </summary>
        public ProFitController(IBeginInvoke beginInvoke, ApplicationSettingsBase applicationSettingsBase, StringDictionary commandLineArguments, IGeneralDialogService generalDialogService)        // ProFit-39702
            : base(beginInvoke, new ProFitViewFactory(), applicationSettingsBase, commandLineArguments, generalDialogService)       // ProFit-39702
        {
            _Instance = this;
            _InspireView = new ProFitView();
            _exceptionHandler = generalDialogService.ExceptionDialogHandler;            // ProFit-39702
            // The result is compared with true, so a setting that comes back null counts as
            // disabled and no server is created.
            var enableAutomationService = AppConfigSettings.GetAppSettingBool("EnableAutomationService");
            if (enableAutomationService == true)
            {
                // Builds the web host with default options; its only listener is configured
                // explicitly just below, bound to the loopback address.
                WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions());
                // Kestrel listens on loopback port 50505 with HTTP/2 only, because gRPC requires
                // HTTP/2; plain HTTP/1.1 requests on that port are refused at the protocol level.
                builder.WebHost.ConfigureKestrel(options =>
                    // Listen on a fixed port on the loopback interface only
                    options.Listen(IPAddress.Loopback, 50505, listenOptions =>
                    {
                        // Require HTTP/2 for gRPC
                        listenOptions.Protocols = HttpProtocols.Http2;
                    }));
                // Configure the application to use gRPC
                builder.Services.AddGrpc();
                // Register the gRPC service
                builder.Services.AddSingleton(new ProFitAutomationService(this));
                // Build must follow all service registrations, including the singleton automation
                // service that MapGrpcService later resolves from the container.
                WebApplication app = builder.Build();
                app.UseRouting();
                // MapWhen sends requests whose local port is 50505 into a separate branch with its
                // own routing and the gRPC endpoint. Requests that fail the predicate continue in
                // the main pipeline, where only the plain-text GET route on the root path is
                // mapped.
                app.MapWhen(
                    context => context.Connection.LocalPort == 50505, // We are only conditionally mapping the route to the gRPC service
                    newApp =>
                    {
                        // Create a new branch with gRPC routing for requests on port 50505
                        newApp.UseRouting();

                        newApp.UseEndpoints(endpoints =>
                        {
                            // The service instance is the singleton registered above, so every
                            // gRPC call is handled by the same object bound to this controller.
                            endpoints.MapGrpcService<ProFitAutomationService>();
                        });
                    }
                );
                // Map a default route
                app.MapGet("/", () => "Communication with gRPC endpoints must be made through a gRPC client. To learn how to create a client, visit: https://go.microsoft.com/fwlink/?linkid=2086909");
                // Keeping the app in a field retains a reference to the running host after the
                // constructor returns.
                _gRpcServer = app;

                // RunAsync is started and its task discarded, so the constructor returns at once
                // while the host keeps serving in the background; exceptions from that task are
                // not observed here.
                var _ = _gRpcServer.RunAsync();
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Sets up the main window and its supporting services. The updater settings are saved
        /// before the updater configuration is reloaded, so the reload reads the saved values. The
        /// Loaded handler is attached before the view creates its UI, so the rendering check runs
        /// on the first load. Exception handling starts once the view exists.
        /// </summary>
        public void CreateUI(TopLevelView topLevelView, ITopLevelWindow topLevelWindow)
        {
            // SaveInitialValuesIfNeeded runs first so the Reload on the next line picks up any
            // values it has just written.
            UpdaterSettingsFiles.UpdaterSettings.SaveInitialValuesIfNeeded();
            ProFit.Framework.Configuration.UpdaterConfiguration.Reload();

            topLevelView.Loaded += TopLevelView_Loaded;
            _InspireView.CreateUI(topLevelView, topLevelWindow);
            UnhandledExceptionManager.Instance.Startup(_exceptionHandler, this.BeginInvoke);

            // Reading the property creates the notifier on first access. Its handler stays
            // attached until Dispose detaches it.
            this.AudioDeviceChangeNotifier.DefaultDeviceChanged += AudioDeviceChangeNotifier_DefaultDeviceChanged;

            // Chooses the tracking label for how the application was launched. Standalone launches
            // get the same label under both Noah4 and NoahES, and Dispose may later rewrite that
            // label if a connection was made.
            if (OfficeSystemRoot.Instance.OfficeSystemName == OfficeSystemName.Noah4)
            {
                _dataTrackingOfficeConnection = OfficeSystemRoot.Instance.IsLaunchedAsStandalone 
                    ? "Inspire launched - Standalone only" 
                    : "Inspire Launched - Noah4";
            }
            else if (OfficeSystemRoot.Instance.OfficeSystemName == OfficeSystemName.NoahES)
            {
                _dataTrackingOfficeConnection = OfficeSystemRoot.Instance.IsLaunchedAsStandalone
                    ? "Inspire launched - Standalone only"
                    : "Inspire Launched - NoahES";
            }
            else if (OfficeSystemRoot.Instance.OfficeSystemName == OfficeSystemName.PatientBase)
            {
                _dataTrackingOfficeConnection = "Inspire Launched - PatientBase";
            }

            // Undo and redo keyboard shortcuts from the top-level view are routed to
            // TopLevelView_ShortcutInvoked.
            topLevelView.ShortcutInvoked += TopLevelView_ShortcutInvoked;
        }

        /// <summary>
        /// Sets up usage tracking once per controller. Tracking is on only when the configuration
        /// does not disallow it and the user preference both exists and is true. For example, with
        /// no DisallowDataTracking setting and a stored preference of true it is on; with the
        /// preference missing it is off. StartTracking is called in both cases, with the flag.
        /// </summary>
        public void InitializeDataTracking(bool hasTouchInput)
        {
            if (_dataTrackingStarted)
            {
                return;
            }

            // The comparison with true means a missing DisallowDataTracking value allows tracking,
            // and only an explicit true forbids it.
            bool trackingUsage = !(AppConfigSettings.GetAppSettingBool("DisallowDataTracking") == true);
            TrackUsageDataUserPreferencesFacade trackUsageDataUserPrefs = new();
            if (trackingUsage)
            {
                // Even when configuration allows tracking, the user must have a stored preference;
                // an unavailable preference turns tracking off.
                trackingUsage = trackUsageDataUserPrefs.IsTrackUsageDataUserPrefAvailable && trackUsageDataUserPrefs.TrackUsageData;
            }

            _log.Info("Tracking Usage Data = " + trackingUsage.ToString(), null);

            // All static tracking settings are assigned before StartTracking, which receives only
            // the on/off flag and a logging callback.
            DataTrackingFileOperations.LocalApplicationDataDirectory = AppPathManager.CommonApplicationDataDirectory;
            DataTracking.TrackData.WriteToConsole = AppConfigSettings.GetAppSettingBool("ShowDataTrackingConsole") == true;
            DataTracking.TrackData.DecryptOutput = AppConfigSettings.GetAppSettingBool("DataTrackingLogUnencrypted") == true;
            DataTracking.TrackData.OutputInstrument = AppConfigSettings.GetAppSettingBool("OutputInstrumentBlob") == true;

            DataTracking.TrackData.ApplicationName = "Pro Fit";
            DataTracking.TrackData.ApplicationVersion = VersionNumberProvider.Instance.ProFitDisplayVersion;
            DataTracking.TrackData.UpdaterGUID = DataTracking.Configuration.ClientId2; // ProFit-38243

            _log.Info("UpdaterGUID:  " + DataTracking.Configuration.ClientId2, null);

            // The locale is looked up for the currently selected target audience, so both values
            // come from the same preference state.
            DataTracking.TrackData.Locale = ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.TargetAudienceLocalePrefs.GetSelectedLocale(ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.TargetAudienceLocalePrefs.SelectedTargetAudience);
            DataTracking.TrackData.TargetAudience = ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.TargetAudienceLocalePrefs.SelectedTargetAudience;
            // Called even when tracking is off, so the tracker always knows the decision; log
            // messages from it are routed to this class's logger.
            DataTracking.TrackData.StartTracking(trackingUsage, msg => _log.Info(msg, null));

            // The background worker that gathers statistics and later prunes old logs starts only
            // when tracking is on. The touch-input flag is handed to it as the worker argument.
            if (trackingUsage)
            {
                BackgroundWorker initializationWorker = new BackgroundWorker();
                initializationWorker.DoWork += InitializationWorker_DoWork;
                initializationWorker.RunWorkerCompleted += InitializationWorker_RunWorkerCompleted;
                initializationWorker.RunWorkerAsync(hasTouchInput);
            }

            // Set after setup whatever the tracking decision was, so later calls return
            // immediately even if tracking stayed off.
            _dataTrackingStarted = true;
        }

        /// <summary>
        /// Passes the base initialization a callback that decides which remote programming patient,
        /// if any, to open. The callback builds the feature provider from the cloud data service.
        /// It subscribes to enabled-state changes only when remote programming is supported. It
        /// returns the given patient id only while remote programming is enabled, and null
        /// otherwise.
        /// </summary>
        public bool InitializeOfficeSystemAndUserPreferences(IOfficeSystemRoot root, object[] initializationArgs, Guid? remoteProgrammingPatientId)
        {
            return InitializeOfficeSystemAndUserPreferences(root, initializationArgs, () =>
            {
                // Reading CloudServiceManager creates the service manager on first use. That in
                // turn creates the database environment manager, which can show the environment
                // selection dialog if no environment has been chosen yet.
                _cloudFeatureAvailabilityProvider = new CloudFeatureAvailabilityProvider(CloudServiceManager.DataService);

                if (CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
                {
                    // This subscription is removed again in Dispose, under the same
                    // IsCloudRemoteProgrammingSupported check.
                    CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged += OnIsCloudRemoteProgrammingEnabledChanged;
                }

                if (!CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled)
                {
                    return null;
                }
                return remoteProgrammingPatientId;
            });
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Both shortcuts act on undo stack 0. The two separate checks never both match, because a
        /// shortcut value is either Redo or Undo.
        /// </summary>
        private void TopLevelView_ShortcutInvoked(InspireShortcut s)
        {
            if (s == InspireShortcut.Redo)
            {
                UndoRedoManager.Redo(0);
            }
            if (s == InspireShortcut.Undo)
            {
                UndoRedoManager.Undo(0);
            }
        }

        /// <summary>
        /// Logs the WPF rendering tier on first load and turns hardware acceleration off for the
        /// loaded window when the tier is 1 or lower. For example, tier 1 disables it and tier 2
        /// leaves it on.
        /// </summary>
        private void TopLevelView_Loaded(object sender, RoutedEventArgs e)
        {
            IBasicLog log = BasicLogManager.GetLogger(GetType());
            int renderingTier =
                WPFUtilities.GetRenderingTier();
            log.Info($"WPF Rendering Tier = {renderingTier}", null);
            if (renderingTier <= 1)
            {
                log.Info("Disabling HW Acceleration for the Main UI", null);
                // The sender is cast with as, so a sender that is not a Visual is passed on as
                // null.
                WPFUtilities.DisableHardwareAcceleration(sender as System.Windows.Media.Visual);
            }
        }

        /// <summary>
        /// Static logger shared by the static worker and statistics methods, which have no instance
        /// to log through.
        /// </summary>
        private static readonly IBasicLog _log = BasicLogManager.GetLogger(typeof(ProFitController));

        internal static IBasicLog Logger => _log;

        /// <summary>
        /// Disposable handle returned by AcquireEventSuppressionContext. Disposing it asks the
        /// controller to drop this context and recompute suppression. The reference is then
        /// cleared, so a second Dispose does nothing.
        /// </summary>
        private class EventSuppressionContext : IDisposable
        {
            private ProFitController _proFitController;

            public EventSuppressionContext(ProFitController profitController, SuppressibleEvent suppressibleEvent)
            {
                _proFitController = profitController;
                SuppressibleEvent = suppressibleEvent;
            }

            public SuppressibleEvent SuppressibleEvent { get; }

            public void Dispose()
            {
                _proFitController?.ReleaseEventSuppressionContext(this);
                _proFitController = null;
            }
        }

        /// <summary>
        /// Runs on the worker's background thread. It waits 30 seconds, gathers and logs general
        /// statistics with their duration, then waits another 4 minutes before pruning logs. Log
        /// pruning therefore starts about four and a half minutes after the worker starts, plus the
        /// time spent on statistics.
        /// </summary>
        private static void InitializationWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(TimeSpan.FromSeconds(30));
            DateTime start = DateTime.Now;
            _log.Info("General stats started", null);
            TrackGeneralStats((bool)e.Argument);
            _log.Info(string.Format(CultureInfo.InvariantCulture, "General stats finished - duration = {0} milliseconds ", DateTime.Now.Subtract(start).TotalMilliseconds), null);

            // The 4 * 60 seconds is 240 seconds, or four minutes, counted from the end of
            // statistics gathering.
            Thread.Sleep(TimeSpan.FromSeconds(4 * 60));
            DeleteOldLogFiles();
        }

        private static void DeleteOldLogFiles()
        {
            _log.Info("Checking for old data tracking log files", null);

            // The TimeSpan of 60 days, 0 hours, 0 minutes and 0 seconds is passed as the age limit
            // for the data tracking log cleanup.
            DataTrackingFileOperations.CleanUpLogFiles(new TimeSpan(60, 0, 0, 0));

            _log.Info("Done Checking for and deleting old data tracking log files", null);
        }

        /// <summary>
        /// Static because it runs on the worker thread; it reads the office system and controller
        /// singletons and does nothing if either is still null. It fills a statistics record with
        /// version, client id, user preferences, office system details, active programmers and
        /// installed modules, then sends it to the tracker.
        /// </summary>
        private static void TrackGeneralStats(bool hasTouchInput)
        {
            OfficeSystemRoot officeSystem = OfficeSystemRoot.Instance;
            AppController controller = AppController.Instance;
            if (officeSystem == null || controller == null)
            {
                return; // no information to track without these
            }

            _log.Info("Gathering General Stats", null);
            GeneralStatsData generalStatsData = new GeneralStatsData(hasTouchInput);
            VersionNumberProvider versionNumberProvider = VersionNumberProvider.Instance;
            generalStatsData.InspireVersion = versionNumberProvider.ProFitDisplayVersion;
            generalStatsData.UpdaterGUID = DataTracking.Configuration.ClientId2;
            generalStatsData.UserPreferences = ProFit.Framework.Preferences.UserPreferencesLogicCore.UserPreferencesManagerProxy.Manager.GetUserPreferencesContent();                 // ProFit-12615
            generalStatsData.SetActiveOfficeSystem(officeSystem.OfficeSystemName, officeSystem.IsLaunchedAsStandalone);
            generalStatsData.SetActiveOfficeSystemMode(officeSystem.IsInOfflineMode);
            // Null programmers are skipped; the names are joined with ", ". For example, active
            // programmers named A and B give "A, B".
            foreach (var p in controller.CommunicationsController.ProgrammerManager.ActiveProgrammers.Where(ap => !ap.IsNullProgrammer))
            {
                if (generalStatsData.ProgrammerNames.Length > 0)
                {
                    generalStatsData.ProgrammerNames += ", ";
                }

                generalStatsData.ProgrammerNames = generalStatsData.ProgrammerNames + p.ProgrammerInformation.InvariantName;
            }

            string manfacturers = string.Empty;
            // Each installed manufacturer entry is reduced to a file name without extension and
            // joined with ", ". For example, entries ending in Alpha.dll and Beta.dll give "Alpha,
            // Beta".
            foreach (var m in versionNumberProvider.InstalledManufacturers)
            {
                var filename = m;
                try
                {
                    filename = Path.GetFileNameWithoutExtension(filename);
                }
                catch
                {
                }

                if (manfacturers.Length > 0)
                {
                    manfacturers += ", ";
                }

                manfacturers += Path.GetFileNameWithoutExtension(filename);
            }                                                                                                                                                                                                
            
            generalStatsData.ModulesInstalled = manfacturers;      

            // Sends the assembled record to the tracker in one call, after every field has been
            // filled.
            DataTracking.TrackData.TrackGeneralStats(generalStatsData);
            _log.Info("Done Gathering General Stats", null);
        }
        /// <summary>
        /// Called when the initialization worker finishes. It detaches both handlers so the worker
        /// holds no references to them, then disposes the worker.
        /// </summary>
        private static void InitializationWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker workerThread = sender as BackgroundWorker;
            (sender as BackgroundWorker).DoWork -= InitializationWorker_DoWork;
            workerThread.RunWorkerCompleted -= InitializationWorker_RunWorkerCompleted;
            if (workerThread == null)
            {
                return;
            }

            workerThread.Dispose();
        }

        /// <summary>
        /// Warns about a sound card change unless the IgnoreSoundCardErrors setting is "true",
        /// compared without regard to case. The message box is posted through BeginInvoke, so
        /// callers on any thread return at once and the dialog opens later on the UI dispatcher.
        /// </summary>
        public static void ShowSoundCardErrorDialog()
        {
            // GetAppSettingFromAnywhere may return null, which the next check treats the same as
            // any value other than "true".
            string s = AppConfigSettings.GetAppSettingFromAnywhere("IgnoreSoundCardErrors");

            if (s != null && s.ToLowerInvariant() == "true")
            {
                return;
            }

            AppController.Instance.BeginInvoke.BeginInvoke(new Action(() =>
            {
                SimpleCustomWpfMessageBox.Show(
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Generic_Warning),
                    UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_SoundCardChanged),
                    Shared.Framework.MVVM.MessageBoxButtons.OK,
                    CustomMessageBoxIcon.Warning);
            }));
        }

        #endregion // Private Methods

        /// <summary>
        /// Tears down in this order: it records the final office connection label, then shuts down
        /// cloud remote programming. Next it detaches the handlers added by the lazily created
        /// managers and disposes those managers. It then records the application close and shuts
        /// down global services. The last group is wrapped in try/catch, so a failure there is
        /// logged and base.Dispose still runs.
        /// </summary>
        public override void Dispose()
        {
            // The label is relabelled only at exit because whether a connection happened is known
            // only by then. A standalone launch that later connected and a PatientBase launch that
            // never connected each get their own label.
            if (!string.IsNullOrEmpty(_dataTrackingOfficeConnection))
            {
                if (_dataTrackingOfficeConnection == "Inspire launched - Standalone only")
                {
                    if (OfficeSystemRoot.Instance.ConnectionOccured)
                    {
                        _dataTrackingOfficeConnection = "Inspire launched - Standalone then connected to Noah4";
                    }
                }
                else if (OfficeSystemRoot.Instance.OfficeSystemName == OfficeSystemName.PatientBase && !OfficeSystemRoot.Instance.ConnectionOccured)
                {
                    _dataTrackingOfficeConnection = "Inspire Launched - PatientBase, disconnected";
                }

                DataTracking.TrackData.TrackInspireOfficeConnection(_dataTrackingOfficeConnection);
            }

            // The null-conditional access means this whole block is skipped when the feature
            // provider was never created, that is, when the initialization callback never ran.
            if (CloudFeatureAvailabilityProvider?.IsCloudRemoteProgrammingSupported == true)
            {
                CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged -= OnIsCloudRemoteProgrammingEnabledChanged;
                // The data service is disposed before the sign-out below is attempted.
                _cloudServiceManager.DataService.Dispose();

                // Only when remote programming is still enabled does the disabled path run. It
                // signs the user out unless they are signed out already or automatic login is on.
                if (CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled)
                {
                    OnCloudRemoteProgrammingDisabled();
                }
            }

            if (_cloudDatabaseEnvironmentManager != null)
            {
                _cloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironmentChanged -= OnSelectedCloudDatabaseEnvironmentChanged;
            }

            if (_cloudServiceManager != null)
            {
                _cloudServiceManager.AuthenticationService.CurrentUserChanged -= CloudAuthenticationService_CurrentUserChanged;
            }

            if (_audioDeviceChangeNotifier != null)
            {
                _audioDeviceChangeNotifier.DefaultDeviceChanged -= AudioDeviceChangeNotifier_DefaultDeviceChanged;
                _audioDeviceChangeNotifier.Dispose();
            }

            // The remote session manager is disposed before the service manager whose remote
            // session service it was built from.
            _cloudRemoteSessionManager?.Dispose();

            _cloudServiceManager?.Dispose();

            // The close record is sent after the cloud teardown and before the global services are
            // shut down.
            DataTracking.TrackData.TrackApplicationClosed();

            // Each shutdown step is logged before it runs, so the log shows which step was in
            // progress if one throws.
            try
            {
                BasicLogManager.GetLogger(GetType()).Info("Unbinding UnhandledExceptionManager", null);
                UnhandledExceptionManager.Instance.Shutdown();

                BasicLogManager.GetLogger(GetType()).Info("Shutting down media player", null);
                MediaPlayerManager.Instance.ForceShutdownMediaPlayerDialog();

                BasicLogManager.GetLogger(GetType()).Info("Shutting down volume controller", null);
                BasicLogManager.GetLogger(GetType()).Info("Deleting undo files", null);
                GlobalFittingData.Instance.UndoMgr.Dispose();
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Info("Error disposing Inspire", ex);
            }

            // Reached on both the normal and the error path, because the catch above swallows and
            // logs the exception.
            base.Dispose();
        }

        /// <summary>
        /// Fills in the missing target audience from the first source that has one. The office
        /// system's first-run values are used when both the target audience and the locale are
        /// present; region and country are copied with them even if empty. Next comes a preselected
        /// configuration file, and last a modal setup dialog.
        /// </summary>
        public override void OnTargetAudiencePreferenceMissing(UserPreferencesManager.MissingTargetAudienceEventArgs e)
        {
            if (!string.IsNullOrEmpty(OfficeSystemRoot.Instance.FirstRunTargetAudience) &&
                 !string.IsNullOrEmpty(OfficeSystemRoot.Instance.FirstRunLocale))
            {
                e.Region = OfficeSystemRoot.Instance.FirstRunRegion;
                e.Country = OfficeSystemRoot.Instance.FirstRunCountry;
                e.TargetAudience = OfficeSystemRoot.Instance.FirstRunTargetAudience;
                e.Locale = OfficeSystemRoot.Instance.FirstRunLocale;
                return;
            }

            // A true result means the file supplied all four values, so the setup dialog is
            // skipped.
            if (ConfigurationIsPreSelected(e))
            {
                return;
            }

            // The dialog has no system menu and needs a forced close, so it can only be closed
            // through the view model, which is given ForceClose.
            TopMostDialog dialog = new TopMostDialog {Title = "Pro Fit Setup", ShowSystemMenu = false, RequiresForceClose = true, Icon = ProFit.Resources.GlobalResources.IconLoader.IconImageSource, ShowInTaskbar = true};
            TargetAudienceAndLocaleViewModel targetAudienceAndLocaleViewModel = new TargetAudienceAndLocaleViewModel(dialog.ForceClose);
            TargetAudienceAndLocaleView targetAudienceAndLocaleView = new TargetAudienceAndLocaleView {DataContext = targetAudienceAndLocaleViewModel};
            dialog.Content = targetAudienceAndLocaleView;
            // ShowDialog blocks until the view model force-closes the dialog, so the selections
            // read below are final.
            dialog.ShowDialog();

            // The target audience and locale are taken from the Name of the selected objects,
            // while region and country are used directly.
            e.Region = targetAudienceAndLocaleViewModel.SelectedRegion;
            e.Country = targetAudienceAndLocaleViewModel.SelectedCountry;
            e.TargetAudience = targetAudienceAndLocaleViewModel.SelectedTargetAudience.Name;
            e.Locale = targetAudienceAndLocaleViewModel.SelectedLocale.Name;
        }

        /// <summary>
        /// Looks for PreSelectedConfigurations.xml beside the executing assembly and returns false
        /// when it is absent. It takes the first Manufacturer element at any depth whose Name
        /// attribute equals the manufacturer preference, and copies its four attributes into the
        /// event arguments. For example, an element with Name equal to the current manufacturer
        /// plus Region, Country, TargetAudience and Locale attributes fills all four values.
        /// </summary>
        private bool ConfigurationIsPreSelected(UserPreferencesManager.MissingTargetAudienceEventArgs e)                                    // 54683
        {                                                                                                                                   // 54683
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "PreSelectedConfigurations.xml"); // 54683
            if (!File.Exists(fileName))
            {                                                                                                                    // 54683
                return false;                                                                                                               // 54683
            }

            UserPreferenceServices prefs = new UserPreferenceServices();                                                                    // 54683
            var manufacturer = prefs.Manufacturer;                                                                                          // 54683

            try
            {                                                                                                                               // 54683
                // An element lacking a Name attribute makes the lookup throw, which the catch
                // below turns into a warning and a false result.
                XElement element =                                                                                                          // 54683
                    XDocument.Load(fileName).Descendants("Manufacturer").FirstOrDefault(m =>                                                // 54683
                        m.Attribute("Name").Value == manufacturer);                                                                         // 54683
                if (element != null)                                                                                                        // 54683
                {
                    // A matching element missing any of these four attributes also throws, so a
                    // partly filled element never returns true.
                    e.Region = element.Attribute("Region").Value;                                                                           // 54683
                    e.Country = element.Attribute("Country").Value;                                                                         // 54683
                    e.TargetAudience = element.Attribute("TargetAudience").Value;                                                           // 54683
                    e.Locale = element.Attribute("Locale").Value;                                                                           // 54683
                    return true;                                                                                                            // 54683
                }                                                                                                                           // 54683
            }                                                                                                                               // 54683
            catch (Exception ex)                                                                                                            // 54683
            {                                                                                                                               // 54683
                // On a parse error the message is shown and the method falls through to return
                // false, so the caller goes on to the setup dialog.
                SimpleCustomWpfMessageBox.Show("Error parsing PreSelectedConfigurations.xml file: " + ex.Message,
                    "Configuration Error", Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Warning);                        // 54683
            }                                                                                                                               // 54683

            return false;                                                                                                                   // 54683
        }

        /// <summary>
        /// Handles a view switch in this order: the visit is tracked, a busy cursor is set, the old
        /// view's director is hidden, and the view applies the transition. The base handling then
        /// runs, and finally the new view's director is shown. Errors are logged rather than
        /// rethrown, and the busy cursor is restored in finally whatever happens.
        /// </summary>
        protected override void OnViewChanged(IView oldView, IView newView)
        {
            // track it
            DataTracking.TrackData.ScreenVisited(newView.GetViewDescription());

            // Every SetCursor here is matched by a RestoreCursor with the same cursor type in the
            // finally block below.
            View.SetCursor(CursorType.Busy);
            try
            {
                // Only views that also implement IDirector take part in hide and show; other views
                // skip these calls.
                IDirector oldViewDirector = oldView as IDirector;
                if (oldViewDirector != null)
                {
                    BasicLogManager.GetLogger(GetType()).Info("Hiding " + oldView.GetViewDescription(), null);
                    oldViewDirector.Hide(newView);
                }

                // The transition happens after the old director is hidden and before the base
                // handling, so the base sees the new view already in place.
                _InspireView.UpdateWithViewTransition(oldView, newView);

                base.OnViewChanged(oldView, newView);

                IDirector newViewDirector = newView as IDirector;
                if (newViewDirector != null)
                {
                    BasicLogManager.GetLogger(GetType()).Info("Showing " + newView.GetViewDescription(), null);
                    // Show receives the previous view, so the new director can react to where
                    // navigation came from.
                    newViewDirector.Show(oldView);
                }
            }
            catch (Exception ex)
            {
                BasicLogManager.GetLogger(GetType()).Error("Unexpected error switching view from " + oldView.GetViewDescription() + " to " + newView.GetViewDescription(), ex);
            }
            finally
            {
                View.RestoreCursor(CursorType.Busy);
            }
        }

        /// <summary>
        /// Blocks automatic remote session launch while either the audiogram conflict dialog or the
        /// new pediatric group prompt is open; otherwise the base decision applies.
        /// </summary>
        public override bool CanAutoLaunchRemoteProgrammingSession()
        {
            if (GeneralDialogService.IsAudiogramConflictDialogVisible)
            {
                return false;
            }
            
            if (GeneralDialogService.IsPromptToLaunchAutoPathForNewPediatricGroupVisible)
            {
                return false;
            }

            return base.CanAutoLaunchRemoteProgrammingSession();
        }

        public void CheckAndPromptForProgrammerOnFirstRun()
        {
            var comController = AppController.Instance.CommunicationsController;
            // The current view of the communications controller is cast directly to
            // CommunicationsView to reach its view model.
            var commsView = (CommunicationsView)comController.CurrentView;
            // The programmer selection dialog is offered only on the very first launch and only
            // when user management is enabled.
            if (MachineConfigurationData.Instance.FirstLaunchOfApplication &&
                CommunicationsController.ProgrammerManager.IsUserManagementEnabled)
            {
                commsView.CommunicationsViewModel.ShowProgrammerSelectionDialog();
            }
        }

        /// <summary>
        /// Returns true when the renewal date feature is not supported or no prompt is needed.
        /// Otherwise it shows a blocking renewal dialog and returns whether the launch may
        /// continue, based on the result the user picked.
        /// </summary>
        public bool CheckAndPromptForRenewalCode()
        {
            if (!UIConfigurationManager.SupportsUIConfigurationFeature(UIConfigurationFeature.RenewalDate))
            {
                return true;
            }

            // The license status decides whether to prompt and is also handed to the view model,
            // which builds the dialog's content from it.
            RenewalLicenseStatus licenseStatus = RenewalCodeManager.GetLicenseStatus();
            if (licenseStatus.ShouldPromptForRenewalCode)
            {
                RenewalCodePromptViewModel renewalCodePromptViewModel = new RenewalCodePromptViewModel(licenseStatus);
                RenewalCodePrompt prompt = new RenewalCodePrompt { DataContext = renewalCodePromptViewModel };

                WPFDialog dialog = new WPFDialog { Uid = "Dialog_RenewalCodePrompt", Title = renewalCodePromptViewModel.Title, RequiresForceClose = true, ShowSystemMenu = false, Content = prompt };
                // The view model closes the dialog through this delegate, because the dialog needs
                // a forced close and has no system menu.
                renewalCodePromptViewModel.PerformClose = delegate { dialog.PerformClose(); };
                dialog.ShowDialog();

                // OK and Retry continue the launch; Cancel (the licence or its grace period has ended) and Abort stop it. Any other result also
                // continues.
                if (renewalCodePromptViewModel.DialogResult == Shared.Framework.MVVM.DialogResult.OK || renewalCodePromptViewModel.DialogResult == Shared.Framework.MVVM.DialogResult.Retry)
                {
                    // Continue to the main launch process
                }
                else if (renewalCodePromptViewModel.DialogResult == Shared.Framework.MVVM.DialogResult.Cancel)
                {
                    // Stop the main launch process (caller will handle system exit)
                    return false;
                }
                else if (renewalCodePromptViewModel.DialogResult == Shared.Framework.MVVM.DialogResult.Abort)
                {
                    // Exit the application immediately
                    return false;
                }
            }
            // Also reached when no prompt was needed, and when the dialog returned OK, Retry or
            // any result other than Cancel and Abort.
            return true;
        }

        /// <summary>
        /// do this on the splash screen so it doesn't mess with automation
        /// </summary>
        public void AlertToDiscontinuedManufacturer()
        {
            // The splash screen is closed first, then an informational message with an empty title
            // is shown; it blocks until dismissed.
            Win32.CloseSplashScreen();

            SimpleCustomWpfMessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Dialog_PersonalHearingCaptureRemovedDuringUpgrade), "",
                Shared.Framework.MVVM.MessageBoxButtons.OK, CustomMessageBoxIcon.Information);
        }

        /// <summary>
        /// Returns true, cancelling the exit, when a fitting is in progress with paused tinnitus
        /// stimulus on any preset of a suitable instrument. In that case the user sees a message
        /// listing those presets. It returns false when there is no fitting, no suitable
        /// instrument, or no paused preset. Whichever button is pressed, the result is true once
        /// the message has been shown.
        /// </summary>
        public override bool ShouldCancelExitDueToPausedTinnitusStimulus(string exitMessage)
        {
            // The comparison with true covers a null session controller, a null fitting controller
            // and a false flag alike.
            if (SessionController?.FittingController?.IsInFitting != true)
            {
                return false;
            }

            // Get all fitting instruments that support tinnitus and can communicate with an associated instrument
            var fittingSides = SessionController.FittingController.Model.SupportedFittingInstruments
                .Where(fi => fi.TinnitusManager.TinnitusPlayPauseManager != null && (fi.CanCommunicateWithLiveInstrument || fi.TinnitusManager.TinnitusPlayPauseManager.IsPlayPauseSimulated));
            // An instrument counts only if it has a play/pause manager and either talks to a live
            // instrument or simulates play/pause.
            if (!fittingSides.Any())
            {
                return false;
            }

            // Get a list of all presets with paused stimulus intent from all fitting instruments
            var presets = new List<int>();
            foreach (var fitSide in fittingSides)
            {
                var fittingSidePresets = fitSide.TinnitusManager.TinnitusPlayPauseManager.PresetsWithPausedStimulusIntent;
                if (fittingSidePresets != null)
                {
                    // Union removes duplicate preset numbers and keeps first-seen order. For
                    // example, {1, 3} on one side and {3, 4} on the other give {1, 3, 4}.
                    presets = presets.Union(fittingSidePresets).ToList();
                }
            }

            // Sides with a null preset list add nothing, so the list can still be empty here.
            if (presets.Count == 0)
            {
                return false;
            }

            DataContextServiceProvider dcsp = new DataContextServiceProvider(SessionController.FittingController.Model as FittingModel);
            // Preset names and the custom-preset check use the first suitable instrument's virtual
            // hearing aid for all sides.
            IVirtualHearingAid vha = fittingSides.First().VirtualHearingAid;
            string[] presetNames = PresetUtils.GetDispayableProgramIndices(vha, presets);
            
            // The message is layed out in two parts, presetMessage being the second part.
            string presetMessage = string.Empty;
            
            // Determine the correct part two of the message depending on how many and which preset names need to be in the string
            if (presetNames != null && presetNames.Length == 1 && presetNames[0] != null)
            {
                // A single preset that is custom gets its own fixed text with no name inserted;
                // any other single preset uses the single-preset template with its name.
                presetMessage = PresetUtils.IsCustomPreset(vha, presets.First())
                    ? UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulusDetection_SpecialP)
                    : string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulus_Single), presetNames[0]);
            }
            else
            {
                // There is multiple paused preset names, so they need to be listed in a grammatically correct for the Users region.
                string presetNamesString = string.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator + " ", presetNames[..^1]);
                // All names but the last are joined with the culture's list separator plus a
                // space, and the last is passed separately. For example, P1, P2 and P3 with a
                // comma separator give "P1, P2" and "P3".
                string lastPresetName = presetNames[^1];
                presetMessage = string.Format(CultureInfo.CurrentCulture, UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulus_Multiple), presetNamesString, lastPresetName);
            }

            // This starts the construction of the entire message that is different than the template.
            string firstPart = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulus);

            StringBuilder message = new StringBuilder();
            // A non-blank exit message goes first, as markdown followed by a blank line, so the
            // tinnitus text appears beneath it.
            if (!string.IsNullOrWhiteSpace(exitMessage))
            {
                message.AppendLineMarkdown(exitMessage);
                message.AppendLine();
            }

            // The first part and the preset part are joined with a single space.
            message.Append(firstPart + " " + presetMessage);

            // Display final message popup to the user.
            if (SimpleCustomWpfMessageBox.ShowWithCustomButtons(
                message.ToString(),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulus_Title),
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulus_Link),
                true,
                UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Basic_No),
                false,
                CustomMessageBoxIcon.Information) == UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Tinnitus_PreExitStimulus_Link))
            {
                // Track that the user clicked the link
                DataTracking.TrackData.TrackTinnitusPausedOnSessionExitLinkClicked();

                // Navigate to the tinnitus fitting label.
                dcsp.NavigateToTinnitus.Execute(null);

                // Set the current memory index to the first preset with paused tinnitus stimulus. This will update the selected preset on the tinnitus fitting label.
                if (dcsp.CurrentMemoryIndex != presets.First())
                {
                    // The task is discarded, so this method returns true without waiting for the
                    // memory change. The change is made only when the first paused preset differs
                    // from the current memory.
                    _ = dcsp.SetCurrentMemoryIndexWithMediationAsync(presets.First());
                }
            }

            // Exit is cancelled whichever button was pressed, including No.
            return true;
        }

        #region Session Controller creation
        /// <summary>
        /// Supplies this application's fitting controller to the base session setup.
        /// </summary>
        public override FittingController CreateFittingController(SessionControllerBase parent, ProFit.Framework.Communications.FittingInterfacesAndTypes.ICommunicationsServiceProvider commServices)
        {
            return new ProFitFittingController(parent, commServices);
        }

        /// <summary>
        /// Supplies this application's counseling tools controller to the base setup.
        /// </summary>
        public override CounselingToolsController CreateCounselingToolsController()
        {
            return new ProFitCounselingToolsController();
        }
#endregion

        // ProFit-25416: begin
        public override ICloudFeatureAvailabilityProvider CloudFeatureAvailabilityProvider => _cloudFeatureAvailabilityProvider;

        public override ICloudRemoteSessionManager CloudRemoteSessionManager
        {
            get
            {
                // Created on first access, and only when cloud remote programming is supported;
                // when it is not, the property returns null.
                if (_cloudRemoteSessionManager == null && CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
                {
                    // The manager reuses this controller's communications controller, view and
                    // cloud remote session service, so reading it may also create the cloud
                    // service manager.
                    _cloudRemoteSessionManager = new CloudRemoteSessionManager(CommunicationsController, View, CloudServiceManager.RemoteSessionService, CloudPresetsManager);
                    _cloudRemoteSessionManager.PropertyChanged += CloudRemoteSessionManager_PropertyChanged;
                }

                return _cloudRemoteSessionManager;
            }
        }

        /// <summary>
        /// Reacts only when remote programming becomes disabled; a change to enabled needs no
        /// action here.
        /// </summary>
        private void OnIsCloudRemoteProgrammingEnabledChanged(object sender, EventArgs eventArgs)
        {
            if (!CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled)
            {
                OnCloudRemoteProgrammingDisabled();
            }
        }
        
        /// <summary>
        /// Signs out only a signed-in user who does not use automatic login. AwaitSynchronously
        /// blocks the caller until the sign-out task completes.
        /// </summary>
        private void OnCloudRemoteProgrammingDisabled()
        {
            if (IsCloudUserSignedIn && !AppSettingsManager.IsAutomaticTelehearLoginEnabled)
            {
                CloudServiceManager.AuthenticationService.SignOutAsync().AwaitSynchronously();
            }
        }
        
        private void CloudRemoteSessionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only RemoteSessionStatus changes matter; other property notifications are ignored.
            if (e.PropertyName == nameof(_cloudRemoteSessionManager.RemoteSessionStatus))
            {
                if (_cloudRemoteSessionManager?.RemoteSessionStatus.IsInitiating() == true) 
                {
                    // The ??= assignment acquires the UI block only once even if Initiating is
                    // reported several times. For example, Initiating, Initiating, Connected gives
                    // one acquire and one release.
                    _remoteSessionInitiationUIBlockingContext ??= View.AcquireUIBlockingContext(UIActionCategory.RemoteProgrammingNoCancelUIAction);
                }
                else
                {
                    // Any status that is not initiating, or a manager that has gone, releases the
                    // block and clears the field, so the next initiation acquires a new one.
                    _remoteSessionInitiationUIBlockingContext?.Dispose();
                    _remoteSessionInitiationUIBlockingContext = null;
                }
            }
        }
        // ProFit-25416: end

        public ICloudDatabaseEnvironmentManager CloudDatabaseEnvironmentManager
        {
            get
            {
                // The field is assigned before the selection dialog runs. When
                // SelectCloudDatabaseEnvironment reads this property again, it gets the same
                // instance instead of creating a second one.
                if (_cloudDatabaseEnvironmentManager == null)
                {
                    _cloudDatabaseEnvironmentManager = new CloudDatabaseEnvironmentManager();
                    // When no environment has been chosen yet, the user must pick one before cloud
                    // services can be created.
                    if (_cloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironment == DatabaseEnvironment.None)
                    {
                        SelectCloudDatabaseEnvironment();
                    }

                    // The handler is attached after any first-time selection, so a change made in
                    // that dialog does not reach OnSelectedCloudDatabaseEnvironmentChanged.
                    _cloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironmentChanged += OnSelectedCloudDatabaseEnvironmentChanged;
                }
                return _cloudDatabaseEnvironmentManager;
            }
        }
        
        public bool SelectCloudDatabaseEnvironment()
        {
            // Shows a modal environment selection dialog and returns true only when the user
            // confirmed with OK. A dialog closed any other way leaves DialogResult null, which
            // becomes false.
            var viewModel = new CloudDatabaseEnvironmentSelectionViewModel(CloudDatabaseEnvironmentManager);
            WPFDialog dialog = new WPFDialog
                {
                    Title = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Cloud_DatabaseEnvironment_Selection_Title),
                    Content = new CloudDatabaseEnvironmentSelectionView()
                        {
                            DataContext = viewModel
                        },
                    ShowSystemMenu = false,
                    ShowInTaskbar = true
                };
            // The OK command sets the result to true and force-closes the dialog, because the
            // dialog has no system menu to close it.
            EventHandler onOkCommandExecuted = (sender, args) =>
                {
                    dialog.DialogResult = true;
                    dialog.ForceClose();
                };
            try
            {
                viewModel.OkCommandExecuted += onOkCommandExecuted;
                dialog.SetModal(true);
                dialog.ShowDialog();
            }
            finally
            {
                // The handler is detached in finally, so the view model does not keep the dialog
                // alive even if ShowDialog throws.
                viewModel.OkCommandExecuted -= onOkCommandExecuted;
            }

            return dialog.DialogResult.GetValueOrDefault();
        }
        
        // ProFit-25416: begin
        public bool IsCloudUserSignedIn => _cloudServiceManager?.AuthenticationService.CurrentUser != null;
        // ProFit-25416: end

        public override ICloudServiceManager CloudServiceManager
        {
            get
            {
                // Built on first access. The provider comes from the selected environment, which
                // may prompt for a selection, and the model manager is also built on first use.
                if (_cloudServiceManager == null)
                {
                    ICloudServiceProvider cloudServiceProvider = GetCloudServiceProvider();
                    _cloudServiceManager = new CloudServiceManager(cloudServiceProvider, CloudModelManager);
                    // This subscription is the one that ApplyEventSuppression removes and
                    // restores, and that Dispose removes.
                    _cloudServiceManager.AuthenticationService.CurrentUserChanged += CloudAuthenticationService_CurrentUserChanged;
                }
                return _cloudServiceManager;
            }
        }

        private void CloudAuthenticationService_CurrentUserChanged(object sender, CloudUserChangedEventArgs eventArgs)
        {
            // Acts only when the user has gone, that is, the current user is null, and only when
            // the service reports that the user was dropped from the cloud.
            if (CloudServiceManager.AuthenticationService.CurrentUser != null)
            {
                return;
            }

            // A user leaving for any reason other than being dropped, such as a normal sign-out,
            // needs no handling here.
            if (!eventArgs.IsDroppedFromCloud)
            {
                return;
            }

            // ProFit-25416: If user was dropped from cloud here is what we should do:
            if (IsInFittingSession == false)
            {
                // If not in just before launch or in launch already
                if (((CommunicationsView)AppController.Instance.CommunicationsController.CurrentView).CommunicationsViewModel.HasLiveFittingBeenLaunched == false)
                    HandleCloudUserDroppedFromCloud();
                else
                    HandleCloudUserDroppedFromCloudWhileLaunchingFitting();
            }
            else
            {
                HandleCloudUserDroppedFromCloudInFitting();
            }
        }

        private void HandleCloudUserDroppedFromCloud()
        {
            // The sign-in view is given a temporary error, and the remote care panel is set to
            // expanded, so the user sees why they were signed out.
            _cloudModelManager.SignInModel.Error = UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Cloud_Error_AccountSignedOut);
            _cloudModelManager.SignInModel.IsErrorTemporary = true;
            AppSettingsManager.IsCloudRemoteCareViewExpanded = true;

            // Leaving the session is posted to the dispatcher, so it runs after this event handler
            // has returned.
            BeginInvoke.BeginInvoke(() =>
            {
                ForceExitSessionWithoutPrompts();
            });
        }

        private void HandleCloudUserDroppedFromCloudInFitting()
        {
            BeginInvoke.BeginInvoke(() =>
            {
                CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionUserDroppedFromCloudError();
            });
        }

        private void HandleCloudUserDroppedFromCloudWhileLaunchingFitting()
        {
            // Unlike the other two paths, this one runs the error message at once through
            // InvokeNow instead of posting it.
            BeginInvoke.InvokeNow(CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionUserDroppedFromCloudError);
        }

        private void OnSelectedCloudDatabaseEnvironmentChanged(object sender, EventArgs eventArgs)
        {
            // A changed environment gets a new service provider, which is swapped into the
            // existing service manager instead of building a new manager.
            ICloudServiceProvider cloudServiceProvider = GetCloudServiceProvider();
            _cloudServiceManager.SetCloudServiceProvider(cloudServiceProvider);
        }

        private ICloudServiceProvider GetCloudServiceProvider()
        {
            // Reading CloudDatabaseEnvironmentManager may create that manager and prompt for an
            // environment before the factory is built.
            return new CloudServiceProviderFactory(CloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironment).CreateServiceProvider();
        }

        public ICloudModelManager CloudModelManager => _cloudModelManager ??= new CloudModelManager();

        public override IDisposable AcquireFullUIBlockingContext(bool blockClose = true, bool showBlockedCursor = false)
        {
            // When blockClose is true the non-closeable category is used; otherwise the no-cancel
            // category is used. The second argument is always true.
            return View.AcquireUIBlockingContext(blockClose ? UIActionCategory.RemoteProgrammingNonCloseableUIAction : UIActionCategory.RemoteProgrammingNoCancelUIAction, true, showBlockedCursor);
        }

        public AudioDeviceChangeNotifier AudioDeviceChangeNotifier => _audioDeviceChangeNotifier ??= new AudioDeviceChangeNotifier();

        private void AudioDeviceChangeNotifier_DefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
        {
            // Only default-device changes for multimedia playback are handled; capture devices and
            // other roles are ignored.
            if (dataFlow != DataFlow.Render || deviceRole != Role.Multimedia)
            {
                return;
            }

            // The check is posted to the dispatcher. Its 100 ms sleep runs on that thread, after
            // which the sound card is tested and the warning is shown if it is invalid.
            BeginInvoke.BeginInvoke(new Action(() =>
            {
                Thread.Sleep(100);
                if (!MediaPlayerManager.IsSoundCardValid)
                {
                    ShowSoundCardErrorDialog();
                }
            }));
        }

        /// <summary>
        /// Takes the initial best fit for the configured experience level and applies it to the corresponding side.
        /// </summary>
        /// <param name="side">The side to apply the best fit to.</param>
        /// <param name="setEnvironmentsToDefault">Whether to reset the environments to default after applying the best fit.</param>
        /// <param name="binauralGuid">The GUID representing the Binaural channel from which to take the initial best fit.</param>
        public void ApplyInitialBestFit(FittingSide side, bool setEnvironmentsToDefault, Guid? binauralGuid = null)
        {
            // Does nothing when there is no fitting model, for example outside a fitting session.
            FittingModel model = SessionController.FittingController?.Model;
            if (model == null)
            {
                return;
            }
            
            // Does nothing when the model does not include the requested side, such as a request
            // for one side of a stereo fitting while only the other side is configured.
            if (!model.SupportedSide.IsSideIncluded(side))           // ProFit-35702 Crashing during RIC if the RIC device from SpeechMaster selected                       
            {
                // Stereo, but SpeechMaster is configured for unilateral...
                return;
            }

            // Applies the best fit through that side's instrument; the first argument is always
            // false here, and the other two come from the caller.
            model.FittingDataManager.Instruments[side].BestFitter.InitialExperienceLevelBestFit(false, setEnvironmentsToDefault, binauralGuid);
        }

        /// <summary>
        /// Returns a value indicating whether a modal dialog is open.
        /// </summary>
        public override bool IsModalDialogOpen => View?.IsModalDialogOpen ?? false;
        
        /// <summary>
        /// Method for acquiring a context that will suppress the provided event.
        /// </summary>
        /// <param name="suppressibleEvent">The SuppressibleEvent to suppress.</param>
        /// <returns>An IDisposable object that needs to be disposed to complete the event suppression.</returns>
        public override IDisposable AcquireEventSuppressionContext(SuppressibleEvent suppressibleEvent)
        {
            // The same lock guards the context list and the flag union. ApplyEventSuppression
            // takes it again on the same thread, which Monitor-based locks allow.
            lock(_lockSuppressEventContexts)
            {
                // The flags from before the change let ApplyEventSuppression tell newly suppressed
                // events from released ones. For example, going from None to
                // CloudAuthenticationService removes the handler.
                var priorSuppressibleEvents = _suppressibleEvents;
                var newSuppressionContext = new EventSuppressionContext(this, suppressibleEvent);

                // A context is added even when its flag is already suppressed by another context,
                // so each handle must be disposed for the flag to clear.
                _activeSuppressEventContexts.Add(newSuppressionContext);
                _suppressibleEvents |= newSuppressionContext.SuppressibleEvent;

                ApplyEventSuppression(priorSuppressibleEvents);

                return newSuppressionContext;
            }
        }

        private void ReleaseEventSuppressionContext(EventSuppressionContext context)
        {
            lock (_lockSuppressEventContexts)
            {
                // An unknown or already released context changes nothing, so extra Dispose calls
                // are harmless.
                if (!_activeSuppressEventContexts.Remove(context))
                {
                    return;
                }

                // The union is rebuilt from the remaining contexts instead of clearing the
                // released flag, because another context may still suppress the same event. With
                // two contexts for CloudAuthenticationService, releasing one keeps it suppressed;
                // releasing the second restores the handler.
                var priorSuppressibleEvents = _suppressibleEvents;
                _suppressibleEvents = SuppressibleEvent.None;

                foreach (var activeContext in _activeSuppressEventContexts)
                {
                    _suppressibleEvents |= activeContext.SuppressibleEvent;
                }

                ApplyEventSuppression(priorSuppressibleEvents);
            }
        }

        /// <summary>
        /// Lock object that serializes all changes to the suppression contexts and flags.
        /// </summary>
        private readonly object _lockSuppressEventContexts = new();
        /// <summary>
        /// Contexts still active, in acquisition order; the suppressed flags are always recomputed
        /// as the union of their flags.
        /// </summary>
        private readonly List<EventSuppressionContext> _activeSuppressEventContexts = new();

        /// <summary>
        /// This method applies the event suppression state, either by subscribing or unsubscribing events.
        /// </summary>
        /// <param name="currentlySuppressedEvents">The suppressible events that were suppressed prior to changing suppression state.</param>
        private void ApplyEventSuppression(SuppressibleEvent currentlySuppressedEvents)
        {
            // Taken again here so this method is also serialized when reached through the acquire
            // and release paths.
            lock (_lockSuppressEventContexts)
            {
                // Events suppressed before but not now must be subscribed again. For example,
                // CloudAuthenticationService before and None now gives CloudAuthenticationService.
                var eventsToResubscribe = currentlySuppressedEvents & ~_suppressibleEvents;

                // Every enum value is visited, but only CloudAuthenticationService has handling;
                // other flags change nothing here.
                foreach (var suppressibleEvent in ((SuppressibleEvent[])Enum.GetValues(typeof(SuppressibleEvent))))
                {
                    if (suppressibleEvent == SuppressibleEvent.CloudAuthenticationService)
                    {
                        // Resubscribing is checked before suppression, so a flag that has just
                        // been released is re-attached rather than removed.
                        if (eventsToResubscribe.HasFlag(SuppressibleEvent.CloudAuthenticationService))
                        {
                            // With no service manager yet there is nothing to attach to; the
                            // CloudServiceManager getter attaches the handler itself when it
                            // creates the manager.
                            if (_cloudServiceManager != null)
                            {
                                _cloudServiceManager.AuthenticationService.CurrentUserChanged += CloudAuthenticationService_CurrentUserChanged;
                            }
                        }
                        else if (_suppressibleEvents.HasFlag(SuppressibleEvent.CloudAuthenticationService))
                        {
                            if (_cloudServiceManager != null)
                            {
                                _cloudServiceManager.AuthenticationService.CurrentUserChanged -= CloudAuthenticationService_CurrentUserChanged;
                            }
                        }
                    }
                }
            }
        }
    }
}

#pragma warning restore S101 // Types should be named in PascalCase
