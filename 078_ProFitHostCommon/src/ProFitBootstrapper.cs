/*
 * Starts up and shuts down a WPF desktop host. The private constructor, reached through
 * Initialize, sets up DPI mode, environment variables, external settings files, log4net-backed
 * logging and assembly-load diagnostics before any UI exists. CreateUI builds a ProFitController
 * and loads resources, checks install and remote-session state, and initializes the office system,
 * preferences, data tracking and communications. It then shows the main CustomWindow and returns
 * its handle. A BeginInvokeProxy queues work until the top-level window's dispatcher is handed to
 * it; PostStartupActions then runs on that dispatcher. RunApplication pumps messages, while
 * ShutdownApplication and DisposeInspireController tear things down.
 */
using System.Collections.Specialized;
using System.Windows;
using PRINOZO.Common.Logging;
using ProFit.DataTracking.DataTrackingObjects;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.UnhandledExceptions;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Microsoft.Win32;
using ProFit.Application.GlobalViews.TopLevelView;
using ProFit.Application.Main;
using ProFit.Application.Main.Cloud;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.Main.MediaPlayer;
using ProFit.Application.MVC;
using ProFit.Controls.CustomMessageCore;
using ProFit.Host.Common.RemoteFitting;
using ProFit.OfficeSystem;
using ProFit.RemoteProgramming.Interfaces;
using ProFitStringEnums;
using Shared.Framework.MVVM;
using Zenrovio.Shared.Controls.WPF;
using Zenrovio.Shared.Framework.MVVM;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using System.Linq;
using System.ComponentModel;

namespace ProFit.Host.Common
{
    /// <summary>
    /// Holds process-wide startup state. Only one instance is meant to exist, reachable through the
    /// static Instance property that Initialize assigns.
    /// </summary>
    public class ProFitBootstrapper
    {
        /// <summary>
        /// Caches the patient caption when a patient event arrives before the main window exists.
        /// CreateUI applies it once the window is built. It is static, so it outlives any one
        /// bootstrapper instance.
        /// </summary>
        private static string _primaryCaptionText = string.Empty;
        /// <summary>
        /// Starts true and becomes false only when CreateUI receives an integer manufacturer
        /// argument that matches no ModuleIDEnum name. PostStartupActions reads it and shuts the
        /// window down when it is false.
        /// </summary>
        private static bool isManufacturerValid = true;

        /// <summary>
        /// Filled once in the constructor from the raw arguments and then passed unchanged to the
        /// ProFitController in CreateUI.
        /// </summary>
        public readonly StringDictionary CommandLineArguments;

        /// <summary>
        /// Assigned in CreateAndConfigureLog. Every handler and method that logs depends on that
        /// step having run first.
        /// </summary>
        private IBasicLog _log;
        private LogDispatcher _logDispatcher;
        /// <summary>
        /// Re-entrancy flag for HierarchyOnConfigurationChanged, so that reconfiguring log4net from
        /// inside the change handler does not recurse.
        /// </summary>
        private bool _handlingLog4NetConfigChange;
        /// <summary>
        /// Shared by both the type and assembly resolve handlers. A name is logged only when it
        /// differs from the last name either handler saw, so back-to-back repeats of one name are
        /// logged once.
        /// </summary>
        private string previousResolutionFailure;

        //  The one and only System.Windows.Application object
        private System.Windows.Application _application;
        //  Used to hold a cached dispatcher until the execution context is available
        private BeginInvokeProxy _beginInvokeProxy;

        /// <summary>
        /// Created in CreateUI. Until then, anything that goes through it, including the
        /// CloudFeatureAvailabilityProvider property, would fail.
        /// </summary>
        private ProFitController _proFitController;

        /// <summary>
        /// Either the real main window built in CreateUI or a bare fallback window created after a
        /// launch failure. It stays null before CreateUI and when CreateUI returns early.
        /// </summary>
        private ITopLevelWindow _topLevelWindow;

        internal const int WS_CHILD = 0x40000000;
        internal const int WS_VISIBLE = 0x10000000;

        /// <summary>
        /// Delegates to the controller on every read, so it is only usable after CreateUI has
        /// created _proFitController.
        /// </summary>
        private ICloudFeatureAvailabilityProvider CloudFeatureAvailabilityProvider => _proFitController.CloudFeatureAvailabilityProvider;

        /// <summary>
        /// The order matters: high-DPI mode is set before any window can exist, and WINDIR and the
        /// external settings files come before logging, which reads its level from those settings.
        /// BindToAppDomainEvents comes after CreateAndConfigureLog because its handlers write to
        /// _log.
        /// </summary>
        private ProFitBootstrapper(string[] args)
        {
            //Allow Application to be HighDpiMode
            System.Windows.Forms.Application.SetHighDpiMode(System.Windows.Forms.HighDpiMode.PerMonitorV2);

            ProgrammerHostSettings.Host32BitDependenciesInSeparateProcess = true;

            EnsureWinDirEnvironmentVariableIsSet();

            //
            // Logging must be initialized first
            //
            InitializeExternalConfigurations();

            CreateAndConfigureLog(args);

            CommandLineArguments = args.ParseCommandLineArguments();

            BindToAppDomainEvents();

            // Only an unnamed thread gets a name, so a name already set by the hosting process is
            // left as it is.
            if (System.Threading.Thread.CurrentThread.Name == null)
            {
                System.Threading.Thread.CurrentThread.Name = "ProFitUIThread";
            }
        }

