/*
 * Represents one remote BLE peripheral reached through a Nordic dongle's byte-layer comms, and
 * tracks that link's handle, addresses, open flag, MTU, security state and a cache of the peer's
 * GATT services. Notification subscriptions are kept in three places, all keyed by characteristic
 * value handle: a config map, the notification worker queue and a UUID cache. Each subscribe or
 * unsubscribe updates all three and then writes the characteristic's CCCD descriptor on the peer.
 * Subscribe, unsubscribe and security setup each hold the async command lock for their whole
 * exchange. Security setup also takes the dongle's exclusive transaction lock and registers a
 * completion source under the transaction key. It then waits for a matching encryption-changed
 * event, a timeout or cancellation, and turns the returned status into a result or a typed
 * exception.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    /// <summary>
    ///  The Peripheral class represents a Bluetooth peripheral with which our device communicates.
    ///  Most of its properties and methods mirror the peripheral role's command set.
    /// </summary>

    public partial class BLEPeripheral : IBLEPeripheral, IBLEDeviceInformation, IGATTClientDiscovery, IConnectable, IAsyncDisposable, ILogConsumer
    {
        /// <summary>
        /// Backing value for IsOpen; read and written only under _isOpenLock.
        /// </summary>
        private bool _lastKnownOpen;
        private IPeripheralSecretStore _bondKeys;
        #region members regarding async communication and synchronization

        /// <summary>
        /// Scratch buffer for outgoing command packets; security setup writes the connection handle
        /// into bytes 4 and 5 and sends the first 6 bytes, and in the shown code it is filled only
        /// while _cmdLock is held.
        /// </summary>
        private byte[] _cmdBuf = new byte[1024];
        private byte[] _writeBuffer = new byte[4096];

        private readonly object _isOpenLock = new object();
        /// <summary>
        /// Async lock that serializes subscribe, unsubscribe and security commands on this
        /// peripheral, so only one of them is in flight at a time.
        /// </summary>
        private readonly Nito.AsyncEx.AsyncLock _cmdLock = new Nito.AsyncEx.AsyncLock();
        private readonly object _transactionMapLock = new object();

        /// <summary>
        /// Maps a dongle transaction key to the completion source awaiting that transaction's
        /// event; guarded by _transactionMapLock, and security setup adds its entry only for the
        /// length of its wait and removes it in a finally block.
        /// </summary>
        private Dictionary<int, TaskCompletionSource<int>> _transactionEventMap = new Dictionary<int, TaskCompletionSource<int>>();
        private readonly Nito.AsyncEx.AsyncManualResetEvent _openEvent = new Nito.AsyncEx.AsyncManualResetEvent(false);

        // to better manage cascading cancels in nested async calls, use an inner cancel token source to clean up 
        // inner op calls like security and discovery, but the closing of the connection can still cancel via 
        // the original token
        private CancellationTokenSource _asyncTransactionTokenSource = new CancellationTokenSource();

        //Client Characteristic Configurations

        private ConcurrentDictionary<ushort, GATTNotificationConfig> _attrSubscriptions = new ConcurrentDictionary<ushort, GATTNotificationConfig>();
        private readonly IProgress<IDisconnectEvent> _disconCb;
        /// <summary>
        /// Delivers incoming notifications to per-characteristic consumers keyed by value handle;
        /// subscribe registers the callback here and unsubscribe removes it.
        /// </summary>
        private KeyedProducerQueue<ICharacteristicNotification, ushort> _notificationWorkerQueue;
        /// <summary>
        /// Guards the connection handle and both stored addresses, so each of those properties
        /// reads and writes under this one lock.
        /// </summary>
        private readonly object _connHandleLock = new object();
        /// <summary>
        /// Holds the label, GAP state, role and MAC address that several public properties delegate
        /// to.
        /// </summary>
        protected BLEDeviceInformation _host;
        protected INordicByteLayerComms _dongle;
        private readonly IConnectionGate _connectionGate;

        #endregion
        #region  Local Storage About the Remote GATT Database
        private ushort _notifyRegisteredKey;
        private bool _primaryServicesDiscovered;
        /// <summary>
        /// Cached GATT services keyed by handle in ascending order; the characteristic lookups in
        /// subscribe and unsubscribe rely on this ordering.
        /// </summary>
        private readonly SortedDictionary<ushort, ServiceNode> _services = new SortedDictionary<ushort, ServiceNode>();
        /// <summary>
        /// Maps a service UUID to its key in _services; KnownServices builds its UUID-keyed view
        /// from these two maps.
        /// </summary>
        private readonly Dictionary<IUUID, ushort> _serviceUUIDToHandle = new Dictionary<IUUID, ushort>();
        /// <summary>
        /// UUID-keyed view of the services, filled lazily by KnownServices on its first read while
        /// open and while services are cached.
        /// </summary>
        private readonly Dictionary<IUUID, IGATTService> _knownServicesByUUID = new Dictionary<IUUID, IGATTService>();
        /// <summary>
        /// Characteristic UUID per subscribed value handle; set on subscribe and removed on
        /// unsubscribe or when the CCCD write fails.
        /// </summary>
        private readonly Dictionary<ushort, IUUID> _attributeSubscriptionUUIDCache = new Dictionary<ushort, IUUID>(4);

        /// <summary>
        /// Backing value for ConnHandle; only touched under _connHandleLock.
        /// </summary>
        private ushort _curConnHandle;
        /// <summary>
        /// Guards reads of _services and the lazy fill of _knownServicesByUUID.
        /// </summary>
        private readonly object _knownServicesByUUIDLock = new object();
        
        private IBLEAddr _identityAddress;
        private IBLEAddr _lastKnownAdvertisingAddress;
        private readonly string _dongleSerial;

        #endregion

        #region  properties from the GENERAL ACCESS profile

        /// <summary>
        /// Starts at 1000 ms, set in the constructor.
        /// </summary>
        public TimeSpan DefaultCommandTimeout { get; set; }

        // the logger instance pertinent to the dongle holding our connection to this peripheral
        public ILogger Log { get; protected set; }

        /// <summary>
        /// The Connection Handle
        ///  ushort 1 0x0000-0EFF (valid range)
        /// </summary>
        public ushort ConnHandle
        {
            // Locking keeps the handle read consistent with writers on other threads.
            get { lock (_connHandleLock) { return _curConnHandle; } }
            protected set
            {
                lock (_connHandleLock)
                {
                    _curConnHandle = value;

                }
            }
        }
        /// <summary>
        /// Identity Address (pseudonymous, as a public address, or anonymous, in the case of a random static address).
        /// Vol 3, Part F 3.4. This is the persistent address that peripherals can be identified by after they have
        /// bonded or revealed their true Identity Address in some other way, such as reading their GATT PPCP 
        /// characteristic directly.
        /// </summary>
        public IBLEAddr IdentityAddress
        {
            get
            {
                lock (_connHandleLock)
                {
                    return _identityAddress;
                }
            }
            private set
            {
                lock (_connHandleLock)
                {
                    _identityAddress = value;
                }
            }
        }

        /// <summary>
        /// The address found in in RAW LE data sent to the dongle, proably revealed by this peripheral in a scan
        /// response or as the source of some other local broadcast. NULL if the link was not created by 
        /// explicitly as a result of scanning and discovery. If this IS a scan address, can look up the 
        /// proper Identity Address for this peripheral in the Host Instance collection.
        /// </summary>
        public IBLEAddr LastKnownAdvertisingAddress
        {
            get
            {
                lock (_connHandleLock)
                {
                    return _lastKnownAdvertisingAddress;
                }
            }
            private set
            {
                lock (_connHandleLock)
                {
                    _lastKnownAdvertisingAddress = value;
                }
            }
        }

        /// <summary>
        /// Security Status of the link .
        /// </summary>
        public SecurityFlags SecurityState { get; set; }

        /// <summary>
        /// Negotiated Max Transmission Unit
        /// </summary>
        public int MTU { get; set; }

        /// <summary>
        /// Signal strength of the always-incoming device signal, in dB. This changes over time.
        /// </summary>
        public int RSSI { get; protected set; }

        /// <summary>
        /// Security setup derives both its response timeout and its wait limit from
        /// supervision_timeout in these parameters.
        /// </summary>
        public IGAPConnectionParameters ConnParams { get; protected set; }

        /// <summary>
        /// Taken from the host info, which the constructor creates with the address string as its
        /// label.
        /// </summary>
        public string Label => _host.Label;

        #endregion

        #region properties delegated to the host instance's member variables

        /// <summary>
        /// Reads and writes both go through _isOpenLock; the setter stores only a changed value,
        /// which has the same result as always storing it.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                lock (_isOpenLock)
                {
                    return _lastKnownOpen;
                }
            }
            protected set
            {
                lock (_isOpenLock)
                {
                    if (value != _lastKnownOpen) 
                        _lastKnownOpen = value; 
                }
            }
        }

        public GAPStates LastKnownGAPState
        {
            get => _host.LastKnownGAPState;
            set => _host.LastKnownGAPState = value;
        }

        public GAPConnectionRole BLERole => _host.BLERole;

        public IBLEAddr MACAddress => _host.MACAddress;

        /// <summary>
        /// The discovered services, if this peripheral has been scanned with ScanForServicesAsync().
        /// </summary>
        public IReadOnlyDictionary<IUUID, IGATTService> KnownServices
        {
            // Returns null while the link is closed. Otherwise the first call that finds services
            // in the UUID map copies them into _knownServicesByUUID, and later calls return that
            // same filled instance. Callers get the internal dictionary itself, not a copy.
            get
            {
                if (!IsOpen)
                    return null;
                lock(_knownServicesByUUIDLock)
                {
                    // A non-empty cache is returned as is, so services added to
                    // _serviceUUIDToHandle after the first fill do not appear here.
                    if (_knownServicesByUUID.Count > 0)
                        return _knownServicesByUUID;
                    foreach (var kvp in _serviceUUIDToHandle)
                    {
                        // Each UUID's handle is used as the key into _services to fetch the
                        // service node's value; Add cannot hit a duplicate key because this loop
                        // only runs on an empty cache.
                        _knownServicesByUUID.Add(kvp.Key, _services[kvp.Value].Value);
                    }
                    return _knownServicesByUUID;
                }
            }
        }
        #endregion
        #region events

        public event EventHandler<IDisconnectEvent> DeviceDisconnected;

        #endregion
        /// <summary>
        /// Convenience overload that passes null connection parameters to the full constructor.
        /// </summary>
        public BLEPeripheral(IBLEAddr addr,
            IProgress<IDisconnectEvent> disconCb, INordicByteLayerComms comPort, IConnectionGate connectionGate,
            string dongleSerial) : this(addr, disconCb, comPort, connectionGate, null, dongleSerial)
        {
        }

        /// <summary>
        /// Sets up local state only and sends nothing to the dongle: handle 0, Standby state,
        /// peripheral role, 23-byte MTU and a 1000 ms command timeout.
        /// </summary>
        public BLEPeripheral(IBLEAddr addr,
            IProgress<IDisconnectEvent> disconCb, INordicByteLayerComms comPort, IConnectionGate connectionGate, 
            IGAPConnectionParameters connParams, string dongleSerial)
        {
            IBLEAddr address = addr;
            _dongleSerial = dongleSerial;
            _connectionGate = connectionGate;

            _host = new BLEDeviceInformation(address.ToString(), false, GAPStates.Standby, GAPConnectionRole.Peripheral, address);
            _dongle = comPort;
            ConnParams = connParams;
            // Takes a logger from the shared provider under the category "Peripheral".
            Log = NordicBLEInstanceProvider.RequestLogInstanceFromProvider("Peripheral");
            ConnHandle = 0;
            LastKnownGAPState = GAPStates.Standby;
            // 23 bytes is the default ATT MTU before any MTU exchange.
            MTU = 23;

            DefaultCommandTimeout = TimeSpan.FromMilliseconds(1000);
            _disconCb = disconCb;

            // Public and public-identity addresses are stored as IdentityAddress; any other
            // address type is stored as LastKnownAdvertisingAddress. Whichever one is not set
            // stays null.
            switch (address.AddrType)
            {
                case AddressType.Public:
                case AddressType.PublicId:
                    // We were initialized with the true, identity address
                    IdentityAddress = address;
                    break;
                default:
                    LastKnownAdvertisingAddress = address;
                    break; 
            }

        }

        #region Methods from the IBLEPeripheral interface

        /// <summary>
        /// Delegates to the token-taking overload with a token that never cancels.
        /// </summary>
        public Task CloseConnection()
        {
           return CloseConnection(CancellationToken.None);
        }

        /// <summary>
        /// Enables notifications or indications on one characteristic. It validates the property
        /// bits, then finds the CCCD handle from the cached service tree, then from the caller's
        /// descriptors, and as a last resort by discovering descriptors on the peer. Under the
        /// command lock it records the subscription and writes the CCCD. If that write fails, every
        /// local registration it made is rolled back.
        /// </summary>
        public async Task SubscribeToNotifications(IGATTCharacteristic characteristic,
            bool enableIndications, bool enableNotifications,
            Action<ICharacteristicNotification> callback, CancellationToken token)

        {
            if (characteristic == null)
                throw new ArgumentNullException(nameof(characteristic));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            // The notify bit is required even when only indications are requested.
            if ((characteristic.PropertiesRaw & (byte) CharPropFlags.BLE_GATT_CHR_PROP_NOTIFY) !=
                (byte) CharPropFlags.BLE_GATT_CHR_PROP_NOTIFY)
                throw new NordicBLEException(
                    $"Property bitfield {characteristic.PropertiesRaw} on characteristic {characteristic.ValueHandle} does not allow notifications.");
            // The indicate bit is checked only when indications are requested.
            if (enableIndications && (characteristic.PropertiesRaw & (byte) CharPropFlags.BLE_GATT_CHR_PROP_INDICATE) !=
                (byte) CharPropFlags.BLE_GATT_CHR_PROP_INDICATE)
                throw new NordicBLEException(
                    $"Property bitfield {characteristic.PropertiesRaw} on characteristic {characteristic.ValueHandle} does not allow indications.");

            Log.LogInformation($"{MACAddress} subscribing to notifications: {enableNotifications}, indications: {enableIndications} for characteristic {characteristic.Uuid}.");
            // Indicate wins when both flags are true; when enableIndications is false, Notify is
            // written whatever enableNotifications says.
            CCCDValues newState = enableIndications ? CCCDValues.Indicate : CCCDValues.Notify;
            var newConfig = new GATTNotificationConfig { Value = newState, Reporter = callback };
            CharacteristicNode knownChar = null;
            lock (_knownServicesByUUIDLock)
            {
                // FirstOrDefault walks services in ascending handle order and stops at the first
                // whose characteristic map holds the definition handle, with TryGetValue filling
                // knownChar as a side effect. A failed TryGetValue resets knownChar to null, and
                // services with a larger key skip TryGetValue, so knownChar ends as the match or
                // null.
                var barrier = _services.FirstOrDefault(i =>
                        i.Key <= characteristic.DefinitionHandle &&
                        i.Value.Characteristics.TryGetValue(characteristic.DefinitionHandle, out knownChar))
                    .Value;
            }
            // default to using supplied characteristic's CCCD handle. If we know this connection's discovered services
            // and characteristics, we can speed up peripheral configuration.  
            ushort targetHandle = 0;
            // Either way, the first descriptor whose UUID matches the CCCD type wins.
            if (knownChar == null)
            {
                foreach (var descriptor in characteristic.Descriptors)
                {
                    if (descriptor.Uuid.CompareTo(CommonUUIDS.CCCDType) == 0)
                    {
                        targetHandle = descriptor.Handle;
                        break;
                    }
                }
            }
            else
            {
                foreach (var d in knownChar.Descriptors)
                {
                    if (d.Value.Uuid.CompareTo(CommonUUIDS.CCCDType) == 0)
                    {
                        targetHandle = d.Value.Handle;
                        break;
                    }
                }
            }

            // Handle 0 is not a valid attribute handle, so it means no CCCD was found locally and
            // the descriptors are discovered on the peer.
            if (targetHandle == 0)
            {
                var discovered = await DiscoverAllDescriptorsOfCharacteristicAsync(characteristic, token).ConfigureAwait(false);
                foreach (var d in discovered)
                {
                    if (d.Uuid.CompareTo(CommonUUIDS.CCCDType) == 0)
                    {
                        targetHandle = d.Handle;
                        break;
                    }
                }

                if (targetHandle == 0)
                {
                    throw new ArgumentOutOfRangeException(
                        $"Characteristic value handle {characteristic.ValueHandle} had no CCCCD in its associated set of descriptors. Discover descriptors for {characteristic.Uuid} if needed.");
                }
            }

            // The lock is held through the CCCD write, so a competing subscribe or unsubscribe on
            // this peripheral waits for the whole exchange.
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                // at this point, targetHandle is the CCCD handle, if we got this far without an exception
                if (_attrSubscriptions.TryGetValue(characteristic.ValueHandle, out GATTNotificationConfig oldConfig))
                {
                    // The same CCCD state with the same callback needs no write, so the method
                    // returns without contacting the peer.
                    if (oldConfig.Value == newState && oldConfig.Reporter == callback)
                    {
                        // we already had the desired setup, exit
                        return;
                    }

                    // TryUpdate only swaps in the new config if the entry still equals the one
                    // just read; a failed swap means another writer changed it.
                    if (!_attrSubscriptions.TryUpdate(characteristic.ValueHandle, newConfig, oldConfig))
                    {
                        Log.LogWarning(
                            "The set of registered characteristic value listeners was modified under us during an attempted update.");

                        throw new InvalidOperationException(
                            $"The peripheral {MACAddress} is not in a state allowing new registrations.");
                    }
                }
                else if (!_attrSubscriptions.TryAdd(characteristic.ValueHandle, newConfig))
                {
                    throw new InvalidOperationException(
                        $"The peripheral {MACAddress} is not in a state allowing new registrations.");
                }

                // The consumer and the UUID cache entry are set up before the CCCD write; if that
                // write throws, the catch below undoes both, and the config entry too, before
                // rethrowing.
                _notificationWorkerQueue.RegisterConsumer(characteristic.ValueHandle, newConfig.Reporter, true, false);
                // Stores a new UUID key built from a copy of the characteristic UUID bytes.
                _attributeSubscriptionUUIDCache[characteristic.ValueHandle] = UUID.CreateUUIDKeyManually(characteristic.Uuid.Value.ToArray());
                try
                {
                    // The CCCD value is written as two bytes, with the CCCD state in the first
                    // byte and zero in the second.
                    await WriteCharacteristicInternal(true, targetHandle, new byte[] { (byte)newState, 0 }, token).ConfigureAwait(false);
                }
                catch (Exception)
                {
                    _attrSubscriptions.TryRemove(characteristic.ValueHandle, out GATTNotificationConfig _);
                    _notificationWorkerQueue.RemoveConsumer(characteristic.ValueHandle);
                    _attributeSubscriptionUUIDCache.Remove(characteristic.ValueHandle);
                    throw;
                }
            }

        }

        /// <summary>
        /// Clears the CCCD on one characteristic. It finds the CCCD handle from the cached tree or
        /// the caller's descriptors only, with no discovery on the peer, and throws before taking
        /// the lock if none is found. Local registrations are dropped before the write, so they
        /// stay removed even if the write fails.
        /// </summary>
        public async Task UnsubscribeToNotifications(IGATTCharacteristic characteristic, CancellationToken token)
        {
            var newVal = CCCDValues.Off;
            byte cccdBitmask = 0;
            // The throw expression rejects a null characteristic before any other work.
            ushort targetHandle = characteristic?.ValueHandle ??
                                  throw new ArgumentNullException(nameof(characteristic));
            ushort cccdHandle = 0;
            CharacteristicNode knownChar = null;

            lock (_knownServicesByUUIDLock)
            {
                // Same lookup as in subscribe: knownChar ends as the cached node for the
                // definition handle, or null.
                var barrier = _services.FirstOrDefault(i =>
                        i.Key <= characteristic.DefinitionHandle &&
        i.Value.Characteristics.TryGetValue(characteristic.DefinitionHandle, out knownChar))
                    .Value;
            }


            if (knownChar == null)
            {
                foreach (var descriptor in characteristic.Descriptors)
                {
                    if (descriptor.Uuid.CompareTo(CommonUUIDS.CCCDType) == 0)
                    {
                        cccdHandle = descriptor.Handle;
                        break;
                    }
                }
            }
            else
            {
                foreach (var d in knownChar.Descriptors)
                {
                    if (d.Value.Uuid.CompareTo(CommonUUIDS.CCCDType) == 0)
                    {
                        cccdHandle = d.Value.Handle;
                        break;
                    }
                }
            }

            Log.LogInformation($"{MACAddress} unsubscribing to notifications and indications for characteristic {characteristic.Uuid}.");
            if (cccdHandle == 0)
                throw new ArgumentOutOfRangeException(
                    $"Characteristic value handle {characteristic.ValueHandle} had no CCCCD in its associated set of descriptors.");

            using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                // TryRemove and the null-conditional call tolerate a characteristic that was never
                // subscribed.
                _attrSubscriptions.TryRemove(characteristic.ValueHandle, out GATTNotificationConfig val);
                _notificationWorkerQueue?.RemoveConsumer(characteristic.ValueHandle);
                _attributeSubscriptionUUIDCache.Remove(characteristic.ValueHandle);
                // Writes the Off value with a zero second byte.
                await WriteCharacteristicInternal(true, cccdHandle, new byte[] {(byte) newVal, cccdBitmask}, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Delegates to the token-taking overload with a token that never cancels.
        /// </summary>
        public Task<SecurityFlags> EstablishSecurityWithPeripheral()
        {
            return EstablishSecurityWithPeripheral(CancellationToken.None);
        }

        /// <summary>
        /// Asks the dongle to secure the link and waits for the encryption-changed event for this
        /// connection handle. It returns the current SecurityState at once if the link is already
        /// encrypted. It throws if the link closes, if the wait is cancelled or times out, or if
        /// the event reports a non-zero status.
        /// </summary>
        public async Task<SecurityFlags> EstablishSecurityWithPeripheral(CancellationToken token)
        {
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                if (!IsOpen)
                {
                    throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
                }

                // An encrypted link needs no request, so the method returns without sending
                // anything.
                if (SecurityState.HasFlag(SecurityFlags.Encrypted))
                {
                    return SecurityState;
                }

                BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan(4, 2));
                Log.LogInformation($"{MACAddress} requesting the link be secured.");
                
                int securityStatus = 0;

                // RunContinuationsAsynchronously keeps TrySetResult in the response handler from
                // running the awaiting code inline on the handler's thread.
                var encChangedEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
        
                // The exclusive transaction lock keeps other dongle transactions from interleaving
                // with this request and its event for the whole exchange.
                using (var lockHandle = await _dongle.GetLockHandleForExclusiveTransactionProcessingAsync().ConfigureAwait(false))
                {
                    // Handle the event response to our encryption request.
                    Action<INordicVCPCommand> encChangedHandler =
                        encChangedReponse =>
                        {
                            // Each response is parsed as an encryption-changed event; only one
                            // whose connection handle matches this link completes the wait, and
                            // TrySetResult makes repeated events harmless.
                            BLEGAPEncryptionChangedEvent encrypted = new BLEGAPEncryptionChangedEvent();
                            encrypted.FillFromBuffer(encChangedReponse.Store);
                            if (encrypted.ConnHandle == ConnHandle)
                            {
                                securityStatus = encrypted.Status;
                                encChangedEvent.TrySetResult(securityStatus);
                            }
                        };

                    // Now do the Work
                    try
                    {
                        byte[] secPacketBuf = _cmdBuf;

                        // The response timeout passed here is supervision_timeout × 12.5 ms; for
                        // example, a value of 400 gives 5000 ms.
                        using (var txHandle =
                            await _dongle.StartTransactionAndProcessResponsesAsync(NordicCommand.cmd_secure_connection,
                                    secPacketBuf, 6, encChangedHandler, token,
                                    true, TimeSpan.FromMilliseconds(ConnParams.supervision_timeout * 12.5))
                                .ConfigureAwait(false))
                        {
                            // The linked source cancels when the caller's token or the inner
                            // transaction source cancels, or after the wait limit set below.
                            using (CancellationTokenSource linkedCts =
                                CancellationTokenSource.CreateLinkedTokenSource(token,
                                    _asyncTransactionTokenSource.Token))
                            {
                                // The wait limit is at least 5000 ms; for example,
                                // supervision_timeout 200 gives 2500 ms, clamped to 5000, while
                                // 800 gives 10000 ms.
                                linkedCts.CancelAfter(TimeSpan.FromMilliseconds(Math.Max(
                                    ConnParams.supervision_timeout * 12.5, 5000)));
                                lock (_transactionMapLock)
                                {
                                    // Add throws if the transaction key is already mapped; the
                                    // finally below always removes this entry.
                                    _transactionEventMap.Add(txHandle.TransactionKey, encChangedEvent);
                                }

                                try
                                {
                                    // Checked after registration, so a link that closed before the
                                    // wait began fails immediately instead of waiting out the
                                    // timeout.
                                    if (!IsOpen)
                                    {
                                        throw new NordicBLEException(
                                            $"Disconnected while waiting to establish security with {MACAddress}",
                                            BLEErrorCodes.BLE_HS_ENOTCONN,
                                            null
                                        );
                                    }

                                    // The infinite delay can only finish through cancellation, so
                                    // whichever task completes first says whether the event
                                    // arrived.
                                    var t = await Task.WhenAny(Task.Delay(Timeout.Infinite, linkedCts.Token), encChangedEvent.Task)
                                        .ConfigureAwait(false);

                                    if (t != encChangedEvent.Task)
                                    {
                                        // Awaiting the cancelled delay throws
                                        // OperationCanceledException, which the catch below
                                        // translates.
                                        await t.ConfigureAwait(false);
                                    }
                                    else
                                    {
                                        // Cancels the linked source so the pending delay is
                                        // released once the event has won.
                                        linkedCts.Cancel();
                                        int status = await encChangedEvent.Task.ConfigureAwait(false);
                                        securityStatus = status;
                                    }
                                }
                                catch (OperationCanceledException)
                                {
                                    // A cancellation the caller did not request, from the timeout
                                    // or the inner transaction source, is reported as a
                                    // not-connected error; caller cancellation propagates
                                    // unchanged.
                                    if (!token.IsCancellationRequested)
                                    {
                                        throw new NordicBLEException(
                                            $"Disconnected while waiting to establish security with {MACAddress}",
                                            BLEErrorCodes.BLE_HS_ENOTCONN,
                                            null
                                        );
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                                finally
                                {
                                    lock (_transactionMapLock)
                                    {
                                        _transactionEventMap.Remove(txHandle.TransactionKey);
                                    }
                                }

                                // The link may have dropped while the event was awaited, so
                                // openness is checked again before the status is trusted.
                                if (!IsOpen)
                                {
                                    throw new NordicBLEException(
                                        $"Disconnected while waiting to establish security with {MACAddress}",
                                        BLEErrorCodes.BLE_HS_ENOTCONN,
                                        null
                                    );
                                }

                                Log.LogDebug(
                                    $"Encryption changed status update from peer {MACAddress}, status: {securityStatus}");

                                // Status 0 is success. The listed values and any value whose high
                                // byte is 0x05 become SecurityManagerException with the low byte
                                // as the link-layer code. Any other status becomes
                                // NordicBLEException.
                                switch (securityStatus)
                                {
                                    case 0x00:
                                        // After a 100 ms pause the connection handle and state are
                                        // refreshed, and SecurityState is returned as it stands
                                        // after that refresh.
                                        await Task.Delay(TimeSpan.FromMilliseconds(100)).ConfigureAwait(false);
                                        await GetConnectionHandleAndStateInternalAsync(token).ConfigureAwait(false);
                                        return SecurityState;
                                    // This status is logged as a timeout and reported with the
                                    // PINKEY_MISSING link-layer code.
                                    case 0x0d:
                                        // the peripheral forgot us?
                                        Log.LogWarning(
                                            $"Timed out (error code {securityStatus} waiting for the peripheral {MACAddress} to respond to a start encryption or key exchange request.");
                                        throw new SecurityManagerException($"Timed out (error code {securityStatus} waiting for the peripheral {MACAddress} to respond to a start encryption or key exchange request.", BLELinkLayerErrorCodes.BLE_ERR_PINKEY_MISSING);
                                    // These values have a high byte of 0x02, so the 0x05xx case
                                    // below would not match them; for example 0x206 & 0xFF gives
                                    // code 0x06.
                                    case 0x205:
                                    case 0x206:
                                    case 0x20E:
                                        throw new SecurityManagerException($"Peripheral {MACAddress} rejected security for reason {(BLELinkLayerErrorCodes)(byte)(securityStatus & 0xFF)}", (BLELinkLayerErrorCodes)(byte)(securityStatus &0xFF));
                                    // Any 0x05xx status passes its low byte on as the link-layer
                                    // code; for example 0x0513 gives 0x13.
                                    case var e when (securityStatus & 0xFF00) == 0x0500:
                                        throw new SecurityManagerException($"Peripheral {MACAddress} rejected security for reason {(BLELinkLayerErrorCodes)(byte)(securityStatus & 0xFF)}", (BLELinkLayerErrorCodes) (byte)(securityStatus & 0xFF));
                                    default:
                                        // The raw status is cast directly into BLEErrorCodes.
                                        throw new NordicBLEException($"Failed to establish encryption with {MACAddress}, status: {securityStatus}", (BLEErrorCodes) securityStatus);
                                }
                            } // end using (linkedCts)
                        }
                    }
                    finally
                    {
                        lockHandle?.Dispose();
                    }
                }
            }
        }

        #endregion

    }
}
