using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using log4net;

namespace ProFit.Setup.InstallProcess
{
    /// <summary>
    /// Runs one install step by its ExecType: an MSI package (Msi, ZeroTouch) through Windows Installer (MsiInstall), an
    /// executable (ExeInstall), only its registry entries (Reg), or a zip archive unpacked into the
    /// install location (Zip); a Test step runs nothing. It prompts for the step's disk when the file
    /// is not there, copies the file off removable media first, and passes the steps' events on.
    /// </summary>
    public class SoftwareInstall
    {
        private readonly ILog _log = LogManager.GetLogger(typeof(SoftwareInstall));
        private bool _rollback;

        public event EventHandler<CancelEventArgs> CancelEvent;

        public event EventHandler<DiskPromptEventArgs> DiskPromptEvent;

        public event EventHandler<EventArgs> CompleteEvent;

        public event EventHandler<EventArgs> ErrorEvent;

        public event EventHandler<SilentExceptionEventArgs> SilentExceptionEvent;

        public event EventHandler<EventArgs> ProgressChanged;

        public InstallItem InstallData { get; private set; }

        public SoftwareInstall(InstallItem installData)
        {
            InstallData = installData;
        }

        /// <summary>
        /// A rolled-back step removes what it installed (an MSI package is run with REMOVE=ALL).
        /// </summary>
        public void SetRollback(bool rollback)
        {
            _rollback = rollback;
        }

        public void Execute()
        {
            InstallData.PropertyChanged += InstallData_PropertyChanged;
            try
            {
                if (InstallData.InstallDisk > 0 && !_rollback && !File.Exists(InstallData.Executable))
                {
                    DiskPromptEvent?.Invoke(this, new DiskPromptEventArgs(InstallData.InstallDisk, InstallData.Executable));
                }

                switch (InstallData.InstallType)
                {
                    case InstallItem.SoftwareInstallType.Msi:
                    case InstallItem.SoftwareInstallType.ZeroTouch:
                        var msi = new MsiInstall(InstallData);
                        msi.DebugMode(InstallData.DebugMode);
                        if (_rollback)
                        {
                            msi.SetRollback();
                        }
                        CacheInstaller();
                        msi.CancelEvent += Step_CancelEvent;
                        msi.ErrorEvent += Step_ErrorEvent;
                        msi.ExceptionEvent += Step_ExceptionEvent;
                        msi.Execute();
                        break;
                    case InstallItem.SoftwareInstallType.Exe:
                        InstallData.RollbackMode = _rollback;
                        CacheInstaller();
                        var exe = new ExeInstall(InstallData);
                        exe.ErrorEvent += Step_ErrorEvent;
                        exe.ExceptionEvent += Step_ExceptionEvent;
                        exe.Execute();
                        break;
                    case InstallItem.SoftwareInstallType.Reg:
                        InstallData.InstallState = new RegistryEntries().RunRegistryKeys(InstallData) ? InstallItem.State.Complete : InstallItem.State.Fail;
                        break;
                    case InstallItem.SoftwareInstallType.Zip:
                    case InstallItem.SoftwareInstallType.ZipOnly:
                        InstallData.InstallState = InstallItem.State.Executing;
                        CacheInstaller();
                        ZipFile.ExtractToDirectory(InstallData.Executable, InstallData.InstallLocation, true);
                        InstallData.CleanupTemp();
                        InstallData.PercentageComplete = 100;
                        InstallData.InstallState = new RegistryEntries().RunRegistryKeys(InstallData) ? InstallItem.State.Complete : InstallItem.State.Fail;
                        break;
                    default:
                        _log.Info("Test step, nothing to run: " + InstallData.Name);
                        InstallData.InstallState = InstallItem.State.Complete;
                        break;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Install step " + InstallData.Name, ex);
                InstallData.InstallState = InstallItem.State.Exception;
                Step_ExceptionEvent(this, EventArgs.Empty);
            }
            finally
            {
                InstallData.PropertyChanged -= InstallData_PropertyChanged;
            }

            CompleteEvent?.Invoke(this, EventArgs.Empty);
        }

        private void CacheInstaller()
        {
            if (!InstallData.Cached)
            {
                InstallData.CreateTemp();
            }
        }

        private void InstallData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PercentageComplete")
            {
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Windows Installer asks on each message whether to go on; the user's cancel stops the step.
        /// </summary>
        private void Step_CancelEvent(object sender, CancelEventArgs e)
        {
            CancelEvent?.Invoke(this, e);
            if (e.Cancel)
            {
                InstallData.Canceled = true;
            }
        }

        private void Step_ErrorEvent(object sender, EventArgs e)
        {
            ErrorEvent?.Invoke(this, e);
        }

        /// <summary>
        /// A silent run ends with the code the step reports; otherwise the error is shown as one.
        /// </summary>
        private void Step_ExceptionEvent(object sender, EventArgs e)
        {
            if (ProgramArgumentMode.Instance.IsSilent)
            {
                SilentExceptionEvent?.Invoke(this, new SilentExceptionEventArgs(InstallData.ReportThisErrorCode));
            }
            else
            {
                ErrorEvent?.Invoke(this, e);
            }
        }
    }
}
