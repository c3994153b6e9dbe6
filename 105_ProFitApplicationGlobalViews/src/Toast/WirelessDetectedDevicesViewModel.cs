using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using PRINOZO.App.HearingAid;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using ProFit.Application.GlobalViews.Toast.ViewModels;
using ProFit.Framework.Communications;
using ProFit.Framework.Communications.BleDeviceDiscovery;
using ProFit.Framework.Communications.DiscoveryData;
using ProFit.Framework.Communications.Interfaces;
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferences;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;
using ProFit.Framework.Utils;
using ProFit.OfficeSystem;
using Zenrovio.Shared.Framework.MVVM;
using DiscoveryStatus = ProFit.Framework.Communications.Interfaces.AidDiscoveryStatus;

namespace ProFit.Application.GlobalViews.Toast;

public class WirelessDetectedDevicesViewModel : DetectedDevicesViewModelBase
{
    private IAllAdvertisingBleAidsDiscovery? _discoverySession;

    /// <summary>
    /// Id for the current session. Will be used to disregard discovery data and work items from past sessions.
    ///
    /// The session ID must be locked when reading/writing to ensure thread safety.
    /// </summary>
    private int _discoverySessionId;
    private IWirelessCommunicationsManager WirelessCommunicationsManager => (CommunicationsManager as IWirelessCommunicationsManager)!;

    /// <summary>
    /// Locked when reading/writing to <see cref="_discoverySessionId"/> to ensure thread safety.
    /// </summary>
    private readonly object _sessionIdLock = new ();

    /// <summary>
    /// Locked when reading/writing to state relevant to refresh (<see cref="RefreshInProgress"/>, <see cref="_serialNumbersExpiringPendingRefresh"/>,
    /// and <see cref="_windowsBluetoothPowerCycleAidsExpiringPendingRefresh"/>).
    /// </summary>
    private object _refreshLock = new();
    private CancellationTokenSource? _refreshCancellationTokenSource;
    private ConcurrentDictionary<string, bool> _serialNumbersExpiringPendingRefresh = new(); // used as a set
    private ConcurrentDictionary<DeviceAddress, bool> _windowsBluetoothPowerCycleAidsExpiringPendingRefresh = new(); // used as a set

    private Dictionary<DiscoveryStatus, ObservableCollection<IDetectedAid>> DeviceBuckets { get; }

    public bool RefreshInProgress
    {
        get
        {
            lock (_refreshLock)
            {
                return _refreshCancellationTokenSource != null;
            }
        }
    }

    /// <summary>
    /// How long to continue showing <see cref="RefreshInProgress"/>, and opening up the discovery cache during that period.
    /// </summary>
    protected virtual TimeSpan RefreshDuration => TimeSpan.FromSeconds(5);

    private readonly ManualResetEvent _refreshCompleteEvent = new (true);
    private readonly ConnectAccessUserPreferencesFacade _userPreference = new();

    private DelegateCommand? _refreshCommand;
    public DelegateCommand RefreshCommand => _refreshCommand ??= new(ExecuteRefreshCommand, _ => CanStartDiscovery && !RefreshInProgress);

    protected void ExecuteRefreshCommand(object? parameter)
    {
        StartDiscovery();
    }

    public WirelessDetectedDevicesViewModel(CommunicationsViewModel commViewModel, IActiveProgrammer activeProgrammer, ProFit.Framework.Components.IBeginInvoke beginInvoke)
        : base(commViewModel, activeProgrammer, beginInvoke)
    {
        UserPreferencesManagerProxy.Manager.UserPreferenceChanged += Manager_UserPreferenceChanged;

        DeviceBuckets = new Dictionary<DiscoveryStatus, ObservableCollection<IDetectedAid>>
        {
            { DiscoveryStatus.Supported, DevicesDetected },
            { DiscoveryStatus.NonGNUnsupported, UnsupportedDevicesDetected },
            { DiscoveryStatus.Legacy, LegacyDevicesDetected },
            { DiscoveryStatus.WindowsBluetoothPowerCycleRequired, DeviceRequiresPowerCycleForProgrammerToConnectDetected },
        };
    }

    protected override void Dispose(bool disposing)
    {
        UserPreferencesManagerProxy.Manager.UserPreferenceChanged -= Manager_UserPreferenceChanged;
        StopDiscovery();
        ClearDevicesDetected();
        _refreshCompleteEvent.Dispose();
        base.Dispose(disposing);
    }

    private void Manager_UserPreferenceChanged(UserPreference changedPreference)
    {
        if (changedPreference == UserPreference.MediaPlayerByStartIndex)
        {
            // This waits on a background thread for any running refresh to finish. The event
            // starts signalled, so the first call does not block.
            Task.Run(() =>
            {
                _refreshCompleteEvent.WaitOne();
                StartRefresh();
            });
        }
    }