        /// <summary>
        /// Removes WPF tablet devices through non-public WPF members invoked by reflection. It
        /// returns early when Environment.Version is at least 4.0.30319.42000, or when the OS is
        /// not Win32NT with major version exactly 6 and minor version at least 1. It also returns
        /// early when no tablet devices are present.
        /// </summary>
        private void DisableWPFTabletSupport()
        {
            //  Get the .NET Runtime version.
            var runtimeVersion = Environment.Version;

            //  Setup the runtime version from which this is no longer run.
            var minimumDotNetVersion = new Version(4, 0, 30319, 42000);

            //  If the current runtime is at or above this version, then don't run this.
            if (runtimeVersion >= minimumDotNetVersion)
                return;

            //  Get the OS version.
            var osVersion = System.Environment.OSVersion;
            var osversion = osVersion.Version;

            //  If this system is NOT a Windows 7 or higher, then don't execute this,
            //      as Tablet support is not an issue on older windows versions.
            if (!(osVersion.Platform == PlatformID.Win32NT && osversion.Major == 6 && osversion.Minor >= 1)) return;

            TabletDeviceCollection devices = System.Windows.Input.Tablet.TabletDevices;
            _log.Info("DisableWPFTabletSupport");
            if (devices.Count <= 0)
            {
                _log.Info("    System.Windows.Input.Tablet.TabletDevices.Count is not greater than 0.");
                return;
            }
            _log.Info("    System.Windows.Input.Tablet.TabletDevices.Count = " + devices.Count.ToString(CultureInfo.InvariantCulture));

            // Reads the internal StylusLogic property of the current InputManager. When that
            // property is null, the method stops before touching the device collection.
            if (typeof(System.Windows.Input.InputManager).InvokeMember(
                "StylusLogic",
                BindingFlags.NonPublic |
                    BindingFlags.Instance |
                    BindingFlags.GetProperty,
                null,
                System.Windows.Input.InputManager.Current,
                null,
                CultureInfo.InvariantCulture) == null)
            {
                _log.Info("    The StylusLogic property on System.Windows.Input.InputManager returned null.");
                return;
            }

            _log.Info("    System.Windows.Input.InputManager.StylusLogic property is not null");

            var type = devices.GetType();

            // Tracks the expected device count so that each removal can be checked against it. A
            // mismatch after any removal raises a Win32Exception, which propagates to the caller
            // of CreateUI.
            var count = devices.Count + 1;
            _log.Info("    First call to devices.Count. count = devices.Count + 1 = " + count.ToString(CultureInfo.InvariantCulture));
            while (devices.Count > 0)
            {
                _log.Info("    Top of while loop. devices.Count = " + devices.Count.ToString(CultureInfo.InvariantCulture));

                // Always removes the device at index 0. Each call shrinks the collection, and the
                // loop ends when the count reaches zero.
                type.InvokeMember(
                    "HandleTabletRemoved",
                    BindingFlags.NonPublic |
                        BindingFlags.Instance |
                        BindingFlags.InvokeMethod,
                    null,
                    devices,
                    new object[] { (uint)0 },
                    CultureInfo.InvariantCulture);

                _log.Info("    After HandleTabletRemoved. devices.Count = " + devices.Count.ToString(CultureInfo.InvariantCulture));

                count--;

                _log.Info("    After count--. count = " + count.ToString(CultureInfo.InvariantCulture));

                if (devices.Count != count)
                {
                    throw new Win32Exception("Unable to remove real-time stylus support.");
                }
            }
        }

        /// <summary>
        /// Replaces any earlier Instance, so a second call runs the whole constructor again and
        /// re-subscribes to the AppDomain events.
        /// </summary>
        public static ProFitBootstrapper Initialize(string[] args)
        {
            Instance = new ProFitBootstrapper(args);
            return Instance;
        }

        public static ProFitBootstrapper Instance { get; private set; }

        /// <summary>
        /// Sets up log4net and the logging dispatcher, then writes a startup banner with host
        /// details and the assemblies already loaded. It does not use the args parameter.
        /// </summary>
        private void CreateAndConfigureLog(string[] args)
        {
            //  Configure the Log4Net file system logger.
            string appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Set before ConfigureLog4Net so that the XML configuration read next can expand this
            // variable in its file paths.
            Environment.SetEnvironmentVariable("LOG4NET_COMMONAPPDATA", appDataDirectory);

            //  Hook up configuration updating, so if a log hits a threshold, and log4net
            //      rolls the files, it will re-initialize the logging, which fixes logging
            //      after log4net does its roll over.
            ConfigureLog4Net(true);

            //  Setup a PRINOZO logger which uses the configured log4net object
            var logger = log4net.LogManager.GetLogger("ProFitBootstrapper");

            // The log4net-backed consumer is always present. The console consumer is added only
            // when OutputLogToConsole is explicitly true, and BLE activity logging is turned on
            // only when LogBLEActivity is explicitly true.
            var consumers = new List<ILogConsumer>
            {
                new DORMEREX2LogConsumer(logger)
            };
            //  Allow the console window to be shown via configuration
            if (AppConfigSettings.GetAppSettingBool("OutputLogToConsole") == true)
            {
                consumers.Add(new ConsoleLogConsumer(true, true, true));
            }

            if (AppConfigSettings.GetAppSettingBool("LogBLEActivity") == true)
            {
                BLELogging.Enabled = true;
            }

            //  Configure the PRINOZO LogDispatcher to send output through the configured
            //      log4net object.
            _logDispatcher = LogDispatcher.Start(DORMEREX2LoggerException, consumers.ToArray());

            // Stays as this placeholder text when collecting the computer details throws, so the
            // startup banner is still written.
            string osProductId = "<Error>";
            try
            {
                var computerData = new ComputerData();
                computerData.GetComputerDetails();
                osProductId = computerData.OSProductID;
            }
            catch { }

            //  Log an item, to see if it works.
            _log = BasicLogManager.GetLogger(typeof(ProFitBootstrapper));
            _log.Info(_log.MakeSummaryString("Starting Pro Fit " + ProFit.Framework.Configuration.VersionNumberProvider.Instance.ProFitAssemblyVersion));
            string fileName = AppDomain.CurrentDomain.FriendlyName;
            _log.Info("===============================================================");
            _log.Info("Application File Name: " + fileName);
            _log.Info("Application Path: " + Assembly.GetExecutingAssembly().Location);
            _log.Info("Documents Folder: " + Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            _log.Info("Temp Folder: " + Path.GetTempPath());
            _log.Info("Operating System: " + Environment.OSVersion.VersionString);
            _log.Info("Operating System ProductId: " + osProductId);
            _log.Info("Machine Name: " + Environment.MachineName);
            _log.Info("===============================================================");

            // Reading Location on an assembly can throw, for example for dynamic assemblies. That
            // is logged per assembly so one failure does not stop the loop.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try { _log.Info("Assembly already loaded: " + assembly.Location); }
                catch (Exception e) { _log.Info("ERROR (not critical) getting Assembly Location for: " + assembly.FullName + "\r\n" + e); }
            }
        }

