using System.Collections.Concurrent;
using System.Runtime.Versioning;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

[SupportedOSPlatform("windows10.0.16299.0")]
internal sealed class WindowsBluetoothAdapter : IDisposable, IAsyncDisposable, IWindowsBluetoothAdapter
{
    /// <summary>
    /// Shared across all instances and keyed by the transceiver port; the Lazy is created
    /// thread-safe, so concurrent first callers see one dictionary.
    /// </summary>
    private static readonly Lazy<ConcurrentDictionary<string, bool>>
        _openAdapters = new(true);

    private readonly BluetoothAdapter _adapter;
    private readonly BluetoothAdapterWatcher _adapterWatcher;
    private readonly AsyncQueuedPublication<bool> _adapterUsableStateChangedQueue;
    private readonly WindowsBleEnumerationServiceWatcher _serviceWatcher;
    private readonly BleTransceiverInfo _transceiverInfo;
    private readonly ICategorizedLogger _log;

    private int _disconnectEventInvokedFlag;
    private int _disposedFlag;

    private WindowsBluetoothAdapter(BluetoothAdapterWatcher watcher,
        WindowsBleEnumerationServiceWatcher serviceWatcher, BluetoothAdapter adapter,
        BleTransceiverInfo transceiverInfo, ICategorizedLogger log)
    {
        _adapterWatcher = watcher.ThrowIfNull(nameof(watcher));
        _serviceWatcher = serviceWatcher.ThrowIfNull(nameof(serviceWatcher));
        _adapter = adapter.ThrowIfNull(nameof(adapter));
        _transceiverInfo = transceiverInfo.ThrowIfNull(nameof(transceiverInfo));
        _log = log.ThrowIfNull(nameof(log));
        _adapterUsableStateChangedQueue = new AsyncQueuedPublication<bool>(HandleDeviceChangedEventAsync, log);
        ConfigureEventHandlers();
    }

    /// <summary>
    /// True until the first unusable notification; the flag is only ever set from 0 to 1.
    /// </summary>
    public bool AdapterUsable => Volatile.Read(ref _disconnectEventInvokedFlag) == 0;

    public event AsyncEventHandler<bool>? AdapterConnectionStatusChangedAsync;

    public void Dispose()
    {
        // Blocks the calling thread until asynchronous disposal completes.
        DisposeAsync().AwaitSynchronously();
    }

    public async ValueTask DisposeAsync()
    {
        // The compare-exchange makes disposal run once; later Dispose or DisposeAsync calls return
        // without doing anything.
        if (Interlocked.CompareExchange(ref _disposedFlag, 1, 0) == 0)
        {
            // Watchers are torn down before the publication queue, so no new item can be published
            // into a queue that has already been disposed.
            await _adapterWatcher.DisposeAsync().ConfigureAwait(false);
            _serviceWatcher.Dispose();
            await _adapterUsableStateChangedQueue.DisposeAsync().ConfigureAwait(false);
            // Clearing the event drops subscriber references so they are not kept alive by this
            // instance after disposal.
            AdapterConnectionStatusChangedAsync = null;
            // DisposeAsync always removes from the shared static dictionary, so an instance
            // created with an override dictionary leaves its entry in that override.
            _openAdapters.Value.TryRemove(_transceiverInfo.Port, out _);
        }
    }