    private void StartRefresh()
    {
        // Refresh state and the device buckets are only changed on the dispatcher thread, so calls
        // from other threads are sent there first.
        if (_beginInvoke.InvokeRequired)
        {
            _beginInvoke.InvokeNow(StartRefresh);
            return;
        }

        lock (_refreshLock)
        {
            // When a refresh cannot start, CanExecute is still raised so the Refresh button
            // reflects the current state.
            if (!CanStartDiscovery || RefreshInProgress)
            {
                RefreshCommand.FireCanExecuteChanged();
                return;
            }

            _refreshCancellationTokenSource = new CancellationTokenSource();
            OnPropertyChanged(nameof(RefreshInProgress));
            RefreshCommand.FireCanExecuteChanged();
            // Resetting the event makes a preference change wait for this refresh. The finally
            // block below always sets it again.
            _refreshCompleteEvent.Reset();
        }

        Task.Run(async Task () => {
            try
            {
                _beginInvoke.InvokeNow(() => {
                    // Only aids already in the buckets when the refresh starts are marked.
                    // AddOrUpdateWirelessData unmarks each aid it sees again, so whatever is still
                    // marked when the delay ends has not been heard during the refresh.
                    DeviceBuckets.ForEach(bucket =>
                    {
                        // Since we're in the middle of refreshing, we expect all devices in all buckets to trickle in again if they're still
                        // present during this refresh cycle. Therefore mark them as expiring pending refresh.
                        // If they don't reappear by the time the refresh is complete, they'll be removed once the refresh completes.
                        if (bucket.Key is DiscoveryStatus.WindowsBluetoothPowerCycleRequired)
                        {
                            // For WindowsBluetoothPowerCycleRequired, track addresses rather than serial numbers (which will be unknown for that bucket).
                            bucket.Value.ForEach(aid =>
                            {
                                _windowsBluetoothPowerCycleAidsExpiringPendingRefresh[aid.DeviceConnectionAddress] = true;
                            });
                        }
                        else
                        {
                            bucket.Value.ForEach(aid =>
                            {
                                _serialNumbersExpiringPendingRefresh[aid.SerialNumber] = true;
                            });
                        }
                    });
                });

                _discoverySession!.InvalidateDiscoveryCache();
                // The delay keeps the discovery cache invalidated for RefreshDuration (5 seconds
                // by default). Cancelling the token throws TaskCanceledException out of this task,
                // but the finally block below still releases the refresh state.
                await Task.Delay(RefreshDuration, _refreshCancellationTokenSource!.Token).ConfigureAwait(false);
            }
            finally
            {
                // After a cancelled refresh no aids are removed, because a stopped or completed
                // session would have had no chance to report them again. The pending sets are
                // still cleared below in either case.
                if (!_refreshCancellationTokenSource!.IsCancellationRequested)
                {
                    _beginInvoke.InvokeNow(() =>
                    {
                        if (!CanStartDiscovery)
                        {
                            return;
                        }

                        foreach (var bucket in DeviceBuckets)
                        {
                            // Remove aids pending refresh that were not re-discovered during refresh.
                            // Devices remain in the buckets while refreshing in case the user has selected one to recalibrate.
                            foreach (var pending in bucket.Value.Where(aid => _serialNumbersExpiringPendingRefresh.ContainsKey(aid.SerialNumber) || _windowsBluetoothPowerCycleAidsExpiringPendingRefresh.ContainsKey(aid.DeviceConnectionAddress)).ToList())
                            {
                                LogDebugInfo($"Removing {bucket.Key} aid: {pending.SerialNumber}");
                                if (bucket.Key == DiscoveryStatus.Supported)
                                {
                                    RemoveSupportedDevice(pending);
                                }
                                else if (bucket.Key == DiscoveryStatus.WindowsBluetoothPowerCycleRequired)
                                {
                                    RemovePowerCycleRequiredDevice(bucket.Value, pending as IWirelessDetectedAid);
                                }
                                else
                                {
                                    bucket.Value.Remove(pending);
                                }
                            }
                        }
                    });
                }

                // Now that the pending removal work is done, reset the tracked aids
                _serialNumbersExpiringPendingRefresh.Clear();
                _windowsBluetoothPowerCycleAidsExpiringPendingRefresh.Clear();

                // As the last operation, allow other attempts at starting another refresh
                lock (_refreshLock)
                {
                    // Clearing the token source is what makes RefreshInProgress false. It must
                    // stay the last step so that a new refresh cannot mark aids while this one is
                    // still removing them or clearing the sets.
                    _refreshCancellationTokenSource = null;
                    OnPropertyChanged(nameof(RefreshInProgress));
                    RefreshCommand.FireCanExecuteChanged();
                    // Setting the event releases Manager_UserPreferenceChanged, which blocks until
                    // the running refresh has finished before it starts another.
                    _refreshCompleteEvent.Set();
                }
            }
        });
    }

    private void CancelRefresh()
    {
        lock (_refreshLock)
        {
            _refreshCancellationTokenSource?.Cancel();
        }
    }

    /// <inheritdoc />
    public override void StartDiscovery()
    {
        if (_beginInvoke.InvokeRequired)
        {
            _beginInvoke.InvokeNow(StartDiscovery);
            return;
        }

        if (!CanStartDiscovery)
        {
            LogDebugInfo("Skipping discovery because it's not currently allowed");
            return;
        }

        // StartRefresh runs before the new session exists, but its background task reads
        // _discoverySession only after its first dispatcher call. StartDiscovery is itself running
        // on the dispatcher, so that call waits until the session field below has been assigned.
        StartRefresh();

        _discoverySession = WirelessCommunicationsManager.StartWirelessDiscovery();

        lock (_sessionIdLock)
        {
            // The session id is recorded before Start so that results from earlier sessions are
            // filtered out in UpdateDetectedDevices.
            _discoverySessionId = _discoverySession.DiscoverySessionId;
        }

        _discoverySession.OnDiscoveredDevicesUpdated += OnDevicesUpdated;
        _discoverySession.OnComplete += OnDiscoveryEnded;
        _discoverySession.DiscoveryInformationUpdated += OnDeviceUpdated;

        _discoverySession.Start();
    }

    private void OnDevicesUpdated(object sender, IReadOnlyCollection<IWirelessAidDiscoveryData> devices)
    {
        UpdateDetectedDevices(sender, devices);
    }

    private void OnDiscoveryEnded(object? sender, bool wasInterrupted)
    {
        OnDiscoveryComplete(wasInterrupted);
    }

    private void OnDeviceUpdated(object? sender, IAdvertisementData ad)
    {
        UpdateAdvertisedDevice(ad);
    }

