/*
 * Follows one Bluetooth adapter, picked by its device id, through a Windows DeviceWatcher over the
 * adapter selector. It re-raises the watcher's Added, Removed and Updated events only when the
 * event id equals that id. CreateAsync is the only way to get an instance. It subscribes the
 * handlers, starts the watcher and returns only after the first enumeration finishes, so
 * subscribers attached afterwards see later changes but not the initial enumeration. Stopping is
 * shared by a failed start and by disposal: both stop the watcher, wait for OnStopped to set
 * _stoppedEvent, then detach the handlers.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using System.Diagnostics;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Foundation;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// Watches for a specific controller to be connected, enabled, and (eventually) disconnected or disabled.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows10.0.16299.0")]
public sealed class BluetoothAdapterWatcher : IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Reset before each start so that a later stop waits for this run's Stopped event and not an
    /// earlier one.
    /// </summary>
    private readonly AsyncManualResetEvent _stoppedEvent = new AsyncManualResetEvent();
    private readonly ICategorizedLogger _log;
    private readonly DeviceWatcher _deviceWatcher;
    private bool _disposedValue;
    private readonly string _deviceId;

    /// <summary>
    /// Private, so every instance is started through CreateAsync before any caller can use it.
    /// </summary>
    private BluetoothAdapterWatcher(string deviceId, ICategorizedLogger log)
    {
        _log = log;
        _deviceId = deviceId;
        string deviceSelector = BluetoothAdapter.GetDeviceSelector();
        _deviceWatcher = DeviceInformation.CreateWatcher(deviceSelector);
    }

    public static async Task<BluetoothAdapterWatcher> CreateAsync(string deviceId, ICategorizedLogger log)
    {
        log.ThrowIfNull(nameof(log));
        deviceId.ThrowIfNullOrEmpty(nameof(deviceId));

        // If starting fails or times out, the half-started watcher is disposed before the
        // exception reaches the caller.
        var watcher = new BluetoothAdapterWatcher(deviceId, log);
        try
        {
            await watcher.StartWatcherAsync().ConfigureAwait(false);
        }
        catch
        {
            await watcher.DisposeAsync().ConfigureAwait(false);
            throw;
        }

        return watcher;
    }

    private async Task StartWatcherAsync()
    {
        // Does nothing if already running.
        if (_deviceWatcher.Status > DeviceWatcherStatus.Created && _deviceWatcher.Status < DeviceWatcherStatus.Stopping)
            return;

        // Wait for the enumeration to complete so we know if the adapter is connected or not at time of start.
        var enumerationDoneEvent = new AsyncManualResetEvent();

        _stoppedEvent.Reset();
        try
        {
            // Handlers are attached before Start so that no event is missed, including an
            // enumeration that completes at once.
            _deviceWatcher.EnumerationCompleted += EnumerationDoneEventHandler;
            _deviceWatcher.Stopped += OnStopped;
            _deviceWatcher.Added += OnAdded;
            _deviceWatcher.Removed += OnRemoved;
            _deviceWatcher.Updated += OnUpdated;
            _deviceWatcher.Start();
            // The wait is skipped when enumeration has already completed. Otherwise a 10 second
            // timeout cancels it, and the resulting exception goes to the catch below.
            if (_deviceWatcher.Status != DeviceWatcherStatus.EnumerationCompleted)
            {
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    await enumerationDoneEvent.WaitAsync(cts.Token).ConfigureAwait(false);
            }
        }
        catch
        {
            await StopWatcherAndUnsubscribeEventHandlersAsync().ConfigureAwait(false);

            _deviceWatcher.EnumerationCompleted -= EnumerationDoneEventHandler;
            throw;
        }
        finally
        {
            // The local handler captures this call's event, so it is detached whether start
            // succeeded or failed.
            _deviceWatcher.EnumerationCompleted -= EnumerationDoneEventHandler;
        }

        void EnumerationDoneEventHandler(DeviceWatcher sender, object args) => enumerationDoneEvent.Set();
    }

    private void OnStopped(DeviceWatcher sender, object args)
    {
        _stoppedEvent.Set();
    }

    private async Task StopWatcherAndUnsubscribeEventHandlersAsync()
    {
        var sw = new Stopwatch();
        sw.Start();
        bool waited = false;
        try
        {
            // Any exception from Stop or from the 10 second wait is logged at debug level and
            // swallowed, so disposal always reaches the unsubscription below.
            _deviceWatcher.Stop();
            // A Stopped event is awaited only while the status is Started, EnumerationCompleted or
            // Stopping. A watcher that is Created, Stopped or Aborted skips the wait.
            if (_deviceWatcher.Status > DeviceWatcherStatus.Created && _deviceWatcher.Status < DeviceWatcherStatus.Stopped)
            {
                waited = true;
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                    await _stoppedEvent.WaitAsync(cts.Token).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _log.Debug("Caught " + ex.Message + " stopping or waiting for a device watcher to stop.", ex);
        }
        finally
        {
            // The handlers are detached even after a timeout. The elapsed time is logged only when
            // a wait actually happened.
            sw.Stop();
            if (waited) _log.Debug($"{sw.ElapsedMilliseconds}ms elapsed to stop the {nameof(DeviceWatcher)} and wait for it to raise the {nameof(DeviceWatcher.Stopped)} event.");
            _deviceWatcher.Added -= OnAdded;
            _deviceWatcher.Removed -= OnRemoved;
            _deviceWatcher.Updated -= OnUpdated;
            _deviceWatcher.Stopped -= OnStopped;
        }
    }

    private void OnRemoved(DeviceWatcher sender, DeviceInformationUpdate args)
    {
        // The watcher reports every Bluetooth adapter, so events for other adapters are dropped
        // here.
        if (args.Id == _deviceId)
            AdapterRemoved?.Invoke(sender, args);
    }

    public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>? AdapterRemoved;

    private void OnAdded(DeviceWatcher sender, DeviceInformation args)
    {
        if (args.Id == _deviceId)
            AdapterAdded?.Invoke(sender, args);
    }

    public event TypedEventHandler<DeviceWatcher, DeviceInformation>? AdapterAdded;

    private void OnUpdated(DeviceWatcher sender, DeviceInformationUpdate args)
    {
        if (args.Id == _deviceId)
            AdapterUpdated?.Invoke(sender, args);
    }

    public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate>? AdapterUpdated;

    public void Dispose()
    {
        if (!_disposedValue)
        {
            // Blocks the calling thread on the asynchronous disposal path and runs it at most once
            // through this method.
            DisposeAsync().AwaitSynchronously();
            _disposedValue = true;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await StopWatcherAndUnsubscribeEventHandlersAsync().ConfigureAwait(false);
        // Clearing the events drops every subscriber, so no handler stays referenced after
        // disposal.
        AdapterAdded = null;
        AdapterRemoved = null;
        AdapterUpdated = null;
    }
}