    public static async Task<WindowsBluetoothAdapter> CreateAsync(BleTransceiverInfo transceiverInfo,
        ICategorizedLogger log,
        ConcurrentDictionary<string, bool>? trackOpenAdaptersOverride = null)
    {
        log.ThrowIfNull(nameof(log));
        transceiverInfo.ThrowIfNull(nameof(transceiverInfo));
        if (string.IsNullOrEmpty(transceiverInfo.Port))
            throw new ArgumentException("BleTransceiverInfo.Port cannot be null or empty.");

        //Occasionally Windows (10 x64, 20H2) can fail to report an adapter during initialization of the service watcher
        //and then immediately recognize the device, so a retry is our best option, but it will likely be a transient
        //issue.  Therefore, I've decided to leave the retry up to the engineer using this SDK.

        //Windows (I haven't clocked it) can get into a state where it is allowing two or more instances of this class
        //instantiated against the same adapter, which will immediately back itself into a corner where it won't do anything.
        //The fix is to turn the Bluetooth adapter off and on (preferrably off and on via a software-based mechanism), which
        //causes the references to be cleaned up.  That is what this override dictionary is used for in testing.  Allow it if
        //there's an override, but otherwise prevent it.  In these cases, the engineer needs to manually manage the Bluetooth
        //connection and disconnection so that Windows cleans up the references or this class needs to prevent re-entrancy in
        //another way.

        //Honestly, though, this software *should* manage it fairly well and attempt to behave in a deterministic manner via the
        //discovery, connect, disconnect, and dispose methods in the BleApplicationProgrammer implementation.

        if (trackOpenAdaptersOverride == null) trackOpenAdaptersOverride = _openAdapters.Value;

        // The port is reserved before any Windows object is created, so two concurrent callers for
        // the same port cannot both get past this point; the finally block releases the
        // reservation if creation fails.
        if (!trackOpenAdaptersOverride.TryAdd(transceiverInfo.Port, true))
        {
            log.Error($"Cannot open the Windows Bluetooth adapter {transceiverInfo.Port} " +
                      $"again, it is already open by this application.");
            throw new InvalidOperationException($"Cannot open the Windows Bluetooth adapter {transceiverInfo.Port} " +
                                                $"again, it is already open by this application.");
        }

        var sw = new System.Diagnostics.Stopwatch();
        sw.Start();
        BluetoothAdapterWatcher? adapterWatcher = null;
        WindowsBleEnumerationServiceWatcher? serviceWatcher = null;
        var returningInstanceToCaller = false;

        try
        {
            // The port string must contain a VID/PID and ID; they select the matching functioning
            // adapter and its enumeration service.
            if (!WindowsBluetoothPlatformInvokes.TryExtractVidPidAndIdFromStringByRegex(transceiverInfo.Port,
                    out var vidPidAndId))
            {
                throw new ArgumentException($"Could not extract the VID/PID and ID from {transceiverInfo.Port}");
            }

            adapterWatcher = await BluetoothAdapterWatcher.CreateAsync(transceiverInfo.Port, log)
                .ConfigureAwait(false);

            var adapterDetails = GetAdapterDetails(vidPidAndId.Vid_Pid, vidPidAndId.SerialLikeId);
            serviceWatcher = WindowsBleEnumerationServiceWatcher.Create(adapterDetails.EnumerationServiceId, log);
            var adapter = await WindowsBluetoothPlatformInvokes.GetAdapterFromIdAsync(transceiverInfo.Port, log)
                .ConfigureAwait(false);
            // The instance subscribes to watcher events in its constructor, before the enabled
            // check below; if that check throws, the watchers it holds are disposed in the finally
            // block.
            var returnValue = new WindowsBluetoothAdapter(adapterWatcher, serviceWatcher, adapter,
                transceiverInfo, log);

            var deviceInformation = await DeviceInformation.CreateFromIdAsync(transceiverInfo.Port).AsTask()
                .ConfigureAwait(false);
            if (!deviceInformation.IsEnabled)
            {
                log.Error($"Bluetooth Adapter {transceiverInfo.Port} was reported as disabled by Windows.");
                throw new InvalidOperationException(
                    $"Bluetooth Adapter {transceiverInfo.Port} was reported as disabled by Windows.");
            }

            // Runs the adapter lookup a second time after the async steps, so an adapter that
            // stopped functioning meanwhile makes creation throw; the result is discarded.
            GetAdapterDetails(vidPidAndId.Vid_Pid, vidPidAndId.SerialLikeId);

            returningInstanceToCaller = true;
            return returnValue;
        }
        finally
        {
            sw.Stop();
            log.Info($"{sw.ElapsedMilliseconds}ms elapsed attempting to create a Windows Bluetooth programmer for {transceiverInfo.Port}.");
            // On any exception, the watchers created so far are disposed and the port reservation
            // is dropped, so a failed attempt does not block a later retry on the same port.
            if (!returningInstanceToCaller)
            {
                if (adapterWatcher != null)
                    await adapterWatcher.DisposeAsync().ConfigureAwait(false);

                serviceWatcher?.Dispose();
                // Removal uses the same dictionary the port was added to, which may be the
                // override rather than the shared static one.
                trackOpenAdaptersOverride.TryRemove(transceiverInfo.Port, out _);
            }
        }

        AdapterIdentifiers GetAdapterDetails(string vidAndPid, string id)
        {
            // Takes the first connected, functioning adapter whose VID/PID and ID both match; no
            // match throws, attributed to transceiverInfo.
            var adapterDetails = WindowsBluetoothPlatformInvokes.GetConnectedAndFunctioningBluetoothAdapters(log)
                .FirstOrDefault(y => y.VidAndPid == vidAndPid && y.Id == id);
            if (adapterDetails == null)
            {
                log.Error($"Couldn't find an enabled adapter with a matching VID/PID and ID for {vidAndPid} and {id}");
                throw new ArgumentException(
                    $"Couldn't find an enabled adapter with a matching VID/PID and ID for {vidAndPid} and {id}",
                    nameof(transceiverInfo));
            }

            return adapterDetails;
        }
    }

