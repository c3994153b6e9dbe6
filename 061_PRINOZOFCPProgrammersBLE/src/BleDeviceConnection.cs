namespace PRINOZO.FCP.Programmers.BLE
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Common.Logging;
    using Connection;
    using Connection.Gatt;
    using Connection.SecurityManager;
    using Nito.AsyncEx;
    using ProgrammerSDK.BLE.Framework;
    using UserInterface;
    using static Common.Extensions.System.EnumerableExtensions;
    using static Common.Extensions.System.ObjectExtensions;
    using static Common.Extensions.System.TaskExtensions;
    using ObjectDisposedException = System.ObjectDisposedException;

    /// <summary>
    /// Represents a connection to a peripheral device
    /// that exposes a BLE peripheral interface.
    /// </summary>
    public class BleDeviceConnection
        : IExtendedBleDeviceConnection,
          IBleSecurityManagerDeviceConnection,
          IBleConnectionParametersDeviceConnection
    {
        private readonly AsyncLock _communicationLock = new AsyncLock();
        private readonly AsyncLock _singleConnectAttemptLock = new AsyncLock();
        private readonly IExtendedBleDeviceConnection _bleAidConnection;
        private readonly Common.Logging.ICategorizedLogger _logger;
        private readonly IProgrammerUserInterface _userInterface;
        private volatile bool _disposed;
        private readonly object _disposedLock = new object();
        private readonly CancellationTokenSource _connectionEventDispatcherTaskCancellationTokenSource = new CancellationTokenSource();
        private readonly Task _connectionStatusEventDispatcherTask;

        /// <summary>
        /// Allow only one thread to dequeue events at a time to ensure connected
        /// event handlers are invoked in the same order as received.
        /// </summary>
        private readonly AsyncManualResetEvent _connectedEventDispatchedFromConnectionStatusQueue = new AsyncManualResetEvent(true);

        /// <summary>
        /// Queue to receive BLE connection status events
        /// raised by the BLE stack and dispatch the events
        /// on a separate thread.
        /// </summary>
        private readonly AsyncProducerConsumerQueue<(bool isConnected, bool invokeConnectedEvent, BluetoothDeviceDisconnectedEventArgs)>
            _connectionStatusEventQueue = new AsyncProducerConsumerQueue<(bool, bool, BluetoothDeviceDisconnectedEventArgs)>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BleDeviceConnection"/> class.
        /// </summary>
        /// <param name="peripheralConnection">Open connection to a peripheral device.</param>
        /// <param name="logger">Logger used to log comms to and from peripheral device.</param>
        /// <param name="programmerUserInterface">Programmer's UI, to update when the wireless connection is used.</param>
        /// <returns>BLE peripheral connection.</returns>
        /// <exception cref="ArgumentNullException">Thrown if
        /// <paramref name="logger"/> is <c>null</c>.</exception>
        protected BleDeviceConnection(IExtendedBleDeviceConnection peripheralConnection, Common.Logging.ICategorizedLogger logger,
            IProgrammerUserInterface programmerUserInterface = null)
        {
            // Throws on a null logger first, then on a null connection; the null-coalescing check
            // after adds nothing once ThrowIfNull has thrown.
            _ = logger.ThrowIfNull(nameof(logger));
            _ = peripheralConnection.ThrowIfNull(nameof(peripheralConnection));
            _ = peripheralConnection ?? throw new ArgumentNullException(nameof(peripheralConnection));

            _logger = logger;
            _bleAidConnection = peripheralConnection;
            DeviceAddress = peripheralConnection.DeviceAddress;
            // Time this wrapper was built, which can be later than the link actually came up.
            ConnectionStartTime = DateTimeOffset.UtcNow;
            // The dispatcher starts before the inner events are wired, so it is already draining
            // the queue when the first event arrives.
            _connectionStatusEventDispatcherTask = Task.Run(ConnectionEventDispatcherRoutine);

            _bleAidConnection.Disconnected += OnDeviceDisconnected;
            _bleAidConnection.DeviceIdentified += OnDeviceIdentified;
            _bleAidConnection.Connected += OnDeviceConnected;
            // Wiring is done before the user interface is stored, so a handler running in between
            // sees no UI to update and skips it.
            SubscribeToCharacteristicChangedEvent();
            _userInterface = programmerUserInterface;
        }

        /// <summary>
        /// Determines if the connection with the aid is active.
        /// </summary>
        /// <returns>bool indicating if the physical connection is active.</returns>
        public bool IsConnected()
        {
            return IsConnectedAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Determines if the connection with the aid is active.
        /// </summary>
        /// <returns>bool indicating if the physical connection is active.</returns>
        public Task<bool> IsConnectedAsync()
        {
            return Task.FromResult(_bleAidConnection.IsConnected());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleDeviceConnection"/> class
        /// and connects to the specified peripheral device.
        /// </summary>
        /// <param name="peripheralConnection">BLE device to connect to.</param>
        /// <param name="logger">Logger used to log comms to and from peripheral device.</param>
        /// <returns>BLE peripheral connection.</returns>
        /// <exception cref="ArgumentNullException">Thrown if
        /// <paramref name="logger"/> or <paramref name="peripheralConnection"/>
        /// are <c>null</c>.</exception>
        /// <remarks>If the BLE device is unable to connect for any reason, such as
        /// not being advertised or not being within range, this method will not
        /// block indefinitely. Instead, it will cause the spawning process to
        /// terminate with an appropriate exit code.</remarks>
        public static async Task<IExtendedBleDeviceConnection> CreateAsync(IExtendedBleDeviceConnection peripheralConnection, Common.Logging.ICategorizedLogger logger)
        {
            _ = logger.ThrowIfNull(nameof(logger));
            _ = peripheralConnection.ThrowIfNull(nameof(peripheralConnection));

            // Connects only when not already connected; the wrapper is then built around the open
            // link and so sees no connected event from this connect.
            if (!(peripheralConnection ?? throw new ArgumentNullException(nameof(peripheralConnection))).IsConnected())
            {
                await peripheralConnection.ConnectAsync().ConfigureAwait(false);
            }

            return new BleDeviceConnection(peripheralConnection, logger);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleDeviceConnection"/> class
        /// and connects to the specified peripheral device.
        /// </summary>
        /// <param name="peripheralConnection">BLE device to connect to.</param>
        /// <param name="logger">Logger used to log comms to and from peripheral device.</param>
        /// <param name="programmerUserInterface">Programmer's UI, to update when the wireless connection is used.</param>
        /// <returns>BLE peripheral connection.</returns>
        /// <exception cref="ArgumentNullException">Thrown if
        /// <paramref name="logger"/> or <paramref name="peripheralConnection"/>
        /// are <c>null</c>.</exception>
        /// <remarks>If the BLE device is unable to connect for any reason, such as
        /// not being advertised or not being within range, this method will not
        /// block indefinitely. Instead, it will cause the spawning process to
        /// terminate with an appropriate exit code.</remarks>
        public static async Task<IExtendedBleDeviceConnection> CreateAsync(
            IExtendedBleDeviceConnection peripheralConnection, Common.Logging.ICategorizedLogger logger, IProgrammerUserInterface programmerUserInterface = null)
        {
            _ = logger.ThrowIfNull(nameof(logger));
            _ = peripheralConnection.ThrowIfNull(nameof(peripheralConnection));

            if (!(peripheralConnection ?? throw new ArgumentNullException(nameof(peripheralConnection))).IsConnected())
            {
                await peripheralConnection.ConnectAsync().ConfigureAwait(false);
            }

            return new BleDeviceConnection(peripheralConnection, logger, programmerUserInterface);
        }

        /// <summary>
        /// Gets the time the connection was established.
        /// </summary>
        public DateTimeOffset ConnectionStartTime { get; }

        /// <summary>
        /// Gets the side of the programmer that the connection was established on.
        /// </summary>
        public Common.ComponentFramework.Data.Side Side => Common.ComponentFramework.Data.Side.None;

        /// <summary>
        /// Gets a value indicating whether the connection with the aid is wireless.
        /// </summary>
        public bool IsWireless => true;

        /// <summary>
        /// Gets the address of the peripheral device.
        /// </summary>
        public Common.ComponentFramework.Data.DeviceAddress DeviceAddress { get; }

        /// <summary>
        /// Clean up connection resources.
        /// </summary>
        public void Dispose()
        {
            // The flag is only read here and set in finally, so two concurrent Dispose calls can
            // both get past this check and run cleanup twice.
            lock (_disposedLock)
            {
                if (_disposed)
                {
                    return;
                }
            }

            try
            {
                UnsubscribeFromCharacteristicChangedEvent();

                if (_bleAidConnection is not null)
                {
                    try
                    {
                        // Disconnect runs before unsubscribing, so the resulting Disconnected
                        // event can still reach this class and be queued.
                        _bleAidConnection.DisconnectAsync().AwaitSynchronously();
                    }
                    finally
                    {
                        _bleAidConnection.Disconnected -= OnDeviceDisconnected;
                        _bleAidConnection.DeviceIdentified -= OnDeviceIdentified;
                        _bleAidConnection.Connected -= OnDeviceConnected;
                        _bleAidConnection.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.Error(FormattableString.Invariant($"Caught exception {ex.Message} in dispose block of {DeviceAddress} {nameof(BleDeviceConnection)}."), ex);
                // The exception is logged and rethrown; the finally block below still marks this
                // disposed and stops the dispatcher.
                throw;
            }
            finally
            {
                lock (_disposedLock)
                {
                    _disposed = true;
                }

                _logger.Info($"{ProgrammerId}: Connection to {DeviceAddress} disposed.");
                // Cancelling stops the dispatcher loop and any ConnectAsync waiting for a
                // connected event; any events still queued are not dispatched.
                _connectionEventDispatcherTaskCancellationTokenSource.Cancel();
                _connectionEventDispatcherTaskCancellationTokenSource.Dispose();
                // Runs last, after the dispatcher is stopped, so the UI drops its link to this
                // connection even when disconnecting failed.
                _userInterface?.RemoveConnectionAssociationWithAnySide(this);
            }
        }

        /// <summary>
        /// Sends data to and reads data back from the BLE Peripheral device.
        /// </summary>
        /// <param name="buffer">contains data to be sent to the BLE Peripheral Device.</param>
        /// <param name="recvCount">number of bytes to read from the peripheral device.</param>
        /// <returns>Data read back from the BLE Peripheral device.</returns>
        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            return ExchangeDataAsync(buffer, recvCount).AwaitSynchronously();
        }

        /// <summary>
        /// Sends data to and reads data back from the BLE Peripheral device.
        /// </summary>
        /// <param name="buffer">contains data to be sent to the BLE Peripheral Device.</param>
        /// <param name="recvCount">number of bytes to read from the peripheral device.</param>
        /// <returns>Data read back from the BLE Peripheral device.</returns>
        public async Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            // Outgoing data is logged before the call, so it is logged even when the exchange
            // fails.
            LoggingHelpers.DataToAid(_logger, buffer);
            var tmpBuffer = await RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
                await _bleAidConnection.ExchangeDataAsync(buffer, recvCount).ConfigureAwait(false)
            ).ConfigureAwait(false);

            LoggingHelpers.DataFromAid(_logger, tmpBuffer);
            return tmpBuffer;
        }

        /// <summary>
        /// Retrieve string representation of device addresss.
        /// </summary>
        /// <returns>BluetoothAddress string.</returns>
        public string BluetoothAddress => DeviceAddress.ToString(String.Empty);

        /// <summary>
        /// Returns a list of all services offered by the server.
        /// </summary>
        /// <param name="forceRefreshOfDiscoveredServices">If <c>true</c>, discard cached results of
        /// prior service discovery and force re-discovery of services offered by the server.</param>
        /// <returns>Collection of service UUIDs.</returns>
        public async Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            // Every discovery call holds the communication lock so it never overlaps another
            // exchange on the link.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.DiscoverServicesAsync(forceRefreshOfDiscoveredServices).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines if at least one instance of the specified service is available
        /// on the peripheral device.
        /// </summary>
        /// <param name="serviceUuid">UUID of the service to discover.</param>
        /// <returns>bool indicating if the service was discovered.</returns>
        public async Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.DiscoverServiceAsync(serviceUuid).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines if any service on the peripheral device
        /// includes a characteristic with the specified UUID.
        /// </summary>
        /// <param name="characteristicUuid">UUID of the characteristic to discover.</param>
        /// <returns>bool indicating if the characteristic was discovered.</returns>
        public async Task<bool> IsCharacteristicAvailableAsync(Uuid characteristicUuid)
        {
            _ = characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.IsCharacteristicAvailableAsync(characteristicUuid).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Determines if the peripheral device includes a service with the specified UUID,
        /// which in turn includes a characteristic with the specified UUID.
        /// </summary>
        /// <param name="characteristicUuid">UUID of the characteristic to discover.</param>
        /// <param name="serviceUuid">UUID of the service containing the characteristic.</param>
        /// <returns>bool indicating if the characteristic was discovered.</returns>
        public async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            _ = characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            _ = serviceUuid.ThrowIfNull(nameof(serviceUuid));
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fires when an indication or notification from the peripheral device is received.
        /// </summary>
        public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        /// <summary>
        /// Gets a value indicating the most recently read signal strength of
        /// the connection measured in decibels above 1mW (dBm).
        /// </summary>
        public int SignalStrength
        {
            get
            {
                // if we are not connected, then we couldn't have been receiving signal.
                // return the default underflow Nordic returns (0),
                // as we don't want to pollute the log.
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
                    // Read failures are logged and reported as 0 rather than thrown to the caller.
                    _logger?.Warn(FormattableString.Invariant($"Caught {ex.Message} attempting to read signal strength from aid address {DeviceAddress}."), ex);
                }

                return 0;
            }
        }

        /// <summary>
        /// Establish a connection to a peripheral device. This method blocks
        /// until a connection is established or an exception occurs.
        /// </summary>
        public void Connect()
        {
            ConnectAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Establish a connection to a peripheral device.
        /// This method is a coroutine until a connection is established
        /// or an exception is thrown.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public Task ConnectAsync()
        {
            // Reconnects with the parameters the inner connection currently reports, or the
            // default parameters when it reports none.
            var currentConnectionParameters = GetCurrentConnectionParameters() ?? new BleConnectionParameters();
            return ConnectAsync(currentConnectionParameters.ConnectionInterval,
                currentConnectionParameters.SupervisionTimeout, currentConnectionParameters.Latency);
        }

        /// <summary>
        /// Update the connection parameters and initiate a BLE connection, without acquiring the lock to guard access to the BLE device.
        /// </summary>
        /// <param name="connectionParameters">The connection parameters to use during connection. Can be null to use the cached settings on this connection
        /// (for the scenario if the device disconnects unexpectedly and we want to reconnect using whatever connection parameters the device
        /// picks).</param>
        /// <returns>True if the device is connected. False, otherwise.</returns>
        /// <remarks>Not thread safe.</remarks>
        private async Task<bool> SetConnectionParametersAndConnectInternalAsync(IBleConnectionParameters connectionParameters = null)
        {
            IBleConnectionParameters useTheseSettings = connectionParameters;
            // Awaits the communication lock, as the other members do, so the calling thread is
            // not blocked while it waits.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                if (await _bleAidConnection.IsConnectedAsync().ConfigureAwait(false))
                {
                    // Returns false without connecting when already connected; callers use false
                    // to mean no connected event will follow.
                    return false;
                }

                // With no parameters given, reuses whatever parameters the inner connection
                // currently reports, such as after an unexpected disconnect.
                if (connectionParameters is null)
                {
                    useTheseSettings = _bleAidConnection.GetCurrentConnectionParameters();
                }

                await _bleAidConnection.ConnectAsync(useTheseSettings.ConnectionInterval, useTheseSettings.SupervisionTimeout, useTheseSettings.Latency).ConfigureAwait(false);
                return true;
            }
        }

        /// <summary>
        /// Disconnect from peripheral device. This method blocks
        /// until the device is disconnected or an exception occurs.
        /// </summary>
        public void Disconnect()
        {
            DisconnectAsync().AwaitSynchronously();
        }

        /// <summary>
        /// Disconnect from peripheral device. This method is a coroutine,
        /// returning when the device is disconnected or an exception is thrown.
        /// </summary>
        /// <returns>Awaitable task.</returns>
        public async Task DisconnectAsync()
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                // Waits for any running operation to finish before disconnecting.
                await _bleAidConnection.DisconnectAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns supported properties of a GATT characteristic.
        /// The device supports a valid service if and only if this method returns non-null.
        /// </summary>
        /// <param name="characteristicUuid">UUID of GATT characteristic.</param>
        /// <param name="serviceUuid">UUID of GATT service that contains the characteristic.</param>
        /// <returns>Properties of GATT characteristic if characteristic exists
        /// on the specified service, otherwise <c>null</c>.</returns>
        public async Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            _ = characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            _ = serviceUuid.ThrowIfNull(nameof(serviceUuid));
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                return await _bleAidConnection.GetCharacteristicPropertiesAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asynchronously updates the value of a GATT characteristic from a local GATT client.
        /// Server acknowledgment of the write is optional.
        /// </summary>
        /// <param name="characteristicUuid">UUID of the characteristic to update.</param>
        /// <param name="data">Value to write to the characteristic.</param>
        /// <param name="writeWithResponse">If <c>true</c>, the server MUST acknowledge that the write was
        /// successful. To ensure reliability of the write, some peripherals require this parameter to
        /// be set <c>true</c> and return a value that indicates success. However, this parameter must
        /// NOT be set <c>true</c> if the characteristic does not support write with response, otherwise
        /// this method will block indefinitely waiting for the server to acknowledge the write.</param>
        /// <returns>Awaitable task.</returns>
        public Task WriteToCharacteristicAsync(Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
        {
            _logger.Debug(() => FormattableString.Invariant($"{DeviceAddress}: Writing {data.Length} bytes to GATT characteristic {characteristicUuid}:{Environment.NewLine}>> {data.ToHexString(" ")}"));
            return RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
                await _bleAidConnection.WriteToCharacteristicAsync(characteristicUuid, data, writeWithResponse).ConfigureAwait(false)
            );
        }

        /// <summary>
        /// Asynchronously reads the value of a GATT characteristic from a local GATT client.
        /// </summary>
        /// <param name="characteristicUuid">UUID of the characteristic to update.</param>
        /// <returns>Value of characteristic.</returns>
        public async Task<byte[]> ReadFromCharacteristicAsync(Uuid characteristicUuid)
        {
            var data = await RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
                 await _bleAidConnection.ReadFromCharacteristicAsync(characteristicUuid).ConfigureAwait(false)
            ).ConfigureAwait(false);

            _logger.Debug(() => FormattableString.Invariant($"{DeviceAddress}: Read {data.Length} bytes from GATT characteristic {characteristicUuid}:{Environment.NewLine}<< {data.ToHexString(" ")}"));
            return data;
        }

        /// <summary>
        /// Asynchronously enables indications of the value of a GATT characteristic from a local GATT client.
        /// Unlike notifications, indications are acknowledged at the ATT (not peer-to-peer) layer, providing
        /// increased reliability.
        /// </summary>
        /// <param name="characteristicUuid">UUID of the characteristic to subscribe to.</param>
        /// <returns>Awaitable task.</returns>
        public Task SubscribeToCharacteristicIndicationsAsync(Uuid characteristicUuid)
        {
            _logger.Debug(() => string.Format(CultureInfo.InvariantCulture, "{0}: Subscribing to indications on GATT characteristic {1}", DeviceAddress, characteristicUuid));
            return RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
                await _bleAidConnection.SubscribeToCharacteristicIndicationsAsync(characteristicUuid).ConfigureAwait(false)
            );
        }

        /// <summary>
        /// Asynchronously enables notifications of the value of a GATT characteristic from a local GATT client.
        /// </summary>
        /// <param name="characteristicUuid">UUID of the characteristic to subscribe to.</param>
        /// <returns>Awaitable task.</returns>
        public Task SubscribeToCharacteristicNotificationsAsync(Uuid characteristicUuid)
        {
            _logger.Debug(() => string.Format(CultureInfo.InvariantCulture, "{0}: Subscribing to notifications on GATT characteristic {1}", DeviceAddress, characteristicUuid));
            return RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
                await _bleAidConnection.SubscribeToCharacteristicNotificationsAsync(characteristicUuid).ConfigureAwait(false)
            );
        }

        /// <summary>
        /// Captures the operation's result through a closure so the one security retry path also
        /// serves operations that return a value; result stays default only if the operation itself
        /// returns default.
        /// </summary>
        private async Task<T> RetryBleAttributeAccessAfterSecuringIfNeededAsync<T>(Func<Task<T>> bleOperation)
        {
            T result = default;
            await RetryBleAttributeAccessAfterSecuringIfNeededAsync(async () =>
            {
                result = await bleOperation.Invoke().ConfigureAwait(false);
            }).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Invoke <paramref name="bleOperation"/>. If it throws a BleAttributeSecurityException,
        /// encrypt the connection, then repeat the invocation of <paramref name="bleOperation"/>.
        /// </summary>
        /// <param name="bleOperation">Operation to perform on the BLE device.</param>
        private async Task RetryBleAttributeAccessAfterSecuringIfNeededAsync(Func<Task> bleOperation)
        {
            if (_userInterface is not null)
            {
                await _userInterface.TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(this, ProgrammerUiState.Communicating).ConfigureAwait(false);
            }

            // All attribute access, encryption and retry run under one lock, so no other operation
            // can slip between the failed attempt, encrypting and the second attempt.
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                try
                {
                    // Try whatever the operation is.
                    await bleOperation.Invoke().ConfigureAwait(false);
                }
                catch (BleAttributeSecurityException ex)
                {
                    // handle security exception by securing the link and resending the message.
                    var error = Enum.GetName(typeof(BluetoothAttributeProtocolErrorCode), ex.AttributeProtocolErrorCode);
                    _logger.Info(FormattableString.Invariant($"{error} returned by peripheral device connection {DeviceAddress} when accessing attribute {ex?.SecureAttributeUuid?.ToString() ?? "Unknown"}. Will retry after securing if not secured."));

                    // Keep in mind that the peripheral device can be secured (encrypted), but
                    // it couldn't actually retrieve bonded key to decrypt the link.
                    if (_bleAidConnection.IsEncrypted)
                    {
                        _logger.Error(FormattableString.Invariant($"Peripheral device connection to {DeviceAddress} is secured, however attempting to access attribute {ex?.SecureAttributeUuid?.ToString() ?? "Unknown"} returned error {error}."));
                        throw new BLEDeviceCommunicationException(FormattableString.Invariant($"Peripheral device connection to {DeviceAddress} is secured, however attempting to access attribute {ex?.SecureAttributeUuid?.ToString() ?? "Unknown"} returned {error}."), ex);
                    }

                    // Only one retry is made; a second security failure, or any other failure,
                    // propagates to the caller.
                    await _bleAidConnection.EncryptAsync().ConfigureAwait(false);
                    await bleOperation.Invoke().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Gets the maximum number of bytes to be attached to an operation that transfers data to/from a peripheral device's
        /// characteristic.
        /// </summary>
        public int MaximumTransmissionUnit => _bleAidConnection.MaximumTransmissionUnit;

        /// <summary>
        /// Fired when the device has disconnected.
        /// </summary>
        /// <remarks>The event may occur on any thread, so the event handlers must not call into any APIs that require
        /// a particular apartment to be installed on the calling thread.</remarks>
        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Fired when the device has connected.
        /// </summary>
        /// <remarks>The event may occur on any thread, so the event handlers must not call into any APIs that require
        /// a particular apartment to be installed on the calling thread.</remarks>
        public event EventHandler Connected;

        /// <summary>
        /// Occurs when the device has been identified.
        /// </summary>
        public event EventHandler<DeviceIdentifiedEventArgs> DeviceIdentified;

        /// <summary>
        /// Wires up event handlers for events raised by the 3rd party BLE stack.
        /// </summary>
        private void SubscribeToCharacteristicChangedEvent()
        {
            if (_bleAidConnection is null) return;

            _bleAidConnection.CharacteristicChanged += OnCharacteristicChanged;
        }

        /// <summary>
        /// Unwires the event handlers for events raised by the 3rd party BLE stack.
        /// </summary>
        private void UnsubscribeFromCharacteristicChangedEvent()
        {
            if (_bleAidConnection is null) return;

            _bleAidConnection.CharacteristicChanged -= OnCharacteristicChanged;
        }

        /// <summary>
        /// Called by the 3rd party BLE API when the connection with an aid is disconnected.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="disconnectedEventArgs">The <see cref="BluetoothDeviceDisconnectedEventArgs"/> instance containing the event data.</param>
        private void OnDeviceDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs disconnectedEventArgs)
        {
            _logger.Info($"BLE disconnected event received by {DeviceAddress}, reason: {disconnectedEventArgs.DisconnectReason}, requested by local host: {disconnectedEventArgs.DisconnectRequestedByLocalHost}");
            // A disconnect the host asked for shows as disconnected; any other shows as connection
            // lost.
            UpdateUiState(disconnectedEventArgs.DisconnectRequestedByLocalHost ? ProgrammerUiState.Disconnected : ProgrammerUiState.ConnectionLost);
            DispatchConnectionStatusEventToHandlers(disconnectedEventArgs);
        }

        /// <summary>
        /// Called by the 3rd party BLE API when the connection with an aid is established.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Ignored. Provided to preserve liskov substition principle.</param>
        private void OnDeviceConnected(object sender, EventArgs e)
        {
            _logger.Info($"BLE connected event received by {DeviceAddress}");
            UpdateUiState(ProgrammerUiState.Connected);
            DispatchConnectedStatusEvent();
        }

        private void UpdateUiState(ProgrammerUiState programmerUiState)
            => _userInterface?.TryUpdateProgrammerUiStateForAssociatedConnectionIfAutomaticUpdatesEnabledAsync(this, programmerUiState).AwaitSynchronously();

        /// <summary>
        /// Called by the 3rd party BLE API to dispatch disconnected events to the event
        /// handlers subscribed to this class's events in order to satisfy
        /// our interface requirements.
        /// </summary>
        /// <param name="disconnectedEventArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void DispatchConnectionStatusEventToHandlers(BluetoothDeviceDisconnectedEventArgs disconnectedEventArgs)
        {
            // In order to run connection event handlers off the UI thread, we need another thread to dispatch these events and get off the BLE stack thread.
            DispatchConnectionStatusEventToDispatcherTask(false, false, disconnectedEventArgs);
        }

        /// <summary>
        /// Called by the 3rd party BLE API to dispatch connected events to the event
        /// handlers subscribed to this class's events in order to satisfy
        /// our interface requirements.
        /// </summary>
        protected void DispatchConnectedStatusEvent()
        {
            // In order to run connection event handlers off the UI thread, we need another thread to dispatch these events and get off the BLE stack thread.
            DispatchConnectionStatusEventToDispatcherTask(true, !_connectedEventDispatchedFromConnectionStatusQueue.IsSet, null);
        }

        private void DispatchConnectionStatusEventToDispatcherTask(bool isConnected, bool invokeConnectedEvent, BluetoothDeviceDisconnectedEventArgs eventArgs = null)
        {
            // A disconnected entry must carry its event arguments, since the dispatcher passes
            // them straight to Disconnected handlers.
            if (!isConnected && eventArgs is null)
            {
                throw new ArgumentNullException(nameof(eventArgs));
            }

            // Enqueue only hands the event over; handlers run later on the dispatcher task.
            _connectionStatusEventQueue.Enqueue((isConnected, invokeConnectedEvent, eventArgs));
        }

        /// <summary>
        /// Single consumer loop, so Connected and Disconnected handlers run one at a time, in the
        /// order the radio stack raised them, and never on the stack's own thread.
        /// </summary>
        private async Task ConnectionEventDispatcherRoutine()
        {
            while (true)
            {
                // Checked each pass so the loop ends after Dispose; a dequeue blocked at that
                // moment ends instead through the cancelled token.
                lock (_disposedLock)
                {
                    if (_disposed)
                    {
                        break;
                    }
                }

                try
                {
                    (bool isConnected, bool invokeConnectedEvent, BluetoothDeviceDisconnectedEventArgs eventArgs) = await _connectionStatusEventQueue.DequeueAsync(_connectionEventDispatcherTaskCancellationTokenSource.Token).ConfigureAwait(false);

                    if (!isConnected)
                    {
                        Disconnected?.Invoke(this, eventArgs);
                        continue;
                    }

                    try
                    {
                        // Set runs in finally so a throwing Connected handler still releases the
                        // ConnectAsync call waiting on this event.
                        Connected?.Invoke(this, default);
                    }
                    finally
                    {
                        if (invokeConnectedEvent)
                        {
                            _connectedEventDispatchedFromConnectionStatusQueue.Set();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (ObjectDisposedException ex)
                {
                    lock (_disposedLock)
                    {
                        if (_disposed)
                        {
                            break;
                        }
                    }

                    _logger.Warn("Caught an unhandled exception invoking connection status event handler.", ex);
                }
                catch (Exception ex)
                {
                    _logger.Warn("Caught an unhandled exception invoking connection status event handler.", ex);
                }
            }
        }

        /// <summary>
        /// Occurs when the device has been identified.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="deviceIdentity">The <see cref="DeviceIdentifiedEventArgs"/> instance containing the event data.</param>
        /// <remarks>Keep in mind that this event might not be invoked on the main GUI thread.</remarks>
        private void OnDeviceIdentified(object sender, DeviceIdentifiedEventArgs deviceIdentity)
        {
            _logger.Info(FormattableString.Invariant($"{DeviceAddress} identified: \r\n\t{deviceIdentity?.DeviceIdentity}"));

            // pass this event on.
            DeviceIdentified?.Invoke(this, deviceIdentity);
        }

        /// <summary>
        /// Called by the 3rd party BLE API when we receive an indication or notification via an assigned handle.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">current state of the 3rd party API.</param>
        private void OnCharacteristicChanged(object sender, CharacteristicChangedEventArgs e)
        {
            // The UI update runs outside the try, so a failure there is not caught here and
            // reaches the radio stack.
            UpdateUiState(ProgrammerUiState.Communicating);
            try
            {
                // Handlers get the inner connection as sender, not this wrapper.
                CharacteristicChanged?.Invoke(sender, e);
                // Logged after handlers run, so a handler that throws stops this packet from being
                // logged.
                _logger.Debug(() => FormattableString.Invariant($"{DeviceAddress}: Received {e.Data.Count} bytes from {(e.IsNotification ? "notification" : "indication")} on GATT characteristic {e.CharacteristicUuid}:{Environment.NewLine}<< {e.Data.ToHexString(" ")}"));
            }
            catch (Exception ex)
            {
                // we wired up this event directly to send to us.
                // we can't really let the exception thrown out from the BLE stack,
                // so log any exception and eat it.
                _logger.Error(FormattableString.Invariant($"An error occurred while handling a notification on GATT characteristic {e.CharacteristicUuid}."), ex);
            }
        }

        /// <summary>
        /// Returns true if the connected device exposes the manufacturer's hearing device discovery service.
        /// </summary>
        /// <returns>bool indicating if the service was discovered.</returns>
        public Task<bool> IsZenrovioAidAsync()
        {
            // True only if the discovery service is found, with discovery done under the
            // communication lock.
            return DiscoverServiceAsync(ZenrovioBleUuids.HearingDeviceDiscoveryService);
        }

        /// <summary>
        /// Encrypt communications with the BLE device. If the BLE device is already
        /// encrypted, then do nothing.
        /// </summary>
        /// <exception cref="BondingFailureException">Thrown if the encryption performed and the operation did not succeed.</exception>
        public async Task EncryptAsync()
        {
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                // Serialized with other traffic so encryption never overlaps an attribute access.
                await _bleAidConnection.EncryptAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the connection with the BLE device is encrypted.
        /// </summary>
        public bool IsEncrypted => _bleAidConnection.IsEncrypted;

        /// <summary>
        /// <para>
        /// Gets <see cref="IBleDeviceIdentity"/> instance containing the device's Resolvable Private Addresses (RPA) and Identity Resolving Key (IRK).
        /// May be null if the device was not identified (<see cref="BondExists"/> is false) or the connected device is a hearing aid, which doesn't
        /// distribute its IRK. Only peripheral devices (non-hearing-aid devices) distribute IRK.
        /// </para>
        /// <para>Note: Not all aids are running firmware that can be identified through SMP. Those aids will not send the 'Device Identified' event to the host.
        /// In this case <see cref="IsIdentified" /> returns false and DeviceIdentity is null regardless if the device is bonded.
        /// </para>
        /// </summary>
        /// <value>
        /// The device identity.
        /// </value>
        /// <seealso cref="IBleDeviceIdentity" />
        public IBleDeviceIdentity DeviceIdentity => _bleAidConnection.DeviceIdentity;

        /// <summary>
        /// Gets a value indicating whether the BLE device has been bonded with the client.
        /// This refers to the current OS bond. If the BLE device is bonded, then the BLE
        /// device has been bonded simulataneously with the client as well. Note that this
        /// property will return `true` if the device has been bonded with any number of client
        /// devices at once, BUT, the host operating system allows only one bond per device.
        /// Additionally, note that hearing aids do not bond, but devices like accessories and
        /// peripherals will bond.
        /// </summary>
        /// <value>
        ///   <c>true</c> if bond exists; otherwise, <c>false</c>.
        /// </value>
        public bool BondExists => _bleAidConnection.BondExists;

        /// <summary>
        /// Gets a value indicating whether the BLE device has been identified through SMP. To gain this information,
        /// the client must connect to the BLE device, create a bond with it, and create a GATT session.
        /// The presence of identification material (identity addresses or IRK) proves this is the case.
        /// If the device is identified, then the device is also bonded.
        /// <para>Note: Not all aids are running firmware that can be identified through SMP. Those aids will not send the 'Device Identified' event to the host.
        /// In this case <see cref="IsIdentified" /> returns false and DeviceIdentity is null regardless if the device is bonded.
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if device identified; otherwise, <c>false</c>.
        /// </value>
        public bool IsIdentified => _bleAidConnection.IsIdentified;

        /// <summary>
        /// Opaque handle to the aid's physical device connection.
        /// This method is broken into a full-fledged property to force the consumer
        /// to consider what type they should cast the handle to.
        /// </summary>
        /// <returns>Opaque handle to the aid's physical device connection.</returns>
        public IHasSerialNumber ProgrammerId => _bleAidConnection.ProgrammerId;

        /// <summary>
        /// Establish a connection to a BLE peripheral device, specifying initial connection settings.
        /// This method returns immediately if a connection is already established or pending.
        /// </summary>
        /// <param name="connectionInterval">Drives the transfer speed between aid and programmer. Bigger number-lower throughput-better battery life. 4 for samson aid. Specified in ms.</param>
        /// <param name="supervisionTimeout">maximum time between two successive connection events from the remote aid default 1000-6000 msec. Specified in ms.</param>
        /// <param name="latency">The number of connection events the aid can skip at a time. 0-30 connection events for samson aid.</param>
        /// <returns>Awaitable task.</returns>
        public async Task ConnectAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            var connectionParameters = new BleConnectionParameters(connectionInterval, supervisionTimeout, latency);
            _logger.Info($"{ProgrammerId}: {nameof(ConnectAsync)} called for {DeviceAddress}");
            // Only one connect attempt runs at a time, because they share the single reset event
            // that signals the connected event was dispatched.
            using (await _singleConnectAttemptLock.LockAsync().ConfigureAwait(false))
            {
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_connectionEventDispatcherTaskCancellationTokenSource.Token))
                {
                    // Reset before the connect attempt so the connected event raised by this
                    // attempt is the one awaited; the wait is created before connecting so a fast
                    // connected event cannot be missed.
                    _connectedEventDispatchedFromConnectionStatusQueue.Reset();
                    try
                    {
                        // The wait is tied to the dispose token, so disposing while a connect is
                        // in flight cancels it and surfaces as ObjectDisposedException instead of
                        // hanging.
                        var connectedEventInvoked = _connectedEventDispatchedFromConnectionStatusQueue.WaitAsync(linkedCts.Token);
                        // False means the inner connection reported itself already connected, so
                        // no connected event will come from this attempt and waiting would never
                        // finish.
                        if (!await SetConnectionParametersAndConnectInternalAsync(connectionParameters).ConfigureAwait(false))
                        {
                            // we're already connected. no need to wait for the connected event.
                            return;
                        }

                        // device may be connected, but ensure connected event fires.
                        await connectedEventInvoked.ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        // hackish way to indicate that the device is disposed.
                        // cancellation token registered in the device to dispose
                        // fires if this function is in flight when a dispose occurs.
                        throw new ObjectDisposedException(nameof(BleDeviceConnection));
                    }
                    finally
                    {
                        // Always set again on exit, even on failure or early return, so later
                        // connected events are not marked to set the gate and callers never see it
                        // left reset.
                        _connectedEventDispatchedFromConnectionStatusQueue.Set();
                        // Cancels the linked token so the pending wait, if still outstanding after
                        // an early return or failure, completes as cancelled and releases its
                        // registration.
                        linkedCts.Cancel();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current connection parameters.
        /// </summary>
        /// <returns>Returns a structure containing the connection interval, supervision timeout, and latency if the information is available; otherwise returns <c>null</c>.</returns>
        /// <remarks>Note: If a device was previously connected to with different connection parameters and this is the first connection of this application instance, then it is possible
        /// that the returned connection parameters will be the previous ones and not the default.</remarks>
        public IBleConnectionParameters GetCurrentConnectionParameters()
        {
            return _bleAidConnection.GetCurrentConnectionParameters();
        }

        /// <summary>
        /// Requests the updating the connection parameters of the peripheral the connection connects to. This method sends a request to the peripheral, the response status is return immediately with no
        /// guarantee of the actual acceptance of the proposed connection parameter by the peripheral.
        /// </summary>
        /// <param name="connectionInterval">Drives the transfer speed between aid and programmer. Bigger number-lower throughput-better battery life. 4 for samson aid. Specified in ms.</param>
        /// <param name="supervisionTimeout">maximum time between two successive connection events from the remote aid default 1000-6000 msec. Specified in ms.</param>
        /// <param name="latency">The number of connection events the aid can skip at a time. 0-30 connection events for samson aid.</param>
        /// <returns>Awaitable task.</returns>
        /// <exception cref="InvalidOperationException">Thrown if the specified connection paramaters are invalid.</exception>
        /// <exception cref="BleConnectionParameterRequestException">Thrown if the connection parameters request is rejected by the peripheral.</exception>
        /// <exception cref="ObjectDisposedException">Thrown if the connection has been disposed.</exception>
        public async Task UpdateConnectionParametersAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
        {
            // Validation runs on the value as passed, before rounding.
            BleConnectionParameters.Validate(connectionInterval, supervisionTimeout, latency);

            // rounding the connection interval to multiples of 1.25
            connectionInterval = Math.Round(connectionInterval / 1.25) * 1.25;
            using (await _communicationLock.LockAsync().ConfigureAwait(false))
            {
                await _bleAidConnection.UpdateConnectionParametersAsync(connectionInterval, supervisionTimeout, latency).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes the bond to this BLE device when the connection is terminated.
        /// </summary>
        /// <returns>A task that represents the asynchronous delete bond operation.</returns>
        public Task DeleteBondOnDisconnectAsync()
        {
            // Not under the communication lock, so it can run alongside other operations.
            return _bleAidConnection.DeleteBondOnDisconnectAsync();
        }
    }
}