        /// <summary>
        /// Reloads log4net from the application configuration, tags log events with the process id,
        /// and applies the LogLevel setting to both the custom logger and the log4net root. Only
        /// the first call, made from CreateAndConfigureLog, subscribes to configuration changes.
        /// </summary>
        private void ConfigureLog4Net(bool subscribeToChanges)
        {
            log4net.Config.XmlConfigurator.Configure();

            log4net.GlobalContext.Properties["pid"] = System.Diagnostics.Process.GetCurrentProcess().Id;

            //  Configure the log4net logging levels.
            PRINOZO.Common.Logging.LogLevel logLevelEnumPF;
            log4net.Core.Level logLevelEnumNET;

            // Parsed case-insensitively, so "warn" maps to Warn on both sides. An empty or
            // unparseable value sets Debug on both loggers. A value that parses to a member not
            // named in the switch keeps that value for BasicLogManager but sets Debug for log4net.
            var setting = AppConfigSettings.GetAppSettingFromAnywhere("LogLevel");
            if (!string.IsNullOrEmpty(setting)
                 && Enum.TryParse(setting, true, out logLevelEnumPF))
            {
                switch (logLevelEnumPF)
                {
                    case PRINOZO.Common.Logging.LogLevel.Off:
                        logLevelEnumNET = log4net.Core.Level.Off;
                        break;

                    case PRINOZO.Common.Logging.LogLevel.Fatal:
                        logLevelEnumNET = log4net.Core.Level.Fatal;
                        break;

                    case PRINOZO.Common.Logging.LogLevel.Error:
                        logLevelEnumNET = log4net.Core.Level.Error;
                        break;

                    case PRINOZO.Common.Logging.LogLevel.Warn:
                        logLevelEnumNET = log4net.Core.Level.Warn;
                        break;

                    case PRINOZO.Common.Logging.LogLevel.Info:
                        logLevelEnumNET = log4net.Core.Level.Info;
                        break;

                    case PRINOZO.Common.Logging.LogLevel.Debug:
                    default:
                        logLevelEnumNET = log4net.Core.Level.Debug;
                        break;
                }
            }
            else
            {
                logLevelEnumPF = PRINOZO.Common.Logging.LogLevel.Debug;
                logLevelEnumNET = log4net.Core.Level.Debug;
            }

            BasicLogManager.SetLogLevel(logLevelEnumPF);

            // Only a Hierarchy repository gets the root level and the change subscription. Any
            // other repository type leaves log4net's own level unchanged.
            var h = log4net.LogManager.GetRepository() as log4net.Repository.Hierarchy.Hierarchy;
            if (h != null)
            {
                h.Root.Level = logLevelEnumNET;

                if (subscribeToChanges)
                    h.ConfigurationChanged += HierarchyOnConfigurationChanged;
            }
        }

        /// <summary>
        /// Fires whenever log4net's hierarchy reports a configuration change. It reapplies the
        /// process id and level settings by calling ConfigureLog4Net.
        /// </summary>
        private void HierarchyOnConfigurationChanged(object sender, EventArgs e)
        {
            if (_handlingLog4NetConfigChange) return;

            _handlingLog4NetConfigChange = true;

            //  There are times when log4net will re-initialize on a configuration
            //      change, and it will wipe out the logging due to how ProFit
            //      currently manages the configuration and log4net's re-initialization
            //      steps in that process.
            //
            //  This forces the log4net configuration to re-initialize if it is changed
            //      during runtime.
            ConfigureLog4Net(false);

            _handlingLog4NetConfigChange = false;
        }

        /// <summary>
        /// Passed to LogDispatcher.Start as the callback for exceptions raised inside the
        /// dispatcher. It relies on _log, which is assigned just after Start returns.
        /// </summary>
        private void DORMEREX2LoggerException(Exception exception)
        {
            _log.Error("Unhandled PRINOZO logger exception", exception);
        }

        //  Used by UI-less clients.
        public void LogInfo(string s)
        {
            _log.Info(s);
        }

        /// <summary>
        /// Logs the exception message as the entry text and attaches the full exception.
        /// </summary>
        public void LogError(Exception exception)
        {
            _log.Error(exception.Message, exception);
        }

        private void BindToAppDomainEvents()
        {
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.TypeResolve += CurrentDomain_TypeResolve;
        }

        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            //  If the assembly is a dynamic assembly, don't attempt to get its location.
            if (!args.LoadedAssembly.IsDynamic)
                _log.Info("Loaded assembly: " + args.LoadedAssembly.Location);
        }

        /// <summary>
        /// Always returns null, so type resolution fails as it would without a handler. The handler
        /// only records the failure.
        /// </summary>
        private Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
        {
            if (previousResolutionFailure != args.Name)
            {
                previousResolutionFailure = args.Name;
                _log.Info("Failed to resolve type: " + args.Name);
            }
            return null;
        }

        /// <summary>
        /// Always returns null. It only decides whether the failure is worth logging. Names
        /// starting with PresentationFramework or containing XmlSerializers are skipped.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (previousResolutionFailure != args.Name)
            {
                previousResolutionFailure = args.Name;

                //These will resolve later.
                if (args.Name.StartsWith("PresentationFramework") || args.Name.Contains("XmlSerializers"))
                    return null;

                //Strongly-named XML resource assemblies will fail as such
                var nameParts = args.Name.Split(',');
                if (nameParts[0].EndsWith(".resources") && nameParts.Length > 2 && !nameParts[2].EndsWith("neutral"))
                    return null;

                _log.Info("Failed to resolve assembly: " + args.Name);
            }