    public void StopDiscovery()
    {
        if (_beginInvoke.InvokeRequired)
        {
            _beginInvoke.InvokeNow(StopDiscovery);
            return;
        }

        LogDebugInfo("Stopping wireless discovery.");

        if (_discoverySession != null)
        {
            _discoverySession.OnDiscoveredDevicesUpdated -= OnDevicesUpdated;
            _discoverySession.DiscoveryInformationUpdated -= OnDeviceUpdated;
            // OnComplete is unsubscribed only after stopping, so a completion raised by the stop
            // itself can still reach OnDiscoveryEnded and cancel the refresh.
            WirelessCommunicationsManager.StopWirelessDiscoveryIfNeeded();
            _discoverySession.OnComplete -= OnDiscoveryEnded;
        }

        // Cancelling the refresh makes its finally block skip removing aids and release the
        // refresh state.
        CancelRefresh();
    }

    private void OnDiscoveryComplete(bool discoveryWasInterrupted)
    {
        LogDebugInfo($"OnDiscoveryComplete().");

        CancelRefresh();
    }

    public override void UpdateDetectedDevices(object sender, IReadOnlyCollection<IWirelessAidDiscoveryData> discoveryResults)
    {
        var discoverySessionId = 0;
        lock (_sessionIdLock)
        {
            discoverySessionId = _discoverySessionId;
        }

        // Results whose SessionId differs from the current one are dropped. The newest
        // advertisements are handled first, so when a stale and a fresh address are both seen, the
        // later-timestamp checks keep the fresh one.
        var activeSessionResults = discoveryResults
                                   .Where(d => d != null && d.SessionId == discoverySessionId)
                                   .OrderByDescending(x => x.AdvertisementData.LastAdvertisementReceivedTimestamp)
                                   .ToList();

        if (activeSessionResults.Any())
        {
            _beginInvoke.BeginInvoke(() =>
            {
                foreach (var discovery in activeSessionResults)
                {
                    // A supported aid with Unknown side is not shown, because its discovery info
                    // is invalid.
                    if (discovery.DiscoveryStatus == DiscoveryStatus.Supported && discovery.AidSide == Side.Unknown)
                    {
                        BasicLogManager.GetLogger(GetType()).Info(("SN " + discovery.SerialNumber + " Invalid").MakeSummaryString(), null);
                        LogDebugInfo($"Skipping aid {discovery.SerialNumber} because side is Unknown so discovery info is invalid.");
                    }
                    else if (discovery.AdvertisementData?.RestartDeviceForProgrammerToAttemptConnection == false && _userPreference.IgnoreSerialNumberList.Contains(discovery.SerialNumber))
                    {
                        BasicLogManager.GetLogger(GetType()).Info(("SN " + discovery.SerialNumber + " Ignored").MakeSummaryString(), null);
                        LogDebugInfo($"Skipping aid {discovery.SerialNumber} because it is in the skip serial numbers list.");
                    }
                    else
                    {
                        LogDebugInfo($"Adding or updating aid {discovery?.SerialNumber?.ToString() ?? discovery.DeviceConnectionAddress.ToString("")}");
                        AddOrUpdateWirelessData(discovery);
                    }
                }
            });
        }
        else
        {
            BasicLogManager.GetLogger(GetType()).Info("Skipping aids because of programmer session ID mismatch.", null);
        }
    }

    /// <summary>
    /// Two identities count as the same aid only if both have an identity address. They then match
    /// on equal identity addresses or on equal non-null opaque identifiers.
    /// </summary>
    private bool GetAreAdvertisingDevicesTheSameByIdentityInfo(IBleDeviceIdentity? first, IBleDeviceIdentity? second)
    {
        if (first is not IBleDeviceIdentityAddress firstWithAddress || !firstWithAddress.IdentityAddress.HasValue ||
            second is not IBleDeviceIdentityAddress secondWithAddress || !secondWithAddress.IdentityAddress.HasValue)
        {
            return false;
        }

        return firstWithAddress.IdentityAddress == secondWithAddress.IdentityAddress ||
               first.OpaqueBleDeviceIdentifier.HasNonNullValueAndIsEqualToOtherIdentifier(second.OpaqueBleDeviceIdentifier);
    }

    /// <summary>
    /// Aids in the power cycle bucket have no known serial number, so they are matched by
    /// connection address first. Identity is tried only on a BLE programmer connection and only
    /// when the advertising aid has an identity address.
    /// </summary>
    private bool TryMatchDetectedAidInBucketByAddressFirstThenByIdentity(DeviceAddress advertisingAddress, IBleDeviceIdentity? identityOfAdvertisingAidIfKnown, ObservableCollection<IDetectedAid> bucketToCheck, out IDetectedAid? aidFromBucketMatchAttempt)
    {
        aidFromBucketMatchAttempt = null;
        // try matching by address first:
        aidFromBucketMatchAttempt = bucketToCheck.FirstOrDefault(a => a.DeviceConnectionAddress == advertisingAddress);
        if (aidFromBucketMatchAttempt == null)
        {
            if (WirelessCommunicationsManager?.ProgrammerModel?.ProgrammerConnection is IBleProgrammerConnection bleProgrammerConnection && identityOfAdvertisingAidIfKnown != null &&
                identityOfAdvertisingAidIfKnown.IdentityAddress.HasValue)
            {
                // then try matching by identity:
                foreach (var detectedAid in bucketToCheck)
                {

                    IBleDeviceIdentity? identityOfDetectedAid = detectedAid.BleDeviceIdentity;
                    if (identityOfDetectedAid == null)
                    {
                        // Some platform implementations might do this work for themselves in the background before even providing this data,
                        // so let's avoid doing identity resolution ourselves unless the platform implementation did not do it already:
                        bleProgrammerConnection.BleDeviceIdentityStore.TryGetValue(detectedAid.DeviceConnectionAddress, isResolvablePrivateAddress: true, out identityOfDetectedAid);
                    }

                    if (GetAreAdvertisingDevicesTheSameByIdentityInfo(identityOfAdvertisingAidIfKnown, identityOfDetectedAid))
                    {
                        aidFromBucketMatchAttempt = detectedAid;
                        break;
                    }
                }
            }
        }

        return aidFromBucketMatchAttempt != null;
    }

