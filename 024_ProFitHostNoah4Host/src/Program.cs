/*
 * Starts the Noah 4 host process and decides from the command-line arguments what to do. It can
 * register or unregister modules with Noah and exit, forward a remote-fitting request to an
 * instance that is already running, or start the full UI. Main checks arguments in this order:
 * whether Noah 4 is installed, whether this is a registration action, whether remote-fitting data
 * is present, and which module to launch as. A named mutex then tells whether another instance
 * already exists. Run installs the observer, shows the splash, creates the UI and listens for
 * remote-fitting messages until the application exits, then shuts down the Noah root.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using PRINOZO.Common.Extensions.System;
using ProFit.Application.Main.Dialogs;
using ProFit.Application.Main.Menu;
using ProFit.Framework.Communications;
using ProFit.Framework.Components;
using ProFit.Host.Common;
using ProFit.Host.Common.RemoteFitting;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.Interfaces;
using ProFit.OfficeSystem.Noah4;
using ProFit.Framework.Configuration;

namespace ProFit.Host.Noah4Host
{
    public class Program
    {
        /// <summary>
        /// A first argument that starts with this exact, case-sensitive prefix is treated as a
        /// remote-fitting launch URL rather than a registration action.
        /// </summary>
        private const string REMOTE_PROGRAMMING_PROTOCOL = "profitremotefitting:";
        /// <summary>
        /// The mutex name is shared across processes, so a second launch can see that the first
        /// instance holds it.
        /// </summary>
        private const string ApplicationMutexName = "ProFit.Host.Noah4Host_863E1BCA-884E-42F1-8AB0-28DD869F1D84";
        [STAThread]
        public static void Main(string[] args)
        {
            AssemblyLoadingHelper.Initialize();

            BenchmarkController.OnLaunch();

            // With no arguments, the action defaults to "launch", which matches neither the
            // registration nor the remote-fitting paths.
            string initialAction = "launch";
            if (args.Length > 0)
            {
                initialAction = args[0];
            }
            bool noah4Installed = Noah4Root.Instance.CheckIfNoah4Installed();

            // Without Noah 4 installed, only actions that contain "register" may continue. Every
            // other launch shows an error and exits.
            if (!initialAction.Contains("register") && !noah4Installed)
            {
                MessageBox.Show(UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Message_NoAHInstallationFound) + Environment.NewLine + Environment.NewLine + UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Message_NoAHInstallationFoundStandAloneHint), UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Framework_Error), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            ModuleIDEnum moduleToLaunchAs = GetModuleToLaunchAsFromArgs(args);

            // Remote-fitting URLs are excluded first, so a URL that happens to contain "register"
            // is not handled as a registration. If RegisterModule returns true, the process ends
            // here.
            if (!IsRemoteFittingStartingAction(initialAction) && RegisterModule(initialAction, moduleToLaunchAs))
            {
                return;
            }

            RemoteFittingInitiationData remoteFittingInitiationData = 
                RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData(initialAction);

            if (remoteFittingInitiationData != null)
            {
                // When this helper reports false, the process exits without starting the UI.
                if (!RemoteFittingApplicationHelper.EnsureApplicationOfficeSystem(remoteFittingInitiationData, args))
                {
                    return;
                }

                // The manufacturer check from the remote data replaces the module chosen from the
                // arguments. A null result falls back to NotNoahEnabled.
                moduleToLaunchAs = RemoteFittingApplicationHelper.VerifyApplicationManufacturer(remoteFittingInitiationData) ?? ModuleIDEnum.NotNoahEnabled;
            }

            // The out value is true when this process created the mutex. Run therefore receives
            // its negation as isApplicationRunning, which is true when another instance already
            // owns the mutex. The mutex is held until Run returns.
            using (Mutex applicationMutex = new Mutex(true, ApplicationMutexName, out var isApplicationRunning))
            {
                var bootstrapper = ProFitBootstrapper.Initialize(args);
                new Program().Run(bootstrapper, initialAction, moduleToLaunchAs, !isApplicationRunning, remoteFittingInitiationData);
            }
        }

        private static ModuleIDEnum GetModuleToLaunchAsFromArgs(string[] args)
        {
            // This is the result whenever none of the branches below finds a module.
            ModuleIDEnum moduleToLaunchAs = ModuleIDEnum.FastMoveStandAlone;

            // The second argument chooses the module by exact name "ZenrovioCloud" or by a
            // case-insensitive enum name containing "Fitting"; otherwise the number after "Module"
            // in the last argument is used.
            if (args.Length > 1 && args[1] == "ZenrovioCloud")
            {
                moduleToLaunchAs = ModuleIDEnum.ZenrovioCloudStandAlone;
            }
            else if (args.Length > 1 && args[1].Contains("Fitting"))
            {
                // When no enum name equals the second argument, ignoring case, the default above
                // is kept.
                foreach (ModuleIDEnum moduleID in Enum.GetValues(typeof(ModuleIDEnum)))
                {
                    if (moduleID.ToString().Equals(args[1], StringComparison.InvariantCultureIgnoreCase))
                    {
                        moduleToLaunchAs = moduleID;
                        break;
                    }
                }
            }
            else  if (args.Length > 0)
            {
                //if the url launched us need to check the last part for the number
                string urlString = args[args.Length - 1];
                // The index is moved seven characters past the start of the last "Module", which
                // skips the word and one separator. For example, "...Module=12" leaves "12". The
                // length check below keeps Substring from throwing.
                int moduleNumberStart = urlString.LastIndexOf("Module") + 7;
                if (moduleNumberStart <= urlString.Length && TryGetModuleIDFromNumberString(urlString.Substring(moduleNumberStart), out var numberModuleToLaunchAs))
                {
                    moduleToLaunchAs = numberModuleToLaunchAs;
                }
            }

            return moduleToLaunchAs;
        }

        private static bool TryGetModuleIDFromNumberString(string moduleNumber, out ModuleIDEnum manufacturerToLaunchAs)
        {
            manufacturerToLaunchAs = ModuleIDEnum.NotNoahEnabled;

            // NumberStyles.Any also accepts whitespace, signs and separators. Any parsed int is
            // cast to the enum, whether or not it names a defined member, and only NotNoahEnabled
            // is rejected.
            if (int.TryParse(moduleNumber, NumberStyles.Any, CultureInfo.InvariantCulture, out int number))
            {
                manufacturerToLaunchAs = (ModuleIDEnum)number;
                if (manufacturerToLaunchAs != ModuleIDEnum.NotNoahEnabled)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// isApplicationRunning is true when another instance already holds the mutex.
        /// </summary>
        private void Run(ProFitBootstrapper bootstrapper, string initialAction, ModuleIDEnum manufacturerToLaunchAs, bool isApplicationRunning, RemoteFittingInitiationData remoteFittingInitiationData)
        {
            IntPtr mainWindowHandle = IntPtr.Zero;

            var remoteFittingMessageManager = new RemoteFittingMessageManager(bootstrapper);
            try
            {
                // When another instance is running, the remote-fitting URL is sent to it and this
                // process returns at once, without creating any UI.
                if (remoteFittingInitiationData != null && isApplicationRunning)
                {
                    remoteFittingMessageManager.SendRemoteFittingInitiationMessageAsync(initialAction)
                        .AwaitSynchronously();
                    return;
                }

                var infos = ManufacturerInfos.Instance;
                var moduleInfo = infos.GetByModuleID((int)manufacturerToLaunchAs);

                // int.MinValue marks a module ID that is not found in the list, and such IDs fall
                // back to the FastMoveStandAlone entry.
                if (moduleInfo.ModuleID == int.MinValue)
                    moduleInfo = infos.GetByModuleID((int)ModuleIDEnum.FastMoveStandAlone);
                var instanceArguments = new object[] { moduleInfo.ModuleID, moduleInfo.DocumentType_HIMSA_GUID, null };

                // The observer is set before CreateUI, so office-system callbacks made during
                // startup can already reach the UI.
                Noah4Root.Instance.UIObserver = new Noah4OfficeSystemObserver(new OfficeSystemDialogService());

                ShowSplash(manufacturerToLaunchAs);
                mainWindowHandle = bootstrapper.CreateUI(new OfficeSystemRootProvider(() => Noah4Root.Instance), Properties.Settings.Default, remoteFittingInitiationData, instanceArguments);
                // A zero handle here returns from the method straight away. The check after the
                // catch below is reached with a zero handle only when an exception happened before
                // the handle was assigned.
                if (mainWindowHandle == IntPtr.Zero)
                    return;

                remoteFittingMessageManager.StartListeningToMessages();
            }
            catch (Exception ex)
            {
                ShowAndLogErrorMessage(ex, bootstrapper);
            }

            if (mainWindowHandle == IntPtr.Zero)
            {
                Noah4Root.Instance.Shutdown();
                return;
            }

            try
            {
                // The action is assigned before RunApplication, so it is in place when the
                // bootstrapper invokes it. It performs a remote-fitting initiation when data came
                // with the launch, and an automatic Telehear login otherwise.
                bootstrapper.PostStartupAction = () =>
                {
                    if (AppConfigSettings.GetAppSettingBool("ShowTechnicalToolbox").GetValueOrDefault())
                    {
                        MenuManager.Instance.CreateNoahRegistrationMenuItems();
                    }

                    if (remoteFittingInitiationData != null)
                    {
                        remoteFittingMessageManager.HandleRemoteFittingInitiationMessage(remoteFittingInitiationData, isStartup: true);
                    }
                    else
                    {
                        remoteFittingMessageManager.InitiateAutomaticTelehearLogin();
                    }
                };

                bootstrapper.RunApplication();
            }
            catch {}
            finally
            {
                Noah4Root.Instance.Shutdown();
                remoteFittingMessageManager.StopListeningToMessagesAsync().AwaitSynchronously();
            }
        }

        /// <summary>
        /// Any action that contains "register" is consumed here and returns true, so Main exits,
        /// even when it matches none of the four exact action names. The Noah root is shut down in
        /// every case.
        /// </summary>
        private static bool RegisterModule(string initialAction, ModuleIDEnum manufacturerToLaunchAs)
        {
            if (!initialAction.Contains("register"))
            {
                return false;
            }

            try
            {
                // The lookup and "unregisterall" use the list that includes dead manufacturers,
                // while "registerall" walks ManufacturerInfos. In both bulk loops, only
                // Primary-category modules are affected.
                var infos = AllEvenDeadManufacturerInfos.Instance;
                var moduleInfo = infos.GetByModuleID((int)manufacturerToLaunchAs);

                if (moduleInfo.ModuleID == int.MinValue)
                    moduleInfo = infos.GetByModuleID((int)ModuleIDEnum.FastMoveStandAlone);

                Noah4Root.Instance.UIObserver = new Noah4OfficeSystemObserver(new OfficeSystemDialogService());

                if (initialAction.Equals("register", StringComparison.InvariantCultureIgnoreCase))
                {
                    Noah4Root.Instance.RegisterWithNoah(moduleInfo, false);
                }
                else if (initialAction.Equals("unregister", StringComparison.InvariantCultureIgnoreCase))
                {
                    Noah4Root.Instance.Unregister(moduleInfo);
                }
                else if (initialAction.Equals("unregisterall", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (IManufacturerInfo info in AllEvenDeadManufacturerInfos.Instance)
                    {
                        if (info.Noah4ModuleCategory == Noah4ModuleCategory.Primary)
                        {
                            Noah4Root.Instance.Unregister(info);
                        }
                    }
                }
                else if (initialAction.Equals("registerall", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (IManufacturerInfo info in ManufacturerInfos.Instance)
                    {
                        if (info.Noah4ModuleCategory == Noah4ModuleCategory.Primary)
                        {
                            Noah4Root.Instance.RegisterWithNoah(info, true);
                        }
                    }
                }
            }
            finally
            {
                Noah4Root.Instance.Shutdown();
            }

            return true;
        }

        private static void ShowSplash(ModuleIDEnum manufacturerToLaunchAs)
        {
            try
            {
                var uri = new Uri(Assembly.GetExecutingAssembly().Location);
                string assemblyPath = Path.GetDirectoryName(uri.LocalPath);
                if (!string.IsNullOrEmpty(assemblyPath))
                {
                    string splashPath = Path.Combine(assemblyPath, "ProFit.Application.Splash.exe");

                    // The splash runs as a separate process and receives the module enum name as
                    // its argument. Any failure to start it is ignored, so startup continues
                    // without a splash.
                    Process.Start(splashPath, manufacturerToLaunchAs.ToString());
                }
            }
            catch {}
        }

        private static void ShowAndLogErrorMessage(Exception exception, ProFitBootstrapper bootstrapper)
        {
            bootstrapper.LogError(exception);
            // The error is logged once, then one message box is shown for each exception in the
            // InnerException chain. Each box uses that exception's message as the caption and its
            // stack trace as the text.
            while (exception != null)
            {
                MessageBox.Show(exception.StackTrace, exception.Message);
                exception = exception.InnerException;
            }
        }

        private static bool IsRemoteFittingStartingAction(string initialAction)
        {
            return initialAction.StartsWith(REMOTE_PROGRAMMING_PROTOCOL, StringComparison.InvariantCulture);
        }
    }
}
