/*
 * Runs one InstallItem's MSI package through Windows Installer and records the outcome in the
 * item's InstallState. The constructor adjusts the command line, and SetRollback can turn the run
 * into a removal. Execute enables a verbose per-item log, swaps in a silent UI plus an external
 * message handler, installs, and restores the previous UI settings in finally. The handler raises
 * CancelEvent on every installer message and asks Windows Installer to stop once the subscribing
 * SoftwareInstall's item is marked Canceled.
 */
using System;
using System.ComponentModel;
using System.IO;
using log4net;
using ProFit.Setup.Translation;
using ProFit.Setup.Uninstall;

namespace ProFit.Setup.InstallProcess;

public class MsiInstall
{
    public event EventHandler<EventArgs> ErrorEvent;

    public event EventHandler<EventArgs> ExceptionEvent;

    public event EventHandler<CancelEventArgs> CancelEvent;

    private InstallItem _installData;
    private MsiInstallUIHandler _oldHandler;
    private MsiInstallUIHandler _newHandler;
    private bool _debugMode;
    private readonly ILog _log = LogManager.GetLogger(typeof(MsiInstall));

    private string msiLog = string.Empty;
    private CancelEventArgs cea = new CancelEventArgs(false);

    /// <summary>
    /// Edits the item's own Cmdline attribute: with InstallLocation "C:\Prog" and Cmdline
    /// "ADDLOCAL=ALL", it becomes INSTALLDIR="C:\Prog" ADDLOCAL=ALL REBOOT=ReallySuppress. Any
    /// REBOOT= already given is kept as is.
    /// </summary>
    public MsiInstall(InstallItem installData)
    {
        this._installData = installData;
        if (!string.IsNullOrEmpty(this._installData.InstallLocation))
            this._installData.CommandLine = "INSTALLDIR=\"" + this._installData.InstallLocation + "\" " + this._installData.CommandLine;
        if (this._installData.CommandLine.Contains("REBOOT="))
            return;
        this._installData.CommandLine += " REBOOT=ReallySuppress";
    }

    public void DebugMode(bool debugMode)
    {
        this._debugMode = debugMode;
    }

    /// <summary>
    /// Prepends "REMOVE=ALL " and sets RollbackMode. That makes CreateTemp skip copying and makes a
    /// clean run end as Fail unless RemoveFeature is set. Executable is switched only when the
    /// item's install check yields an uninstall target.
    /// </summary>
    public void SetRollback()
    {
        this.addCmdLine("REMOVE=ALL ");
        this._installData.RollbackMode = true;
        var uninstallMsi = this._installData.GetUninstallMsi();
        if (string.IsNullOrEmpty(uninstallMsi))
            return;
        this._installData.Executable = uninstallMsi;
    }