    private IWirelessDetectedAid? GetExistingAidInBucket(IWirelessAidDiscoveryData discovery, KeyValuePair<DiscoveryStatus, ObservableCollection<IDetectedAid>> otherBucket)
    {
        IDetectedAid? existingAidInOtherBucket;
        // Any comparison that involves the power cycle bucket or a power cycle discovery uses
        // address or identity, because serial numbers are unknown there. All other buckets match
        // by serial number, ignoring case.
        if ((otherBucket.Key == DiscoveryStatus.WindowsBluetoothPowerCycleRequired || discovery.DiscoveryStatus == DiscoveryStatus.WindowsBluetoothPowerCycleRequired) &&
            TryMatchDetectedAidInBucketByAddressFirstThenByIdentity(discovery.DeviceConnectionAddress,
                                                                    discovery.BleDeviceIdentity, otherBucket.Value,
                                                                    out existingAidInOtherBucket))
        {
            LogDebugInfo($"Found aid {discovery.SerialNumber} in bucket {otherBucket.Key} by address or identity.");
        }
        else
        {
            // Otherwise, determine by serial number whether the aid is already known in the other bucket:
            existingAidInOtherBucket = otherBucket.Value.FirstOrDefault(a => a.SerialNumber?.Equals(discovery.SerialNumber, StringComparison.OrdinalIgnoreCase) ?? false);
        }

        return existingAidInOtherBucket as IWirelessDetectedAid;
    }

    private void RemoveExistingAidInBucket(IWirelessAidDiscoveryData discovery, IWirelessDetectedAid existingAidInOtherBucket, KeyValuePair<DiscoveryStatus, ObservableCollection<IDetectedAid>> otherBucket)
    {
        if (otherBucket.Key == DiscoveryStatus.Supported)
        {
            if (discovery.DiscoveryStatus == DiscoveryStatus.WindowsBluetoothPowerCycleRequired)
            {
                LogDebugInfo($"Replacing supported aid {existingAidInOtherBucket.DeviceConnectionAddress} (serial {existingAidInOtherBucket.SerialNumber}) with power cycle required aid {discovery.DeviceConnectionAddress} in bucket {otherBucket.Key}.");
            }

            RemoveSupportedDevice(existingAidInOtherBucket);
        }
        else if (otherBucket.Key == DiscoveryStatus.WindowsBluetoothPowerCycleRequired)
        {
            LogDebugInfo($"Replacing power cycle required aid {existingAidInOtherBucket.DeviceConnectionAddress} with {discovery.DeviceConnectionAddress} (serial {discovery.SerialNumber} in bucket {otherBucket.Key}.");
            RemovePowerCycleRequiredDevice(otherBucket.Value, existingAidInOtherBucket);
        }
        else
        {
            otherBucket.Value.Remove(existingAidInOtherBucket);
        }
    }

    private void AddOrUpdateWirelessData(IWirelessAidDiscoveryData? discoveryData)
    {
        // Ignore this device if we don't have an address
        if (discoveryData.DeviceConnectionAddress == DeviceAddress.None)
        {
            return;
        }

        // A wired aid with the same serial number takes precedence over the wireless one. Power
        // cycle discoveries skip this check because their serial number is unknown.
        if (discoveryData.DiscoveryStatus != DiscoveryStatus.WindowsBluetoothPowerCycleRequired &&
            CommViewModel.CheckForMatchingAid<WiredDetectedDevicesViewModel>(discoveryData.SerialNumber, out _, out _))
        {
            // A wired aid of the same serial number is already present, let's not even add this wireless device.
            return;
        }

        var bucket = DeviceBuckets.First(b => b.Key == discoveryData.DiscoveryStatus);
        // An aid lives in only one bucket, so any copy of it in another bucket is removed before
        // the aid is added or updated in its own bucket.
        foreach (var otherBucket in DeviceBuckets.Where(b => b.Key != bucket.Key))
        {
            var existingAidInOtherBucket = GetExistingAidInBucket(discoveryData, otherBucket);
            if (existingAidInOtherBucket != null)
            {
                // If the new discovery requires a power cycle but the existing aid doesn't and was heard from more recently, keep the existing aid.
                // This would happen in case the aid's address updates on restart from RemoteOff, changing the address.
                // In that case, we should use the address with the later timestamp over the earlier timestamp.
                if (discoveryData.DiscoveryStatus == DiscoveryStatus.WindowsBluetoothPowerCycleRequired &&
                    existingAidInOtherBucket.DiscoveryStatus != DiscoveryStatus.WindowsBluetoothPowerCycleRequired &&
                    existingAidInOtherBucket.AdvertisementData.LastAdvertisementReceivedTimestamp > discoveryData.AdvertisementData.LastAdvertisementReceivedTimestamp)
                {
                    LogDebugInfo($"Won't replace aid {existingAidInOtherBucket.SerialNumber} with power cycle required device {discoveryData.DeviceConnectionAddress}");
                    return;
                }

                RemoveExistingAidInBucket(discoveryData, existingAidInOtherBucket, otherBucket);
            }
        }

        // The aid has been heard again, so it is unmarked and will not be removed when the refresh
        // ends. Power cycle aids are tracked by address, all others by serial number.
        if (discoveryData.DiscoveryStatus != DiscoveryStatus.WindowsBluetoothPowerCycleRequired)
        {
            _serialNumbersExpiringPendingRefresh.TryRemove(discoveryData.SerialNumber, out _); // device found, doesn't expire after refresh
        }
        else
        {
            _windowsBluetoothPowerCycleAidsExpiringPendingRefresh.TryRemove(discoveryData.DeviceConnectionAddress, out _); // device found, doesn't expire after refresh
        }

        UpdateDeviceAdvertisementDataOrCreateNewDevice(bucket, discoveryData);
    }

