/*
 * Keeps one Bluetooth LE advertisement watcher running only while it is wanted. It counts open
 * watches and open pauses under one async lock, and each returned Handle undoes its own count.
 * Start calls replace the watcher with one built for the new scanning mode and signal threshold,
 * restart calls stop and re-check the current one, and pause calls only add to the pause count.
 * After every count change, UpdateWatcher compares the wanted state with the watcher's status, and
 * OnReceived forwards every advertisement from whichever watcher is current.
 */
using System;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Foundation;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

/// <summary>
/// One advertisement watcher shared by a programmer connection and its aid connections. Each start
/// hands back a handle that ends that watch when disposed; each pause stops the watcher until its
/// handle is disposed. The watcher runs while at least one watch is open and no pause is.
/// </summary>
public sealed class WindowsAdvertisementCacheAndListener : IWindowsAdvertisementCacheAndListener
{
    /// <summary>
    /// Guards the counts, the watcher reference and the disposed flag; the async entry points await
    /// it, while Dispose and Handle.Dispose take it synchronously.
    /// </summary>
    private readonly AsyncLock _lock = new AsyncLock();
    private BluetoothLEAdvertisementWatcher _watcher;
    private int _openWatches;
    private int _openPauses;
    private bool _disposed;

    public event TypedEventHandler<IWindowsAdvertisementCacheAndListener, BluetoothLEAdvertisementReceivedEventArgs> Received;

    public async Task<IDisposable> StartOrRestartWatchingAdvertisementsAsync(BluetoothLEScanningMode scanningMode, short? signalStrengthMinimumValue = null)
    {
        using (await _lock.LockAsync().ConfigureAwait(false))
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // The old watcher is stopped and unhooked before it is replaced, so it raises no more
            // Received events; handles from earlier starts stay valid and still decrement the
            // shared count.
            StopWatcher();
            if (_watcher != null)
            {
                _watcher.Received -= OnReceived;
            }

            _watcher = new BluetoothLEAdvertisementWatcher { ScanningMode = scanningMode };
            _watcher.SignalStrengthFilter = new BluetoothSignalStrengthFilter { InRangeThresholdInDBm = signalStrengthMinimumValue };
            _watcher.Received += OnReceived;
            _openWatches++;
            // With two open starts and one open pause, the counts are 2 and 1, so the new watcher
            // stays stopped until the pause handle is disposed.
            UpdateWatcher();
        }

        return new Handle(this, () => _openWatches--);
    }

    public async Task<IDisposable> RestartAdvertisementWatcherAsync()
    {
        using (await _lock.LockAsync().ConfigureAwait(false))
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            // Stopping first lets UpdateWatcher start it again when it should run; if no watcher
            // has been created yet, only the count rises and nothing starts.
            StopWatcher();
            _openWatches++;
            UpdateWatcher();
        }

        return new Handle(this, () => _openWatches--);
    }

    public async Task<IDisposable> PauseAdvertisementWatcherAsync()
    {
        using (await _lock.LockAsync().ConfigureAwait(false))
        {
            _openPauses++;
            UpdateWatcher();
        }

        return new Handle(this, () => _openPauses--);
    }

    public void Dispose()
    {
        using (_lock.Lock())
        {
            _disposed = true;
            StopWatcher();
            if (_watcher != null)
            {
                _watcher.Received -= OnReceived;
            }
        }
    }

    private void OnReceived(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args) => Received?.Invoke(this, args);

    private void UpdateWatcher()
    {
        if (_watcher == null)
        {
            return;
        }

        // Once disposed, the listener never runs the watcher again, even while handles are still
        // open.
        var shouldRun = !_disposed && _openWatches > 0 && _openPauses == 0;
        var isRunning = _watcher.Status == BluetoothLEAdvertisementWatcherStatus.Started;
        if (shouldRun && !isRunning)
        {
            _watcher.Start();
        }
        else if (!shouldRun && isRunning)
        {
            _watcher.Stop();
        }
    }

    private void StopWatcher()
    {
        if (_watcher?.Status == BluetoothLEAdvertisementWatcherStatus.Started)
        {
            _watcher.Stop();
        }
    }

    /// <summary>
    /// The flag makes repeated Dispose calls release the count only once, and the release and
    /// re-check both happen under the owner's lock.
    /// </summary>
    private sealed class Handle(WindowsAdvertisementCacheAndListener owner, Action release) : IDisposable
    {
        private bool _released;

        public void Dispose()
        {
            using (owner._lock.Lock())
            {
                if (_released)
                {
                    return;
                }

                _released = true;
                release();
                owner.UpdateWatcher();
            }
        }
    }
}
