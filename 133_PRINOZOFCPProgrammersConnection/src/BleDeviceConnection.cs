/*
 * Wraps an inner BLE peripheral connection and adds serialized device access, a security retry and
 * ordered connection events on top of it. Most GATT, discovery, connect, disconnect and encryption
 * calls made through the wrapper take one async lock, so at most one of them runs against the
 * device at a time. Characteristic reads, writes, subscriptions and data exchanges that fail with
 * a security error are retried once after the link is encrypted. Connected and disconnected
 * notifications from the inner connection are queued and raised one at a time, in arrival order,
 * by a background task, and ConnectAsync waits until that task has raised Connected. When a user
 * interface object is supplied, its programmer state follows operations and link events.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using Nito.AsyncEx;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.Programmers.UserInterface;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>
    /// Every call is forwarded to the inner connection held in _bleAidConnection. The wrapper
    /// itself only owns the locks, the event queue, the dispatcher task and its cancellation
    /// source, and all of these are torn down in Dispose.
    /// </summary>
    public class BleDeviceConnection : IExtendedBleDeviceConnection
    {
        /// <summary>
        /// Nito AsyncLock is not reentrant. Code that already holds this lock must call the inner
        /// connection directly rather than another locking member of this class, or it would wait
        /// on itself forever.
        /// </summary>
        private readonly AsyncLock _communicationLock = new AsyncLock();
        /// <summary>
        /// The wrapped connection. It is owned by this object: Dispose disconnects it, unhooks its
        /// events and disposes it.
        /// </summary>
        private readonly IExtendedBleDeviceConnection _bleAidConnection;
        private readonly PRINOZO.Common.Logging.ICategorizedLogger _logger;
        private readonly IProgrammerUserInterface _userInterface;
        /// <summary>
        /// Guards _disposed, which is read by Dispose and by the dispatcher loop on another thread.
        /// </summary>
        private readonly object _disposedLock = new object();
        /// <summary>
        /// Serializes whole ConnectAsync calls, so one caller's reset-and-wait on the connected
        /// event cannot be undone by a second caller in the middle.
        /// </summary>
        private readonly AsyncLock _singleConnectAttemptLock = new AsyncLock();
        private bool _disposed;
        private readonly Task _connectionStatusEventDispatcherTask;
        private readonly CancellationTokenSource _connectionEventDispatcherTaskCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Starts set, so a Connected event that arrives while no ConnectAsync is waiting is queued
        /// with its flag false. ConnectAsync resets it, and only the dispatcher or ConnectAsync's
        /// finally sets it again.
        /// </summary>
        private readonly AsyncManualResetEvent _connectedEventDispatchedFromConnectionStatusQueue = new AsyncManualResetEvent(true);
        /// <summary>
        /// Each entry is (isConnected, invokeConnectedEvent, disconnect args). Disconnect args are
        /// required when isConnected is false and are null for connected entries.
        /// </summary>
        private readonly AsyncProducerConsumerQueue<(bool, bool, BluetoothDeviceDisconnectedEventArgs)> _connectionStatusEventQueue = new AsyncProducerConsumerQueue<(bool, bool, BluetoothDeviceDisconnectedEventArgs)>();

        /// <summary>
        /// Protected, so instances are normally made through CreateAsync, which connects the inner
        /// link first when needed. A Connected event the inner link raises before this constructor
        /// hooks its events is not seen by the wrapper.
        /// </summary>
        protected BleDeviceConnection(IExtendedBleDeviceConnection peripheralConnection, PRINOZO.Common.Logging.ICategorizedLogger logger, IProgrammerUserInterface programmerUserInterface = null)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _bleAidConnection = peripheralConnection.ThrowIfNull(nameof(peripheralConnection));
            if (peripheralConnection == null)
            {
                throw new ArgumentNullException(nameof(peripheralConnection));
            }

            DeviceAddress = peripheralConnection.DeviceAddress;
            ConnectionStartTime = DateTimeOffset.UtcNow;
            // The dispatcher starts before the inner events are hooked. Entries enqueued from then
            // on are consumed by that task.
            _connectionStatusEventDispatcherTask = Task.Run(ConnectionEventDispatcherRoutine);
            _bleAidConnection.Disconnected += OnDeviceDisconnected;
            _bleAidConnection.DeviceIdentified += OnDeviceIdentified;
            _bleAidConnection.Connected += OnDeviceConnected;
            SubscribeToCharacteristicChangedEvent();
            this._userInterface = programmerUserInterface;
        }

        public bool IsConnected()
        {
            // Blocks the calling thread on the async version.
            return IsConnectedAsync().AwaitSynchronously();
        }

        public Task<bool> IsConnectedAsync()
        {
            // Queries the inner link without taking the communication lock, so the answer can
            // change while a locked operation is in flight.
            return Task.FromResult(_bleAidConnection.IsConnected());
        }

        public static async Task<IExtendedBleDeviceConnection> CreateAsync(IExtendedBleDeviceConnection peripheralConnection, PRINOZO.Common.Logging.ICategorizedLogger logger)
        {
            logger.ThrowIfNull(nameof(logger));
            peripheralConnection.ThrowIfNull(nameof(peripheralConnection));

            // Connecting only when not already connected means an already open inner link is
            // wrapped as is, with its current parameters.
            if (!(peripheralConnection ?? throw new ArgumentNullException(nameof(peripheralConnection))).IsConnected())
            {
                await peripheralConnection.ConnectAsync().ConfigureAwait(false);
            }

            return new BleDeviceConnection(peripheralConnection, logger);
        }

        public static async Task<IExtendedBleDeviceConnection> CreateAsync(IExtendedBleDeviceConnection peripheralConnection, PRINOZO.Common.Logging.ICategorizedLogger logger, IProgrammerUserInterface programmerUserInterface = null)
        {
            logger.ThrowIfNull(nameof(logger));
            peripheralConnection.ThrowIfNull(nameof(peripheralConnection));

            if (!(peripheralConnection ?? throw new ArgumentNullException(nameof(peripheralConnection))).IsConnected())
            {
                await peripheralConnection.ConnectAsync().ConfigureAwait(false);
            }

            return new BleDeviceConnection(peripheralConnection, logger, programmerUserInterface);
        }

        public DateTimeOffset ConnectionStartTime { get; }
        public Side Side => Side.None;
        public bool IsWireless => true;
        public DeviceAddress DeviceAddress { get; }

        /// <summary>
        /// Idempotent: a second call returns early once the finally block has marked the object
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            lock (_disposedLock)
            {
                if (_disposed)
                {
                    return;
                }
            }

            try
            {
                // Notifications are unhooked before the disconnect, so no characteristic data
                // reaches handlers during teardown.
                UnsubscribeFromCharacteristicChangedEvent();

                if (_bleAidConnection != null)
                {
                    try
                    {
                        _bleAidConnection.DisconnectAsync().AwaitSynchronously();
                    }
                    finally
                    {
                        // Done in finally so the inner events are unhooked and the inner
                        // connection disposed even when the disconnect throws. The disconnected
                        // event raised by that disconnect is still received, because the handlers
                        // are removed only afterwards.
                        _bleAidConnection.Disconnected -= OnDeviceDisconnected;
                        _bleAidConnection.DeviceIdentified -= OnDeviceIdentified;
                        _bleAidConnection.Connected -= OnDeviceConnected;
                        _bleAidConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown to the caller, after the finally block
                // has still marked the object disposed and stopped the dispatcher.
                _logger?.Error(FormattableString.Invariant($"Caught exception {ex.Message} in dispose block of {DeviceAddress} {nameof(BleDeviceConnection)}."), ex);
                throw;
            }
            finally
            {
                lock (_disposedLock)
                {
                    _disposed = true;
                }
                _logger.Info($"{ProgrammerId}: Connection to {DeviceAddress} disposed.");
                // Cancelling this token ends the dispatcher's pending DequeueAsync with
                // OperationCanceledException, which stops the loop. It also cancels the linked
                // token of any ConnectAsync still waiting, which then throws
                // ObjectDisposedException.
                _connectionEventDispatcherTaskCancellationTokenSource.Cancel();
                _connectionEventDispatcherTaskCancellationTokenSource.Dispose();
                // Detaches this connection from whatever side the user interface had assigned to
                // it.
                _userInterface?.RemoveConnectionAssociationWithAnySide(this);
            }
        }

        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            return ExchangeDataAsync(buffer, recvCount).AwaitSynchronously();
        }

        /// <summary>
        /// Outbound data is logged before the access and inbound data after it. A security failure
        /// is retried once after encryption, and the whole exchange runs under the communication
        /// lock.
        /// </summary>
        public async Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            LoggingHelpers.DataToAid(_logger, buffer);
            var data = await RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                return await _bleAidConnection.ExchangeDataAsync(buffer, recvCount).ConfigureAwait(false);
            }).ConfigureAwait(false);
            LoggingHelpers.DataFromAid(_logger, data);
            return data;
        }

        public string BluetoothAddress => DeviceAddress.ToString("");

        public async Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            // Held for the whole discovery, so it cannot interleave with reads, writes or a
            // reconnect on the same link.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.DiscoverServicesAsync(forceRefreshOfDiscoveredServices).ConfigureAwait(false);
            }
        }

        public async Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.DiscoverServiceAsync(serviceUuid).ConfigureAwait(false);
            }
        }

        public async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            serviceUuid.ThrowIfNull(nameof(serviceUuid));

            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
            }
        }

        public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        /// <summary>
        /// Returns 0 in three cases: the inner link is missing, it reports not connected, or
        /// reading the value throws. The exception is logged as a warning and never reaches the
        /// caller.
        /// </summary>
        public int SignalStrength
        {
            get
            {
                if (_bleAidConnection?.IsConnected() != true)
                {
                    return 0;
                }

                try
                {
                    return _bleAidConnection.SignalStrength;
                }
                catch (Exception ex)
                {
                    _logger?.Warn(FormattableString.Invariant($"Caught {ex.Message} attempting to read signal strength from aid address {DeviceAddress}."), ex);
                }

                return 0;
            }
        }

        public void Connect()
        {
            ConnectAsync().AwaitSynchronously();
        }

        public Task ConnectAsync()
        {
            // With no parameters given, reconnect using whatever the link currently reports, or
            // the default parameters when it reports none.
            var currentConnectionParameters = GetCurrentConnectionParameters() ?? new BleConnectionParameters();
            return ConnectAsync(currentConnectionParameters.ConnectionInterval, currentConnectionParameters.SupervisionTimeout, currentConnectionParameters.Latency);
        }

        /// <summary>
        /// Returns false without connecting when the inner link is already up. ConnectAsync uses
        /// that result to skip waiting for a Connected event that will not come.
        /// </summary>
        private async Task<bool> SetConnectionParametersAndConnectInternalAsync(IBleConnectionParameters connectionParameters = null)
        {
            IBleConnectionParameters useTheseSettings = connectionParameters;

            // The lock is awaited asynchronously, so the calling thread is not blocked while it
            // waits. It is taken inside the connect lock, so it is always
            // acquired in that order.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                if (await _bleAidConnection.IsConnectedAsync().ConfigureAwait(false))
                {
                    return false;
                }

                // The parameterless ConnectAsync always passes non-null parameters, so this
                // fallback only applies to callers that pass null.
                if (connectionParameters == null)
                {
                    // By default we reconnect with the last communicated connection parameters (it may be important to maintain high bandwidth).
                    useTheseSettings = _bleAidConnection.GetCurrentConnectionParameters();
                }

                // Awaited while the communication lock is held, so GATT operations queued behind
                // it start only after the connect call returns.
                await _bleAidConnection.ConnectAsync(useTheseSettings.ConnectionInterval, useTheseSettings.SupervisionTimeout, useTheseSettings.Latency).ConfigureAwait(false);

                return true;
            }
        }

        public void Disconnect()
        {
            DisconnectAsync().AwaitSynchronously();
        }

        public async Task DisconnectAsync()
        {
            // Waits for any in-flight locked operation to finish before the link is dropped.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                await _bleAidConnection.DisconnectAsync().ConfigureAwait(false);
            }
        }

        public async Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            serviceUuid.ThrowIfNull(nameof(serviceUuid));

            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.GetCharacteristicPropertiesAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The debug message is built lazily, so the hex dump costs nothing when debug logging is
        /// off.
        /// </summary>
        public Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
        {
            _logger.Debug(() => FormattableString.Invariant($"{DeviceAddress}: Writing {data.Length} bytes to GATT characteristic {characteristicUuid} on service {serviceUuid}:{Environment.NewLine}>> {data.ToHexString()}"));

            return RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                await _bleAidConnection.WriteToCharacteristicAsync(serviceUuid, characteristicUuid, data, writeWithResponse).ConfigureAwait(false);
            });
        }

        public async Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            var result = await RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                return await _bleAidConnection.ReadFromCharacteristicAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
            }).ConfigureAwait(false);

            // Logged only after a successful read. When the access throws, the exception
            // propagates and nothing is logged here.
            _logger.Debug(() => FormattableString.Invariant($"{DeviceAddress}: Read {result.Length} bytes from GATT characteristic {characteristicUuid} on service {serviceUuid}:{Environment.NewLine}<< {result.ToHexString()}"));

            return result;
        }

        public Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            _logger.Debug(() => string.Format(CultureInfo.InvariantCulture,
                "{0}: Subscribing to indications on GATT characteristic {1} on service {2}",
                DeviceAddress, characteristicUuid, serviceUuid));

            return RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                await _bleAidConnection.SubscribeToCharacteristicIndicationsAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
            });
        }

        public Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            _logger.Debug(() => string.Format(CultureInfo.InvariantCulture,
                "{0}: Subscribing to notifications on GATT characteristic {1} on service {2}",
                DeviceAddress, characteristicUuid, serviceUuid));

            return RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                await _bleAidConnection.SubscribeToCharacteristicNotificationsAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Adapts a value-returning operation to the void overload by capturing its result in a
        /// closure. The result is default(T) only if the operation never completes, and in that
        /// case the exception propagates instead.
        /// </summary>
        private async Task<T> RetryBleAttributeAccessAfterSecuringIfNeededAsync<T>(Func<Task<T>> bleOperation)
        {
            var result = default(T);
            await RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                result = await bleOperation().ConfigureAwait(false);
            }).ConfigureAwait(false);
            return result;
        }
        
        /// <summary>
        /// The UI is marked busy before the lock is taken, so the state changes even while the call
        /// still waits for another operation.
        /// </summary>
        private async Task RetryBleAttributeAccessAfterSecuringIfNeededAsync(Func<Task> bleOperation)
        {
            if (_userInterface != null)
            {
                await _userInterface.TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(this, ProgrammerUiState.Busy).ConfigureAwait(false);
            }

            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    // On a security error the operation is tried at most twice: once as given and
                    // once after encryption. Any exception from the second try, including another
                    // security error, goes to the caller.
                    await bleOperation().ConfigureAwait(false);
                }
                catch (BleAttributeSecurityException ex)
                {
                    // Turns the protocol error code into its enum name for the logs. If the code
                    // has no named member, GetName returns null.
                    var errorDescription = Enum.GetName(typeof(BluetoothAttributeProtocolErrorCode), ex.AttributeProtocolErrorCode);
                    _logger.Info(FormattableString.Invariant($"{errorDescription} returned by peripheral device connection {DeviceAddress} when accessing attribute {ex?.SecureAttributeUuid?.ToString() ?? "Unknown"}. Will retry after securing if not secured."));

                    // An already encrypted link means encrypting cannot help. The error is
                    // rethrown as a security manager protocol exception carrying the numeric
                    // attribute error code and the original exception.
                    if (_bleAidConnection.IsEncrypted)
                    {
                        _logger.Error(FormattableString.Invariant($"Peripheral device connection to {DeviceAddress} is secured, however attempting to access attribute {ex?.SecureAttributeUuid?.ToString() ?? "Unknown"} returned error {errorDescription}."));
                        throw new BleSecurityManagerProtocolException(
                            FormattableString.Invariant($"Peripheral device connection to {DeviceAddress} is secured, however attempting to access attribute {ex?.SecureAttributeUuid?.ToString() ?? "Unknown"} returned {errorDescription}."), (int)ex.AttributeProtocolErrorCode, ex);
                    }

                    // Attempt to secure, if not already secured, and retry the failed access
                    await _bleAidConnection.EncryptAsync().ConfigureAwait(false);
                    // EncryptAsync is called on the inner connection, not on this class, because
                    // the communication lock is already held here.
                    await bleOperation().ConfigureAwait(false);
                }
            }
        }

        public int MaximumTransmissionUnit => _bleAidConnection.MaximumTransmissionUnit;

        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;
        public event EventHandler Connected;
        public event EventHandler<DeviceIdentifiedEventArgs> DeviceIdentified;

        private void SubscribeToCharacteristicChangedEvent()
        {
            if (_bleAidConnection != null)
            {
                _bleAidConnection.CharacteristicChanged += OnCharacteristicChanged;
            }
        }

        private void UnsubscribeFromCharacteristicChangedEvent()
        {
            if (_bleAidConnection != null)
            {
                _bleAidConnection.CharacteristicChanged -= OnCharacteristicChanged;
            }
        }

        /// <summary>
        /// Local-host disconnects move the UI to Idle and any other cause moves it to Fault. The UI
        /// update is awaited synchronously before the event is queued, so the inner connection's
        /// event thread is blocked for that time.
        /// </summary>
        private void OnDeviceDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs disconnectedEventArgs)
        {
            _logger.Info($"BLE disconnected event received by {DeviceAddress}, reason: {disconnectedEventArgs.DisconnectReason}, requested by local host: {disconnectedEventArgs.DisconnectRequestedByLocalHost}");
            this._userInterface?.TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(this, disconnectedEventArgs.DisconnectRequestedByLocalHost ? ProgrammerUiState.Idle : ProgrammerUiState.Fault).AwaitSynchronously();

            DispatchConnectionStatusEventToHandlers(disconnectedEventArgs);
        }

        /// <summary>
        /// The UI is moved to Connected before the event is queued for subscribers.
        /// </summary>
        private void OnDeviceConnected(object sender, EventArgs e)
        {
            _logger.Info($"BLE connected event received by {DeviceAddress}");
            this._userInterface?.TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(this, ProgrammerUiState.Connected).AwaitSynchronously();

            DispatchConnectedStatusEvent();
        }


        protected void DispatchConnectionStatusEventToHandlers(BluetoothDeviceDisconnectedEventArgs disconnectedEventArgs)
        {
            DispatchConnectionStatusEventToDispatcherTask(false, false, disconnectedEventArgs);
        }

        /// <summary>
        /// The flag is true only while a ConnectAsync has reset the event and is waiting. It tells
        /// the dispatcher to set the event after the Connected handlers have run, which releases
        /// that caller.
        /// </summary>
        protected void DispatchConnectedStatusEvent()
        {
            var invokeConnectedEvent = !_connectedEventDispatchedFromConnectionStatusQueue.IsSet;
            DispatchConnectionStatusEventToDispatcherTask(true, invokeConnectedEvent);
        }

        /// <summary>
        /// Enqueueing never blocks the inner connection's event thread. The handlers run later on
        /// the dispatcher task.
        /// </summary>
        private void DispatchConnectionStatusEventToDispatcherTask(bool isConnected, bool invokeConnectedEvent, BluetoothDeviceDisconnectedEventArgs eventArgs = null)
        {
            if (!isConnected && eventArgs == null)
            {
                throw new ArgumentNullException(nameof(eventArgs));
            }

            _connectionStatusEventQueue.Enqueue((isConnected, invokeConnectedEvent, eventArgs));
        }

        /// <summary>
        /// Runs from construction until disposal. It takes one queued entry at a time and raises
        /// its event synchronously before taking the next, so subscribers see connects and
        /// disconnects in the order the inner link reported them.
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
                    // Blocks here while the queue is empty. Cancellation from Dispose ends the
                    // wait.
                    var (isConnected, invokeConnectedEvent, disconnectEventArgs) = await _connectionStatusEventQueue.DequeueAsync(_connectionEventDispatcherTaskCancellationTokenSource.Token).ConfigureAwait(false);
                    if (isConnected)
                    {
                        // Synchronously invoke the event to preserve message order
                        try
                        {
                            // Connected is raised with null event args.
                            Connected?.Invoke(this, null);
                        }
                        finally
                        {
                            // Setting the event in finally means a throwing Connected handler
                            // still releases a waiting ConnectAsync. The exception is logged
                            // further down.
                            if (invokeConnectedEvent)
                            {
                                _connectedEventDispatchedFromConnectionStatusQueue.Set();
                            }
                        }
                    }
                    else
                    {
                        // Synchronously invoke the event to preserve message order
                        Disconnected?.Invoke(this, disconnectEventArgs);
                    }
                }
                catch (OperationCanceledException)
                {
                    // _connectionEventDispatcherTaskCancellationTokenSource cancelled, exit quietly
                    break;
                }
                catch (ObjectDisposedException ex)
                {
                    // After disposal this exception is expected and ends the loop. Before disposal
                    // it is only logged and the loop continues.
                    lock (_disposedLock)
                    {
                        if (_disposed)
                        {
                            break;
                        }
                    }

                    _logger.Warn($"Caught an unhandled exception invoking connection status event handler.", ex);
                }
                catch (Exception ex)
                {
                    // A handler exception never stops the dispatcher. The entry is dropped and the
                    // next one is processed.
                    _logger.Warn($"Caught an unhandled exception invoking connection status event handler.", ex);
                }
            }
        }

        /// <summary>
        /// Forwarded directly on the inner connection's thread rather than through the queue, so it
        /// is not ordered relative to connected and disconnected events.
        /// </summary>
        private void OnDeviceIdentified(object sender, DeviceIdentifiedEventArgs deviceIdentity)
        {
            _logger.Info(FormattableString.Invariant($"{DeviceAddress} identified: \r\n\t{$"{ deviceIdentity?.DeviceIdentity?.ToString()}"}"));
            this.DeviceIdentified?.Invoke(this, deviceIdentity);
        }

        /// <summary>
        /// The UI is marked busy synchronously, then subscribers get the inner connection as
        /// sender, not this wrapper.
        /// </summary>
        private void OnCharacteristicChanged(object sender, CharacteristicChangedEventArgs e)
        {
            this._userInterface?.TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(this, ProgrammerUiState.Busy).AwaitSynchronously();
            try
            {
                // Handler exceptions are caught and logged so they never propagate back into the
                // inner connection. When a handler throws, the debug dump of the received data is
                // skipped.
                CharacteristicChanged?.Invoke(sender, e);
                _logger.Debug(() => FormattableString.Invariant($"{DeviceAddress}: Received {e.Data.Count} bytes from {(e.IsNotification ? "notification" : "indication")} on GATT characteristic {e.CharacteristicUuid}:{Environment.NewLine}<< {e.Data.ToHexString()}"));
            }
            catch (Exception ex)
            {
                _logger.Error(FormattableString.Invariant($"An error occurred while handling a notification on GATT characteristic {e.CharacteristicUuid}."), ex);
            }
        }

        #region IBleSecurityManagerDeviceConnection Members

        #region IIsZenrovioDevice

        /// <summary>
        /// True when the discovery service named here is found on the device. It runs under the
        /// communication lock through DiscoverServiceAsync.
        /// </summary>
        public Task<bool> IsZenrovioAidAsync()
        {
            return DiscoverServiceAsync(ZenrovioBleUuids.HearingDeviceDiscoveryService);
        }

        #endregion

        public async Task EncryptAsync()
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                await _bleAidConnection.EncryptAsync().ConfigureAwait(false);
            }
        }

        public bool IsEncrypted => _bleAidConnection.IsEncrypted;

        public IBleDeviceIdentity DeviceIdentity => _bleAidConnection.DeviceIdentity;

        public bool BondExists => _bleAidConnection.BondExists;

        public bool IsIdentified => _bleAidConnection.IsIdentified;

        #endregion

        public IHasSerialNumber ProgrammerId => _bleAidConnection.ProgrammerId;

        #region IBleDeviceConnection Members
        
        /// <summary>
        /// Returns only after the Connected event for this attempt has been raised by the
        /// dispatcher, or at once if the link was already connected. Example: from a disconnected
        /// state, the event is reset, the inner connect completes, the inner link raises Connected,
        /// the entry (true, true) is queued, handlers run, the event is set, and this method
        /// returns.
        /// </summary>
        public async Task ConnectAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            BleConnectionParameters connectionParameters = new BleConnectionParameters(connectionInterval, supervisionTimeout, latency);
            _logger.Info($"{ProgrammerId}: {nameof(ConnectAsync)} called for {DeviceAddress}");
            using (await _singleConnectAttemptLock.LockAsync().ConfigureAwait(false))
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_connectionEventDispatcherTaskCancellationTokenSource.Token))
            {
                try
                {
                    // Reset and the wait are set up before connecting, so a Connected entry that
                    // is dispatched before the inner connect returns still sees the event unset
                    // and completes the wait.
                    _connectedEventDispatchedFromConnectionStatusQueue.Reset();
                    var connectedEventInvoked = _connectedEventDispatchedFromConnectionStatusQueue.WaitAsync(linkedCts.Token);
                    // The communication lock is taken inside this call, after the connect lock.
                    // That keeps the lock order fixed.
                    if (!await SetConnectionParametersAndConnectInternalAsync(connectionParameters).ConfigureAwait(false))
                    {
                        return;
                    }

                    await connectedEventInvoked.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Any cancellation here comes from the dispatcher token, which is cancelled
                    // only in Dispose. It is reported as ObjectDisposedException.
                    throw new ObjectDisposedException(nameof(BleDeviceConnection));
                }
                finally
                {
                    // Always set again, so a connect that fails or returns early leaves later
                    // Connected events flagged false, and the pending wait task is cancelled.
                    _connectedEventDispatchedFromConnectionStatusQueue.Set();
                    linkedCts.Cancel();
                }
            }
        }

        /// <summary>
        /// Read from the inner link without the communication lock.
        /// </summary>
        public IBleConnectionParameters GetCurrentConnectionParameters()
        {
            return _bleAidConnection.GetCurrentConnectionParameters();
        }

        /// <summary>
        /// Validation runs on the value as given, before rounding.
        /// </summary>
        public async Task UpdateConnectionParametersAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            // Validate the time by component (we will round the connection interval based on its bluetooth-specific value)
            BleConnectionParameters.Validate(connectionInterval, supervisionTimeout, latency);
            // Snaps the interval to the nearest multiple of 1.25 ms, the Bluetooth connection
            // interval step. For example, 7.6 / 1.25 = 6.08, which rounds to 6 and gives 7.5.
            // Math.Round rounds midpoints to even, so 8.125 / 1.25 = 6.5 becomes 6, also giving
            // 7.5.
            connectionInterval = Math.Round(connectionInterval / 1.25) * 1.25;
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                await _bleAidConnection.UpdateConnectionParametersAsync(connectionInterval, supervisionTimeout, latency).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Passed straight to the inner link without taking the communication lock.
        /// </summary>
        public Task DeleteBondOnDisconnectAsync()
        {
            return _bleAidConnection.DeleteBondOnDisconnectAsync();
        }

        #endregion
    }
}