    private void UpdateDeviceAdvertisementDataOrCreateNewDevice(KeyValuePair<DiscoveryStatus, ObservableCollection<IDetectedAid>> bucket, IWirelessAidDiscoveryData? discoveryData)
    {
        if (bucket.Key == DiscoveryStatus.WindowsBluetoothPowerCycleRequired &&
            TryMatchDetectedAidInBucketByAddressFirstThenByIdentity(discoveryData.DeviceConnectionAddress,
                                                                    discoveryData.BleDeviceIdentity, bucket.Value,
                                                                    out var newlyPairedOrExistingWirelessPowerCycleRequiredAid) &&
            newlyPairedOrExistingWirelessPowerCycleRequiredAid is WirelessDetectedAidViewModel actualViewModel)
        {
            // When an identity match has a different address, a discovery older than the shown
            // aid's last advertisement is ignored, so an address changed by a restart is not
            // replaced by the stale one.
            if (discoveryData.DeviceConnectionAddress != actualViewModel.DeviceConnectionAddress &&
                actualViewModel.AdvertisementData.LastAdvertisementReceivedTimestamp > discoveryData.AdvertisementData.LastAdvertisementReceivedTimestamp)
            {
                LogDebugInfo($"Power cycle required aid {discoveryData.DeviceConnectionAddress} won't update the existing aid {actualViewModel.DeviceConnectionAddress} because its timestamp was older.");
                return;
            }

            actualViewModel.UpdateDiscoveredAid(discoveryData);
            discoveryData.LogDiscovery(DiscoveredAidInfoLogger.AidDiscoveryType.AttemptDiscoveryResultFound);
        }
        else if (discoveryData.DiscoveryStatus != DiscoveryStatus.WindowsBluetoothPowerCycleRequired &&
            bucket.Value.FirstOrDefault(a => a.SerialNumber?.Equals(discoveryData.SerialNumber, StringComparison.OrdinalIgnoreCase) ?? false) is WirelessDetectedAidViewModel
                existingWirelessAid)
        {
            existingWirelessAid.UpdateDiscoveredAid(discoveryData);
            discoveryData.LogDiscovery(DiscoveredAidInfoLogger.AidDiscoveryType.AttemptDiscoveryResultFound);

            // Both sides of a pair show the stronger of the two signals, so this is recomputed
            // whenever either aid updates.
            if (bucket.Key == DiscoveryStatus.Supported && FindPairedAid(existingWirelessAid, out var pairedWithWirelessAid) &&
                pairedWithWirelessAid is WirelessDetectedAidViewModel pairedWirelessAid)
            {
                // Update signal strength paired on already inserted aid
                SetPairedSignalStrength(existingWirelessAid, pairedWirelessAid);
            }

            if (existingWirelessAid.IsSelected)
            {
                OnExistingSelectedAidDiscoveryDataUpdated();
            }
        }
        else
        {
            CreateNewDeviceFromDiscoveryData(bucket, discoveryData);
        }
    }

    private void CreateNewDeviceFromDiscoveryData(KeyValuePair<DiscoveryStatus, ObservableCollection<IDetectedAid>> bucket, IWirelessAidDiscoveryData? discoveryData)
    {
        discoveryData.LogDiscovery(DiscoveredAidInfoLogger.AidDiscoveryType.NewPairDiscovery);

        var wirelessDevice = new WirelessDetectedAidViewModel(discoveryData, ShowPatientName, this);

        if (bucket.Key == DiscoveryStatus.Supported)
        {
            AddSupportedDevice(wirelessDevice);
        }
        else
        {
            var isPowerCycleRequiredBucket = bucket.Key == DiscoveryStatus.WindowsBluetoothPowerCycleRequired;
            if (isPowerCycleRequiredBucket)
            {
                // An aid that has already stopped advertising is not added, since no
                // StoppedAdvertisingChanged event would arrive to remove it.
                if (wirelessDevice.StoppedAdvertising)
                {
                    LogDebugInfo($"{wirelessDevice.DeviceConnectionAddress} has already stopped advertising by the time we considered adding it");
                    return;
                }

                // Because elements in power cycle required bucket need to be removed promptly without discovery intervention, subscribe to some changes tracking whether the aid has stopped advertising.
                wirelessDevice.StoppedAdvertisingChanged += OnDeviceStoppedAdvertisingChanged;
            }

            bucket.Value.Add(wirelessDevice);

            // The detected flag only changes when the bucket goes from empty to one aid.
            if (bucket.Value.Count == 1 && isPowerCycleRequiredBucket)
            {
                OnPropertyChanged(nameof(IsPowerCycleRequiredDeviceDetected));
            }
        }
    }

    private void AddSupportedDevice(WirelessDetectedAidViewModel device)
    {
        device.ProgrammerSerialNumber = ProgrammerInformation.Programmer.Serial;

        device.CanSelectChanged += DeviceDetected_CanSelectChanged;
        device.SideChanged += DeviceDetected_SideChanged;
        device.IsSelectedChanged += DeviceDetected_IsSelectedChanged;

        InsertSupportedDevice(device);

        device.CheckThisAndPairedAidForBondableAndReceiverErrors();
    }

    private void RemovePowerCycleRequiredDevice(ObservableCollection<IDetectedAid> bucket, IWirelessDetectedAid? device)
    {
        // Besides leaving the bucket, the aid is unmarked, unsubscribed and marked for cache
        // removal, so the cache does not bring it back straight away.
        bucket.Remove(device);
        _windowsBluetoothPowerCycleAidsExpiringPendingRefresh.Remove(device.DeviceConnectionAddress, out _);
        device.StoppedAdvertisingChanged -= OnDeviceStoppedAdvertisingChanged;
        _discoverySession?.MarkDeviceForCacheRemoval(device.DeviceConnectionAddress);

        // The detected flag changes back when the last power cycle aid is removed.
        if (bucket.Count == 0)
        {
            OnPropertyChanged(nameof(IsPowerCycleRequiredDeviceDetected));
        }
    }

