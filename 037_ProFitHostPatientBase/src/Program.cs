/*
 * Starts the patient base host. It checks the installation and reads optional remote fitting
 * initiation data from the first argument. If another instance is running, it forwards that data
 * to it or shows an error, then exits. Otherwise it picks the module ID to launch as, starts the
 * splash executable with it, and calls Run. Run builds the UI through the bootstrapper, listens
 * for remote fitting messages while the application runs, and shuts down the root and the listener
 * in a finally block.
 */
using PRINOZO.Common.Extensions.System;
using ProFit.Host.Common;
using ProFit.Host.Common.RemoteFitting;
using ProFit.OfficeSystem;
using ProFit.OfficeSystem.PatientBase;
using ProFit.OfficeSystem.PatientBase.Common;
using ProFit.OfficeSystem.PatientBase.Ui;
using ProFit.OfficeSystem.PatientBase.Ui.SelectManufacturer;
using ProFitStringEnums;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace ProFit.Host.PatientBase
{
    public class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            AssemblyLoadingHelper.Initialize();

            // Exits with no message when the installation check fails.
            if (!PatientBaseRoot.CheckIfPatientBaseInstalled())
            {
                return;
            }

            // The first argument, when present, is the path of a remote fitting initiation data
            // file; with no arguments the factory is given null.
            string remoteFittingInitiationDataFilePath = ((args.Length == 0) ? null : args[0]);
            RemoteFittingInitiationData remoteFittingInitiationData = RemoteFittingInitiationDataFactory.GetRemoteFittingInitiationData(remoteFittingInitiationDataFilePath);

            if (remoteFittingInitiationData != null)
            {
                // Only with remote fitting data: a false result ends the program before any
                // handler or window is set up.
                if (!RemoteFittingApplicationHelper.EnsureApplicationOfficeSystem(remoteFittingInitiationData, args))
                {
                    return;
                }
            }

            // Loads the translation assembly from the application base directory when it fails to
            // resolve; for any other name it returns null, so that load still fails. Registered
            // before the translated captions below are fetched.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, eventArgs) =>
            {
                if (eventArgs.Name.Contains("Zenrovio.Translation"))
                    return Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Zenrovio.Translation.dll"));

                return null;
            };

            string errorMessageCaption = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PatientBaseErrorMessageCaption);
            string actualApplicationRunningErrorMessage = PatientBaseTranslator.GetString(ProFitPatientBaseStringKeys.PatientBaseErrorAppRunning);

            //Check for another running process
            if (CheckForRunningProcess())
            {
                // A second instance with remote data sends only the file path to the running
                // instance and waits for the send to finish. It initializes external
                // configurations and a bootstrapper just to send that message.
                if (remoteFittingInitiationData != null)
                {
                    // The running instance takes over the new remote fitting session.
                    ProFitBootstrapper.InitializeExternalConfigurations();
                    ProFitBootstrapper bootstrapper = ProFitBootstrapper.Initialize(args);
                    new RemoteFittingMessageManager(bootstrapper).SendRemoteFittingInitiationMessageAsync(remoteFittingInitiationDataFilePath).AwaitSynchronously();
                }
                else
                {
                    MessageBox.Show(actualApplicationRunningErrorMessage, errorMessageCaption, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                return;
            }

            // This value stays whenever no branch below replaces it, for example when a single
            // installed name fails to parse.
            ModuleIDEnum moduleIDToLaunchAs = ModuleIDEnum.OtiHigherFreqFitting;     //default to Oticon

            if (remoteFittingInitiationData != null)
            {
                // A null result from the verification keeps the default module ID.
                moduleIDToLaunchAs = RemoteFittingApplicationHelper.VerifyApplicationManufacturer(remoteFittingInitiationData) ?? moduleIDToLaunchAs;
            }
            else if (args == null || args.Length == 0)
            {
                // Names in this exclusion list never count as installed, so they neither open the
                // selection dialog nor get launched directly.
                List<string> installedManufacturers = ProFit.Framework.Configuration.VersionNumberProvider.Instance.InstalledManufacturers
                                                            .Where(mfg => mfg != "ZenrovioCloud" && mfg != "Telriria" && mfg != "SyleVo" && mfg != "GallaVik" && mfg != "Torrefen").ToList();
                if (installedManufacturers != null && installedManufacturers.Count > 0)
                {
                    // With two or more names the user chooses; with exactly one it is launched
                    // without asking; with none the default stays.
                    if (installedManufacturers.Count > 1)
                    {
                        SelectManufacturerViewModel selectManufacturerViewModel = new SelectManufacturerViewModel(installedManufacturers.GetManufacturerModuleIDs());
                        SelectManufacturerWindow selectManufacturerWindow = new SelectManufacturerWindow { DataContext = selectManufacturerViewModel };
                        selectManufacturerWindow.ShowDialog();
                        // DialogResult is a nullable bool. Closing the dialog without confirming
                        // leaves it null or false, which shuts down the root and ends the program.
                        if (selectManufacturerWindow.DialogResult.HasValue && selectManufacturerWindow.DialogResult.Value)
                        {
                            moduleIDToLaunchAs = selectManufacturerViewModel.SelectedManufacturer;
                        }
                        else
                        {
                            PatientBaseRoot.Instance.Shutdown();

                            return;
                        }
                    }
                    else  //launch installed manufacturer
                    {
                        try
                        {
                            // Appends "Fitting" to the name, so an installed name "Abc" becomes
                            // "AbcFitting". If no such member exists, Enum.Parse throws, the
                            // exception is discarded and the default remains.
                            moduleIDToLaunchAs = (ModuleIDEnum)Enum.Parse(typeof(ModuleIDEnum), installedManufacturers[0] + "Fitting");
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            else if (args.Length > 1 && args[1].Contains("Fitting"))
            {
                // Compares every enum name with the second argument, ignoring case. Any match
                // overwrites the default, and no match keeps it. This branch runs only when
                // arguments exist but no remote data was read.
                foreach (var m in Enum.GetValues(typeof(ModuleIDEnum)))
                {
                    if (m.ToString().Equals(args[1], StringComparison.InvariantCultureIgnoreCase))
                    {
                        moduleIDToLaunchAs = (ModuleIDEnum)m;
                    }
                }
            }

            try
            {
                // Start the Splash.exe for app startup
                var assemblyURI = new Uri(Assembly.GetExecutingAssembly().Location);
                var strPath = Path.GetDirectoryName(assemblyURI.LocalPath);
                if (!string.IsNullOrEmpty(strPath))
                {
                    // The splash process gets the module ID name as its only argument. Any failure
                    // to locate or start it is ignored, so startup continues.
                    var startInfo = new ProcessStartInfo(Path.Combine(strPath, @"ProFit.Application.Splash.exe"))
                    {
                        Arguments = moduleIDToLaunchAs.ToString(),
                    };
                    Process.Start(startInfo);
                }
            }
            catch { }

            // Run does all remaining work and returns when the application ends or fails to start.
            new Program().Run(ProFitBootstrapper.Initialize(args), moduleIDToLaunchAs, remoteFittingInitiationData);
        }

        private static bool CheckForRunningProcess()
        {
            Process currentProcess = Process.GetCurrentProcess();
            bool hasAnotherRunningProcess = false;

            // In some cases (e.g. restarting for Cloud Fitting) the previous process may not <yet> be shut down and causes a second, false positive, to appear.
            // To accommodate those cases, we add a simple 3-attempt loop to check for another process, with a 1-second delay.
            // This merely hides a problem cause as there may still be an issue of something lingering around, but launching a new instance doesn't cause a full stop.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                // Counts processes sharing this executable's name. The current process is one of
                // them, so a count above 1 means another instance. Each check that still finds one
                // sleeps a second, so a lasting second instance delays the true result by about
                // three seconds.
                hasAnotherRunningProcess = Process.GetProcessesByName(currentProcess.ProcessName).Length > 1;

                if (!hasAnotherRunningProcess)
                {
                    break;
                }

                Thread.Sleep(1000);
            }

            return hasAnotherRunningProcess;
        }

        private void Run(ProFitBootstrapper bootstrapper, ModuleIDEnum manufacturerToLaunchAs, RemoteFittingInitiationData remoteFittingInitiationData)
        {
            // Stays zero unless CreateUI returns a window handle. Zero after the first try block
            // means startup failed or was cancelled.
            nint mainWindowHandle = nint.Zero;
            // Created outside the try blocks so the final finally block can stop its listener.
            RemoteFittingMessageManager messageManager = new RemoteFittingMessageManager(bootstrapper);

            try
            {
                // Make the connection to the Office System and create various helpers.
                PatientBaseRoot.Instance.UIObserver = new PatientBaseOfficeSystemObserver();
                PatientBaseRoot.Instance.DataTrackingManager.Manufacturer = manufacturerToLaunchAs.ToString();

                IPatientBaseActionToken token = null;
                var list = ManufacturerInfos.Instance;
                OfficeSystem.Interfaces.IManufacturerInfo manufacturer = list.GetByModuleID((int)manufacturerToLaunchAs);

                // A ModuleID of int.MinValue is treated as not found, and the lookup is repeated
                // with the default module ID.
                if (manufacturer.ModuleID == int.MinValue)
                {
                    // In case we could not convert the incorrect position to a valid manufacturer, default to Oticon
                    manufacturer = list.GetByModuleID((int)ModuleIDEnum.OtiHigherFreqFitting);
                }

                // Passed positionally to CreateUI: module ID, document type GUID, base directory,
                // the token (always null here) and a trailing null.
                object[] configurations = { manufacturer.ModuleID, manufacturer.DocumentType_HIMSA_GUID, AppDomain.CurrentDomain.BaseDirectory, token, null };

                mainWindowHandle = bootstrapper.CreateUI(
                    new OfficeSystemRootProvider(() => PatientBaseRoot.Instance),
                    Host.PatientBase.Properties.Settings.Default,
                    remoteFittingInitiationData,
                    configurations);

                // if the user cancels out of the window or for a startup error.
                if (mainWindowHandle == nint.Zero)
                {
                    return;
                }

                // Listening starts only once a window handle exists, so a cancelled startup never
                // opens the listener.
                messageManager.StartListeningToMessages();

                if (PatientBaseRoot.Instance.IsConnectedToPatientBaseOfficeSystem)
                {
                    PatientBaseRoot.Instance.UIObserver.CreatePatientBaseMenu();
                }

                PatientBaseRoot.Instance.DataTrackingManager.TrackPatientBaseLaunch();
                PatientBaseRoot.Instance.DataTrackingManager.TrackFirstLaunch();
                PatientBaseRoot.Instance.DataTrackingManager.TrackJoinTheCloud();
                PatientBaseRoot.Instance.DataTrackingManager.TrackProHearImport();
            }
            catch (Exception ex)
            {
                // An exception thrown before CreateUI returns leaves the handle at zero and leads
                // to shutdown. If it is thrown after a handle was returned, startup still goes on
                // to RunApplication.
                ShowAndLogErrorMessage(ex, bootstrapper);
            }

            // Stop PatientBase if there was an error starting PatientBase
            if (mainWindowHandle == nint.Zero)
            {
                PatientBaseRoot.Instance.Shutdown();

                return;
            }

            try
            {
                // Assigned before RunApplication is called. With remote data it handles the
                // initiation message with the flag true; otherwise it tries an automatic login.
                bootstrapper.PostStartupAction = () =>
                {
                    if (remoteFittingInitiationData != null)
                    {
                        messageManager.HandleRemoteFittingInitiationMessage(remoteFittingInitiationData, true);
                    }
                    else
                    {
                        messageManager.InitiateAutomaticTelehearLogin();
                    }
                };

                bootstrapper.RunApplication();
            }
            catch
            {
                // Ignore exceptions when the user closes the login window.
            }
            finally
            {
                // Runs whether RunApplication returns or throws. The root is shut down first, then
                // the program waits for the listener to stop.
                PatientBaseRoot.Instance.Shutdown();
                messageManager.StopListeningToMessagesAsync().AwaitSynchronously();
            }
        }

        private static void ShowAndLogErrorMessage(Exception exception, ProFit.Host.Common.ProFitBootstrapper bootstrapper)
        {
            // Logging system isn't available when PatientBase is starting up and launching ProFitFramework so save until later
            bootstrapper.LogError(exception);

            // Walks the inner exception chain and shows one message box per level, with the stack
            // trace as text and the message as caption. An exception wrapping one inner exception
            // shows two boxes.
            while (exception != null)
            {
                MessageBox.Show(exception.StackTrace, exception.Message);
                exception = exception.InnerException;
            }
        }
    }
}
