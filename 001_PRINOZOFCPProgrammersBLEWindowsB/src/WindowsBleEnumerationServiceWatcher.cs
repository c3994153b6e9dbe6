/*
 * Polls the state of the Bluetooth LE enumeration Windows service once a second on a timer and
 * raises an event only when the running state differs from the last one seen.
 */
using System.Runtime.Versioning;
using System.ServiceProcess;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// Watches whether the Bluetooth LE enumeration service of an adapter runs, polling its state and
/// raising <see cref="EnumerationServiceRunningChanged"/> when it changes.
/// </summary>
[SupportedOSPlatform("windows10.0.16299.0")]
internal sealed class WindowsBleEnumerationServiceWatcher : IDisposable
{
    /// <summary>
    /// Used as both the due time and the period, so the first poll comes one second after
    /// construction.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);

    private readonly string _enumerationServiceId;
    private readonly ICategorizedLogger _log;
    private readonly Timer _timer;
    private bool _running;

    private WindowsBleEnumerationServiceWatcher(string enumerationServiceId, ICategorizedLogger log)
    {
        _enumerationServiceId = enumerationServiceId;
        _log = log;
        // Reading the state before the timer starts means the first poll reports only a real
        // change, not the initial state.
        _running = IsServiceRunning();
        _timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
    }

    public event EventHandler<bool>? EnumerationServiceRunningChanged;

    public static WindowsBleEnumerationServiceWatcher Create(string enumerationServiceId, ICategorizedLogger log)
        => new(enumerationServiceId, log);

    public void Dispose() => _timer.Dispose();

    private void Poll()
    {
        var running = IsServiceRunning();
        if (running == _running)
            return;

        _running = running;
        // The id only names the adapter in this message; the service queried is always the one
        // named by WindowsBluetoothPlatformInvokes.BluetoothLeEnumerationServiceName.
        _log.Info($"The Bluetooth LE enumeration service of {_enumerationServiceId} is {(running ? "running" : "no longer running")}.");
        EnumerationServiceRunningChanged?.Invoke(this, running);
    }

    private bool IsServiceRunning()
    {
        // Any failure to read the service, such as a service that does not exist, counts as not
        // running and is logged at debug level, so a poll can then report a stop.
        try
        {
            using ServiceController service = new(WindowsBluetoothPlatformInvokes.BluetoothLeEnumerationServiceName);
            return service.Status == ServiceControllerStatus.Running;
        }
        catch (Exception e)
        {
            _log.Debug($"Could not read the state of the Bluetooth LE enumeration service: {e.Message}", e);
            return false;
        }
    }
}
