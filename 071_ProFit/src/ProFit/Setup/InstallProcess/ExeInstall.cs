/*
 * Runs an install item's executable as a child process and records the outcome on the item.
 * Execute opens a log file per setup name and passes a single item to RunInstall, or a composite
 * item to RunCompositeInstall, which runs each child through RunInstall and folds their states
 * into the parent. While the parent's state stays Executing, a background thread steps its
 * PercentageComplete, and both run methods poll until that thread ends. Every message goes to
 * log4net and to the file. ErrorEvent is raised on a timeout, and ExceptionEvent when an exception
 * is caught.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using ProFit.Setup.Translation;
using log4net;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// This is the module that handles the EXE Installs. 
    /// </summary>

    internal class ExeInstall
    {
        #region Instance Vars & Properties
       
        private readonly ILog _log = LogManager.GetLogger(typeof(ExeInstall));
        /// <summary>
        /// The item given to the constructor; FillProgress always reports against it, even while
        /// RunInstall is handling a child of a composite.
        /// </summary>
        private InstallItem _installData;

        #endregion               

        #region Constructor/Destructor
        /// <summary>
        /// Constructor - Pass in the necessary xml item that has the parameters in it that we require to install the package.
        /// </summary>
        /// <param name="id"></param>
        public ExeInstall(InstallItem id)
        {
            _installData = id;
        }

        #endregion        
         
        #region Public Members
        
        /// <summary>
        /// This will kick off the installation developed in the constructor and installation string we are passed into the constructor. 
        /// </summary>
        public void Execute()
        {
            // append: false overwrites any earlier log for the same SetupName, and the writer is
            // disposed once either run method returns.
            using (StreamWriter sw = new StreamWriter(Path.Combine(AppSettings.LogFilesDirectory, "II_" + _installData.SetupName + ".log"), append: false))
            {
                if (_installData is InstallCompositeItem)
                {
                    RunCompositeInstall(sw, (InstallCompositeItem)_installData);
                }
                else
                {
                    RunInstall(sw, _installData);
                }
            }
        }

        #endregion       
 
        #region Internal Members

        /// <summary>
        /// A level outside the enum throws ArgumentOutOfRangeException before anything is written
        /// to the file. The timestamp uses a 12-hour clock with no AM/PM marker.
        /// </summary>
        private void LogMessage(StreamWriter writer, LocalLogLevel level, string message, Exception ex = null)
        {
            switch (level)
            {
                case LocalLogLevel.Info:
                    _log.Info(message, ex);
                    break;
                case LocalLogLevel.Debug:
                    _log.Debug(message, ex);
                    break;
                case LocalLogLevel.Error:
                    _log.Error(message, ex);
                    break;
                case LocalLogLevel.Fatal:
                    _log.Fatal(message, ex);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(level), level, null);
            }

            writer.WriteLine("[" + DateTime.Now.ToString("hh:mm:ss.ff", CultureInfo.CurrentCulture) + "]: " + message);
            if (ex != null)
            {
                writer.WriteLine("Exception: " + ex.Message);
                writer.WriteLine("Stack Trace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// progressFlag is false for composite children, because RunCompositeInstall runs the
        /// progress thread itself. After an exception the item's temporary files are still cleaned
        /// up and completion is still logged.
        /// </summary>
        private void RunInstall(StreamWriter sw, InstallItem installItem, bool progressFlag = true)
        {
            LogMessage(sw, LocalLogLevel.Info, "Starting EXE Install: " + installItem.Name);
            installItem.InstallState = InstallItem.State.Executing;
            installItem.InstallCache = InstallItem.Caching.Installing;
            LogMessage(sw, LocalLogLevel.Info, "Running Executable: " + installItem.Executable);
            LogMessage(sw, LocalLogLevel.Info, "Command Line: " + installItem.CommandLine);
            LogMessage(sw, LocalLogLevel.Info, "Executable Line: " + installItem.Executable);
            LogMessage(sw, LocalLogLevel.Info, "InstallLocation Line: " + installItem.InstallLocation);

            try
            {
                // The thread is created even when it is not started, and the wait loop at the end
                // is gated on progressFlag as well.
                Thread progress = new Thread(FillProgress);

                if (progressFlag)
                {
                    progress.Start();
                }

                // Both streams are redirected so the process output can be logged if the install
                // fails.
                var startInfo = new ProcessStartInfo(installItem.Executable, installItem.CommandLine)
                {
                    RedirectStandardError = true,
                    RedirectStandardOutput = true
                };

                // When the executable path contains InstallLocation, the process runs from the
                // executable's own folder in a hidden window.
                if (!string.IsNullOrEmpty(installItem.InstallLocation) && installItem.Executable.Contains(installItem.InstallLocation))
                {
                    startInfo.WorkingDirectory = Path.GetDirectoryName(installItem.Executable);
                    startInfo.UseShellExecute = false;
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                // A relative path with a separator is resolved against the current directory: on
                // Windows, Executable "tools\setup.exe" gives working directory <current>\tools
                // and FileName <current>\tools\setup.exe. Path.Combine leaves an absolute
                // subdirectory unchanged.
                if (string.IsNullOrEmpty(startInfo.WorkingDirectory) && installItem.Executable.Contains(Path.DirectorySeparatorChar))
                {
                    var subDirectory = installItem.Executable.Substring(0, installItem.Executable.LastIndexOf(Path.DirectorySeparatorChar));
                    var executableName = installItem.Executable.Substring(installItem.Executable.LastIndexOf(Path.DirectorySeparatorChar)+1);
                    startInfo.WorkingDirectory = Path.Combine(Directory.GetCurrentDirectory(), subDirectory);
                    startInfo.FileName = Path.Combine(startInfo.WorkingDirectory, executableName);
                }

                LogMessage(sw, LocalLogLevel.Info, "Set Working Directory to: " + startInfo.WorkingDirectory);
                Process p = Process.Start(startInfo);
                // Both streams are read asynchronously from the start, so a full pipe cannot block
                // the process; the results are used only on failure paths.
                var outputTask = p.StandardOutput.ReadToEndAsync();
                var errorTask = p.StandardError.ReadToEndAsync();

                // 18,000,000 milliseconds is a five-hour limit.
                if (p.WaitForExit(18000000) == false)
                {
                    // On timeout the item fails without running its registry entries.
                    installItem.InstallState = InstallItem.State.Fail;
                    // Both redirected streams are drained in the background while waiting; the
                    // timed-out process is killed so the readers can finish.
                    p.Kill();
                    var output = outputTask.Result;
                    if (string.IsNullOrWhiteSpace(output) == false)
                    {
                        LogMessage(sw, LocalLogLevel.Fatal, "EXE Output: " + output);
                    }

                    var error = errorTask.Result;
                    if (string.IsNullOrWhiteSpace(error) == false)
                    {
                        LogMessage(sw, LocalLogLevel.Fatal, "EXE Error: " + error);
                    }

                    if (ErrorEvent != null)
                    {
                        ErrorEvent(this, new EventArgs());
                    }
                }
                else
                {
                    
                    LogMessage(sw, LocalLogLevel.Info, installItem.Name + " was installed with exit code: " + p.ExitCode);
                    // Exit code 0 gives Complete and 3010 gives Reboot. 1638 is logged as a newer
                    // version already installed and gives Complete only when
                    // SkipNewVersionFoundFailure is set. Any other code fails the item, logs its
                    // output and records it as the failed installer.
                    switch (p.ExitCode)
                    {
                        case 0:
                            installItem.InstallState = InstallItem.State.Complete;
                            break;

                        case 3010:
                            installItem.InstallState = InstallItem.State.Reboot;
                            break;

                        case 1638:
                            LogMessage(sw, LocalLogLevel.Info, "EXE Upgrade Skip Check: " + installItem.SkipNewVersionFoundFailure);
                            
                            if (installItem.SkipNewVersionFoundFailure)
                            {
                                installItem.InstallState = InstallItem.State.Complete;
                            }
                            else
                            {
                                installItem.InstallState = InstallItem.State.Fail;
                                LogMessage(sw, LocalLogLevel.Fatal, "EXE Error: A newer version is installed!");
                                ProgramArgumentMode.Instance.FailedInstaller = installItem.Name;
                            }
                       
                            break;

                        default:

                            installItem.InstallState = InstallItem.State.Fail;
                            var output = outputTask.Result;
                            if (string.IsNullOrWhiteSpace(output) == false)
                            {
                                LogMessage(sw, LocalLogLevel.Fatal, "EXE Output: " + output);
                            }

                            var error = errorTask.Result;
                            if (string.IsNullOrWhiteSpace(error) == false)
                            {
                                LogMessage(sw, LocalLogLevel.Fatal, "EXE Error: " + error);
                            }

                            ProgramArgumentMode.Instance.FailedInstaller = installItem.Name;
                            break;
                    }

                    // Registry entries run after any exit code, and if they fail, even a Complete
                    // or Reboot state becomes Fail.
                    RegistryEntries re = new RegistryEntries();
                    if (re.RunRegistryKeys(installItem) == false)
                    {
                        LogMessage(sw, LocalLogLevel.Fatal, "EXE Registry Failure: Registry Keys didn't complete correctly");
                        installItem.InstallState = InstallItem.State.Fail; 
                    }
                }

                // FillProgress stops once the state leaves Executing, so for a single item this
                // waits at most about one two-second sleep.
                while (progress.IsAlive && progressFlag)
                {
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                installItem.InstallState = InstallItem.State.Exception;
                LogMessage(sw, LocalLogLevel.Fatal, ex.Message);

                if (ExceptionEvent != null)
                {
                    ExceptionEvent(this, new EventArgs());
                }
            }
            finally
            {
                // Runs whether the install succeeded, failed or threw.
                installItem.CleanupTemp();
            }

            LogMessage(sw, LocalLogLevel.Info, installItem.Name + " install Completed!");
        }

        /// <summary>
        /// Children run one after another, and a failed child does not stop the ones after it.
        /// </summary>
        private void RunCompositeInstall(StreamWriter sw, InstallCompositeItem installItems)
        {
            _installData.InstallState = InstallItem.State.Executing;
            _installData.InstallCache = InstallItem.Caching.Installing;
            Thread progress = new Thread(FillProgress);
            progress.Start();

            foreach (var installItem in installItems.GetInstallItems())
            {
                RunInstall(sw, installItem, false);
                // Exception outranks Fail, which outranks Reboot, and a worse parent state is
                // never downgraded; e.g. children ending Reboot, Fail, Complete leave the parent
                // at Fail.
                if (installItem.InstallState == InstallItem.State.Exception)
                {
                    _installData.InstallState = InstallItem.State.Exception;
                }
                else if (installItem.InstallState == InstallItem.State.Fail && _installData.InstallState != InstallItem.State.Exception)
                {
                    _installData.InstallState = InstallItem.State.Fail;
                }
                else if (installItem.InstallState == InstallItem.State.Reboot && 
                         _installData.InstallState != InstallItem.State.Exception && 
                         _installData.InstallState != InstallItem.State.Fail)
                {
                    _installData.InstallState = InstallItem.State.Reboot;
                }
            }

            // A parent still at Executing means no child reported Exception, Fail or Reboot.
            // Setting Complete here also lets the progress thread end.
            if (_installData.InstallState == InstallItem.State.Executing)
            {
                _installData.InstallState = InstallItem.State.Complete;
            }

            while (progress.IsAlive)
            {
                Thread.Sleep(100);
            }

            LogMessage(sw, LocalLogLevel.Info, _installData.Name + " install Completed!");
        }

        /// <summary>
        /// Runs on its own thread while the state is Executing and raises PercentageComplete by one
        /// every two seconds: 0, 1, … 100, then back to 0. Once the state changes it sets 100 and
        /// returns.
        /// </summary>
        private void FillProgress()
        {
            double iterate = 0.0;
            while (_installData.InstallState == InstallItem.State.Executing)
            {
                _installData.PercentageComplete = iterate++;
                if (iterate > 100)
                {
                    iterate = 0;
                }

                Thread.Sleep(2000);
            }

            _installData.PercentageComplete = 100;
        }
    
        #endregion

        #region Events

        /// <summary>
        /// Raised when the process exceeds the time limit.
        /// </summary>
        public event EventHandler<EventArgs> ErrorEvent;

        /// <summary>
        /// Raised when RunInstall catches an exception.
        /// </summary>
        public event EventHandler<EventArgs> ExceptionEvent;

        #endregion 

        private enum LocalLogLevel
        {
            Info,
            Debug,
            Error,
            Fatal
        }
    }
}
