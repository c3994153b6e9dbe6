/*
 * Wraps an Applications instance built from the setup view model and exposes its install list,
 * location, enable flag and features to the setup UI. Its events pass on those raised by
 * Applications, with this model as the sender, so listeners never subscribe to Applications
 * directly. The error-message relay is attached when the model is built, and the other relays are
 * attached when Install runs. After a run, Failed and RebootRequired read the per-item states in
 * Installs to sum up the result.
 */
using System;
using System.Collections.Generic;
using log4net;
using ProFit.Setup.InstallProcess;
using ProFit.Setup.ViewModel;
using ProFit.Setup.Interfaces;

namespace ProFit.Setup.Model;

public class SetupModel : NotifyPropertyChanged
{

    public event EventHandler<DiskPromptEventArgs> DiskPromptEvent;
    public event EventHandler<InstallItemCompleteEventArgs> InstallItemCompleteEvent;
    public event EventHandler<EventArgs> InstallErrorMsgEvent;
    public event EventHandler<EventArgs> InstallStepEvent;
    public event EventHandler<EventArgs> InstallCompleteEvent;
    public event EventHandler<SilentExceptionEventArgs> SilentExceptionEvent;

    private string _local;

    private Applications Applications { get; set; }
    public SetupModel(SetupViewModel svm)
    {
        Applications = new Applications(svm);
        // Attached in the constructor so error messages reach listeners even before Install is
        // called.
        Applications.InstallErrorMsgEvent += Applications_InstallErrorMsgEvent;
    }

    public Installs Installs => Applications.Installs;

    public string InstallErrorMessage => Applications.InstallErrorMessage;


    public string InstallLocation
    {
        get => Applications.InstallLocation;
        set => Applications.InstallLocation = value;
    }

    public bool InstallEnabled
    {
        get => Applications.InstallEnabled;
        set => Applications.InstallEnabled = value;
    }

    public FeatureViewModel FeatureViewModel => Applications.FeatureViewModel;

    public void CancelInstall()
    {
        Applications.CancelInstall();
    }

    public void Install()
    {
        // These relays are attached before Applications.Install starts, so events raised from
        // inside that call already have a handler.
        Applications.DiskPromptEvent += Applications_DiskPromptEvent;
        Applications.InstallItemCompleteEvent += Applications_InstallItemCompleteEvent;
        Applications.InstallCompleteEvent += Applications_InstallCompleteEvent;
        Applications.InstallStepEvent += Applications_InstallStepEvent;
        Applications.SilentExceptionEvent += ThrowSilentException;


        Applications.Install(FeatureViewModel.InstallLocation);
    }

    private void Applications_InstallStepEvent(object sender, EventArgs e)
    {
        // Raises a new EventArgs with this model as the sender and drops the original arguments.
        InstallStepEvent?.Invoke(this, new EventArgs());
    }

    public bool Failed
    {
        get
        {
            var failed = false;
            ApplicationException caughtException = null;

            foreach (var item in Installs.InstallDataList)
            {
                // Success, Reboot and None are the states that do not count as failure, so an item
                // that was never run does not fail the setup.
                if (item.InstallState != InstallItem.State.Success && item.InstallState != InstallItem.State.Reboot && item.InstallState != InstallItem.State.None)
                {
                    if (ProgramArgumentMode.Instance.IsSilent)
                    {
                        // In silent mode each failing item replaces the pending exception. The
                        // exception thrown holds the last failing item's code as invariant-culture
                        // text.
                        caughtException = new ApplicationException(item.ReportThisErrorCode.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Outside silent mode the exit code is overwritten for each failing item.
                        // With failures coded 5 and then 7, ExitCode ends as 7.
                        ProgramArgumentMode.Instance.ExitCode = item.ReportThisErrorCode;
                    }
                    failed = true;
                }
            }
            if (caughtException != null)
            {
                // The exception is thrown only after the whole list has been scanned. So in silent
                // mode a failure makes this getter throw instead of returning true.
                throw caughtException;
            }

            return failed;
        }
    }

    public List<int> GetInstallSizes => Applications.GetCurrentItemSize;

    public bool RebootRequired
    {

        get
        {
            // Returns true at the first item in the Reboot state. An empty list gives false.
            foreach (var item in Installs.InstallDataList)
            {
                if (item.InstallState == InstallItem.State.Reboot)
                {
                    return true;
                }
            }
            return false;
        }

    }

    void Applications_DiskPromptEvent(object sender, DiskPromptEventArgs e)
    {
        DiskPromptEvent?.Invoke(this, e);
    }
    private void Applications_InstallCompleteEvent(object sender, EventArgs e)
    {
        InstallCompleteEvent?.Invoke(this, e);
    }

    void Applications_InstallErrorMsgEvent(object sender, EventArgs e)
    {
        InstallErrorMsgEvent?.Invoke(this, e);
    }

    void Applications_InstallItemCompleteEvent(object sender, InstallItemCompleteEventArgs e)
    {
        InstallItemCompleteEvent?.Invoke(this, e);
    }

    private void ThrowSilentException(object sender, SilentExceptionEventArgs e)
    {
        // Logs at info level, then passes the same arguments on unchanged.
        var logger = LogManager.GetLogger(typeof(SetupModel));
        logger.Info("SetupModel ThrowSilentException");
        SilentExceptionEvent?.Invoke(this, e);
    }

    public string Local
    {
        get => _local;
        set => SetProperty(ref _local, value, nameof(Local));
    }

    private bool _installCancelled = false;

    internal void CheckInstallLocation()
    {
        Applications.CheckInstallLocation();
    }

    /// <summary>
    /// Starting and stopping the monitoring go straight to Applications; this model keeps no
    /// monitoring state of its own.
    /// </summary>
    internal void StartMonitoringInstallLocation() => Applications.StartMonitoringInstallLocation();

    internal void StopMonitoringInstallLocation() => Applications.StopMonitoringInstallLocation();

    public bool InstallCancelled { get => _installCancelled; set => SetProperty(ref _installCancelled, value, nameof(InstallCancelled)); }
}