    public void RemoveSupportedDevice(IDetectedAid device)
    {
        DevicesDetected.Remove(device);

        // the corresponding device may have been removed from the list above, but the pairing may not have been updated appropriately,
        // so we'll proceed to update it accordingly
        if (FindPairedAid(device, out var foundFittableDevice) && foundFittableDevice is WirelessDetectedAidViewModel
                wirelessFittableDevice)
        {
            // wireless pair still exists, but no pair for new device
            wirelessFittableDevice.ResetSignalStrengthPaired();
            wirelessFittableDevice.CheckForBondableAndReceiverErrors(wirelessFittableDevice.AdvertisementData, null);
        }

        // The removed aid is deselected and unsubscribed so that its later events no longer change
        // this list.
        device.SetIsSelected(false);
        device.CanSelectChanged -= DeviceDetected_CanSelectChanged;
        device.SideChanged -= DeviceDetected_SideChanged;
        device.IsSelectedChanged -= DeviceDetected_IsSelectedChanged;

        // Also, if it's wireless, we need to stop listening to advertising so we're not constantly checking if it's still around,
        // but we actually know it's disappeared
        if (device is IWirelessDetectedAid wirelessDevice)
        {
            wirelessDevice.StoppedAdvertisingChanged -= OnDeviceStoppedAdvertisingChanged;
        }
    }

    /// <summary>
    /// A power cycle aid that stops advertising is removed at once rather than waiting for the
    /// refresh. If a different address for the same aid is still within the lost threshold, only
    /// the stale address is dropped from tracking and the cache, and the shown aid stays.
    /// </summary>
    private void OnDeviceStoppedAdvertisingChanged(object? sender, EventArgs e)
    {
        _beginInvoke.InvokeNow(() =>
        {
            var bucket = DeviceBuckets[DiscoveryStatus.WindowsBluetoothPowerCycleRequired];
            if (sender is IWirelessDetectedAid aid &&
                aid.DiscoveryStatus == DiscoveryStatus.WindowsBluetoothPowerCycleRequired &&
                TryMatchDetectedAidInBucketByAddressFirstThenByIdentity(aid.DeviceConnectionAddress, aid.BleDeviceIdentity, bucket,
                                                                        out var newlyPairedOrExistingWirelessPowerCycleRequiredAid))
            {
                if (aid.DeviceConnectionAddress != newlyPairedOrExistingWirelessPowerCycleRequiredAid.DeviceConnectionAddress &&
                    newlyPairedOrExistingWirelessPowerCycleRequiredAid is IWirelessDetectedAid
                        wirelessPowerCycleRequiredAid &&
                    !wirelessPowerCycleRequiredAid.AdvertisementData.GetIsLastAdvertisementTimestampOlderThanTheAidLostThreshold())
                {
                    LogDebugInfo(
                        $"Ignoring StoppedAdvertisingChanged for {aid.DeviceConnectionAddress} because {wirelessPowerCycleRequiredAid.DeviceConnectionAddress} is newer.");
                    RemoveAdvertisingDeviceFromDevicesDetected(aid);
                    return;
                }

                RemovePowerCycleRequiredDevice(bucket, newlyPairedOrExistingWirelessPowerCycleRequiredAid as IWirelessDetectedAid);
                // If the matched aid has a different address than the sender, the sender's address
                // is cleaned up as well.
                if (aid.DeviceConnectionAddress != newlyPairedOrExistingWirelessPowerCycleRequiredAid.DeviceConnectionAddress)
                {
                    RemoveAdvertisingDeviceFromDevicesDetected(aid);
                }
            }
        });

        void RemoveAdvertisingDeviceFromDevicesDetected(IWirelessDetectedAid aid)
        {
            _windowsBluetoothPowerCycleAidsExpiringPendingRefresh.Remove(aid.DeviceConnectionAddress, out _);
            _discoverySession?.MarkDeviceForCacheRemoval(aid.DeviceConnectionAddress);
        }
    }

    private void InsertSupportedDevice(IDetectedAid device)
    {
        // A new aid whose partner is already listed is inserted as a right-then-left pair, with
        // both showing the stronger signal.
        if (FindPairedAid(device, out var pairedDevice) && pairedDevice is WirelessDetectedAidViewModel pairedWireless
           )
        {
            // NOTE: this would NOT work if DevicesDetected contained devices of multiple programmers
            SetPairedSignalStrength(device as WirelessDetectedAidViewModel, pairedWireless);
            InsertPair(device, pairedWireless);
            AutoSelectIfPossible(device);
        }
        else
        {
            var indexAtWhichInsertionCanOccur = FindIndexToInsertAt(device, DevicesDetected, OfficeSystemManager.CurrentRoot.CurrentClient);
            DevicesDetected.Insert(indexAtWhichInsertionCanOccur, device);

            // Inserting an unfit aid can leave unfit lefts away from a compatible right, so they
            // are reordered.
            if (!device.IsFittedAid)
            {
                ReorderUnfitLeftAids(DevicesDetected, OfficeSystemManager.CurrentRoot.CurrentClient);
            }
        }

        if (BenchmarkController.CheckRunBenchmarks())
        {
            if (BenchmarkController.IsValidWirelessDevice(ProgrammerInformation.ProgrammerType, device.SerialNumber))
            {
                ((WirelessDetectedAidViewModel)device).SetIsSelected(true);
                if (BenchmarkController.AutomaticallyLaunchToQuickFit() && (DevicesDetected.Count == BenchmarkController.NumAids))
                {
                    CommViewModel.LaunchNormalFittingCommand.Execute(null);
                }
            }
        }

        // If we're the first device, automatically select us
        AutoSelectIfPossible(device);
    }

