/*
 * Shared base for BLE discovery sessions: it builds scan settings, holds scanning back until a
 * caller invokes Start, and keeps a cache of discovered accessories. Subclasses call
 * DiscoverBleDevicesAsync to get the worker's result stream and pass the entries they keep to
 * AddOrUpdateWirelessAidDiscoveryInfo. That method files each entry by serial number, or by
 * connection address when there is none, and raises OnDiscoveredDevicesUpdated with both tables
 * combined. One lock guards both tables, and the cache-clearing methods also forward to the worker
 * while holding it.
 */
using System.Collections.Generic;
using ProFit.Framework.Communications.Interfaces;
using Nito.AsyncEx;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.Connection.Discovery;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace ProFit.Framework.Communications.BleDeviceDiscovery
{
    /// <summary>
    /// Abstract base class for BLE Discovery sessions. Use concrete subclasses.
    /// </summary>
    public abstract class BleAidDiscoverySessionBase : IBleDiscoverySession, IBleDiscoveryCache
    {
        /// <summary>
        /// The session id and DiscoveryInformationUpdated subscriptions are passed straight through
        /// to the worker.
        /// </summary>
        public int DiscoverySessionId { get => _discoveryWorker.DiscoverySessionId; }

        public event EventHandler<IReadOnlyCollection<IWirelessAidDiscoveryData?>?>? OnDiscoveredDevicesUpdated;
        protected readonly IBasicLog Log;
        protected readonly IBleDiscoveryWorker _discoveryWorker;
        /// <inheritdoc/>
        public event EventHandler<IAdvertisementData> DiscoveryInformationUpdated
        {
            add => _discoveryWorker.DiscoveryInformationUpdated += value;
            remove => _discoveryWorker.DiscoveryInformationUpdated -= value;
        }

        protected readonly int? _signalStrengthThreshold;
        private readonly object _wirelessAidDiscoveryInfosLock = new();
        /// <summary>
        /// Holds entries that have a serial number, keyed by it; a new entry with the same serial
        /// replaces the old one.
        /// </summary>
        private readonly Dictionary<string, IWirelessAidDiscoveryData> _wirelessAidsBySerialNumber = new();
        /// <summary>
        /// Holds entries whose serial number is null, keyed by connection address; only
        /// MarkDeviceForCacheRemoval and InvalidateDiscoveryCache remove them.
        /// </summary>
        private readonly Dictionary<DeviceAddress, IWirelessAidDiscoveryData> _windowsBluetoothAidsRequiringPowerCycle = new();
        /// <summary>
        /// Signaled when the caller of this discovery session instance requests it to start.
        /// This is a "manual reset" event that does not reset itself. One way to reset this 
        /// event is to call <see cref="BleAidDiscoverySessionBase.InvalidateDiscoveryCache"/>
        /// </summary>
        protected readonly AsyncManualResetEvent _waitForCallerToSignalStartEvent = new();
        public const string SETTING_RSSI__BLE_DISCOVERY_THRESHOLD_OVERRIDE = "RssiBleDiscoveryThresholdOverride";

        public BleAidDiscoverySessionBase(IBasicLog log, IBleDiscoveryWorker discoveryWorker, int? signalStrengthThreshold)
        {
            Log = log;
            _discoveryWorker = discoveryWorker;
            _signalStrengthThreshold = signalStrengthThreshold;
        }

        /// <inheritdoc/>
        public void MarkDeviceForCacheRemoval(DeviceAddress deviceAddress)
        {
            lock (_wirelessAidDiscoveryInfosLock)
            {
                // Always remove for simplicity. If the discovered device counts as dirty, this method is only
                // called for devices that need to be advertising again before a connection attempt.
                _windowsBluetoothAidsRequiringPowerCycle.Remove(deviceAddress);
                // The worker is told under the same lock, so no add can interleave between the
                // local removal and the worker's.
                _discoveryWorker.MarkDeviceForCacheRemoval(deviceAddress);
            }
        }

        /// <inheritdoc/>
        public void InvalidateDiscoveryCache()
        {
            lock (_wirelessAidDiscoveryInfosLock)
            {
                _wirelessAidsBySerialNumber.Clear();
                _windowsBluetoothAidsRequiringPowerCycle.Clear();
                _discoveryWorker.InvalidateDiscoveryCache();
            }
        }

        /// <inheritdoc/>
        public void Start()
        {
            // The event is manual-reset: setting it releases any waiting DiscoverBleDevicesAsync
            // call, and later calls pass straight through while it stays set.
            _waitForCallerToSignalStartEvent.Set();
        }

        protected async Task<IAsyncEnumerable<IWirelessAidDiscoveryData?>?> DiscoverBleDevicesAsync(bool filterByZenrovioManufacturerId, TimeSpan discoveryDuration, CancellationToken cancellationToken)
        {
            // The company-ID filter is set only when the flag is true; otherwise null is passed.
            var scanSettings = new BleDeviceDiscoverySettings(
                     discoveryDuration: discoveryDuration
                    , passiveDiscovery: false
                    , endOnFirstResult: false
                    // RSSI signal strength
                    , signalStrengthFilterThreshold: _signalStrengthThreshold
                    // Zenrovio advertising company ID
                    , manufacturerSpecificAdvertisementDataCompanyId: filterByZenrovioManufacturerId ? ProgrammerModels.WirelessProgrammerModel.ZenrovioAdvertisingDataCompanyId : null
                    , excludePreviouslyBondedDevicesFromCompanyIdFilter: true
                    , identifierFilterMode: BleIdentifierFilterOption.NoIdentifierFiltering
                    , onlyReportUniqueDevicesOnce: false
                    ); ;

            // When the app setting exists, its value replaces the constructor threshold, even a
            // null one. When it is absent, the constructor value stays.
            int? discoveryOverrideValue = AppConfigSettings.GetAppSettingInteger(SETTING_RSSI__BLE_DISCOVERY_THRESHOLD_OVERRIDE);
            if (discoveryOverrideValue.HasValue)
                scanSettings.SignalStrengthFilteringThreshold = discoveryOverrideValue;
            // Settings are built before waiting, so the override is read before Start is called.
            // Cancellation during the wait throws instead of returning.
            await _waitForCallerToSignalStartEvent.WaitAsync(cancellationToken).ConfigureAwait(false);
            return _discoveryWorker.DiscoverBleDevicesAsync(scanSettings, discoveryDuration, cancellationToken);
        }

        protected void AddOrUpdateWirelessAidDiscoveryInfo(string? serialNumber, IWirelessAidDiscoveryData? aidInfo)
        {
            if (aidInfo == null)
                return;

            lock (_wirelessAidDiscoveryInfosLock)
            {
                // Only an identity whose IRK check returns false triggers the duplicate search,
                // which looks in the serial-number table alone.
                if (aidInfo.BleDeviceIdentity?.IdentityResolvingKey.GetIsIrkNullOrZero() == false)
                {
                    // Remove duplicate IRKs
                    var duplicate = _wirelessAidsBySerialNumber.FirstOrDefault(x => x.Value.BleDeviceIdentity?.IdentityResolvingKey?.SequenceEqual(aidInfo.BleDeviceIdentity.IdentityResolvingKey) ?? false);
                    // FirstOrDefault on a dictionary returns a default pair with a null Key when
                    // nothing matches, so only a real match is removed. At most one duplicate is
                    // removed per call.
                    if (duplicate.Key != null)
                        _wirelessAidsBySerialNumber.Remove(duplicate.Key);
                }
                if (serialNumber == null)
                    _windowsBluetoothAidsRequiringPowerCycle[aidInfo.DeviceConnectionAddress] = aidInfo;
                else
                    _wirelessAidsBySerialNumber[serialNumber] = aidInfo;

                // The list holds serial-number entries first, then address-keyed ones. Handlers
                // get a fresh copy and run while the lock is held, so another thread's add waits
                // for them.
                var aidInfos = _wirelessAidsBySerialNumber.Values.ToList();
                aidInfos.AddRange(_windowsBluetoothAidsRequiringPowerCycle.Values);
                OnDiscoveredDevicesUpdated?.Invoke(this, aidInfos);
            }
        }
    }
}