    private async Task HandleDeviceChangedEventAsync(bool enumerationServiceRunningStatus,
        CancellationToken token)
    {
        await AdapterConnectionStatusChangedAsync.InvokeSafelyAsync(this,
                enumerationServiceRunningStatus, token)
            .ConfigureAwait(false);
    }

    private void ConfigureEventHandlers()
    {
        _adapterWatcher.AdapterRemoved += AdapterRemovedHandler;
        _adapterWatcher.AdapterUpdated += AdapterUpdatedHandler;
        _serviceWatcher.EnumerationServiceRunningChanged += EnumerationServiceRunningChangedHandler;

        void AdapterRemovedHandler(DeviceWatcher sender, DeviceInformationUpdate update)
        {
            // Removal, disable and service-stop all race on this flag; only the first handler to
            // flip it from 0 to 1 publishes false and unsubscribes, so subscribers see at most one
            // unusable notification and AdapterUsable never returns to true.
            if (Interlocked.CompareExchange(ref _disconnectEventInvokedFlag, 1, 0) == 0)
            {
                // Publishing goes through the queue rather than raising the event directly, so
                // subscribers run asynchronously and do not block the watcher's callback thread.
                _adapterUsableStateChangedQueue.PublishItem(false);
                UnsubscribeFromAllHandlers();
            }
        }

        void AdapterUpdatedHandler(DeviceWatcher sender, DeviceInformationUpdate update)
        {
            //Windows 11, KB5008295 (date unknown):
            //For this version of Windows, it does not raise the removal event or the enumeration service stopped event even if the launch option
            //(via Bluetooth OTA manager, Windows 11, KB5008295) is enabled to (a) remove the BT device from Windows temporarily or (b) enable, disable,
            //and enable the BT device via the registry.  But, it does raise this second option.  As a last resort, I changed the method called from
            //the original ReadyAsync, which is PairAsync to GetConnectedDevices when the first device watcher changed event is fired.  See the fix in
            //WindowsBleAdapterDevice.ReadyAsync in the provided link.
            //https://github.com/microsoft/Windows-universal-samples/pull/805/commits/41a8a996b6a9ab38e7ea8074acaa19240b970524

            //Windows 11 (finalized) also raises this event when a device is programmed via mobile app and then disconnected so that it reboots
            //into the bootloader.  How is unknown.  This causes an ADL/BLL cycle at times when the device is trying to boot itself in specific
            //cases, which constantly fails.  A bit of debugging reveals that the device is reported as disconnected.  But, it should only be done
            //when the adapter itself is disconnected, which is what I expect will happen (I can't tell right now).
            if (update?.Properties?.TryGetValue("System.Devices.InterfaceEnabled", out var valueObj) == true &&
                valueObj is bool boolValue && !boolValue &&
                Interlocked.CompareExchange(ref _disconnectEventInvokedFlag, 1, 0) == 0)
            {
                _adapterUsableStateChangedQueue.PublishItem(false);
                UnsubscribeFromAllHandlers();
            }
        }

        void EnumerationServiceRunningChangedHandler(object? sender, bool serviceRunning)
        {
            if (!serviceRunning && Interlocked.CompareExchange(ref _disconnectEventInvokedFlag, 1, 0) == 0)
            {
                _adapterUsableStateChangedQueue.PublishItem(false);
                UnsubscribeFromAllHandlers();
            }
        }

        void UnsubscribeFromAllHandlers()
        {
            // Local functions are the same delegate instances that were subscribed, which is what
            // lets these removals actually detach them.
            _adapterWatcher.AdapterUpdated -= AdapterUpdatedHandler;
            _adapterWatcher.AdapterRemoved -= AdapterRemovedHandler;
            _serviceWatcher.EnumerationServiceRunningChanged -= EnumerationServiceRunningChangedHandler;
        }
    }
}