    public void Execute()
    {
        // The old log is deleted before append-mode logging is enabled, so II_<SetupName>.log
        // holds only this run.
        var msiLogPath = AppSettings.LogFilesDirectory;
        this.msiLog = Path.Combine(msiLogPath, "II_" + this._installData.SetupName + ".log");
        var msiLogFi = new FileInfo(this.msiLog);
        if (msiLogFi.Exists)
        {
            msiLogFi.Delete();
        }

        MsiInterop.MsiEnableLog(MsiInstallLogMode.Verbose, this.msiLog, MsiLogAttribute.Append);
        var zero = IntPtr.Zero;
        // Suppresses the installer's own UI except source resolution; the previous level is kept
        // in uiLevel and restored in finally.
        var uiLevel = MsiInterop.MsiSetInternalUI(MsiInstallUILevel.None | MsiInstallUILevel.SourceResOnly, ref zero);
        // Holding the delegate in a field keeps it reachable while native code calls it during the
        // install.
        this._newHandler = new MsiInstallUIHandler(this.InstallHandler);
        this._log.Info("Starting Install of: " + this._installData.Name);
        this._log.Info("Command Line: " + this._installData.CommandLine);
        try
        {
            // MsiSetExternalUI returns the handler it replaced, which finally puts back.
            this._oldHandler = MsiInterop.MsiSetExternalUI(this._newHandler, MsiInstallLogMode.ExternalUI, IntPtr.Zero);
            this._installData.InstallState = InstallItem.State.Executing;
            this._installData.InstallCache = InstallItem.Caching.Installing;
            this._log.Info("Exec = " + this._installData.Executable + " Cmdline = " + this._installData.CommandLine);
            var lastMsiError = MsiInterop.MsiInstallProduct(this._installData.Executable, this._installData.CommandLine);
            // Reboot-required ends as Reboot without applying registry entries. Any other error
            // raises ErrorEvent, records the item as FailedInstaller and ends as Fail. A clean
            // result in rollback without RemoveFeature also ends as Fail; otherwise the item
            // completes only if its registry entries apply.
            if (lastMsiError ==  MsiError.SuccessRebootRequired)
                this._installData.InstallState = InstallItem.State.Reboot;
            else if (lastMsiError !=  MsiError.Success)
            {
                if (this.ErrorEvent != null)
                    this.ErrorEvent(this, new EventArgs());
                this._log.Error("MsiError -- " + lastMsiError.ToString());
                this._log.Error("Failed MSI: " + this._installData.Name);
                ProgramArgumentMode.Instance.FailedInstaller = this._installData.Name;
                this._installData.InstallState = InstallItem.State.Fail;
            }
            else if (this._installData.RollbackMode && !this._installData.RemoveFeature)
                this._installData.InstallState = InstallItem.State.Fail;
            else if (!new RegistryEntries().RunRegistryKeys(this._installData))
                this._installData.InstallState = InstallItem.State.Fail;
            else
                this._installData.InstallState = InstallItem.State.Complete;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the registry step, raises ExceptionEvent, logs the
            // whole inner-exception chain and leaves the item in Exception state.
            if (this.ExceptionEvent != null)
                this.ExceptionEvent(this, new EventArgs());
            this._log.Error("Exception -- " + ex.ToString());
            this._log.Error("Top StackTrace -- " + ex.StackTrace);
            this.LogInnerExceptions(ex);
            this._installData.InstallState = InstallItem.State.Exception;
        }
        finally
        {
            // Runs on every path, so temp cleanup and the UI restore happen whether the install
            // succeeded, failed or threw.
            this._installData.CleanupTemp();
            if (this._oldHandler != null)
                MsiInterop.MsiSetExternalUI(this._oldHandler, MsiInstallLogMode.None, IntPtr.Zero);
            MsiInterop.MsiSetInternalUI(uiLevel, ref zero);
        }
        this._log.Info(this._installData.Name + " Install Completed!");
    }

    private void LogInnerExceptions(Exception e)
    {
        if (e.InnerException == null)
            return;
        var inner = e.InnerException;
        this._log.Error("Inner Exception: " + inner.ToString());
        this._log.Error("Inner StackTrace: " + inner.StackTrace);
        LogInnerExceptions(inner);
    }

    /// <summary>
    /// Called by Windows Installer for each message, with the same CancelEventArgs instance every
    /// time. Returning 2, the IDCANCEL dialog value, asks the installer to stop; otherwise -1 is
    /// returned.
    /// </summary>
    private int InstallHandler(nint context, uint messageType, string message)
    {
        var num = -1;
        if (this.CancelEvent != null)
            this.CancelEvent(this, this.cea);
        // When the cancel subscriber is a SoftwareInstall, its cancel flag is read.
        if (this.CancelEvent?.Target is SoftwareInstall softwareInstall && softwareInstall.InstallData.Canceled)
            num = 2;
        return num;
    }

    /// <summary>
    /// Prepends the text, so callers supply their own trailing space, as SetRollback does.
    /// </summary>
    public void addCmdLine(string p)
    {
        this._installData.CommandLine = p + this._installData.CommandLine;
    }
}
