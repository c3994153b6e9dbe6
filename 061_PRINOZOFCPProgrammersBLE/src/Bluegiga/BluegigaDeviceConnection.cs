/*
 * Keeps one BLE link to a remote device through a serial command transaction agent. It opens and
 * closes the link, secures it with stored bond keys, discovers GATT services, characteristics and
 * descriptors, reads and writes attribute values, and turns incoming notifications into
 * CharacteristicChanged events. Commands run as command objects on the transaction agent.
 * Unsolicited events arrive through BluegigaEventReceived, which updates the shared state
 * (connection handle, status flags, bond handle, subscriptions and the GATT cache). Connected and
 * Disconnected are always queued and raised in order by a background dispatcher task started in
 * the constructor. Callers must connect before any GATT or encryption call, because those read
 * ConnectionHandle.Value, and cached discovery results last until a disconnect clears them.
 */
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Commands.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Enums;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Connection;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gap;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.Events.Gatt;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.SecurityManager;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nito.AsyncEx;
using PRINOZO.Common.ComponentFramework.Data;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga
{
    /// <summary>
    /// Implementation of <see cref="IBleDeviceConnection"/> for the Bluegiga. Manages and maintains
    /// a state of connection with a remote device via GATT (Generic ATTribute) protocol.
    /// </summary>
    internal class BluegigaDeviceConnection
        : IExtendedBleDeviceConnection
    {
        /// <summary>
        /// The only event identifiers BluegigaEventReceived acts on: disconnects, connection status
        /// updates and attribute values. Any other event from the shared transaction agent is
        /// dropped at the first check. Adding an entry here also needs a matching branch in that
        /// handler.
        /// </summary>
        private static readonly HashSet<(CommandClassId, byte)> ConnectionRelatedEventIdentifiers =
            new HashSet<(CommandClassId, byte)>
            {
                (CommandClassId.Connection, (int)ConnectionEvent.Disconnected),
                (CommandClassId.Connection, (int)ConnectionEvent.ConnectionStatus),
                (CommandClassId.GattClient, (int)GattClientEvent.AttributeValue)
            };

        /// <summary>
                /// Lock object for connect and disconnect operations
       /// </summary>
        private readonly AsyncLock _connectLock = new AsyncLock();
        /// <summary>
        /// Guards the backing fields behind the properties below. Each get or set takes the lock on
        /// its own, so a read followed by a write through these properties is not atomic as a pair.
        /// Longer sequences rely on _connectLock instead.
        /// </summary>
        private readonly object _internalFieldLock = new object();

        /// <summary>
        /// Subscriptions that are enabled on this connection. Uuid to (Notifications Enabled, Indications Enabled)
        /// </summary>
        private readonly ConcurrentDictionary<Uuid, (bool notifications, bool indications)> _currentSubscriptions = new ConcurrentDictionary<Uuid, (bool notifications, bool indications)>();
        /// <summary>
        /// Maps a characteristic's value handle to its UUID so an incoming attribute-value event,
        /// which carries only a handle, can be traced back to a subscription.
        /// EnableSubscriptionsOnCharacteristicAsync fills it, and ResetStateOnDisconnect empties
        /// it.
        /// </summary>
        private readonly ConcurrentDictionary<int, Uuid> _subscriptionHandleMap = new ConcurrentDictionary<int, Uuid>();

        /// <summary>
        /// The owning programmer connection. It supplies the discovery pause used by ConnectAsync
        /// and the encryption lock, acts as ProgrammerId, and removes this instance from its
        /// connection map on disposal.
        /// </summary>
        private readonly BluegigaProgrammerConnection _bluegigaTransceiver;
        /// <summary>
        /// Slot-indexed bond key storage on the programmer. Connect writes known identities into
        /// it, encryption reads newly negotiated keys from it, and every disconnect path resets the
        /// stored status flags of the bond slot.
        /// </summary>
        private readonly IBluegigaBondKeyPersistentStore _bondKeyPersistentStore;
        /// <summary>
        /// Last requested timeout and latency. ConnectAsyncImplementation reads SupervisionTimeout
        /// and Latency from here, but always sends FixedConnectionIntervalMilliseconds as the
        /// interval.
        /// </summary>
        private IBleConnectionParameters _currentParameters;

        /// <summary>
        /// Set once a full primary-service scan has run, so DiscoverServiceAsync can answer false
        /// for an uncached UUID without another round trip. Cleared on disconnect.
        /// </summary>
        private bool AllServiceUuidsAndHandlesDiscovered {
            get {
                lock (_internalFieldLock) {
                    return _allServiceUuidsAndHandlesDiscovered;
                }
            }

            set {
                lock (_internalFieldLock) {
                    _allServiceUuidsAndHandlesDiscovered = value;
                }
            }
        }

        /// <summary>
        /// Cleared together with the service flag in ResetStateOnDisconnect. Nothing shown sets it
        /// to true.
        /// </summary>
        private bool AllCharacteristicsOnAllServicesDiscovered {
            get {
                lock (_internalFieldLock) {
                    return _allCharacteristicsOnAllServicesDiscovered;
                }
            }

            set {
                lock (_internalFieldLock) {
                    _allCharacteristicsOnAllServicesDiscovered = value;
                }
            }
        }

        /// <summary>
        /// State flags for the BLE connection
        /// </summary>
        private ConnectionStatusFlags StatusFlags {
            get {
                lock (_internalFieldLock) {
                    return _statusFlags;
                }
            }

            set {
                lock (_internalFieldLock) {
                    _statusFlags = value;
                }
            }
        }

        /// <summary>
        /// The current Bond Handle assigned to this connection
        /// </summary>
        private int? BondHandle {
            get {
                lock (_internalFieldLock) {
                    return _bondHandle;
                }
            }

            set {
                lock (_internalFieldLock) {
                    _bondHandle = value;
                }
            }
        }

        /// <summary>
        /// The connection handle assigned to this connection
        /// </summary>
        public int? ConnectionHandle {
            get {
                lock (_internalFieldLock) {
                    return _connectionHandle;
                }
            }

            private set {
                lock (_internalFieldLock) {
                    _connectionHandle = value;
                }
            }
        }

        /// <summary>
        /// Information about the identity of the device on the remote device, if we know it
        /// </summary>
        public IBleDeviceIdentity DeviceIdentity {
            get {
                lock (_internalFieldLock) {
                    return _deviceIdentity;
                }
            }

            private set {
                lock (_internalFieldLock) {
                    _deviceIdentity = value;
                }
            }
        }

        /// <summary>
        /// Returns every per-link field to the disconnected state: subscriptions, handle map,
        /// discovery flags, GATT cache, status flags, connection handle and bond handle.
        /// DeviceIdentity and _lastKnownIdentity are left alone, so a later reconnect can reuse the
        /// known identity. Each caller runs this before dispatching Disconnected. After the handle
        /// is nulled, a late disconnect event for the old handle no longer matches and is ignored.
        /// </summary>
        private void ResetStateOnDisconnect()
        {
            _currentSubscriptions.Clear();
            _subscriptionHandleMap.Clear();
            AllServiceUuidsAndHandlesDiscovered = AllCharacteristicsOnAllServicesDiscovered = false;
            _gattClientCache.ClearGattClientStore();
            StatusFlags = 0;
            ConnectionHandle = null;
            BondHandle = null;
        }

        /// <summary>
        /// Task for firing <see cref="Connected"/> and <see cref="Disconnected"/> events.
        /// </summary>
        private readonly Task _connectionStatusEventDispatcherTask;

        /// <summary>
        /// Set to <c>1</c> when we are expecting a disconnect event from the BLE SDK.
        /// </summary>
        /// <remarks>Since the disconnect event can come at any time, we should not fire a <see cref="Disconnected"/> event unless we explcitly requested one.</remarks>
        private int _disconnectEventRequiredForCurrentConnectionFlag = 0;

        /// <summary>
        /// The single consumer of _connectionStatusEventQueue. Because one task takes events one at
        /// a time, handlers see Connected and Disconnected in the order they were queued, and they
        /// never run inside the locks held by the code that queued them. The loop ends when
        /// cancellation fires (from CommonDisposalLogic) or when _disposed is seen at the top of an
        /// iteration.
        /// </summary>
        private async Task ConnectionEventDispatcherRoutine()
        {
            while (true)
            {
                lock (_disposedLock)
                {
                    if (_disposed)
                    {
                        break;
                    }
                }
                try
                {
                    (bool isConnected, BluetoothDeviceDisconnectedEventArgs eventArgs) = await _connectionStatusEventQueue.DequeueAsync(_connectionEventDispatcherTaskCancellationTokenSource.Token).ConfigureAwait(false);
                    if (!isConnected)
                    {
                        // Disconnected items always carry non-null arguments, because
                        // DispatchConnectionStatusEventToDispatcherTask rejects a disconnect
                        // without them. Connected is raised with null arguments.
                        Disconnected?.Invoke(this, eventArgs);
                    }
                    else
                    {
                        Connected?.Invoke(this, null);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    // A throwing subscriber is logged and the loop continues, so one faulty
                    // handler cannot stop later connection events from being delivered.
                    _logger.Warn("Caught an unhandled exception invoking connection status event handler.", e);
                }
            }
        }

        /// <summary>
        /// Adds a connection status event to the <see cref="ConnectionEventDispatcherRoutine"/> queue, which will be
        /// handled on the Event Dispatcher Task.
        /// </summary>
        private void DispatchConnectionStatusEventToDispatcherTask(bool isConnected, BluetoothDeviceDisconnectedEventArgs eventArgs = null)
        {
            // A disconnect must carry arguments that explain the reason. A connect needs none.
            if (!isConnected && eventArgs == null)
            {
                throw new ArgumentNullException(nameof(eventArgs));
            }

            // CompareExchange swaps the flag from 1 to 0 and returns the old value. Only the first
            // disconnect after a connect attempt gets through. Example: the connect sets the flag
            // to 1, DisconnectAsync dispatches and sees 1 (queued, flag now 0), and the device's
            // own disconnect event then sees 0 and is dropped. Connected items skip this check.
            if (!isConnected && Interlocked.CompareExchange(ref _disconnectEventRequiredForCurrentConnectionFlag, 0, 1) == 0)
            {
                return;
            }

            // The queue is unbounded, so enqueuing never waits. Delivery happens later on the
            // dispatcher task.
            _connectionStatusEventQueue.Enqueue((isConnected, eventArgs));
        }

        /// <summary>
        /// Gets the address of the device connection, along with its address type.
        /// </summary>
        public BleAddress AddressWithType { get; }

        /// <summary>
        /// Gets a value indicating whether this connection is encrypted.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is encrypted; otherwise, <c>false</c>.
        /// </value>
        public bool IsEncrypted => StatusFlags.HasFlag(ConnectionStatusFlags.Encrypted);

        /// <summary>
        /// Gets a value indicating whether this instance is bonded.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is bonded; otherwise, <c>false</c>.
        /// </value>
        public bool IsBonded => BondHandle != null;

        /// <summary>
        /// Gets a value indicating whether this connection has a bond and if a bond exists. This is
        /// not synonomous with <see cref="IsEncrypted"/>, as it requires a prior bond, and <see cref="IsEncrypted"/>
        /// can be true with no saved bond.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [bond exists]; otherwise, <c>false</c>.
        /// </value>
        public bool BondExists => IsBonded;

        /// <summary>
        /// True once the bonded identity carries an identity address. DeviceIdentity is set only by
        /// EncryptAsync and cleared there on a key failure.
        /// </summary>
        public bool IsIdentified => DeviceIdentity?.IdentityAddress != null;

        /// <summary>
        /// A fixed value. The link's real negotiated MTU is never queried or reported.
        /// </summary>
        public int MaximumTransmissionUnit => 23;

        public DateTimeOffset ConnectionStartTime { get; }

        /// <summary>
        /// Always Side.None for this connection type.
        /// </summary>
        public Side Side => Side.None;

        public bool IsWireless { get; set; }

        public DeviceAddress DeviceAddress { get ; set ; }

        public int SignalStrength { get; set; }

        /// <summary>
        /// The owning programmer connection doubles as the serial number source for this link.
        /// </summary>
        public IHasSerialNumber ProgrammerId => _bluegigaTransceiver;

        public event EventHandler<DeviceIdentifiedEventArgs> DeviceIdentified;

        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

        public event EventHandler Connected;

        public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        /// <summary>
        /// Creates a new BluegigaDeviceConnection instance and register events.
        /// </summary>
        /// <param name="address">The device address.</param>
        /// <param name="transactionAgent">The command transaction agent.</param>
        public BluegigaDeviceConnection(BleAddress address,
            IBluegigaCommandTransactionAgent transactionAgent,
            BluegigaProgrammerConnection bluegigaTransceiver,
            IBleConnectionParameters connectionParameters, IBluegigaBondKeyPersistentStore bluegigaBondsPersistentStore,
            IBleProgrammerIdentityDictionary programmerInMemoryIdentityStore,
            ICategorizedLogger logger, bool disableBondKeyManagement = false)
        {
            // Each dependency is null-checked up front. A null one throws before the event
            // subscription or the dispatcher task exist, so a failed construction leaves nothing
            // running.
            _transactionAgent = transactionAgent.ThrowIfNull(nameof(transactionAgent));
            _bluegigaTransceiver = bluegigaTransceiver.ThrowIfNull(nameof(bluegigaTransceiver));
            _bondKeyPersistentStore = bluegigaBondsPersistentStore.ThrowIfNull(nameof(bluegigaBondsPersistentStore));
            _inMemoryIdentityCache = programmerInMemoryIdentityStore.ThrowIfNull(nameof(programmerInMemoryIdentityStore));
            _logger = logger.ThrowIfNull(nameof(logger));
            AddressWithType = address;
            // DeviceAddress starts as the bare address of AddressWithType but has a public setter.
            // AddressWithType, which every command uses, stays fixed.
            DeviceAddress = AddressWithType.Address;
            _disableBondKeyManagement = disableBondKeyManagement;
            if (!disableBondKeyManagement)
            {
                // Seeds _lastKnownIdentity from the in-memory cache, looking up the address as a
                // resolvable private one when it is not public. With bond key management disabled,
                // the field stays null and ConnectAsyncImplementation nulls it again anyway.
                _inMemoryIdentityCache.TryGetValue(address.Address, isResolvablePrivateAddress: !(address.IsPublicAddress), out _lastKnownIdentity);
            }
            _currentParameters = connectionParameters.ThrowIfNull(nameof(connectionParameters));

            // Register events with the transaction agent
            _transactionAgent.EventReceived += BluegigaEventReceived;

            // Stamped at construction, not when a link is actually established, and never updated
            // on reconnect.
            ConnectionStartTime = DateTimeOffset.UtcNow;
            // The dispatcher starts immediately and runs until disposal, so any Connected or
            // Disconnected queued later is delivered even if no one awaits it.
            _connectionStatusEventDispatcherTask = Task.Run(ConnectionEventDispatcherRoutine);
        }

        /// <summary>
        /// The interval sent in every connect command, whatever interval the caller passed or
        /// stored.
        /// </summary>
        private const int FixedConnectionIntervalMilliseconds = 20;

        private bool _allServiceUuidsAndHandlesDiscovered;
        private bool _allCharacteristicsOnAllServicesDiscovered;
        private ConnectionStatusFlags _statusFlags;
        private int? _bondHandle;
        private int? _connectionHandle;
        private IBleDeviceIdentity _deviceIdentity;


        /// <summary>
        /// Master Cancellation token for a dispose action on this instance.
        /// </summary>
        private readonly CancellationTokenSource _disposalToken = new CancellationTokenSource();

        /// <summary>
        /// Private lock object for Dispose methods.
        /// </summary>
        private readonly object _disposedLock = new object();
        private readonly IBluegigaCommandTransactionAgent _transactionAgent;
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// An identity known before or from a previous encryption. Connect pushes it into a bond
        /// slot, and EncryptAsync decides between reading keys and reusing it.
        /// </summary>
        private IBleDeviceIdentity _lastKnownIdentity;
        private readonly IBleProgrammerIdentityDictionary _inMemoryIdentityCache;
        private readonly bool _disableBondKeyManagement;

        /// <summary>
        /// Cancelled only by CommonDisposalLogic to end ConnectionEventDispatcherRoutine. It is
        /// separate from _disposalToken but cancelled right after it.
        /// </summary>
        private readonly CancellationTokenSource _connectionEventDispatcherTaskCancellationTokenSource = new CancellationTokenSource();
        private readonly AsyncProducerConsumerQueue<(bool, BluetoothDeviceDisconnectedEventArgs)> _connectionStatusEventQueue = new AsyncProducerConsumerQueue<(bool, BluetoothDeviceDisconnectedEventArgs)>();

        /// <summary>
        /// Per-link cache of discovered services, characteristics and descriptors. Discovery
        /// methods fill it, lookups read it, and ResetStateOnDisconnect wipes it.
        /// </summary>
        private readonly IGattClientStoreWriteAccess _gattClientCache = new GattClienStoreWithWriteAccess();

        /// <summary>
        /// Establishes the connection to the remote device.
        /// </summary>
        public void Connect()
        {
            // Synchronous wrapper over the parameterless ConnectAsync. It blocks the caller until
            // that task completes.
            ConnectAsync().AwaitSynchronously();
        }

        public async Task ConnectAsync(double connectionIntervalMilliseconds, int supervisionTimeoutMilliseconds, int latencyEventCount = 0)
        {
            // Only the timeout and latency arguments take effect. The stored interval is always
            // FixedConnectionIntervalMilliseconds, and the connect command later sends that same
            // constant.
            _currentParameters = new BleConnectionParameters(FixedConnectionIntervalMilliseconds, supervisionTimeoutMilliseconds, latencyEventCount);
            // The connect steps themselves are in ConnectAsyncImplementation. This method only
            // hands the connection to the transceiver.
            await _bluegigaTransceiver.InvokeConnectionLogicWhileDiscoveryIsPausedAsync(this).ConfigureAwait(false);
        }

        internal async Task ConnectAsyncImplementation()
        {
            // Serializes connecting with DisconnectAsync, the bond section of EncryptAsync and
            // disconnect-event handling, so state is never reset halfway through a connect.
            using (await _connectLock.LockAsync().ConfigureAwait(false))
            {
                // A second connect on a live link is a logged no-op and does not raise Connected
                // again.
                if (StatusFlags.HasFlag(ConnectionStatusFlags.Connected))
                {
                    _logger.Info($"Already connected to {DeviceAddress}");
                    return;
                } // else

                _logger.Info($"Attempting to connect to {DeviceAddress}");
                if (_disableBondKeyManagement)
                {
                    _lastKnownIdentity = null;
                }

                // Before connecting, a known identity is written into a store slot. A non-null
                // return means the store produced an updated identity, which replaces the local
                // copy and the shared cache entry. A null return keeps the old one.
                if (_lastKnownIdentity != null)
                {
                    var newIdentity = await _bondKeyPersistentStore.TryWriteBleDeviceIdentityToPersistentStoreSlotAsync(_lastKnownIdentity).ConfigureAwait(false);
                    if (newIdentity != null)
                    {
                        _lastKnownIdentity = newIdentity;
                        _inMemoryIdentityCache.AddOrUpdateKnownValidDeviceIdentity(newIdentity);
                    }
                }
                var connectCommand = new ConnectDirectCommand(AddressWithType.Address, AddressWithType.IsPublicAddress,
                    FixedConnectionIntervalMilliseconds, _currentParameters.SupervisionTimeout, _currentParameters.Latency, _transactionAgent,
                    _logger);

                // Armed before the connect starts, so a disconnect that arrives while connecting,
                // or the cleanup in the catch below, is dispatched exactly once.
                Interlocked.Exchange(ref _disconnectEventRequiredForCurrentConnectionFlag, 1);
                // Returns the reserved handle as soon as the command is accepted, plus a task that
                // completes when the status event arrives. An exception here propagates directly,
                // outside the try below.
                var (ReservedConnectionHandle, connectionResolvedStatus) = await connectCommand.ReserveConnectionHandleAndWaitForConnectionStatusAsync(_disposalToken.Token).ConfigureAwait(false);
                // Stored right away, before the link is confirmed, so disconnect events for this
                // handle are recognized, and IsConnected already reports true during the wait.
                ConnectionHandle = ReservedConnectionHandle;
                StatusFlags = ConnectionStatusFlags.Connected;
                try
                {
                    var connectionStatusEvent = await connectionResolvedStatus.ConfigureAwait(false);
                    // The status event's flags replace the provisional Connected flag. A non-null
                    // bond handle means the device already has a bond slot, whose stored flags are
                    // then updated to match.
                    StatusFlags = connectionStatusEvent.StatusFlags;
                    BondHandle = connectionStatusEvent.BondHandle;
                    if (connectionStatusEvent.BondHandle != null)
                    {
                        await _bondKeyPersistentStore.UpdateConnectionStatusFlagsForBondHandleSync(connectionStatusEvent.BondHandle.Value, connectionStatusEvent.StatusFlags).ConfigureAwait(false);
                    }
                    // Connected is queued once the status event has arrived, before the follow-up
                    // status check below. If that check fails, handlers therefore see Connected
                    // followed by Disconnected.
                    DispatchConnectionStatusEventToDispatcherTask(true);

                    var discoverPropertiesCommand = new GetConnectionStatusByConnectionHandleCommand(_transactionAgent, ReservedConnectionHandle);
                    // Queries the status again by handle and trusts only the last event returned.
                    // If that event lacks the Connected flag, the connect is treated as failed.
                    var proceduresResponse = await _transactionAgent.ExecuteAsynchronousCommandAsync<ConnectionStatusEvent>(discoverPropertiesCommand, _disposalToken.Token).ConfigureAwait(false);
                    var lastConnectionEvent = proceduresResponse.EventResponses.Last();
                    if (!lastConnectionEvent.StatusFlags.HasFlag(ConnectionStatusFlags.Connected))
                    {
                        _logger.Error($"Connection handle {ReservedConnectionHandle} failed to establish a connection with {DeviceAddress} ({DeviceIdentity?.IdentityAddress}).");
                        throw new BleProgrammerCommunicationException($"Failed to connect to {DeviceAddress}");
                    }
                }
                catch (Exception e)
                {
                    Exception loggedException = null;
                    // The exception object is attached to the log entry only when the numeric log
                    // level is 5 or lower. Otherwise just its message is logged.
                    if ((int)_logger.GetLogLevel() <= 5)
                    {
                        loggedException = e;
                    }
                    _logger.Error($"Caught {e.Message} waiting for the connection to {DeviceAddress} to be established.", loggedException);
                    // Cleanup runs only if a handle was reserved. The disconnect command is
                    // attempted, and in the finally the state is reset and Disconnected is queued
                    // even if that command throws. The original exception is then rethrown
                    // unchanged.
                    if (ConnectionHandle.HasValue)
                    {
                        try
                        {
                            var disconnectCommand = new DisconnectCommand(_transactionAgent, ConnectionHandle.Value);
                            await disconnectCommand.PerformDisconnectAsync().ConfigureAwait(false);
                        }
                        finally
                        {
                            ResetStateOnDisconnect();
                            DispatchConnectionStatusEventToDispatcherTask(false, new BluetoothDeviceDisconnectedEventArgs(BluetoothErrorCode.RemoteUserTerminatedConnection));
                        }
                    }
                    throw;
                }
            }
        }

        public Task ConnectAsync()
        {
            // Reuses the stored timeout and latency. The interval argument passed here is replaced
            // by the fixed constant inside the overload.
            return ConnectAsync(_currentParameters.ConnectionInterval, _currentParameters.SupervisionTimeout, _currentParameters.Latency);
        }

        /// <summary>
        /// Closes the connection if one exists.
        /// </summary>
        public void Disconnect()
        {
            // Synchronous wrapper over DisconnectAsync that blocks until it completes. Dispose
            // calls it.
            DisconnectAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Disconnect from the remote device.
        /// </summary>
        /// <remarks>It is the responsibility of the caller to invoke <see cref="BluegigaProgrammerConnection.ResumeDiscoveryMode"/>.</remarks>
        public async Task DisconnectAsync()
        {
            using (await _connectLock.LockAsync().ConfigureAwait(false))
            {
                // With no handle there is nothing to close, and no Disconnected is raised.
                if (!ConnectionHandle.HasValue)
                { // already disconnected, just return
                    return;
                }
                // The bond handle is captured before ResetStateOnDisconnect clears it, so the
                // store entry can still be updated afterwards.
                var bondHandle = BondHandle;
                try
                {
                    var disconnectCommand = new DisconnectCommand(_transactionAgent, ConnectionHandle.Value);
                    await disconnectCommand.PerformDisconnectAsync().ConfigureAwait(false);
                }
                finally
                {
                    // Runs even if the disconnect command throws. The bond slot's stored flags are
                    // reset to 0, local state is cleared, and Disconnected is queued, subject to
                    // the once-per-connect flag. Any exception from the command still propagates
                    // after this block.
                    if (bondHandle != null)
                    {
                        await _bondKeyPersistentStore.UpdateConnectionStatusFlagsForBondHandleSync(bondHandle.Value, 0).ConfigureAwait(false);
                    }
                    ResetStateOnDisconnect();
                    DispatchConnectionStatusEventToDispatcherTask(false, new BluetoothDeviceDisconnectedEventArgs(BluetoothErrorCode.RemoteUserTerminatedConnection));
                }
            }
        }

        /// <summary>
        /// Performs GATT service discovery for the specific service if it has not been completed yet.
        /// Must be connected to the remote device.
        /// </summary>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <returns>Whether the service exists on the remote peripheral.</returns>
        public async Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
        {
            // A cached service answers true without traffic. If a full scan already ran and the
            // UUID is not cached, the answer is false, also without traffic.
            if (_gattClientCache.TryGetService(serviceUuid, out var service))
            {
                return true;
            }
            else if (AllServiceUuidsAndHandlesDiscovered)
            {
                return false;
            }
            // Searches the whole handle range 1 to 0xFFFF for primary service declarations whose
            // value equals the UUID, sent in reversed byte order. ConnectionHandle.Value throws
            // InvalidOperationException when not connected.
            var findServiceCommand = new FindAttributeGroupByTypeAndValueCommand(_transactionAgent, ConnectionHandle.Value,
                        ZenrovioBleUuids.PrimaryServiceDeclarationAttributeType, serviceUuid.ToByteArray().Reverse().ToArray(), 1, 0xFFFF);
            var serviceResult = (await findServiceCommand.ExecuteGattProcedureCommandAsync().ConfigureAwait(false)).TransactionResults;

            bool found = false;
            // Each matching group becomes a cached service covering its reported start and end
            // handles. Zero matches returns false and caches nothing, so a later call asks the
            // device again unless a full scan has run.
            foreach (var foundGroup in serviceResult.EventResponses)
            {
                var discoveredService = new BleService(serviceUuid, foundGroup.StartHandle, foundGroup.EndHandle);
                _gattClientCache.AddOrUpdateService(discoveredService);
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Reads every primary service declaration in the range and derives each service's end
        /// handle from where the next one starts. Each result is also written to the GATT cache.
        /// </summary>
        private async Task<IReadOnlyList<IBleService>> DiscoverServicesInHandleRange(int searchStartHandle, int searchEndHandle)
        {
            var discoverPrimaryServicesCommand = new ReadAttributeValuesOfTypeInHandleRangeCommand(_transactionAgent,
                ConnectionHandle.Value, Uuid.ParseFromHexString("2800"), searchStartHandle, searchEndHandle);
            var serviceResult = (await discoverPrimaryServicesCommand.ExecuteGattProcedureCommandAsync().ConfigureAwait(false)).TransactionResults;

            var discoveredServices = new List<IBleService>(serviceResult.EventResponses.Count);
            for (int serviceIndex = 0; serviceIndex < serviceResult.EventResponses.Count; serviceIndex++)
            {
                var nextService = serviceResult.EventResponses[serviceIndex];

                // Example: declarations at handles 1, 16 and 40 give ranges 1–15, 16–39 and
                // 40–0xFFFF. The last service always ends at 0xFFFF, even if searchEndHandle was
                // smaller.
                int nextServiceEndHandle = 0xFFFF;
                if (serviceIndex < serviceResult.EventResponses.Count - 1)
                {
                    nextServiceEndHandle = serviceResult.EventResponses[serviceIndex + 1].AttributeHandle - 1;
                }
                // The declaration's value is the service UUID. The declaration handle becomes the
                // service's start handle.
                var discoveredService = new BleService(nextService.AttributeValue.ToUuid(), nextService.AttributeHandle, nextServiceEndHandle);
                _gattClientCache.AddOrUpdateService(discoveredService);
                discoveredServices.Add(discoveredService);
            }
            return discoveredServices;
        }

        /// <summary>
        /// Discovers all services in the peripheral.
        /// </summary>
        /// <returns>Returns the uuids of the discovered services.</returns>
        /// <param name="forceRefreshOfDiscoveredServices"></param>
        public async Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            // After a full scan the cached UUIDs are returned without traffic. Passing true
            // repeats the scan, and the new results overwrite cache entries through
            // AddOrUpdateService.
            if (AllServiceUuidsAndHandlesDiscovered && !forceRefreshOfDiscoveredServices)
            {
                return _gattClientCache.GetAllStoredServiceUuidsAndHandleRangeIfKnown().Select(x => x.uuid).ToList();
            }
            var discoveredServices = await DiscoverServicesInHandleRange(0x0001, 0xFFFF).ConfigureAwait(false);

            // Set only after the scan completes. A scan that throws leaves the flag false, so the
            // next call scans again.
            AllServiceUuidsAndHandlesDiscovered = true;
            return discoveredServices.Select(x => x.Uuid).ToList();
        }

        public async Task EncryptAsync()
        {
            // An already encrypted link returns at once, and no identity or bond work is repeated.
            if (IsEncrypted)
            {
                return;
            }

            // Because connection state is based on the handle, this passes as soon as a handle is
            // reserved, even before the link is confirmed.
            if (!await IsConnectedAsync().ConfigureAwait(false))
            {
                throw new BleProgrammerCommunicationException($"Not connected to {DeviceAddress}, cannot secure the connection.");
            }

            // Outer lock held from the transceiver for the whole method. The link's _connectLock
            // is nested inside it and covers only the bond and encryption exchange.
            using (await _bluegigaTransceiver.AcquireConnectAndRetryEncryptionLockUntilDisposedAsync().ConfigureAwait(false))
            {
                // if we have a bond already, we have to use that one, otherwise we create a new one
                var isNewBond = false;
                int? currentBondHandle;
                using (await _connectLock.LockAsync().ConfigureAwait(false))
                 {
                    currentBondHandle = BondHandle;

                    // With no bond handle from the connection status, a new bond is needed. A free
                    // reserved slot is made available first, so keys from an earlier device in
                    // that slot cannot cause a rejection.
                    isNewBond = currentBondHandle == null;
                    if (isNewBond)
                    {
                        // we need to clear our reserved bond key slot on the Bluegiga if we're going to bond with this new device, to make sure we don't reject it because of mismatched keys
                        // (from a previous device)
                        await _bondKeyPersistentStore.EnsureReservedBluegigaManagedSlotIsAvailableAsync().ConfigureAwait(false);
                    }
                    // The second argument asks for bonding only when no bond exists yet. An
                    // existing bond is reused for encryption.
                    var secureConnectionCommand = new SecureConnectionCommand(ConnectionHandle.Value, isNewBond);
                    IAsynchronousProcedureTransaction<ConnectionStatusEvent> transactionResult = null;
                    ConnectionStatusEvent lastConnectionEvent;
                    try
                    {
                        transactionResult = await _transactionAgent.ExecuteAsynchronousCommandAsync<ConnectionStatusEvent>(secureConnectionCommand, _disposalToken.Token).ConfigureAwait(false);
                        lastConnectionEvent = transactionResult.EventResponses.Last();
                        // The bond handle from the final status event replaces the stored one and
                        // may become null. currentBondHandle follows it for the identity steps
                        // after the lock.
                        BondHandle = lastConnectionEvent.BondHandle != null ? (int?)lastConnectionEvent.BondHandle.Value : null;
                        currentBondHandle = BondHandle;
                    }
                    catch (BleSecurityManagerProtocolException e)
                    {
                        // A security manager protocol error means the stored keys were rejected.
                        // The recovery below drops the old identity and bond slot, then bonds anew
                        // and locates the slot that received the new keys.
                        _logger.Warn($"Received an error code attempting to bond or encrypt the connection, error code: {e.ErrorCode}. Clearing keys for connection {DeviceAddress} and attempting to exchange new keys.");
                        // we need to clear our reserved bond key slot on the Bluegiga if we're going to bond with this new device, to make sure we don't reject it because of mismatched keys
                        // (from a previous device)
                        var knownCachedIdentityAddress = _lastKnownIdentity?.IdentityAddress;
                        DeviceIdentity = null;
                        if (currentBondHandle.HasValue)
                        {
                            // The bond slot that failed is erased from persistent storage, and the
                            // identity is removed from the shared in-memory cache, so neither is
                            // offered again.
                            await _bondKeyPersistentStore.RemoveDeviceIdentityFromPersistentStoreBySlotIndexAsync(currentBondHandle.Value).ConfigureAwait(false);
                        }
                        if (_lastKnownIdentity != null)
                        {
                            _inMemoryIdentityCache.RemoveDeviceIdentityFromStore(
                            _lastKnownIdentity.IdentityAddress.Value, true);
                            _lastKnownIdentity = null;
                        }

                        // Waits 200 ms between discarding the old keys and freeing a reserved slot
                        // for the new bond.
                        await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);

                        // Try turning security back on, there is no bond, so we need to bond with the device
                        await _bondKeyPersistentStore.EnsureReservedBluegigaManagedSlotIsAvailableAsync().ConfigureAwait(false);

                        // The retry always asks for bonding. It fails unless at least one returned
                        // status event carries the Encrypted flag, and in that case the original
                        // security exception is rethrown, not a new one.
                        secureConnectionCommand = new SecureConnectionCommand(ConnectionHandle.Value, true);

                        transactionResult = await _transactionAgent.ExecuteAsynchronousCommandAsync<ConnectionStatusEvent>(secureConnectionCommand, _disposalToken.Token).ConfigureAwait(false);
                        if (transactionResult?.EventResponses?.LastOrDefault(x => x.StatusFlags.HasFlag(ConnectionStatusFlags.Encrypted)) is null)
                        {
                            throw;
                        }
                        isNewBond = true;
                        if (!_disableBondKeyManagement)
                        {
                            IBleDeviceIdentity newKeys = null;
                            int? newIndexWithRealKeys = null;

                            // Waits one second after the retry succeeds before reading slot
                            // contents.
                            await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                            // first we check to see if the reserved slot has actual keys in it
                            foreach (var eachReservedSlot in _bondKeyPersistentStore.ReservedSlotIndices)
                            {
                                // Checks each reserved slot in order and stops at the first
                                // accepted match. Empty slots are skipped.
                                newKeys = await _bondKeyPersistentStore.ReadPersistentStoreSlotContentsForIndexAsync(eachReservedSlot).ConfigureAwait(false);
                                // known cached address will almost always be the identity address. If it's the private address,
                                // the bonding is very likely failing because of a bug in the Bluegiga SDK with properly resolving an IRK from a private address.
                                // We've observed that the 'New Slot Index' is randomly selected by the Bluegiga SDK and can cause old, wrong bond keys to
                                // be loaded as new. We are best-efforts determining if the keys were re-negotiated by checking the address the bond is
                                // stored under.
                                if (newKeys != null)
                                {
                                    // When an identity address was known before, only a slot
                                    // stored under that same address counts. Any other slot is
                                    // skipped, even if it holds keys.
                                    if (knownCachedIdentityAddress != null)
                                    {
                                        if (newKeys.IdentityAddress?.Equals(knownCachedIdentityAddress) != true)
                                        {
                                            continue;
                                        }
                                        newIndexWithRealKeys = eachReservedSlot;
                                        break;
                                    } // else
                                    // Without a known address, a public device address must equal
                                    // the slot's identity address.
                                    if (AddressWithType.IsPublicAddress)
                                    {
                                        if (newKeys.IdentityAddress?.Equals(AddressWithType.Address) == true)
                                        {
                                            newIndexWithRealKeys = eachReservedSlot;
                                            break;
                                        }
                                    } // else
                                    // next best check - if we're connecting to a private address, we'll check whether we actually know both the IRK and private address
                                    if (!AddressWithType.IsPublicAddress
                                        && newKeys.IdentityResolvingKey != null
                                        && AddressWithType.Address.IsPrivateAddressKnownForKey(
                                            newKeys.IdentityResolvingKey))
                                    {
                                        // we already associated the real keys while connected, unpublished with the public address, but we'll treat this as authoritative since we know the keys work with the private address as well
                                        newIndexWithRealKeys = eachReservedSlot;
                                        break;
                                    }
                                }
                            }
                            // If no reserved slot matched, the original bond slot is tried as a
                            // fallback. Any keys found there are accepted without an address
                            // check, while an empty slot rethrows the original exception.
                            if (!newIndexWithRealKeys.HasValue && currentBondHandle != null)
                            {
                                newKeys = await _bondKeyPersistentStore.ReadPersistentStoreSlotContentsForIndexAsync(currentBondHandle.Value).ConfigureAwait(false);
                                if (newKeys is null)
                                {
                                    _logger.Error($"The Bluegiga programmer reported that it negotiated new bond keys with " +
                                        $"{DeviceAddress} ({knownCachedIdentityAddress}), but no keys were added to its reserved slot.");
                                    throw;
                                }
                                newIndexWithRealKeys = currentBondHandle;
                            }
                            // Reached when there was no original slot to fall back to. The
                            // original security exception is rethrown after the log.
                            if (!newIndexWithRealKeys.HasValue)
                            {
                                _logger.Error($"Failed to exchange new bond keys with device {AddressWithType.Address}; the reserved bond key slots didn't match " +
                                    $"or were null, and the original slot {currentBondHandle} was null or didn't match.");
                                throw;
                            }
                            _logger.Info($"Found newly exchanged bond keys for {AddressWithType.Address} in slot {newIndexWithRealKeys}.");
                            // The matched slot becomes the bond handle that the identity steps
                            // after the lock read from.
                            BondHandle = currentBondHandle = newIndexWithRealKeys;
                        }
                        // Without bond key management the slot search is skipped entirely, and
                        // only the retry's last status event is used.
                        lastConnectionEvent = transactionResult.EventResponses.Last();
                    }

                    // Applied on both the normal and the recovery path, so IsEncrypted reflects
                    // the device's final status event.
                    StatusFlags = lastConnectionEvent.StatusFlags;
                }
                // Only a new bond stored in a reserved slot needs a wait for its keys to be fully
                // written. Other cases read or reuse the identity directly.
                if (isNewBond && _bondKeyPersistentStore.ReservedSlotIndices.Contains(BondHandle.Value))
                {
                    // Get and update and save the private/public address, IRK, and LTK of the new bond.
                    (bool bondValidated, var deviceIdentity) = await _bondKeyPersistentStore.TryWaitForAllKeysToBePopulatedAsync(currentBondHandle.Value, TimeSpan.FromSeconds(1), _disposalToken.Token).ConfigureAwait(false);
                    // If the keys do not show up within one second, the link is torn down before
                    // throwing. Callers therefore get a disconnected link, not one that is
                    // encrypted but unidentified.
                    if (!bondValidated)
                    {
                        _logger.Error($"Failed to read bond keys from persistent store after establishing a new bond for address {DeviceAddress} in Bluegiga bond key store slot {currentBondHandle}.");
                        await DisconnectAsync().ConfigureAwait(false);
                        throw new BleProgrammerCommunicationException($"Failed to read bond keys from persistent store slot {currentBondHandle}");
                    }
                    DeviceIdentity = deviceIdentity;
                }
                else if (_lastKnownIdentity == null)
                {
                    // An existing bond with no remembered identity reads the keys from the bond
                    // slot. An encrypted link whose slot is empty is treated as an error.
                    var keysAndAddress = await _bondKeyPersistentStore.ReadPersistentStoreSlotContentsForIndexAsync(currentBondHandle.Value, _disposalToken.Token).ConfigureAwait(false);
                    DeviceIdentity = keysAndAddress;
                    if (DeviceIdentity is null)
                    {
                        _logger.Error($"The Bluegiga reported that the connection was encrypted, but we failed to read keys from the persistent store for {DeviceAddress}");
                        throw new BleProgrammerCommunicationException($"Failed to retrieve bond keys from persistent store for encrypted connection to {DeviceAddress}.");
                    }
                }
                else
                {
                    // An existing bond with a remembered identity reuses that identity without
                    // reading the store.
                    DeviceIdentity = _lastKnownIdentity;
                }

                // Each successful path ends here: the resolved identity is remembered for the next
                // connect and published to the shared cache.
                _lastKnownIdentity = DeviceIdentity;
                _inMemoryIdentityCache.AddOrUpdateKnownValidDeviceIdentity(_lastKnownIdentity);
                // Raised on a thread-pool task that is not awaited, so a slow or throwing handler
                // cannot delay or fail EncryptAsync.
                var t = Task.Run(() => DeviceIdentified?.Invoke(this, new DeviceIdentifiedEventArgs(_lastKnownIdentity)));
            }
        }

        public Task DeleteBondOnDisconnectAsync()
        {
            // Completes at once and does nothing. No bond is marked for deletion.
            return Task.CompletedTask;
        }

        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            // Raw data exchange is not available on this connection type. Only GATT reads and
            // writes are.
            throw new NotSupportedException();
        }

        public Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            // The async form is unsupported as well, and it throws synchronously rather than
            // returning a faulted task.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets the characteristic properties.
        /// </summary>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <param name="characteristicUuid">The characteristic Uuid</param>
        /// <returns>A value indicating what operations can be done to this characteristic</returns>
        public async Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            // Runs discovery as needed. Null means the characteristic is absent, and does not mean
            // it has no properties.
            var serviceFound =
                await IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
            if (!serviceFound)
            { // no such characteristic on this service
                return null;
            }

            if (_gattClientCache.TryGetCharacteristicOfService(serviceUuid, characteristicUuid, out var characteristic))
            {
                return characteristic.Properties;
            }
            // no such characteristic on this service, or it was disconnected in the middle of discovering services and we cleared the service states
            return null;
        }

        public IBleConnectionParameters GetCurrentConnectionParameters()
        {
            // Returns what was last stored by a connect or UpdateConnectionParametersAsync. These
            // values are not read back from the device.
            return _currentParameters;
        }

        private async Task EnumerateAllServiceCharacteristicsAsync()
        {
            // Visits every cached service and discovers its characteristics. It relies on the
            // services already being in the cache.
            var allServiceUuidsAndHandleRanges = _gattClientCache.GetAllStoredServiceUuidsAndHandleRangeIfKnown();
            for (int i = 0; i < allServiceUuidsAndHandleRanges.Count; i++)
            {
                var (serviceUuid, serviceStartHandle, serviceEndHandle) = allServiceUuidsAndHandleRanges[i];
                _gattClientCache.TryGetService(serviceUuid, out var service);
                await EnumerateCharacteristicsOfService(service).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads all characteristic declarations inside the service's range, derives each
        /// characteristic's end handle, discovers descriptors where room remains, and caches each
        /// characteristic as complete.
        /// </summary>
        private async Task EnumerateCharacteristicsOfService(IBleService service)
        {
            var serviceEndHandle = service.EndHandle;
            var discoverCharacteristicsCommand = new ReadAttributeValuesOfTypeInHandleRangeCommand(_transactionAgent, ConnectionHandle.Value,
                ZenrovioBleUuids.CharacteristicDeclarationAttributeType, service.Handle, serviceEndHandle);
            var discoverCharacteristicsResult = await discoverCharacteristicsCommand.ExecuteGattProcedureCommandAsync().ConfigureAwait(false);
            var gattEvents = discoverCharacteristicsResult.TransactionResults;

            for (int charIndex = 0; charIndex < gattEvents.EventResponses.Count; charIndex++)
            {
                int nextCharacteristicEndHandle;
                // Example: declarations at 17 and 20 in a service ending at 25 give end handles 19
                // and 25. The last characteristic ends with its service.
                if (charIndex < gattEvents.EventResponses.Count - 1)
                {
                    nextCharacteristicEndHandle = gattEvents.EventResponses[charIndex + 1].AttributeHandle - 1;
                }
                else
                {
                    nextCharacteristicEndHandle = serviceEndHandle;
                }

                var readCharacteristicResponse = gattEvents.EventResponses[charIndex];
                
                var characteristic = BleCharacteristic.ParseFromAttributeValueEventResponse(in readCharacteristicResponse, service, nextCharacteristicEndHandle);
                // Handles after the value handle up to the end handle can only be descriptors.
                // Example: value handle 18 and end 19 leave one handle to search.
                int? descriptorCount = nextCharacteristicEndHandle - characteristic.ValueHandle.Handle;
                // if we have any bytes left after the value handle
                if (descriptorCount > 0)
                {
                    var descriptors = await EnumerateDescriptorsForCharacteristicAsync(characteristic).ConfigureAwait(false);
                    foreach (var descriptor in descriptors)
                    {
                        characteristic.AddOrUpdateDescendant(descriptor);
                    }
                }
                // Marked complete only after its descriptors are attached, so readers of the cache
                // never see a partly filled characteristic as finished.
                characteristic.MarkAttributeDescendentDiscoveryAsComplete();
                _gattClientCache.AddOrUpdateCharacteristic(characteristic);
                _gattClientCache.MarkServiceCharacteristicDiscoveryAsComplete(service.Uuid);
            }
        }

        /// <summary>
        /// Lists the descriptors between the value handle and the characteristic's end. It returns
        /// null, not an empty list, when there is no room for any. Its caller only calls it when
        /// room exists.
        /// </summary>
        private async Task<List<IBleDescriptor>> EnumerateDescriptorsForCharacteristicAsync(IBleCharacteristic characteristic)
        {
            List<IBleDescriptor> descriptors = null;
            var descriptorCount = characteristic.EndHandle - characteristic.ValueHandle.Handle;

            // if we have any bytes left in the value range
            if (descriptorCount > 0)
            {
                descriptors = new List<IBleDescriptor>(descriptorCount);
                // else enumerate all descriptors for this characteristic from in that range
                var findDescriptorCommand = new FindCharacteristicsInHandleRangeCommand(_transactionAgent, ConnectionHandle.Value, (ushort)(characteristic.ValueHandle.Handle + 1), (ushort)characteristic.EndHandle);
                var findDescriptorResult = await findDescriptorCommand.ExecuteGattProcedureCommandAsync().ConfigureAwait(false);
                var findDescriptorProcedureResult = findDescriptorResult.TransactionResults;

                // each eventResponse is a descriptor
                foreach (var eventResponse in findDescriptorProcedureResult.EventResponses)
                {
                    // Each found handle and its type become one descriptor linked to the
                    // characteristic.
                    descriptors.Add(BleDescriptor.ParseFromAttributeValueEventResponse(eventResponse, characteristic));
                }
            }

            return descriptors;
        }

        /// <summary>
        /// Specifies if a characteristic is available on that connection.
        /// </summary>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <param name="characteristicUuid">The characteristic Uuid</param>
        /// <returns>Whether the characteristic is currently available</returns>
        public async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            // Makes sure the service is known first, which may cost one discovery round trip.
            var serviceFound = await DiscoverServiceAsync(serviceUuid).ConfigureAwait(false);
            if (!serviceFound)
            {
                return false;
            }
            _gattClientCache.TryGetService(serviceUuid, out var service);
            if (!service.Characteristics.ContainsKey(characteristicUuid))
            {
                // A service whose characteristics are all discovered gives a definite no.
                // Otherwise its characteristics are enumerated once more and checked again.
                if (service.AllCharacteristicsDiscovered)
                {
                    return false;
                }
                await EnumerateCharacteristicsOfService(service).ConfigureAwait(false);
                if (!service.Characteristics.ContainsKey(characteristicUuid))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Gets the connection status
        /// </summary>
        /// <returns><c>true</c> if connected</returns>
        public bool IsConnected()
        {
            // Reflects only whether a handle is held. It becomes true before the link is confirmed
            // and false once any disconnect path resets state.
            return ConnectionHandle.HasValue;
        }

        /// <summary>
        /// Async version of the <see cref="IsConnected" /> method
        /// </summary>
        /// <returns><c>true</c> if connected</returns>
        public Task<bool> IsConnectedAsync()
        {
            return Task.FromResult(ConnectionHandle.HasValue);
        }

        /// <summary>
        /// Returns true if the given peripheral device supports the Hearing aid service.
        /// </summary>
        /// <returns><c>true</c>, if receiver, <c>false</c> otherwise.</returns>
        public Task<bool> IsZenrovioAidAsync()
        {
            // Looks for one fixed service UUID through DiscoverServiceAsync, so the answer can
            // come from the cache.
            return DiscoverServiceAsync(ZenrovioBleUuids.HearingDeviceDiscoveryService);
        }

        /// <summary>
        /// Reads from characteristic given the service uuid and characteristic uuid.
        /// </summary>
        /// <returns>The in progress read from characteristic on completion.</returns>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <param name="characteristicUuid">The characteristic Uuid</param>
        public async Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            IBleCharacteristic characteristic = null;

            if (!await IsConnectedAsync().ConfigureAwait(false))
            {
                throw new BleProgrammerCommunicationException($"Device {DeviceAddress} is not connected");
            }
            // Discovery runs first. Both the discovery result and the cache lookup must succeed
            // before a read is sent.
            var serviceFound = await IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);

            var hasCharacteristic = _gattClientCache.TryGetCharacteristicOfService(serviceUuid, characteristicUuid, out characteristic);
            if (!(serviceFound && hasCharacteristic))
            {
                throw new BleProgrammerCommunicationException($"Characteristic {characteristicUuid} does not exist on device {DeviceAddress}");
            }

            // Reads the value handle, not the declaration. Handles are cast to the 16-bit width of
            // the wire format.
            var readAttributeValueCommand = new ReadFromCharacteristicCommand(_transactionAgent, ConnectionHandle.Value, (ushort)characteristic.ValueHandle.Handle);
            var readAttributeResult = await readAttributeValueCommand.ExecuteGattProcedureCommandAsync().ConfigureAwait(false);

            // A nonzero result code becomes an exception. Authentication or encryption failures
            // surface as BleAttributeSecurityException so callers can secure the link and retry.
            CheckForAttributeProtocolEncryptionErrorAndThrowException(readAttributeResult.ProcedureCompleteEvent.ResultCode, characteristicUuid);

            // we use this value to pre-allocate the exact memory if there is more than one read.
            var bytes = new List<byte>(readAttributeResult.TransactionResults.EventResponses.Sum(x => x.AttributeValue.Data.Length));
            foreach (var readAttributeResponse in readAttributeResult.TransactionResults.EventResponses)
            {
                bytes.AddRange(readAttributeResponse.AttributeValue.Data.ToArray());
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Subscribes to a characteristic's indication.
        /// </summary>
        /// <returns>The "to characteristic indication asynchronous".</returns>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <param name="characteristicUuid">The characteristic Uuid</param>
        public Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            // Requests indications. Notifications already enabled on the same characteristic are
            // kept as well.
            return EnableSubscriptionsOnCharacteristicAsync(serviceUuid, characteristicUuid, true);
        }

        /// <summary>
        /// Turns on notifications or indications by writing the client characteristic configuration
        /// descriptor, merging with anything already enabled. Both maps are updated only after the
        /// write succeeds.
        /// </summary>
        private async Task EnableSubscriptionsOnCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, bool enableIndications = false)
        {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            if (!await IsConnectedAsync().ConfigureAwait(false))
            {
                throw new BleProgrammerCommunicationException($"Device {DeviceAddress} is not connected");
            }

            // Returns early only when indications are already on. An existing notifications-only
            // subscription is rewritten, so a second notification request sends the same value
            // again.
            bool anyPreviousSubscriptions = _currentSubscriptions.TryGetValue(characteristicUuid, out var currentSubscriptionStates);
            if (anyPreviousSubscriptions && currentSubscriptionStates.indications)
            {
                return;
            }

            if (!(await IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false)
                && _gattClientCache.TryGetCharacteristicOfService(serviceUuid, characteristicUuid, out var characteristic)))
            {
                throw new BleProgrammerCommunicationException($"Characteristic {characteristicUuid} could not be found on device {DeviceAddress}.");
            }

            // the characteristic must have a client characteristic configuration descriptor to subscribe
            if (!characteristic.Descriptors.TryGetValue(ZenrovioBleUuids.ClientCharacteristicConfigurationDescriptorType, out var clientCharacteristicConfigurationDescriptor))
            {
                throw new BleProgrammerCommunicationException($"Cannot subscribe to characteristic {characteristicUuid} on device {DeviceAddress}.");
            }

            var indOrNotify = 0b_0000_0000;
            bool enableNotifications = !enableIndications;
            // Merges with the previous state. Example: notifications already on and indications
            // now requested give 0b11, written as bytes {3, 0}.
            if (anyPreviousSubscriptions)
            {
                if (currentSubscriptionStates.indications)
                {
                    enableIndications = true;
                }
                if (currentSubscriptionStates.notifications)
                {
                    enableNotifications = true;
                }
            }
            if (enableNotifications)
            {
                indOrNotify |= 0b_01; // notifications enabled bit
            }
            if (enableIndications)
            {
                indOrNotify |= 0b_10; // indications enabled bit
            }
            // Write to client characteristic
            await WriteToAttributeHandleAsync(clientCharacteristicConfigurationDescriptor.ContainingCharacteristic.Uuid, 
                clientCharacteristicConfigurationDescriptor.Handle, new byte[] { (byte)indOrNotify, 0 }, true).ConfigureAwait(false);
            _currentSubscriptions.AddOrUpdate(characteristicUuid, (enableNotifications, enableIndications), (x, y) => (enableNotifications, enableIndications));
            _subscriptionHandleMap.AddOrUpdate(characteristic.ValueHandle.Handle, characteristicUuid, (x, y) => characteristicUuid);
        }

        /// <summary>
        /// Subscribes to a characteristic's notification.
        /// </summary>
        /// <returns>The "to characteristic notification asynchronous".</returns>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <param name="characteristicUuid">The characteristic Uuid</param>
        public Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            // Validates the same way the shared helper does, then requests notifications by
            // leaving enableIndications false.
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            return EnableSubscriptionsOnCharacteristicAsync(serviceUuid, characteristicUuid);
        }

        public Task UpdateConnectionParametersAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            // Only stored; nothing is sent to the device. The next parameterless ConnectAsync
            // reads the timeout and latency from here, while the interval stays fixed.
            _currentParameters = new BleConnectionParameters(connectionInterval, supervisionTimeout, latency);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes to a given characteristic.
        /// </summary>
        /// <returns>The to characteristic asynchronous.</returns>
        /// <param name="serviceUuid">The service Uuid</param>
        /// <param name="characteristicUuid">The characteristic Uuid</param>
        /// <param name="data">Data to send via Characteristic</param>
        /// <param name="writeWithResponse">Whether or not Bluegiga expects a response to this send/write operation.</param>
        public async Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
        {
            IBleCharacteristic characteristic = null;

            if (!await IsConnectedAsync().ConfigureAwait(false))
            {
                throw new BleProgrammerCommunicationException($"Device {DeviceAddress} is not connected");
            }
            // Discovery runs first and may send commands. A missing characteristic throws before
            // any data is written.
            var serviceFound = await IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
            var hasCharacteristic = _gattClientCache.TryGetCharacteristicOfService(serviceUuid, characteristicUuid, out characteristic);
            if (!(serviceFound && hasCharacteristic))
            {
                throw new BleProgrammerCommunicationException($"Characteristic {characteristicUuid} does not exist on device {DeviceAddress}");
            }

            // Writes the characteristic's value handle. Without writeWithResponse, success means
            // only that the command was accepted.
            await WriteToAttributeHandleAsync(characteristicUuid, characteristic.ValueHandle.Handle, data, writeWithResponse).ConfigureAwait(false);
        }

        private async Task WriteToAttributeHandleAsync(Uuid uuidToLogOnError, int handle, byte[] data, bool writeWithResponse = false)
        {
            try
            {
                // With response, the procedure waits for the device's result code and checks it.
                // Without response, only immediate errors raised by the command itself are seen.
                if (writeWithResponse)
                {
                    var writeCharacteristicCommand = new WriteCharacteristicWithResponseCommand(_transactionAgent, ConnectionHandle.Value, (ushort)handle, data);
                    var writeResult = await writeCharacteristicCommand.ExecuteGattProcedureCommandAsync().ConfigureAwait(false);

                    CheckForAttributeProtocolEncryptionErrorAndThrowException(writeResult.ProcedureCompleteEvent.ResultCode, uuidToLogOnError);
                }
                else
                {
                    var writeCharacteristicCommand = new WriteCharacteristicWithoutResponseCommand(ConnectionHandle.Value, (ushort)handle, data);
                    await _transactionAgent.ExecuteSynchronousCommandAsync(writeCharacteristicCommand).ConfigureAwait(false);
                }
            }
            catch (BluegigaImmediateRequestErrorException e)
            {
                CheckForAttributeProtocolEncryptionErrorAndThrowException(e.ErrorCode, uuidToLogOnError, false);
                throw;
            }
        }

        /// <summary>
        /// Raises BleAttributeSecurityException for ATT authentication or encryption errors, and by
        /// default any other nonzero code as a general communication failure. A zero code passes
        /// silently.
        /// </summary>
        private void CheckForAttributeProtocolEncryptionErrorAndThrowException(int errorCode, Uuid uuid, bool throwIfNotEncryptionException = true)
        {
            // Bit 0x400 marks an ATT error, and its low byte is compared against the two security
            // codes. Example: for 0x0412 the bit is set and 0x12 is cast and compared. Codes
            // without the bit skip this check.
            if ((errorCode & 0x400) != 0)
            { // ATT error, try to retrieve opcode from error code
                var possibleAttErrorCode = (BluetoothAttributeProtocolErrorCode)(byte)(errorCode & 0xFF);
                if (possibleAttErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientAuthentication
                    || possibleAttErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
                {
                    throw new BleAttributeSecurityException(possibleAttErrorCode, uuid);
                }
            }
            if (errorCode != 0 && throwIfNotEncryptionException)
            {
                throw new BleProgrammerCommunicationException($"Failed to perform ATT operation on uuid {uuid} for device {DeviceAddress}, reason: {errorCode}");
            }
        }

        /// <summary>
        /// Runs on the transaction agent's event thread for every message it receives and acts only
        /// on the listed identifiers. Events for other connections, addresses or handles are
        /// dropped.
        /// </summary>
        private async void BluegigaEventReceived(object sender, BluegigaMessage eventResponse)
        {
            var commandClassAndCode = eventResponse.GetCommandClassAndCode();
            if (!ConnectionRelatedEventIdentifiers.Contains(commandClassAndCode))
            {
                return;
            }
            if (commandClassAndCode.commandClass == CommandClassId.Connection && commandClassAndCode.commandCode == (byte)ConnectionEvent.Disconnected)
            {
                var disconnectEvent = new DisconnectedEvent(in eventResponse);
                // Only the current handle counts. After a reset the handle is null, so a late
                // disconnect event for an old link is ignored.
                if (disconnectEvent.ConnectionHandle == ConnectionHandle)
                {
                    // Captured before taking the lock, as in DisconnectAsync, so the bond slot's
                    // flags can be reset even though ResetStateOnDisconnect clears the handle.
                    var bondHandle = BondHandle;

                    _logger.Info($"Received disconnect event for {DeviceAddress}, reason: {(BluetoothErrorCode)(byte)(disconnectEvent.DisconnectReason & 0xFF)}");
                    // Shares the lock with connect and disconnect, so a device-initiated
                    // disconnect cannot interleave with their state changes.
                    using (await _connectLock.LockAsync().ConfigureAwait(false))
                    {
                        if (bondHandle != null)
                        {
                            await _bondKeyPersistentStore.UpdateConnectionStatusFlagsForBondHandleSync(bondHandle.Value, 0).ConfigureAwait(false);
                        }
                        ResetStateOnDisconnect();
                        // The reason's low byte becomes the error code in the event arguments. The
                        // once-per-connect flag still decides whether Disconnected is raised.
                        DispatchConnectionStatusEventToDispatcherTask(false, new BluetoothDeviceDisconnectedEventArgs((BluetoothErrorCode)(byte)(disconnectEvent.DisconnectReason & 0xFF)));
                    }
                } // else disregard if this isn't the current connection
            }
            else if (commandClassAndCode.commandClass == CommandClassId.Connection && commandClassAndCode.commandCode == (byte)ConnectionEvent.ConnectionStatus)
            {
                ConnectionStatusEvent connectionStatus = new ConnectionStatusEvent(eventResponse.Payload);
                // Applies status flags only when both the address and the address type match this
                // connection, so status events for other devices on the same agent leave this link
                // untouched.
                if (connectionStatus.DeviceAddress.Equals(AddressWithType.Address) && (int)connectionStatus.AddressType == (AddressWithType.IsPublicAddress ? 0xFF : 0x01))
                { // only allow status messages for the one we expect, set when public address to public,random to random
                    StatusFlags = connectionStatus.StatusFlags;
                }
            }
            else if (commandClassAndCode.commandClass == CommandClassId.GattClient && commandClassAndCode.commandCode == (byte)GattClientEvent.AttributeValue)
            {
                AttClientAttributeValueEvent attributeValueResponse = new AttClientAttributeValueEvent(in eventResponse);

                // Only values pushed by the device for this link count (the notification and
                // indication sources). Values returned by this link's own reads do not take this
                // branch.
                if (attributeValueResponse.ConnectionHandle == ConnectionHandle && (attributeValueResponse.ValueEventSource == 0x01 || attributeValueResponse.ValueEventSource == 0x02))
                {
                    // Notification or Indication event
                    if (_subscriptionHandleMap.TryGetValue((int)attributeValueResponse.AttributeHandle, out var subscribedUuid))
                    {
                        bool anyIndications = false;
                        if (_currentSubscriptions.TryGetValue(subscribedUuid, out var subscribedState))
                        {
                            // A characteristic with indications on is reported as an indication
                            // even if notifications are on too. The last constructor argument is
                            // the reverse of that choice.
                            anyIndications = subscribedState.indications;
                        }
                        // The owning service is found through the characteristic whose handle
                        // range contains the value handle. A miss is logged and the event dropped.
                        if (!_gattClientCache.TryGetCharacteristicByHandleValueRange(attributeValueResponse.AttributeHandle, out var characteristic))
                        {
                            _logger.Warn($"{AddressWithType}: received a notification/indication for value handle {attributeValueResponse.AttributeHandle} which didn't map to a known characteristic.");
                            return;
                        }
                        var serviceUuid = characteristic.ContainingService.Uuid;
                        CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(serviceUuid, subscribedUuid, attributeValueResponse.AttributeValue.Data.ToArray(), !anyIndications));
                    }
                }
            }

        }
        #region IDisposable

        /// <summary>
        /// Do not copy this pattern in other code. We're waiting for <see href="https://devblogs.microsoft.com/dotnet/migrating-from-dispose-to-async-dispose/">Disposable</see> patterns to
        /// be more explcitly and formally defined. At present, no known performance difference will result, use of execution in the event dispatcher task
        /// is purely for threading isolation between transaction initiation and event dispatch events to a component utilizing the programmer.
        /// </summary>
        public void Dispose()
        {
            // Checks the flag only. Disconnect and cleanup then run outside the lock, and the flag
            // is set at the end of CommonDisposalLogic.
            lock (_disposedLock)
            {
                if (_disposed) { return; }
            }
            try
            {
                // A failing disconnect is logged and does not stop disposal. The finally block
                // still cancels work and detaches this instance.
                Disconnect();
            }
            catch (Exception e)
            {
                _logger?.Warn($"Caught exception {e.Message} in Dispose block of {DeviceAddress} {nameof(BluegigaDeviceConnection)}.", e);
            }
            finally
            {
                CommonDisposalLogic();
            }
        }

        private bool _disposed = false;

        /// <summary>
        /// Cancels in-flight transactions, stops the dispatcher, unsubscribes from agent events and
        /// removes this instance from the transceiver's map, then marks it disposed. Both Dispose
        /// forms end here.
        /// </summary>
        private void CommonDisposalLogic()
        {
            _disposalToken.Cancel();
            _connectionEventDispatcherTaskCancellationTokenSource.Cancel();
            _transactionAgent.EventReceived -= BluegigaEventReceived;
            _bluegigaTransceiver.RemoveConnectionFromConnectionMap(this);
            lock (_disposedLock)
            {
                _disposed = true;
            }
        }

        /// <summary>
        /// Same sequence as Dispose, but it awaits DisconnectAsync instead of blocking on it.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            lock (_disposedLock)
            {
                if (_disposed) { return; }
            }
            try
            {
                await DisconnectAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger?.Warn($"Caught exception {e.Message} in DisposeAsync block of {DeviceAddress} {nameof(BluegigaDeviceConnection)}.", e);
            }
            finally
            {
                CommonDisposalLogic();
            }
        }

        #endregion

    }
}