    /// <summary>
    /// Sort position depends on side and fitted state, so the aid is taken out and inserted again.
    /// </summary>
    private void ReSortSupportedDevice(IDetectedAid aid)
    {
        DevicesDetected.Remove(aid);
        InsertSupportedDevice(aid as WirelessDetectedAidViewModel);
    }

    private void InsertPair(IDetectedAid newlyDiscoveredAid, IDetectedAid alreadyFoundAid)
    {
        // NOTE: this would NOT work if DevicesDetected contained devices of multiple programmers
        DevicesDetected.Remove(alreadyFoundAid);

        // we don't know which one was already there, so we need figure it out...
        var rightAid = newlyDiscoveredAid.IsRight ? newlyDiscoveredAid : alreadyFoundAid;
        var leftAid = newlyDiscoveredAid.IsLeft ? newlyDiscoveredAid : alreadyFoundAid;
        var indexAtWhichInsertionCanOccur = FindIndexToInsertAt(rightAid, DevicesDetected, OfficeSystemManager.CurrentRoot.CurrentClient, insertingAsPair: true);
        DevicesDetected.Insert(indexAtWhichInsertionCanOccur, rightAid);
        DevicesDetected.Insert(indexAtWhichInsertionCanOccur + 1, leftAid);
    }

    /// <summary>
    /// Both aids get the larger of the two signals. For example, -60 and -72 give both -60.
    /// </summary>
    private static void SetPairedSignalStrength(WirelessDetectedAidViewModel? aid1, WirelessDetectedAidViewModel? aid2)
    {
        var maxSignalStrength = Math.Max(aid1.SignalStrength, aid2.SignalStrength);

        aid1.SignalStrengthPaired = maxSignalStrength;
        aid2.SignalStrengthPaired = maxSignalStrength;
    }

    public void UpdateAdvertisedDevice(IAdvertisementData advertisementData)
    {
        _beginInvoke.BeginInvoke(() =>
        {
            // Legacy aids do not receive advertisement updates. In each other bucket only the
            // first aid matching the advertisement is updated.
            foreach (var bucket in DeviceBuckets.Where(b => b.Key != DiscoveryStatus.Legacy))
            {
                bucket.Value.FirstOrDefault(device => device.IsAdvertisementFromAid(advertisementData))
                    ?.UpdateAdvertisedDevice(advertisementData);
            }
        });
    }

    #region Update Detected Device Properties

    private void DeviceDetected_SideChanged(object sender, EventArgs e)
    {
        var wirelessAid = sender as IDetectedAid;
        if (wirelessAid != null)
        {
            if (!wirelessAid.CanSelect)
            {
                wirelessAid.SetSelectedNoEvents(false);
            }
            else
            {
                if (wirelessAid.AllowManualSideChange)
                {
                    // A manual side change also selects the aid. A paired aid that can change side
                    // is given the opposite side.
                    wirelessAid.IsSelected = true;

                    // if the user choose the side, the wireless aid should swap neighbour aid's side
                    if (FindPairedAid(wirelessAid, out var foundFittableDevice) &&
                        foundFittableDevice is { AllowManualSideChange: true })
                    {
                        foundFittableDevice.Side = wirelessAid.Side.OtherSide();
                    }
                }

                if (wirelessAid.IsSelected)
                {
                    // Only one selected aid is allowed per side, and the compatible partner on the
                    // other side is selected too. The NoEvents setters avoid raising this handler
                    // again.
                    DevicesDetected.ForEach(d =>
                    {
                        if (!ReferenceEquals(d, wirelessAid) && d.IsSelected && d.Side == wirelessAid.Side)
                        {
                            d.SetSelectedNoEvents(false);
                        }
                    });

                    // if we are right, try to select left, if left, try to select right.
                    var foundFittableDevice = FindPairedAid(wirelessAid, out var pairedAid);
                    if (foundFittableDevice && !pairedAid.IsSelected && pairedAid.CanSelect && pairedAid.Side != wirelessAid.Side)
                    {
                        pairedAid.SetSelectedNoEvents(true);
                    }
                }
                else
                {
                    // When a fitted aid is deselected while its partner on the other side is still
                    // selected, it is selected again and every other aid is deselected, so the
                    // fitted pair stays together.
                    if (wirelessAid.IsFittedAid &&
                        FindPairedAid(wirelessAid, out var otherPairedAid) &&
                        otherPairedAid.IsSelected &&
                        otherPairedAid.Side != wirelessAid.Side)
                    {
                        DevicesDetected.ForEach(d =>
                        {
                            if (!ReferenceEquals(d, otherPairedAid))
                            {
                                d.SetSelectedNoEvents(false);
                            }
                        });

                        wirelessAid.SetSelectedNoEvents(true);
                    }
                }
            }

            // An unfit aid's position depends on its side, so a side change makes it be sorted
            // again.
            if (!wirelessAid.IsFittedAid)
            {
                ReSortSupportedDevice(wirelessAid);
            }
        }
    }

