/*
 * Runs the setup application as a single instance, sets up log4net from the command-line
 * arguments, and logs assembly loading and unhandled UI exceptions. OnStartup takes a named mutex,
 * then hooks the AppDomain load and resolve events and the dispatcher exception event. It creates
 * the logs folder before configuring logging, so the log4net environment variable and the folder
 * exist first. Both resolve handlers share one field that suppresses repeated log lines for the
 * same failing name. An unhandled dispatcher exception is logged level by level, reported through
 * ProgramArgumentMode, and ends the application with an exit code taken from the innermost
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using log4net;
using log4net.Config;
using ProFit.Framework.UnhandledExceptions;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.Translation;
using ProFit.Setup.ViewModel;

namespace ProFit.Setup
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Last type or assembly name logged by either resolve handler; a name repeated back to
        /// back is logged once, but names that alternate are logged each time.
        /// </summary>
        private string _previousResolutionFailure;
        /// <summary>
        /// Named mutex requested as initially owned; only the process that actually obtains
        /// ownership passes the WaitOne in OnStartup, which is how a second copy detects the first
        /// and shuts down.
        /// </summary>
        private static readonly System.Threading.Mutex mutex = new System.Threading.Mutex(true, "ProFit.Setup.0");

        protected override void OnStartup(StartupEventArgs e)
        {
            // Zero timeout makes the check return at once instead of waiting for another running
            // instance to release the mutex.
            if (mutex.WaitOne(TimeSpan.Zero, true))
            {
                base.OnStartup(e);
                BindToAppDomainEvents();
                DispatcherUnhandledException += App_DispatcherUnhandledException;

                // The working directory is moved to the executable's folder so the relative config
                // path passed to XmlConfigurator below resolves there, whatever directory the
                // setup was launched from.
                Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                var programArgMode = ProgramArgumentMode.Instance;
                programArgMode.Args = e.Args;
                // Runs before either logging branch so the LOG4NET_COMMONAPPDATA environment
                // variable and the log folder are in place when log4net is configured.
                CreateLogsFolder();
                if (programArgMode.IsLoggingWithFileName)
                {
                    Log4NetAppender.Log(programArgMode.FileName);
                    LogInitialMessage();
                }
                else
                {
                    _ = programArgMode.IsLogging;
                    XmlConfigurator.Configure(new FileInfo("ProFit.Setup.dll.config"));
                    LogInitialMessage();
                }
            }
            else
            {
                Shutdown();
            }
        }

        private static void LogInitialMessage()
        {
            var log = LogManager.GetLogger(typeof(App));
            var date = DateTime.Now;
            var curtime = date.ToString("HH:mm:ss.ff", CultureInfo.CurrentCulture);
            // StartTime and the logged timestamp come from the same DateTime.Now reading, so they
            // always match.
            ProgramArgumentMode.Instance.StartTime = date.TimeOfDay;
            log.Info(date.ToShortDateString() + " " + curtime + " Logging started.");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ProgramArgumentMode.Instance.StopTracking();
            base.OnExit(e);
            DispatcherUnhandledException -= App_DispatcherUnhandledException;
        }

        private void BindToAppDomainEvents()
        {
            AppDomain.CurrentDomain.AssemblyLoad += CurrentDomain_AssemblyLoad;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.TypeResolve += CurrentDomain_TypeResolve;
        }

        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            // Assembly.Location throws NotSupportedException for dynamic assemblies, so those are
            // skipped.
            if (!args.LoadedAssembly.IsDynamic)
            {
                LogManager.GetLogger(typeof(App)).Info("Loaded assembly: " + args.LoadedAssembly.Location);
            }
        }

        private Assembly CurrentDomain_TypeResolve(object sender, ResolveEventArgs args)
        {
            if (_previousResolutionFailure != args.Name)
            {
                _previousResolutionFailure = args.Name;
                LogManager.GetLogger(typeof(App)).Info("Failed to resolve type: " + args.Name);
            }
            // Returning null supplies no type; like the assembly handler below, this handler only
            // logs.
            return null;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            if (_previousResolutionFailure != args.Name)
            {
                _previousResolutionFailure = args.Name;

                if (args.Name.StartsWith("PresentationFramework") || args.Name.Contains("XmlSerializers"))
                {
                    // These are DLLs that get resolved eventually. We can safely ignore their failures to resolve.
                    return null;
                }

                // Resources
                var parts = args.Name.Split(',');
                if (parts[0].EndsWith(".resources"))
                {
                    if (parts.Length > 2 && !parts[2].EndsWith("neutral"))
                    {
                        // We don't care about resources that are not culture-neutral. Only those that are for the current culture.
                        return null;
                    }
                }

                LogManager.GetLogger(typeof(App)).Info("Failed to resolve assembly: " + args.Name);
            }

            return null;
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            var log = LogManager.GetLogger(typeof(App));

            log.Info("App_DispatcherUnhandledException");

            // Marking the exception handled keeps WPF from terminating the process itself, so the
            // steps below control logging, reporting and the exit code.
            e.Handled = true;

            ShowError(e);

            ExitCode(e, log);
        }

        private void ExitCode(DispatcherUnhandledExceptionEventArgs e, ILog log)
        {
            int exitCode;
            var err = GetInnermostException(e) as SilentException;
            // Only an innermost SilentException supplies its ErrorCode; any other exception, or a
            // SilentException that itself has an inner exception, gives -1.
            exitCode = err != null ? err.ErrorCode : -1;
            log.Info("Exit code: " + exitCode.ToString(CultureInfo.InvariantCulture));
            Shutdown(exitCode);
        }

        private static void ShowError(DispatcherUnhandledExceptionEventArgs e)
        {
            var log = LogManager.GetLogger(typeof(App));
            var exception = e.Exception;
            var keyValues = new Dictionary<string, string>();
            // The summary starts with the outer message and trace; the loop then appends every
            // level again, the outermost included, each labelled Inner.
            var sb = new StringBuilder(exception.Message);
            sb.Append("Stack Trace: " + exception.StackTrace);
            while (exception != null)
            {
                log.Fatal("========================================");
                log.Fatal("Source: " + exception.Source);
                log.Fatal("Message: " + exception.Message);
                log.Fatal("Trace: " + exception.StackTrace);
                log.Fatal("========================================");

                sb.AppendLine();
                sb.Append("Inner: " + exception.Message);
                sb.Append("Stack Trace: " + exception.StackTrace);

                // In logging mode one modal message box per chain level shows its stack trace,
                // each blocking until dismissed.
                if (ProgramArgumentMode.Instance.IsLogging)
                {
                    MessageBox.Show(exception.StackTrace);
                }

                exception = exception.InnerException;
            }

            keyValues.Add("InspireInstall Error", sb.ToString());

            // The whole chain is reported as a single dictionary entry.
            ProgramArgumentMode.Instance.TrackException(keyValues);
        }

        private static Exception GetInnermostException(DispatcherUnhandledExceptionEventArgs e)
        {
            var exception = e.Exception;
            // Walks to the deepest InnerException; an exception with no inner exception is
            // returned unchanged.
            while (exception.InnerException != null)
            {
                exception = exception.InnerException;
            }
            return exception;
        }

        private void CreateLogsFolder()
        {
            var basePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Environment.SetEnvironmentVariable("LOG4NET_COMMONAPPDATA", basePath);

            var folder = AppSettings.LogFilesDirectory;
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
    }
}