            return null;
        }

        #region UI Start Up, Execution, & Shut Down

        /// <summary>
        /// Blocks on the WPF message loop until the Application shuts down. Exceptions escaping the
        /// loop are logged and not rethrown. The exiting message is written only in the windowless
        /// branch.
        /// </summary>
        public void RunApplication()
        {
            var window = _topLevelWindow as TopLevelWindow;

            if (window != null)
            {
                _log.Info("Starting message pump with a window");
                try
                {
                    Application.Run(window.Window);
                }
                catch (Exception ex)
                {
                    _log.Error("Caught exception in RunApplication", ex);
                }
            }
            else
            {
                _log.Info("Starting message pump without a window");
                try
                {
                    Application.Run();
                }
                catch (Exception ex)
                {
                    _log.Error("Caught exception in RunApplication", ex);
                }

                _log.Info("Exiting Application");
            }
        }

        /// <summary>
        /// Created lazily on first access. WPF allows only one Application per AppDomain, so all
        /// code shares this single instance through the property.
        /// </summary>
        public System.Windows.Application Application
        {
            get
            {
                if (_application == null)
                {
                    _log.Info("Creating the WPF Application Object");
                    _application = new System.Windows.Application();
                }

                return _application;
            }
        }

        public IntPtr MdiHostParentHwnd { get; set; }

        #endregion

        #region Initial Routines

        /// <summary>
        /// Registers the external settings files in a fixed order: an automation file,
        /// ProFit.config, then a customer file, all from the user's Documents folder. ProFit.config
        /// is taken from Documents when it exists there, and otherwise from the common application
        /// data directory. The constructor calls this before logging exists.
        /// </summary>
        public static void InitializeExternalConfigurations()
        {
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            AppConfigSettings.AddExternalSettingFile(Path.Combine(docs, "InspireAutomation.config"));

            string profitConfigPath = Path.Combine(docs, "ProFit.config");
            if (File.Exists(profitConfigPath))
                AppConfigSettings.AddExternalSettingFile(profitConfigPath);
            else
                AppConfigSettings.AddExternalSettingFile(Path.Combine(AppPathManager.CommonApplicationDataDirectory, "ProFit.config"));

            AppConfigSettings.AddExternalSettingFile(Path.Combine(docs, "ProFitCustomer.config"));
        }

        #endregion

        /// <summary>
        /// Builds the whole UI and returns the top-level window handle. It returns IntPtr.Zero when
        /// an incomplete install is detected, when a remote session carries an invalid module id,
        /// or when office system initialization fails. Those early returns skip the fallback
        /// window, the dispatcher hookup and the post-startup queue. Any exception is caught, a
        /// fallback window is created, and that window's handle is returned.
        /// </summary>
        public IntPtr CreateUI(OfficeSystemRootProvider getOfficeSystemRoot, ApplicationSettingsBase applicationSettingsBase, RemoteFittingInitiationData remoteFittingInitiationData, params object[] initializationArgs)
        {
            DeleteVirtualZenrovioFolder();

            //  Handle -mfg startup argument
            if (initializationArgs.Length > 0)
            {
                // An integer argument is cast to ModuleIDEnum and compared by name. An undefined
                // value such as 999 formats as "999", matches no enum name, and marks the
                // manufacturer invalid. A defined value always matches itself.
                if (initializationArgs[0] is int)
                {
                    var manufacturer = (ModuleIDEnum)initializationArgs[0];
                    isManufacturerValid = false;
                    foreach (ModuleIDEnum moduleIdEnum in Enum.GetValues(typeof(ModuleIDEnum)))
                    {
                        if (moduleIdEnum.ToString().Equals(manufacturer.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            isManufacturerValid = true;
                            break;
                        }
                    }
                }
            }

            //  BeginInvokeProxy is used to marshal messages until the WPF dispatcher is ready.
            _beginInvokeProxy = new BeginInvokeProxy();

            var returnValue = IntPtr.Zero;
            Exception exception = null;
            IDisposable blockingContext = null;
            try
            {
                _log.Info("Creating ProFitController");
                //  Create the ProFitController so that certain aspects of the app can work before
                //      or without involving any UI. UI is a client of this clean app logic layer.
                var dialogService = new WpfGeneralDialogService(_beginInvokeProxy);
                // The controller and its dialog service share the proxy, so anything they queue
                // before the dispatcher exists runs once SetDispatcher is called below.
                _proFitController = new ProFitController(_beginInvokeProxy, applicationSettingsBase, CommandLineArguments, dialogService);

                // Set up the WPF application
                //      Need to prepare the resource manager BEFORE initializing the
                //      office system, as the manufacturer information is loaded from
                //      the resource manager's atlas.
                Application.ShutdownMode = ShutdownMode.OnExplicitShutdown;

                ProFit.Resources.GlobalResources.ApplicationResourceManager.LoadResources(ProFit.Resources.GlobalResources.UIConfigurationManager.SkinName, false, AppPathManager.ConfigPath);

                //  Check registry value to see if installation was successful.
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey key = hklm?.OpenSubKey(@"SOFTWARE\Zenrovio\ProFit"))
                {
                    // Read from the 64-bit registry view. A missing key or value lets startup
                    // continue. Only a value whose text converts to false stops the launch. Text
                    // that is not "True" or "False" makes Convert.ToBoolean throw, which the outer
                    // catch treats as a launch failure.
                    object installCheck = key?.GetValue("InstallComplete");

                    if (installCheck != null)
                    {
                        if (!System.Convert.ToBoolean(installCheck.ToString(), CultureInfo.InvariantCulture))
                        {
                            var message = "The previous installation of Pro Fit did not install correctly. Pro Fit will now exit." + Environment.NewLine + Environment.NewLine + "Please run the Pro Fit installation again, or call Customer Support for assistance.";
                            _log.Info("The previous installation of Pro Fit did not install correctly. Exiting Pro Fit.");

                            var caption = "Error";
                            SimpleCustomWpfMessageBox.Show(message, caption, MessageBoxButtons.OK, CustomMessageBoxIcon.Error);

                            //  Shut down the splash screen window (if it exists).
                            Win32.CloseSplashScreen();

                            return IntPtr.Zero;
                        }
                    }
                }

                // A null initiation data object skips this check, because only an explicit false
                // from IsModuleIdValid matches.
                if (remoteFittingInitiationData?.IsModuleIdValid == false)
                {
                    //  Find out if we know about this manufacturer and show an expanded error below.
                    string mfgString = null;
                    // A module id naming a known manufacturer produces the "unsupported" message
                    // with that manufacturer's name. Otherwise the message falls back to the
                    // generic "invalid" text.
                    if (Enum.TryParse(remoteFittingInitiationData.ModuleId, out ModuleIDEnum manufacturer))
                    {
                        var manufacturerInfo = ManufacturerInfos.Instance.FirstOrDefault(mfg => mfg.ModuleID == (int)manufacturer);
                        if (manufacturerInfo != null)
                        {
                            mfgString = string.Format(CultureInfo.InvariantCulture, UITranslator.GetString(ProFitStringKeys.Txt_CloudRemoteSession_RequestError_ModuleId_ManufacturerUnsupported), manufacturerInfo.ManufacturerName);
                        }
                    }
                    mfgString ??= UITranslator.GetString(ProFitStringKeys.Txt_CloudRemoteSession_RequestError_ModuleId_Invalid);

                    CloudRemoteSessionMessageBoxHelper.ShowRemoteSessionInitiationError(mfgString);

                    //  Shut down the splash screen window (if it exists).
                    Win32.CloseSplashScreen();

                    return IntPtr.Zero;
                }

                // The root provider is called again inside each handler, so captions use whichever
                // root the provider returns when the event fires. A patient change also clears
                // recorded media.
                getOfficeSystemRoot().PatientChanged += (o, e) =>
                {
                    UpdateWindowPatientNameCaption(getOfficeSystemRoot());
                    RemoveRecordings();
                };
                getOfficeSystemRoot().PatientUpdated += (o, e) => UpdateWindowPatientNameCaption(getOfficeSystemRoot());

                _log.Info("Initializing Office System and User Preferences.");
                //  Create the Office System Proxy (This also creates the Office System
                //      Components), and the User Preferences, as well as initializing their
                //      associated logic, which connects them.
                if (!_proFitController.InitializeOfficeSystemAndUserPreferences(getOfficeSystemRoot(), initializationArgs, remoteFittingInitiationData?.OfficeSystemPatientId))
                {
                    return IntPtr.Zero;
                }

                // Placed after the call above, which sets up user preferences, because the render
                // mode choice reads one of those preferences.
                DisableHardwareAccelerationPerUserPreference();
                if (OfficeSystemRoot.Instance != null)
                {
                    var version = OfficeSystemRoot.Instance?.Version;
                    var name = (string)OfficeSystemRoot.Instance?.OfficeSystemName;
                    var logMessageOfficeSystemAndVersion = name + " Version:  " + version;
                    _log.Info(logMessageOfficeSystemAndVersion);
                }

                _log.Info("Initializing Data Tracking");
                _proFitController.InitializeDataTracking(TouchInputDevicesPresent());

                _log.Info("Initializing Communications");
                // The flag passed is true when the office system supplies no starting item.
                _proFitController.InitializeCommunications(OfficeSystemRoot.Instance.StartingItem == null);

                //  Create the WPF UI last
                _log.Info("Creating Top-Level WPF UI");
                var topLevelView = new TopLevelView();

                _log.Info("Creating Main UI");
                var appWindow = new CustomWindow
                {
                    Background = new SolidColorBrush(Color.FromRgb(227, 227, 227)),
                    Icon = ProFit.Resources.GlobalResources.IconLoader.IconImageSource,
                    Name = "ProFit",
                    Title = ProFit.Application.MVC.AppController.GetMainWindowTitle(),
                    TitleMargin = new Thickness(left: 0, top: 2, right: 15, bottom: 0),
                    CaptionMenuMargin = new Thickness(left: -8, top: -3, right: 0, bottom: -4),
                    CaptionTextMargin = new Thickness(left: 0, top: 1, right: 0, bottom: 0),
                    TaskbarItemInfo = new TaskbarItemInfo()
                };

                // Registered as the Application's main window before it is shown, so WPF dialogs
                // and ownership resolve against it.
                System.Windows.Application.Current.MainWindow = appWindow;

                var assemblyPath = Assembly.GetEntryAssembly().Location;

                // The entry assembly's location may be a .dll, so the path is rebuilt with the
                // .exe extension before its signature is checked. An unsigned or non-matching
                // executable gets an extra caption marking the build.
                if (!IsExternallySigned(Path.Combine(Path.GetDirectoryName(assemblyPath), Path.GetFileNameWithoutExtension(assemblyPath) + ".exe")))
                {
                    appWindow.CaptionText = "INVESTIGATION USE ONLY (2026.1 - Eagan)";
                    appWindow.ShowCaptionText = true;
                }
                appWindow.MinWidth = appWindow.MinHeight = 200;
                _topLevelWindow = new TopLevelWindow(this, appWindow);
                appWindow.Show();

                returnValue = _topLevelWindow.Handle;

                //  The Office System can't access or update ProFit logs, so we will touch a couple of files to record the initial state of ProFit for crash reporting.
                ProFitLogFilesHelper.TryCreateInfoFile(VersionNumberProvider.Instance.ProFitDisplayVersion, $"{OfficeSystemRoot.Instance.OfficeSystemName} {OfficeSystemRoot.Instance.Version}");

                CreateFittingDataServiceHost();

                _proFitController.CreateUI(topLevelView, _topLevelWindow);

                // Blocks programmer-mode UI actions until startup finishes. The context is
                // disposed after PostStartupActions, or at once if launching failed.
                blockingContext = _proFitController.View.AcquireUIBlockingContext(UIActionCategory.ProgrammerMode, false, false);

                if (CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
                {
                    // Keeps the secondary caption in sync with the cloud setting.
                    // DisposeInspireController removes this subscription under the same condition.
                    CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged += OnIsCloudRemoteProgrammingEnabledChanged;
                }
                // Applies any caption cached in _primaryCaptionText by a patient event that fired
                // before the window existed.
                InitializePrimaryCaptionText(appWindow, _primaryCaptionText, getOfficeSystemRoot().SupportsSwitchingClients);
                InitializeSecondaryCaptionText(appWindow);
            }
            catch (Exception ex)
            {
                exception = ex;

                _log.Info("Unable to launch Pro Fit", ex);

                //  Shut down the splash screen window (if it exists).
                Win32.CloseSplashScreen();
            }

            if (exception != null)
            {
                System.Windows.MessageBox.Show("Error Launching Pro Fit.  See the log file for details.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Runs only when the main window was never built, so that the error box above and
            // later shutdown have a window and a dispatcher to work with.
            if (_topLevelWindow == null)
            {
                //  this section sets up a top level window to display the error message above
                //  with a titlebar background that matches any set skin.
                var appWindow = new CustomWindow()
                {
                    Background = new SolidColorBrush(Color.FromRgb(227, 227, 227))
                };

                appWindow.Show();
                _topLevelWindow = new TopLevelWindow(this, appWindow);
                returnValue = _topLevelWindow.Handle;
            }

            // From this point, queued and future proxy calls run on this window's dispatcher. That
            // requires _topLevelWindow to be non-null here, which the fallback above ensures.
            _beginInvokeProxy.SetDispatcher(_topLevelWindow.Dispatcher);

            if (exception == null)
            {
                //  Setup to run the post startup actions once higher priority
                //      initialization/events are complete.
                _beginInvokeProxy.BeginInvoke(() =>
                {
                    try
                    {
                        PostStartupActions();
                    }
                    finally
                    {
                        blockingContext?.Dispose();
                    }
                });
            }
            else
            {
                blockingContext?.Dispose();
            }

            var mouseDeviceType = AppConfigSettings.GetAppSettingFromAnywhere("DisableWPFTabletSupport");

            // A missing setting, or the value "true" in any case, disables tablet support. Any
            // other value skips it. This check also runs after a failed launch.
            if (mouseDeviceType == null || mouseDeviceType.ToLowerInvariant() == "true")
            {
                DisableWPFTabletSupport();
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the Authenticode signer certificate of the file and checks whether its issuer name
        /// contains a fixed certificate authority name. An unsigned or missing file, or any other
        /// error, yields false.
        /// </summary>
        private static bool IsExternallySigned(string filePath)
        {
            try
            {
                using X509Certificate x509 = X509Certificate.CreateFromSignedFile(filePath);

                using X509Certificate2 x509Certificate2 = new X509Certificate2(x509);

                return x509Certificate2.Issuer.Contains("DigiCert");
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as any tablet device of type Touch is found. The result is passed
        /// to data tracking.
        /// </summary>
        private static bool TouchInputDevicesPresent()
        {
            foreach (var tab in Tablet.TabletDevices)
            {
                if (((TabletDevice)tab).Type == TabletDeviceType.Touch)
                    return true;
            }
            return false;
        }

        private void RemoveRecordings()
        {
            MediaPlayerManager.Instance.RemoveRecordings();
        }

        /// <summary>
        /// Does nothing before a top-level window exists, so the dialog is then shown without an
        /// owner.
        /// </summary>
        public void SetTopLevelWindowAsOwner(TopMostDialog window)
        {
            if (_topLevelWindow != null)
            {
                window.SetOwner(_topLevelWindow);
            }
        }

        /// <summary>
        /// Builds the caption from a translated label, two spaces, and the client name. If the main
        /// window exists the caption is applied now; otherwise it is cached in the static field for
        /// CreateUI to apply.
        /// </summary>
        private void UpdateWindowPatientNameCaption(IOfficeSystemRoot osRoot)
        {
            var captionText = UITranslator.GetString(ProFitStringKeys.IDS_MAINMENU_SETTINGS_CHANGEPATIENT) + "  " + osRoot.CurrentClientLastNameFirstName;
            var window = _topLevelWindow as TopLevelWindow;
            if (window != null && window.Window != null) { InitializePrimaryCaptionText(window.Window, captionText, osRoot.SupportsSwitchingClients); return; }
            _primaryCaptionText = captionText;
        }

        /// <summary>
        /// Window properties may only be set on the UI thread, so a call from another thread
        /// re-queues itself through the proxy and returns. The tooltip and change-patient command
        /// are set only when the office system supports switching clients; otherwise earlier values
        /// remain.
        /// </summary>
        private void InitializePrimaryCaptionText(CustomWindow window, string captionText, bool officeSystemSupportsSwitchingClients)
        {
            if (_beginInvokeProxy.InvokeRequired)
            {
                //  Only use the cache when explicitely queuing Actions to the dispatcher.
                _beginInvokeProxy.BeginInvoke(() => InitializePrimaryCaptionText(window, captionText, officeSystemSupportsSwitchingClients));
                return;
            }

            window.PrimaryCaptionText = captionText;
            window.PrimaryCaptionTextMargin = new Thickness(left: 0, top: 1, right: 15, bottom: 0);

            if (officeSystemSupportsSwitchingClients)
            {
                window.PrimaryCaptionToolTip = UITranslator.GetString(ProFitStringKeys.Txt_PatientInfo_TooltopText_SwitchPatient);
                window.PrimaryCaptionCommand = _proFitController.View.OpenChangePatientCommand;
            }
        }

        /// <summary>
        /// True only when cloud remote programming is both supported and enabled and the database
        /// environment is user-configurable. All three must hold for the secondary caption to show.
        /// </summary>
        private bool IsCloudDatabaseEnvironmentChangeSupported => 
            CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported
            && CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabled
            && _proFitController.CloudDatabaseEnvironmentManager.IsCloudDatabaseEnvironmentUserConfigurable;

        private void OnIsCloudRemoteProgrammingEnabledChanged(object sender, EventArgs eventArgs)
        {
            InitializeSecondaryCaptionText(_topLevelWindow.Window);
        }

        /// <summary>
        /// Runs at startup and again on every change of the cloud-enabled flag. A new command is
        /// created each time the caption is shown.
        /// </summary>
        private void InitializeSecondaryCaptionText(CustomWindow window)
        {
            if (IsCloudDatabaseEnvironmentChangeSupported)
            {
                window.SecondaryCaptionText = BuildCloudDatabaseEnvironmentText();

                window.SecondaryCaptionTextMargin = new Thickness(left: 0, top: 1, right: 10, bottom: 0);
                window.SecondaryCaptionCommand = new DelegateCommand(ExecuteSecondaryCaptionCommand);
                window.ShowSecondaryCaptionText = true;
            }
            else
            {
                window.ShowSecondaryCaptionText = false;
            }
        }

        /// <summary>
        /// Marshals to the UI thread like InitializePrimaryCaptionText. Changing the environment is
        /// refused with an error box while a cloud user is signed in. The caption text is refreshed
        /// only when SelectCloudDatabaseEnvironment reports a change.
        /// </summary>
        private void ExecuteSecondaryCaptionCommand(object parameter)
        {
            if (_beginInvokeProxy.InvokeRequired)
            {
                _beginInvokeProxy.BeginInvoke(() => ExecuteSecondaryCaptionCommand(parameter));
                return;
            }

            if (_proFitController.IsCloudUserSignedIn)
            {
                var message = UITranslator.GetString(ProFitStringKeys.Txt_CloudDatabaseEnvironmentChange_Unavailable_Error_Message);
                var caption = UITranslator.GetString(ProFitStringKeys.Txt_CloudDatabaseEnvironmentChange_Unavailable_Error_Caption);
                SimpleCustomWpfMessageBox.Show(message, caption, MessageBoxButtons.OK, CustomMessageBoxIcon.Error);
            }
            else
            {
                if (_proFitController.SelectCloudDatabaseEnvironment())
                {
                    _topLevelWindow.Window.SecondaryCaptionText = BuildCloudDatabaseEnvironmentText();
                }
            }
        }

        private string BuildCloudDatabaseEnvironmentText()
        {
            return "Cloud Database: " + _proFitController.CloudDatabaseEnvironmentManager.SelectedCloudDatabaseEnvironmentFullName;
        }

        /// <summary>
        /// The order is fixed: paint and close the splash screen, check the renewal code, check the
        /// manufacturer, run the first-run programmer check, navigate, warn about overridden
        /// strings, configure and start the updater, then run PostStartupAction. A failed renewal
        /// or an invalid manufacturer shuts the window down and skips every later step.
        /// </summary>
        private void PostStartupActions()
        {
            //  The top-level window and components are constructed, so the main loop can run.
            //      Actions after startup need to be queued about once the message pump is
            //      started (or after it). So we use WPF's Dispatcher.BeginInvoke method to accomplish
            //      this.
            //  Actions include: Navigation to the root UFI node, update logic check, splash screen
            //      close, paint the main form, first-time startup popups, etc.

            try
            {
                _log.Info("Painting Main Form");
                //  Pump the Windows messages to allow it to fully paint, making launch feel
                //      more responsive.
                _proFitController.View.PumpMessages();
            }
            finally
            {
                _log.Info("Done creating UI; now closing Splash Screen");
                // Inside finally, so the splash screen closes even if pumping messages throws.
                Win32.CloseSplashScreen();
            }

            // Stops here if the controller was disposed while messages were being pumped above.
            if (_proFitController.IsDisposed)
                return;

            _log.Info("Checking for product expiration and renewal code.");
            if (!_proFitController.CheckAndPromptForRenewalCode())
            {
                _topLevelWindow.ShutDown();
                return;  //  The user didn't renew or input a renewal code at the prompt, which indicates they want to quit the product.
            }

            if (!isManufacturerValid)
            {
                _proFitController.AlertToDiscontinuedManufacturer();
                _topLevelWindow.ShutDown();
                return;
            }

            _log.Info("Performing First Run Programmer Check");
            _proFitController.CheckAndPromptForProgrammerOnFirstRun();

            _log.Info("Performing Initial Navigation");
            _proFitController.PerformInitialNavigationFromOfficeSystem();

            DisplayWarningIfOverridingStrings();

            _log.Info("Starting Pro Fit Updater");
            UpdaterConfiguration.TargetAudience = TranslationContext.CurrentTargetAudience;
            UpdaterConfiguration.Locale = TranslationContext.CurrentLocale;
            UpdaterConfiguration.Manufacturer = ManufacturerInfos.Instance.ProFitManufacturerInfo.Manufacturer.ToString();
            StartUpdater(false);

            //  Run this last action so a test can continue before the Shutdown.
            PostStartupAction?.Invoke();
        }

        private void CreateFittingDataServiceHost()
        {
            try
            {
                _ = Boolean.TryParse(AppConfigSettings.GetAppSettingFromAnywhere("RunFittingDataServiceHost"), out _);
            }
            catch (Exception ex)
            {
                _log.Warn("An error occurred while trying to start the Fitting Data Service host", ex);
            }
        }

        /// <summary>
        /// Deletes this application's folder under the per-user VirtualStore, where Windows file
        /// virtualization redirects writes aimed at protected folders. CreateUI calls it first,
        /// before resources are loaded.
        /// </summary>
        public static void DeleteVirtualZenrovioFolder()
        {
            try
            {
                var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                var virtualStorePath = Path.Combine(localAppDataPath, @"VirtualStore");
                // Example: a ProgramFilesX86 path of C:\Program Files (x86) gives
                // <LocalAppData>\VirtualStore\Program Files (x86)\Zenrovio, which is deleted
                // recursively. Failures are ignored.
                var virtualZenrovioPath = Path.Combine(virtualStorePath, Path.GetFileName(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)), "Zenrovio");
                if (Directory.Exists(virtualZenrovioPath))
                    Directory.Delete(virtualZenrovioPath, true);
            }
            catch { }
        }

        /// <summary>
        /// Launches the updater only when the updater setting is explicitly true, the UI
        /// configuration supports updating, and the executable sits next to this assembly. The
        /// process is started and not waited on. Passing true adds the CheckForUpdates argument,
        /// which is what ShutdownApplication does.
        /// </summary>
        private void StartUpdater(bool showWindow)
        {
            if (UpdaterConfiguration.AllowUpdaterToKeepProFitUpToDate == true && ProFit.Resources.GlobalResources.UIConfigurationManager.SupportsUIConfigurationFeature(ProFit.Resources.GlobalResources.UIConfigurationFeature.Updating))
            {
                //  Run ProFitUpdater.
                var directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                const string updaterExeName = "ProFitUpdater.SystemTray.exe";
                string updaterExePath = Path.Combine(directoryName, updaterExeName);
                if (File.Exists(updaterExePath))
                {
                    var procStartInfo = new System.Diagnostics.Process();
                    procStartInfo.StartInfo.UseShellExecute = false;
                    procStartInfo.StartInfo.FileName = updaterExePath;
                    if (showWindow)
                        procStartInfo.StartInfo.Arguments = "CheckForUpdates";
                    procStartInfo.Start();
                }
            }
        }

        private void DisplayWarningIfOverridingStrings()
        {
            // When the English override is active, this logs the fact and shows a reminder box on
            // every startup.
            if (TranslationContext.OverrideWithEnglishStrings())
            {
                _log.Info("Forcing English Strings!".MakeSummaryString() + "  User is overriding strings with ForceEnglishStrings.txt file");
                System.Windows.MessageBox.Show("REMINDER:  You are forcing strings to English with the ForceEnglishStrings.txt file.  That's cool, but do not write up translation, product name, or Manufacturer bugs." + "\n\n(Yes, this has happened.)", "WARNING", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        #region Shutdown

        /// <summary>
        /// Unsubscribes from the cloud flag first, while the controller exposing the provider is
        /// still live. It then disposes the controller, discards messages still queued in the
        /// proxy, and clears media recordings.
        /// </summary>
        internal void DisposeInspireController()
        {
            if (CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingSupported)
            {
                CloudFeatureAvailabilityProvider.IsCloudRemoteProgrammingEnabledChanged -= OnIsCloudRemoteProgrammingEnabledChanged;
            }
            _proFitController.Dispose();
            _beginInvokeProxy.AbortMessages();
            RemoveRecordings();
        }

        public event ClosedEventHandler UIClosed;

        /// <summary>
        /// Invokes the single registered handler, if any.
        /// </summary>
        internal void FireClosedEvent()
        {
            if (UIClosed != null)
                UIClosed();
        }

        /// <summary>
        /// Replaces any previously registered handler with the given one rather than adding to it.
        /// A null argument leaves the current handler in place.
        /// </summary>
        public void RaiseUIClosedEvent(ClosedEventHandler e)
        {
            if (e != null)
                UIClosed = e;
        }

        /// <summary>
        /// Reloads the updater settings so that a request made during the session to update on
        /// close is seen here. Shutting down the log dispatcher happens before Application.Shutdown
        /// ends the message loop.
        /// </summary>
        public void ShutdownApplication()
        {
            UpdaterConfiguration.Reload();

            if (UpdaterConfiguration.RunUpdaterOnNextProFitClose)
                StartUpdater(true);

            _logDispatcher.Dispose();

            Application.Shutdown();
        }

        public bool HasPrimaryDispatcher => _topLevelWindow != null && _topLevelWindow.Dispatcher != null;

        /// <summary>
        /// Dereferences _topLevelWindow without a null check, so callers should test
        /// HasPrimaryDispatcher first.
        /// </summary>
        public Dispatcher PrimaryInteropDispatcher => _topLevelWindow.Dispatcher;

        /// <summary>
        /// Acts only when the top-level window is the concrete TopLevelWindow type; otherwise
        /// nothing happens. Hide follows the same rule.
        /// </summary>
        public void Show()
        {
            var window = _topLevelWindow as TopLevelWindow;
            if (window != null)
                window.Show();
        }

        public void Hide()
        {
            var window = _topLevelWindow as TopLevelWindow;
            if (window != null)
                window.Hide();
        }

        /// <summary>
        /// Always returns true, whether or not a window existed to shut down.
        /// </summary>
        public bool ShutDown()
        {
            if (_topLevelWindow != null)
            {
                _topLevelWindow.ShutDown();
            }

            return true;
        }

        #endregion

        #region UnhandledExceptions

        /// <summary>
        /// Forwards the exception to the shared manager and names this method as the source.
        /// </summary>
        public void HandleUnhandledException(Exception e)
        {
            UnhandledExceptionManager.Instance.HandleUnhandledException(e, nameof(HandleUnhandledException));
        }

        #endregion

        /// <summary>
        /// Invoked as the very last post-startup step, after the updater has been started, and only
        /// when startup reaches that step.
        /// </summary>
        public System.Action PostStartupAction { get; set; }

        /// <summary>
        /// Switches the whole process to software rendering only when the preference is explicitly
        /// false. Otherwise WPF's default render mode is kept.
        /// </summary>
        private void DisableHardwareAccelerationPerUserPreference()
        {
            var UserPreferencesFacade = new GeneralTabUserPreferencesFacade();
            if (UserPreferencesFacade.EnableHardwareAcceleration == false)
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
        }

        /// <summary>
        /// When WINDIR is unset or empty, it is set for this process to the parent of the system
        /// folder, so C:\Windows\System32 gives C:\Windows. A failure to set it is ignored.
        /// </summary>
        private void EnsureWinDirEnvironmentVariableIsSet()
        {
            const string winDir = "WINDIR";
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(winDir)))
            {
                var directory = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.System));
                try
                {
                    Environment.SetEnvironmentVariable(winDir, directory.FullName);
                }
                catch (Exception) { }
            }
        }
    }
}
