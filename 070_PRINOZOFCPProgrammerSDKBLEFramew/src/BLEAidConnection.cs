namespace PRINOZO.FCP.ProgrammerSDK.BLE.Framework {

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Common.ComponentFramework.Data;
    using Common.Extensions.System;
    using Common.Logging;
    using Nito.AsyncEx;
    using Programmers;
    using Programmers.Connection;
    using Programmers.Connection.Gatt;
    using Programmers.Connection.SecurityManager;

    public abstract class BLEAidConnection : IDisposable,
                                             IExtendedBleDeviceConnection,
                                             IBleSecurityManagerDeviceConnection,
                                             IBleDeviceConnection,
                                             IBluetoothGattAccess,
                                             IGattCharacteristicChangedNotifier,
                                             IDeviceExchangeConnection,
                                             IDeviceConnection,
                                             IPhysicalDeviceConnection,
                                             IHasDeviceAddress,
                                             IHasSignalStrength,
                                             IHasBleDeviceIdentity,
                                             IDeviceIdentityResolved,
                                             IBleConnectionParametersDeviceConnection,
                                             IBleLogger {

        private readonly BLECharacteristic<byte[]> _next = new BLECharacteristic<byte[]>(SsiNext);
        private readonly BLECharacteristic<byte[]> _last = new BLECharacteristic<byte[]>(SsiLast);

        private readonly AsyncLock _disconnectHandlerLock = new AsyncLock();

        /// <summary>
        /// Ensures the connection and disconnection processes don't overlap.
        /// </summary>
        /// <remarks>
        /// Disconnect events might come anytime. We don't want a disconnection process started by a
        /// disconnect event interrupting a connection process or conversely a connection process
        /// interrupting a disconnection process started through <see cref="DisconnectAsync"/>. We also
        /// want to make sure that <see cref="_disconnectEventCanBeRaisedForLastDisconnect"/> is not
        /// changed by overlapping connection/disconnection processes and that
        /// <see cref="_connectionAttemptInProgress"/> and
        /// <see cref="_disconnectEventReceivedWhileConnectionAttemptInProgress"/> are not changed
        /// outside the connection or disconnect event in progress. We can't just use
        /// <see cref="_disconnectHandlerLock"/> across the entire connection process as subtypes
        /// control when <see cref="_disconnectHandlerLock"/> is acquired, including potentially
        /// acquiring it within a connection process they control.
        /// </remarks>
        private readonly AsyncLock _connectAndDisconnectEventHandlerSerializationLock = new AsyncLock();

        private readonly AsyncManualResetEvent _disconnectEventReceived = new AsyncManualResetEvent();
        private readonly object _waitingForDisconnectLock = new object();
        private bool _waitingForDisconnect;
        private bool _connectionAttemptInProgress;
        private bool _disconnectEventReceivedWhileConnectionAttemptInProgress;
        private bool _disconnectEventCanBeRaisedForLastDisconnect = true;

        /// <summary>
        /// Max number of payload bytes that we can pass in every data PDU of the current BLE connection.
        /// </summary>
        protected int _maxLinkLayerPayloadByteCount = DefaultLinkLayerPayloadByteCount;

        protected const int CommandProcessingTimeoutMs = 10000;
        protected const int PowerOnSsiTimeoutMs = 15000;
        protected const int DefaultLinkLayerPayloadByteCount = 27;
        /// <summary>
        /// L2CAP header length is 4 bytes.
        ///  - Length (2 bytes), and
        ///  - Channel ID (2 bytes)
        /// </summary>
        protected const int L2CapHeaderByteCount = 4;
        /// <summary>
        /// ATT header length is 3 bytes.
        ///  - Opcode (1 byte), and
        ///  - Handle (2 bytes).
        /// </summary>
        protected const int AttHeaderByteCount = 3;

        protected Side _side;
        protected bool _needsSecurity;
        protected BLEAddress _address;
        protected readonly bool _isPublicDeviceAddress;

        protected IInternalBleProgrammerConnection _bleProgrammerConnection;
        protected IBleConnectionParameters _connectionSettings;

        private IBleDeviceIdentity _deviceIdentity;
        private readonly object _deviceIdentityLock = new object();

        #region Identification

        public abstract IBleConnectionParameters GetCurrentConnectionParameters();

        /// <summary>When this object was created.</summary>
        public DateTimeOffset ConnectionStartTime { get; } = DateTimeOffset.UtcNow;

        #endregion

        public abstract ConnectionState ConnectionState { get; }
        public abstract bool IsEncrypted { get; }

        /// <summary>
        /// Initialize a new connection context.
        /// </summary>
        public BLEAidConnection(IInternalBleProgrammerConnection  bleProgrammerConnection,
                                DeviceAddress address,
                                bool isPublicDeviceAddress,
                                IBleConnectionParameters connectionSettings,
                                Side side = Side.Left,
                                IBleDeviceIdentity knownIdentity = null) {

            _bleProgrammerConnection = bleProgrammerConnection;
            // Subscribed in the constructor and unsubscribed only in Dispose(true), so an
            // undisposed instance stays referenced by the programmer connection.
            _bleProgrammerConnection.ApplicationAddedDeviceIdentity += UpdateDeviceIdentityWhenProvidedByApplication; 

            // The address bytes are reversed in place before BLEAddress is built. For example { 1,
            // 2, 3, 4, 5, 6 } becomes { 6, 5, 4, 3, 2, 1 }. An odd-length middle byte stays put.
            byte[] addressBytes = address.GetAddressBytes();
            for (int i = 0; i < (addressBytes.Length / 2); ++i) {
                byte temp = addressBytes[(addressBytes.Length - i) - 1];
                addressBytes[(addressBytes.Length - i) - 1] = addressBytes[i];
                addressBytes[i] = temp;
            }

            _address = new BLEAddress(addressBytes);
            _connectionSettings = connectionSettings;
            _side = side;
            _isPublicDeviceAddress = isPublicDeviceAddress;
            _deviceIdentity = knownIdentity;
        }

        #region Connection & Identification

        /// <summary>
        /// Connect as a Central using the connection interval and supervision timeout last set with the
        /// connection parameters.
        /// </summary>
        public void Connect() {
            ConnectAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Connect as a Central using the connection interval and supervision timeout last set with the
        /// connection parameters.
        /// </summary>
        public Task ConnectAsync() {

            IBleConnectionParameters connectionSettings = GetCurrentConnectionParameters();

            return ConnectAsync(connectionSettings.ConnectionInterval,
                                connectionSettings.SupervisionTimeout,
                                connectionSettings.Latency);
        }

        /// <summary>
        /// Connect as a Central.
        /// </summary>
        /// <param name="connectionInterval">Suggested connection interval</param>
        /// <param name="supervisionTimeout">Suggested supervision timeout</param>
        /// <param name="latency">Suggested slave latency</param>
        public virtual async Task ConnectAsync(double connectionInterval, int supervisionTimeout, int latency = 0) {

            await ConnectToBleDeviceImplementationAsync(connectionInterval, supervisionTimeout, latency)
                      .ConfigureAwait(false);

            // Raised only after the implementation's connect completes without throwing.
            Connected?.Invoke(this, EventArgs.Empty);
        }

        protected abstract Task ConnectToBleDeviceImplementationAsync(double connectionInterval,
                                                                      int supervisionTimeout,
                                                                      int latency = 0);

        /// <summary>
        /// Disconnect from the peripheral.
        /// </summary>
        public void Disconnect() {
            DisconnectAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Disconnect from the peripheral.
        /// </summary>
        public abstract Task DisconnectAsync();

        public virtual Task DeleteBondOnDisconnectAsync() => Task.CompletedTask;

        /// <summary>
        /// Returns a value indicating whether the hearing aid connection is connected or not.
        /// </summary>
        public virtual bool IsConnected() {
            return ConnectionState == ConnectionState.Connected;
        }

        /// <summary>
        /// Returns a value indicating whether the hearing aid connection is connected or not.
        /// </summary>
        public Task<bool> IsConnectedAsync() {
            return Task.FromResult(IsConnected());
        }

        /// <summary>
        /// Zenrovio detection based on the presence of Zenrovio's ShipService.
        /// </summary>
        /// <returns></returns>
        public Task<bool> IsZenrovioAidAsync() {
            return DiscoverServiceAsync(ZenrovioBleUuids.ShipServiceUuid);
        }

        /// <summary>
        /// Connection partially established. Just discovering GATT.
        /// </summary>
        public bool IsPartiallyConnected() {
            return ConnectionState == ConnectionState.PartiallyConnected;
        }

        /// <summary>
        /// Reset the LL and GATT state to a dirty state. You must subscribe to the Connected event
        /// and perform gatt discovery prior to accessing gatt attributes.
        /// </summary>
        public abstract Task ResetConnectionAsync();

        /// <summary>
        /// Update the connection parameters.
        /// </summary>
        public Task UpdateConnectionParametersAsync(double connectionInterval, int supervisionTimeout, int latency = 0) {

            // Validates the raw values before they are wrapped, so invalid input throws before the
            // abstract update runs.
            BleConnectionParameters.Validate(connectionInterval, supervisionTimeout, latency);

            return UpdateConnectionParametersAsync(new BleConnectionParameters(connectionInterval, supervisionTimeout, latency));
        }

        public abstract Task UpdateConnectionParametersAsync(IBleConnectionParameters connectionSettings);

        public int SignalStrength => GetConnectionStrengthAsync().AwaitSynchronously();

        public byte[] ExchangeData(byte[] buffer, int recvCount) {
            return ExchangeDataAsync(buffer, recvCount).AwaitSynchronously();
        }

        public Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount) {
            // Any positive recvCount only turns on the wait for a response; its value does not
            // limit the number of bytes returned.
            return ExchangeHearingAidDataAsync(_next, _last, buffer, recvCount > 0);
        }

        public abstract Task<int> GetConnectionStrengthAsync();

        /// <summary>
        /// Encrypts the link with the connected hearing aid.
        /// </summary>
        public abstract Task EncryptAsync();

        #endregion

        #region BLE Data transfer

        public abstract Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> next,
                                                                 BLECharacteristic<byte[]> last,
                                                                 byte[] dataOut,
                                                                 bool expectResponse = true);

        public abstract Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> characteristic, byte[] dataOut);

        #endregion

        #region GATT Attribute I/O

        public abstract Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false);
        public abstract Task<bool> DiscoverServiceAsync(Uuid uuidService);

        public abstract Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid);
        public abstract Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid uuidOfCharacteristic,
                                                                           Uuid uuidOfService);

        /// <summary>
        /// Write value to specified GATT characteristic
        /// </summary>
        public abstract Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false);

        /// <summary>
        /// Read value from specified GATT characteristic
        /// </summary>
        public abstract Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid);

        /// <summary>
        /// Notifies the caller about changes of subscribed characteristics.
        /// </summary>
        public abstract event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        /// <summary>
        /// Used to cache characteristics subscriptions so that they are only
        /// performed once.
        /// </summary>
        private readonly AsyncLock _characteristicUuidSubscribeLock = new AsyncLock();

        /// <summary>
        /// The current characteristic subscriptions.
        ///
        /// The value is whether or not notifications / indications are already configured on that characteristic.
        /// </summary>
        private readonly Dictionary<(Uuid service, Uuid characteristic), (bool subscribed, bool indicationSubscribed)>
            _currentCharacteristicSubscriptions =
                new Dictionary<(Uuid service, Uuid characteristic), (bool subscribed, bool indicationSubscribed)>(2);

        public async Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid) {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            // Check and update run under one lock, so concurrent callers subscribe to a
            // characteristic only once. Notification and indication states are tracked apart in
            // the same entry.
            using (await _characteristicUuidSubscribeLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false)) {
                bool alreadySubscribed =
                    _currentCharacteristicSubscriptions.TryGetValue((serviceUuid, characteristicUuid),
                                                                    out (bool subscribed, bool indicationSubscribed)
                                                                        subscriptionState) &&
                    subscriptionState.subscribed;

                if (alreadySubscribed) {
                    return;
                }

                // If this throws, nothing is recorded, so a later call tries again.
                await ModifyCharacteristicSubscriptionAsync(serviceUuid,
                                                            characteristicUuid,
                                                            isIndicationSubscription: false,
                                                            subscribe: true)
                    .ConfigureAwait(false);

                // subscriptionState is default (false, false) when no entry existed, so the other
                // kind of subscription is kept as it was.
                subscriptionState.subscribed = true;
                _currentCharacteristicSubscriptions[(serviceUuid, characteristicUuid)] = subscriptionState;
            }
        }

        /// <summary>
        /// Subscribe to indications of the characteristic.
        /// </summary>
        public async Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid) {
            serviceUuid.ThrowIfNull(nameof(serviceUuid));
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            using (await _characteristicUuidSubscribeLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false)) {
                bool alreadySubscribed =
                    _currentCharacteristicSubscriptions.TryGetValue((serviceUuid, characteristicUuid),
                                                                    out (bool subscribed, bool indicationSubscribed)
                                                                        subscriptionState) &&
                    subscriptionState.indicationSubscribed;

                if (alreadySubscribed) {
                    return;
                }

                await ModifyCharacteristicSubscriptionAsync(serviceUuid,
                                                            characteristicUuid,
                                                            isIndicationSubscription: true,
                                                            subscribe: true)
                    .ConfigureAwait(false);

                subscriptionState.indicationSubscribed = true;
                _currentCharacteristicSubscriptions[(serviceUuid, characteristicUuid)] = subscriptionState;
            }
        }

        protected abstract Task ModifyCharacteristicSubscriptionAsync(Uuid serviceUuid,
                                                                      Uuid characteristicUuid,
                                                                      bool isIndicationSubscription,
                                                                      bool subscribe);

        #endregion

        #region Protected

        public abstract int MaximumTransmissionUnit { get; }

        /// <summary>
        /// With the default 27-byte link-layer payload this gives 27 - 4 - 3 = 20 ATT payload bytes
        /// per PDU.
        /// </summary>
        protected int MaxAttPayloadByteCountPerPDU => _maxLinkLayerPayloadByteCount - L2CapHeaderByteCount - AttHeaderByteCount;

        /// <summary>
        /// Performs Bluetooth (-specific) work required when the device is disconnected and
        /// raises the <see cref="Disconnected" /> event.
        /// </summary>
        /// <param name="disconnectReason">The reason for closing the BLE connection</param>
        protected void SetDeviceDisconnected(BluetoothErrorCode disconnectReason) {

            // Subscriptions on the peripheral are gone after a disconnect, so the cache is
            // cleared, and the next subscribe call writes to the peripheral again.
            using (_characteristicUuidSubscribeLock.Lock()) {
                // Erase the applied peripheral subscriptions.
                _currentCharacteristicSubscriptions.Clear();
            }

            ExtendCategorizedLogger.Info(Logger.Common().BindCategory("BLE"),
                                         $"Invoking {nameof(Disconnected)} from the underlying {nameof(BLEAidConnection)} for {Address}, public: {_isPublicDeviceAddress}");
            // Handlers run on the caller's thread, while
            // PerformDisconnectWorkAndCleanConnectionStateAsync still holds
            // _disconnectHandlerLock.
            Disconnected?.Invoke(this, new BluetoothDeviceDisconnectedEventArgs(disconnectReason));
        }

        /// <summary>
        /// Notifies the app that the connection with the BLE device (e.g. hearing aids, hearing aids right, hearing aids left)
        /// just got disconnected. You could well want to reconnect to the device.
        /// </summary>
        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

        #endregion

        #region Identification

        /// <summary>
        /// Either a public device address or a private device address resolved by the IRK exchange during
        /// Security Initiation.
        /// </summary>
        public BLEAddress Address { get => _address; }

        /// <summary>
        /// MAC address of the peer.
        /// </summary>
        public DeviceAddress DeviceAddress { get => Address.ToDeviceAddress(); }

        /// <summary>
        /// Left and Right hearing aid indicator
        /// </summary>
        public Side Side { get => _side; private set => _side = value; }

        public IBleDeviceIdentity DeviceIdentity {
            get {
                lock (_deviceIdentityLock) {
                    return _deviceIdentity;
                }
            }
            protected set {
                lock (_deviceIdentityLock) {
                    _deviceIdentity = value;
                }
            }
        }

        public virtual bool BondExists {
            get {
                lock (_deviceIdentityLock) {
                    return _deviceIdentity?.PeripheralBondKeys?.LongTermKey != null;
                }
            }
        }

        /// <summary>
        /// Is this _deviceIdentity known?
        /// </summary>
        public bool IsIdentified {
            get {
                lock (_deviceIdentityLock) {
                    return _deviceIdentity?.IdentityAddress != null ||
                           _deviceIdentity?.OpaqueBleDeviceIdentifier?.OpaqueIdentifier != null;
                }
            }
        }

        /// <summary>
        /// Is the ProgrammerConnection wireless?
        /// </summary>
        public bool IsWireless {
            get { return true; }
        }

        /// <summary>
        /// Gets the ID of the underlying BLE device connection.
        /// </summary>
        public IHasSerialNumber ProgrammerId
                => new ProgrammerSerialNumber(_bleProgrammerConnection.SerialNumber);

        /// <summary>
        /// Notifies the app that the connection with the BLE device (e.g. hearing aids, hearing aids right, hearing aids left)
        /// just got identified.
        /// </summary>
        public event EventHandler<DeviceIdentifiedEventArgs> DeviceIdentified;

        /// <summary>
        /// Notifies the app that the link with the BLE device (e.g. hearing aids, hearing aids right, hearing aids left)
        /// just got connected.
        /// </summary>
        public event EventHandler Connected;

        protected virtual void OnDeviceIdentified(DeviceIdentifiedEventArgs deviceIdentityEventArguments) {
            lock (_deviceIdentityLock) {
                // When no identity is stored yet, an identity equal to null is ignored. When one
                // is stored, an equal identity is ignored. Only a real change is stored, and the
                // event is raised outside the lock.
                if (_deviceIdentity?.Equals(deviceIdentityEventArguments.DeviceIdentity) ??
                    deviceIdentityEventArguments.DeviceIdentity == null) {
                    return;
                }

                _deviceIdentity = deviceIdentityEventArguments.DeviceIdentity;
            }

            DeviceIdentified?.Invoke(this, deviceIdentityEventArguments);
        }

        private void UpdateDeviceIdentityWhenProvidedByApplication(object sender,
                                                                   IBleDeviceIdentity applicationProvidedDeviceIdentity) {
            bool doUpdate = false;

            // public device.
            if (_isPublicDeviceAddress &&
                applicationProvidedDeviceIdentity != null &&
                applicationProvidedDeviceIdentity.IdentityAddress.HasValue &&
                DeviceAddress == applicationProvidedDeviceIdentity?.IdentityAddress) {
                doUpdate = true;
            }
            else if (!_isPublicDeviceAddress && // private device.
                     applicationProvidedDeviceIdentity?.IdentityResolvingKey != null &&
                     DeviceAddress.IsPrivateAddressKnownForKey(applicationProvidedDeviceIdentity.IdentityResolvingKey)) {
                doUpdate = true;
            }

            // Fallback when the address does not match: the opaque identifiers must agree in both
            // type and value. If no opaque identifier is stored yet, there is no update.
            if (!doUpdate && (applicationProvidedDeviceIdentity?.OpaqueBleDeviceIdentifier?.OpaqueIdentifier != null)) {
                lock (_deviceIdentityLock) {
                    if (_deviceIdentity?.OpaqueBleDeviceIdentifier?.OpaqueIdentifier != null) {
                        doUpdate = _deviceIdentity.OpaqueBleDeviceIdentifier.Type ==
                                   applicationProvidedDeviceIdentity.OpaqueBleDeviceIdentifier.Type &&
                                   _deviceIdentity.OpaqueBleDeviceIdentifier.OpaqueIdentifier.Equals(
                                       applicationProvidedDeviceIdentity.OpaqueBleDeviceIdentifier.OpaqueIdentifier);
                    }
                }
            }

            if (doUpdate) {
                OnDeviceIdentified(new DeviceIdentifiedEventArgs(applicationProvidedDeviceIdentity));
            }
        }

        #endregion

        /// <param name="durationToWaitForDisconnectedEvent">Only used (with a possible bond deletion),
        /// if disconnect work is done because the application explicitly closed the connection. Must be
        /// greater than or equal to zero. When not given or negative,
        /// <see cref="_defaultDisconnectedEventWaitDuration"/> is used.
        /// </param>
        protected async Task PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode disconnectReason,
                                                                               bool disconnectCameFromProgrammerApi = false,
                                                                               TimeSpan? durationToWaitForDisconnectedEvent = null) {
            using (await _disconnectHandlerLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false)) {
                // Read before ClearCachedStateInformation and the BLE disconnect, because both may
                // change ConnectionState. This value decides whether to wait for the confirming
                // event and whether Disconnected is raised.
                bool connected = IsConnected();

                ClearCachedStateInformation();

                // The waiter is armed before DisconnectBleDeviceAsync starts. Otherwise a
                // disconnect event that arrives fast would take the remote-disconnect path, then
                // block on _disconnectHandlerLock, which this method already holds.
                if (!disconnectCameFromProgrammerApi && connected) {
                    lock (_waitingForDisconnectLock) {
                        _disconnectEventReceived.Reset();
                        _waitingForDisconnect = true;
                    }
                }

                Exception exception = null;

                // The exception is held back so that the waiting flag is always cleared first;
                // rethrowing here would leave _waitingForDisconnect set and make the next real
                // disconnect event be taken as a confirmation.
                try {
                    // Disconnect over Bluetooth.
                    await DisconnectBleDeviceAsync().ConfigureAwait(continueOnCapturedContext: false);
                }
                catch (Exception e) {
                    exception = e;
                }

                // When the app layer disconnects, we have to wait for separate Bluetooth event for disconnect to
                // run the rest of the instructions.
                if (!disconnectCameFromProgrammerApi && connected) {
                    // A null or negative duration falls back to the 3.1 s default. A zero duration
                    // times out at once unless the event was already set.
                    durationToWaitForDisconnectedEvent = durationToWaitForDisconnectedEvent ?? _defaultDisconnectedEventWaitDuration;

                    if (durationToWaitForDisconnectedEvent.Value < TimeSpan.Zero) {
                        durationToWaitForDisconnectedEvent = _defaultDisconnectedEventWaitDuration;
                    }

                    try {
                        await _disconnectEventReceived.WaitAsync()
                                                      .WithTimeout(durationToWaitForDisconnectedEvent.Value)
                                                      .ConfigureAwait(continueOnCapturedContext: false);
                    }
                    catch (TimeoutException) {
                        // no-op. Just bail out after waiting.
                    }
                }

                // The waiter is disarmed under the lock, and the event is reset, so a late event
                // from this disconnect is not seen by the next one.
                lock (_waitingForDisconnectLock) {
                    _waitingForDisconnect = false;
                    _disconnectEventReceived.Reset();
                }

                if (exception != null) {
                    // Rethrows with the original stack trace. Connection state, the Disconnected
                    // event and removal from the active set are then skipped for this failure.
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception).Throw();
                }

                // Cleanup device state and events.
                SetConnectionState(ConnectionState.Disconnected);

                // Disconnected is raised once per connection. If the link wasn't connected, it is
                // raised only when no disconnect has been reported since the last connection
                // attempt, which keeps repeated disconnects from raising duplicates.
                if (connected || _disconnectEventCanBeRaisedForLastDisconnect) {
                    SetDeviceDisconnected(disconnectReason);
                }

                _disconnectEventCanBeRaisedForLastDisconnect = false;

                _bleProgrammerConnection.RemoveDisconnectedConnectionFromActiveConnectionSet(DeviceAddress);
            }
        }

        protected abstract Task DisconnectBleDeviceAsync();
        protected abstract void ClearCachedStateInformation();
        protected abstract void SetConnectionState(ConnectionState newState);

        /// <summary>
        /// Allows subclasses to perform work just before we perform a request on the
        /// <see cref="_connectAndDisconnectEventHandlerSerializationLock"/> and to have a consistent
        /// lock request order between the <see cref="_disconnectHandlerLock"/> and the
        /// <see cref="_connectAndDisconnectEventHandlerSerializationLock"/>. Some subclasses have to
        /// acquire a lock before attempting to acquire a lock in the base class. Don't remove
        /// <see langword="async" /> modifier from this method in overriding subclasses or lock request
        /// order would be affected for overriding subclasses; the method would not wait.
        /// </summary>
        protected virtual Task AcquireConnectDisconnectHandlerLockAsyncJustBeforeLockRequestedCallbackAsync() {
            return Task.CompletedTask;
        }

        protected virtual Task ConnectAndDisconnectEventHandlerSerializationLockAcquiredAfterResettingFlagsCallbackAsync() {
            return Task.CompletedTask;
        }

        protected virtual Task ConnectAndDisconnectEventHandlerSerializationLockReleasedCallbackAsync() {
            return Task.CompletedTask;
        }

        protected AwaitableDisposable<IDisposable> AcquireConnectDisconnectLockForBriefStateModificationAsync() {
            return _connectAndDisconnectEventHandlerSerializationLock.LockAsync();
        }

        protected async Task<IDisposable> AcquireConnectLockForConnectionAttemptAsync() {
            // Runs before the serialization lock is requested, so an override that takes its own
            // lock first keeps the same lock order on every path. An override that returns before
            // its work completes breaks that order.
            await AcquireConnectDisconnectHandlerLockAsyncJustBeforeLockRequestedCallbackAsync()
                .ConfigureAwait(continueOnCapturedContext: false);

            IDisposable connectDisconnectLockHandle =
                await _connectAndDisconnectEventHandlerSerializationLock.LockAsync()
                                                                        .ConfigureAwait(continueOnCapturedContext:
                                                                                        false);
            // Both flags are reset while holding the serialization lock, so a disconnect event
            // arriving from now on sees a connection attempt in progress and only records itself
            // instead of starting disconnect work.
            _disconnectEventReceivedWhileConnectionAttemptInProgress = false;
            _connectionAttemptInProgress = true;
            await ConnectAndDisconnectEventHandlerSerializationLockAcquiredAfterResettingFlagsCallbackAsync()
                .ConfigureAwait(continueOnCapturedContext: false);

            // This lock should NOT be blocked by _connectAndDisconnectEventHandlerSerializationLock as long as
            // BLEAidConnection.DisconnectAsync is the only place that acquires _connectAndDisconnectEventHandlerSerializationLock
            // while waiting to acquire _disconnectHandlerLock, no exception is thrown or timeout expires via
            // BLEAidConnection.DisconnectAsync while _connectAndDisconnectEventHandlerSerializationLock is held,
            // no deadlock should occur.
            IDisposable disconnectHandlerLock = await _disconnectHandlerLock.LockAsync()
                                                                            .ConfigureAwait(continueOnCapturedContext:
                                                                                            false);
            // Set while both locks are held, so the next disconnect-work pass may raise
            // Disconnected even if the link never reached Connected; disconnect work clears it
            // again after raising the event.
            _disconnectEventCanBeRaisedForLastDisconnect = true;
            // The serialization lock is released here but the disconnect-handler lock stays held
            // and is returned; the caller owns it and must dispose it when the connection attempt
            // ends, or every later disconnect work pass blocks.
            connectDisconnectLockHandle.Dispose();

            await ConnectAndDisconnectEventHandlerSerializationLockReleasedCallbackAsync()
                .ConfigureAwait(continueOnCapturedContext: false);

            return disconnectHandlerLock;
        }

        /// <summary>
        /// Ends the connection attempt. From here on, disconnect events run disconnect work
        /// directly instead of only setting the flag. A true result means a disconnect arrived
        /// while connecting, and the caller has to handle it, because that event was swallowed.
        /// </summary>
        protected async Task<bool> WasDisconnectEventRaisedDuringConnectionAsync() {
            using (await _connectAndDisconnectEventHandlerSerializationLock.LockAsync()
                                                                           .ConfigureAwait(continueOnCapturedContext:
                                                                                 false)) {
                _connectionAttemptInProgress = false;

                return _disconnectEventReceivedWhileConnectionAttemptInProgress;
            }
        }

        protected async Task HandleDeviceDisconnectAsync(BluetoothErrorCode disconnectReason = BluetoothErrorCode.ConnectionTerminatedByLocalHost,
                                                         TimeSpan? durationToWaitForDisconnectedEventWhenApplicationClosesConnection = null) {

            // A disconnect event counts as the awaited confirmation only while an
            // application-started disconnect is waiting. The flag is cleared and the event set
            // under the same lock that PerformDisconnectWorkAndCleanConnectionStateAsync uses to
            // arm and disarm them, so a signal can't be lost between the check and the set.
            lock (_waitingForDisconnectLock) {
                if (_waitingForDisconnect) {
                    // A disconnection started by the application is waiting for this Disconnected event,
                    // so signal it and let that process complete the connection closure.
                    _waitingForDisconnect = false;
                    _disconnectEventReceived.Set();

                    return;
                }
            }

            // The remote peripheral closed the connection by using a means other than the application, so
            // complete the process of letting the application know the connection is about to close and then
            // actually close the connection.
            using (await _connectAndDisconnectEventHandlerSerializationLock.LockAsync()
                                                                           .ConfigureAwait(continueOnCapturedContext:
                                                                                 false)) {
                // In case the disconnection happens during a connection attempt, don't start the disconnect
                // work process just yet; flag it so the connection attempt can find out about it once it completes.
                if (_connectionAttemptInProgress) {
                    _disconnectEventReceivedWhileConnectionAttemptInProgress = true;
                    return;
                }

                // Passing true here means no wait for a further Bluetooth event, because this call
                // already is the disconnect event.
                await PerformDisconnectWorkAndCleanConnectionStateAsync(disconnectReason,
                                                                        disconnectCameFromProgrammerApi: true,
                                                                        durationToWaitForDisconnectedEventWhenApplicationClosesConnection)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        private static readonly BLEUUID SsiNext = new BLEUUID(new byte[] { 0x43, 0xA7, 0xFE, 0x35, 0xB0, 0x58, 0x4B, 0xAF, 0xE1, 0x11, 0xEA, 0xD4, 0xB6, 0x97, 0x6C, 0x89 });
        private static readonly BLEUUID SsiLast = new BLEUUID(new byte[] { 0x43, 0xA7, 0xFE, 0x35, 0xB0, 0x58, 0x4C, 0xAF, 0xE1, 0x11, 0xEA, 0xD4, 0xDE, 0x97, 0x6C, 0x89 });

        private static readonly TimeSpan _defaultDisconnectedEventWaitDuration = TimeSpan.FromSeconds(3.1);

        public string Log(string log, [System.Runtime.CompilerServices.CallerMemberName] string method = "") {
            return BLELogging.LogString($"{GetType().Name}.{method} : {log} ({nameof(Address)}={Address})", true);
        }
        
        #region IDisposable
        private bool _disposed = false;

        protected virtual void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    _bleProgrammerConnection.ApplicationAddedDeviceIdentity -= UpdateDeviceIdentityWhenProvidedByApplication; 

                    // Disconnects synchronously when disposed while not fully disconnected, which
                    // includes the partially connected state.
                    if (ConnectionState != ConnectionState.Disconnected) {
                        DisconnectAsync().AwaitSynchronously();
                    }
                }

                _disposed = true;
            }
        }

        public void Dispose() {
            Dispose(disposing: true);
        }
        #endregion
    }
}