    /// <summary>
    /// Finds the index into which this new device should be inserted based on proper sorting,
    /// in order to maintain sort order of devices: by patient, then pairs before single aids,
    /// then fitted aids before unfitted aids, then by paired signal strength.
    /// </summary>
    /// <param name="deviceToInsert">The device to insert.</param>
    /// <param name="currentClient">The current patient, to help properly evaluate sort order for patient name</param>
    /// <returns><see cref="int"/>.</returns>
    public static int FindIndexToInsertAt(IDetectedAid deviceToInsert, IList<IDetectedAid> alreadySortedAids, IOfficeSystemClient currentClient, bool insertingAsPair = false)
    {
        // The scan stops at the first aid the new one should go in front of. If it never stops, i
        // equals Count and the aid is appended. With an empty list this returns 0.
        var i = 0;
        for (; i < alreadySortedAids.Count; i++)
        {
            var device = alreadySortedAids[i];
            var patientDisplayName = currentClient.FullName?.ToValidPatientName();

            // sort by client names first, since this object will manage the list of all devices
            if (device.PatientName != patientDisplayName && deviceToInsert.PatientName == patientDisplayName)
            {
                break;
            }

            // continue to examine properties beyond patient name if the current device is the same user as us
            if (device.PatientName == patientDisplayName && deviceToInsert.PatientName != patientDisplayName)
            {
                // continue to next device
                continue;
            }

            // going beyond this point, this device is either the selected user, or not the selected user,
            // so we don't need to evaluate that.

            var foundPairedDevice = alreadySortedAids.FindPairedAid(device, out _);

            // When insertingAsPair is true, the aid counts as paired even though its partner was
            // just taken out of the list, so the paired-first rule still applies to it.
            var insertedDeviceIsPair = insertingAsPair || alreadySortedAids.FindPairedAid(deviceToInsert, out _);

            // continue if both are pairs or both are not pairs
            if (!foundPairedDevice && insertedDeviceIsPair)
            {
                // if the new one is a pair, but the existing one is not, then insert the new pair before it
                break;
            }

            if (foundPairedDevice && !insertedDeviceIsPair)
            {
                // continue...
            }
            else
            {
                // continue if both are fully fit or both are not fully fit.
                if (!device.IsFittedAid && deviceToInsert.IsFittedAid)
                {
                    // if the new one is fully fit, but the existing one is not,
                    // then insert the new one before this one.
                    break;
                }

                if (device.IsFittedAid && !deviceToInsert.IsFittedAid)
                {
                    // continue...
                }
                else
                {
                    // We're using the signal strength as a proxy for how close together these aids are.
                    // We want to keep paired aids adjacent in the list and further organized such that the "outside" binaural device comes first and then the "inside which is closer together.

                    if (deviceToInsert.IsLeft && !deviceToInsert.IsFittedAid &&
                        device.IsRight && !device.IsFittedAid &&
                        i + 1 < alreadySortedAids.Count)
                    {
                        var lookAhead = alreadySortedAids[i + 1];
                        if (lookAhead.IsFittedAid || lookAhead.IsRight ||
                            (lookAhead.IsLeft &&
                             device.CheckBinauralCompatibility(lookAhead) != BinauralCompatibilityResult.Ok))
                        {
                            if (deviceToInsert.CheckBinauralCompatibility(device) ==
                                BinauralCompatibilityResult.Ok)
                            {
                                // And this new left unfit aid is a valid binaural pair with the right aid to its left,
                                // so advance the index one so that the new left aid gets inserted after this right aid.

                                i++;
                                break;
                            }
                        }
                    }

                    if (device is IWirelessDetectedAid wirelessDevice1 &&
                        deviceToInsert is IWirelessDetectedAid wirelessDevice2)
                    {
                        // A stronger paired signal goes first, except when the existing aid is a
                        // right and the new one a left. That case falls through to the next index
                        // so a right is never separated from the left that follows it.
                        if (wirelessDevice2.SignalStrengthPaired > wirelessDevice1.SignalStrengthPaired &&
                            !(wirelessDevice1.IsRight && wirelessDevice2.IsLeft))
                        {
                            // if the new one has a higher strength, insert before it,
                            // unless that would put a left aid right after a right aid.
                            break;
                        }

                        // When paired signal strengths are equal, a right goes ahead of a
                        // non-right, which keeps the right-then-left order within each group.
                        if (wirelessDevice2.IsRight && !wirelessDevice1.IsRight &&
                            wirelessDevice2.SignalStrengthPaired == wirelessDevice1.SignalStrengthPaired)
                        {
                            // if they have the same signal strength, but we're a right,
                            // and the existing one is not, put us before the existing one.
                            break;
                        }
                    }
                }
            }
        }

        // A pair is never split: if the chosen slot falls between two aids with the same non-null
        // PairId, the index moves one past, so the new aid lands after the right-then-left pair
        // instead of inside it.
        if (i > 0 && i < alreadySortedAids.Count)
        {
            var insertBefore = alreadySortedAids[i - 1];
            var insertAfter = alreadySortedAids[i];
            if (insertBefore.PairId != null && insertAfter.PairId != null && insertBefore.PairId == insertAfter.PairId)
            {
                i++;
            }
        }

        return i;
    }

    /// <summary>
    /// Every unfit left is reinserted one at a time, strongest signal first. Each insertion runs
    /// the look-ahead in FindIndexToInsertAt against the current list, which lets lefts move back
    /// beside a compatible right after the list has changed. The cast assumes every unfit left is a
    /// wireless aid.
    /// </summary>
    public static void ReorderUnfitLeftAids(IList<IDetectedAid> detectedAids, IOfficeSystemClient currentClient)
    {
        // Take existing unfit lefts and put them back in the right order.
        // Get a list of existing unfit lefts, remove them from the parameterized list and then insert them back one-by-one

        var unfitLefts = detectedAids
                         .Where(aid => aid.IsLeft && !aid.IsFittedAid)
                         .OrderByDescending(aid => (aid as IWirelessDetectedAid)!.SignalStrength)
                         .ToList();

        // The lefts are removed before any reinsertion so that FindIndexToInsertAt never sees a
        // stale copy of the aid it is placing.
        unfitLefts.ForEach(aid => detectedAids.Remove(aid));
        unfitLefts.ForEach(aid =>
        {
            var indexAtWhichInsertionCanOccur = FindIndexToInsertAt(aid, detectedAids, currentClient);
            detectedAids.Insert(indexAtWhichInsertionCanOccur, aid);
        });
    }

    #endregion Update Detected Device Properties
}
