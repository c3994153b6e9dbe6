namespace PRINOZO.FCP.Programmers.BLE.Remote.Device
{
    #region Using Statements

    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.FCP.Programmers.BLE.Remote.Programmer.Commands;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Programmers.Connection.Gatt;
    using PRINOZO.FCP.Programmers.RemoteProgramming;
    using Nito.AsyncEx;

    #endregion

    /// <summary>Represents a remote device connection over the BLE protocol as a subordinate programmer device.</summary>
    public class RemoteDeviceConnection : IRemoteDeviceConnection
    {
        private AsyncAutoResetEvent _responseAutoResetEvent = new AsyncAutoResetEvent();

        private ICategorizedLogger _logger;

        private bool disposedValue;

        private bool _isConnected;

        private IDictionary<Uuid, IEnumerable<Uuid>> _serviceAndCharacteristicCache;

        private IRemoteProgrammerMessageHandler _messageHandler;

        private MessageSide _messageSide;

        #region Properties

        /// <summary>Gets the largest write that can be performed.</summary>
        /// <value>MTU size (bytes).</value>
        public int MaximumTransmissionUnit { get; }

        /// <summary>Gets the time at which the connection became established.</summary>
        /// <value>The connection start time.</value>
        public DateTimeOffset ConnectionStartTime { get; private set; }

        public Side Side { get; private set; }

        public MessageSide MessageSide
        {
            get
            {
                // The side is resolved lazily and then cached; it stays None only when Side is
                // neither Left nor Right, which the constructor rules out.
                if (this._messageSide == MessageSide.None)
                {
                    switch (Side)
                    {
                        case Side.Left:
                            this._messageSide = MessageSide.Left;
                            break;
                        case Side.Right:
                            this._messageSide = MessageSide.Right;
                            break;
                    }
                }

                return _messageSide;
            }
        }

        #endregion

        #region Implementation of IPhysicalDeviceConnection

        public bool IsWireless => true;


        /// <summary>
        /// Maps the side onto the wired channel addresses, so a wireless connection reports the
        /// same address as the matching wired channel.
        /// </summary>
        public DeviceAddress DeviceAddress
        {
            get
            {
                switch (Side)
                {
                    case Side.Left:
                        return WiredAddresses.LeftChannel;
                    case Side.Right:
                        return WiredAddresses.RightChannel;
                    default:
                        return default;
                }
            }
        }

        #endregion

        #region Implementation of IHasSignalStrength

        /// <summary>
        /// No signal strength is measured here; the value is always zero.
        /// </summary>
        public int SignalStrength => 0;
        /// <summary>
        /// Every instance reports the same fixed programmer identifier, whatever its side.
        /// </summary>
        public IHasSerialNumber ProgrammerId => new ProgrammerSerialNumber("RemoteProgrammerConnection");

        #endregion

        #region Implementation of IBleDeviceConnection

        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

        public event EventHandler Connected;

        public event EventHandler ConnectionEstablished;

        #endregion

        #region Implementation of IGattCharacteristicChangedNotifier

        public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new remote device connection, which must be created through
        /// the <see cref="RemoteProgrammableDevice"/> class.
        /// </summary>
        public RemoteDeviceConnection(Side side, int mtu,
            IDictionary<Uuid, IEnumerable<Uuid>> servicesAndCharacteristics,
            IRemoteProgrammerMessageHandler messageHandler,
            ICategorizedLogger categorizedLogger)
        {
            if (side == Side.None)
                throw new ArgumentOutOfRangeException(nameof(side),
                    FormattableString.Invariant($"Side must be either {Side.Left} or {Side.Right}"));

            Side = side;
            // Writes smaller than 20 bytes are rejected at construction; there is no upper limit
            // short of int.MaxValue.
            MaximumTransmissionUnit = mtu.ThrowIfOutOfBounds(nameof(mtu), 20, int.MaxValue);
            // An empty map is rejected as well as null, so the cache always holds at least one
            // service once built.
            servicesAndCharacteristics.ThrowIfNullOrEmpty(nameof(servicesAndCharacteristics));
            _messageHandler = messageHandler.ThrowIfNull(nameof(messageHandler));
            _serviceAndCharacteristicCache = servicesAndCharacteristics;
            _logger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));
        }
        #endregion

        #region Implementation of IBleDeviceConnection

        /// <summary>Initializes the connection to the remote programmer and subscribes to its notifications.</summary>
        public void Connect() => Task.Run(ConnectAsync).AwaitSynchronously();

        /// <summary>Asynchronously Initializes the connection to the remote programmer and subscribes to its notifications.</summary>
        public Task ConnectAsync()
        {
            _logger.Debug(FormattableString.Invariant($"{nameof(ConnectAsync)} called for {Side} on {nameof(RemoteDeviceConnection)}"));
            // The start time is reset on every call, including a repeat connect that never went
            // through a disconnect.
            ConnectionStartTime = DateTime.UtcNow;
            // Calling this twice without a disconnect in between subscribes the handlers twice,
            // and each event is then raised twice.
            SubscribeToEvents();
            _isConnected = true;
            return Task.CompletedTask;
        }

        /// <summary>Disconnects from the remote programmer
        /// by unsubscribing from its notifications.</summary>
        public void Disconnect() => DisconnectAsync().AwaitSynchronously();

        /// <summary>Disconnects from the remote programmer
        /// by unsubscribing from its notifications.</summary>
        public Task DisconnectAsync()
        {
            _logger.Debug(FormattableString.Invariant($"{nameof(DisconnectAsync)} called for {Side} on {nameof(RemoteDeviceConnection)}"));

            // The guard makes repeated disconnects, including the one from Dispose, raise
            // Disconnected only once.
            if (_isConnected)
            {
                // Listeners hear of the disconnect before the handlers are detached, so they may
                // still read state that is valid while connected.
                Disconnected?.Invoke(this, new BluetoothDeviceDisconnectedEventArgs(BluetoothErrorCode.RemoteUserTerminatedConnection));
                UnsubscribeFromEvents();
                _isConnected = false;
            }

            return Task.CompletedTask;
        }

        /// <summary>Asynchronously discovers the availability of a service.</summary>
        /// <param name="serviceUuid">The service UUID to detect.</param>
        /// <returns>
        /// True if the service is available, false otherwise.
        /// </returns>
        public async Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
        {
            var discoveredServices = (await DiscoverServicesAsync().ConfigureAwait(false)).ToList();
            return discoveredServices.Contains(serviceUuid);

        }


        /// <summary>Asynchronously discovers the list of available services.</summary>
        /// <param name="forceRefreshOfDiscoveredServices">True to do a remote service discovery,
        /// rather than use the one cached during creation.</param>
        /// <returns>
        /// A collection of discovered services.
        /// </returns>
        public Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            _logger.Debug(FormattableString.Invariant($"{nameof(DiscoverServicesAsync)} called for {Side} on {nameof(RemoteDeviceConnection)} with refresh={forceRefreshOfDiscoveredServices}"));

            // The refresh flag is only logged; the result always comes from the map given at
            // construction, never from the remote side.
            return Task.FromResult(_serviceAndCharacteristicCache.Keys.AsReadOnlyCollection());
        }

        public Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            throw new NotImplementedException(FormattableString.Invariant($"{nameof(GetCharacteristicPropertiesAsync)} is currently unsupported."));
        }

        /// <summary>Gets whether or not a characteristic is available within the accessible services of the connection.</summary>
        /// <param name="characteristicUuid">The characteristic UUID to look for.</param>
        /// <returns>
        /// True if the UUID is available somewhere in the accessible services, false otherwise.
        /// </returns>
        public async Task<bool> IsCharacteristicAvailableAsync(Uuid characteristicUuid)
        {
            await RefreshServicesIfNecessaryAsync().ConfigureAwait(false);

            // Linear scan over every service; the first service holding the characteristic wins.
            foreach (Uuid serviceUuid in _serviceAndCharacteristicCache.Keys)
            {
                if (_serviceAndCharacteristicCache[serviceUuid].Contains(characteristicUuid))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Gets whether or not a characteristic is available within a given service.</summary>
        /// <param name="characteristicUuid">The characteristic UUID to look for.</param>
        /// <param name="serviceUuid">The service UUID to look for.</param>
        /// <returns>
        /// True if the characteristic is available in the service, false otherwise.
        /// </returns>
        public async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            await RefreshServicesIfNecessaryAsync().ConfigureAwait(false);
            return _serviceAndCharacteristicCache.TryGetValue(serviceUuid, out IEnumerable<Uuid> characteristics) &&
                   characteristics.Contains(characteristicUuid);
        }

        private async Task RefreshServicesIfNecessaryAsync()
        {
            // The constructor rejects an empty map, so this branch runs only after Dispose has
            // cleared the cache. DiscoverServicesAsync does not refill it.
            if (_serviceAndCharacteristicCache == null || _serviceAndCharacteristicCache.Count < 1)
            {
                _logger.Debug("Refreshing service list from remote.");
                await DiscoverServicesAsync().ConfigureAwait(false);
            }
        }

        public bool IsConnected() => _isConnected;

        public Task<bool> IsConnectedAsync() => Task.FromResult(_isConnected);

        /// <summary>Returns whether or not this is a Zenrovio Aid</summary>
        /// <returns>True if this is a Zenrovio Aid, false otherwise.</returns>
        public Task<bool> IsZenrovioAidAsync() => Task.FromResult(true);

        /// <summary>Reads the corresponding characteristic data asynchronously from the device.</summary>
        /// <param name="serviceUuid">The service to read from.</param>
        /// <param name="characteristicUuid">The characteristic to read from.</param>
        /// <returns>The read byte array from the device.</returns>
        public async Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
            _logger.Debug(FormattableString.Invariant($"{nameof(ReadFromCharacteristicAsync)} called for {characteristicUuid}."));
            byte[] data = await _messageHandler
                .GetComponent<IReadFromCharacteristicCommand>()
                .ReadFromCharacteristicAsync(MessageSide, characteristicUuid).ConfigureAwait(false);
            // Logs the entire payload, so large reads produce long log lines.
            _logger.Debug(FormattableString.Invariant($"Characteristic {characteristicUuid} data response was {data.ToHexString(" ")}."));
            return data;
        }

        /// <summary>Writes the specified data to the remote device.</summary>
        /// <param name="serviceUuid">The service to write to.</param>
        /// <param name="characteristicUuid">The characteristic to write to.</param>
        /// <param name="data">The data to write.</param>
        /// <param name="writeWithResponse">True to write with a response, false otherwise.</param>
        public async Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
        {
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            string withResponse = writeWithResponse ? "with response" : string.Empty;
            string payload = data.ToHexString(" ");
            _logger.Debug(FormattableString.Invariant($"{nameof(WriteToCharacteristicAsync)} {withResponse} called for {characteristicUuid} with payload: {payload}."));

            // Both branches pass only the side and the characteristic. The service UUID never
            // reaches the message handler.
            if (writeWithResponse)
            {
                await _messageHandler.GetComponent<IWriteToCharacteristicWithResponseCommand>()
                    .WriteToCharacteristicWithResponseAsync(MessageSide, characteristicUuid, data).ConfigureAwait(false);
            }
            else
            {
                await _messageHandler.GetComponent<IWriteToCharacteristicCommand>()
                    .WriteToCharacteristicAsync(MessageSide, characteristicUuid, data).ConfigureAwait(false);
            }
        }

        /// <summary>Subscribes to the indications of a characteristic.</summary>
        /// <param name="serviceUuid">The UUID of the service that the characteristic is a member of.</param>
        /// <param name="characteristicUuid">The characteristic to subscribe to.</param>
        public Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            throw new NotImplementedException(FormattableString.Invariant($"Characteristic Indications are not currently supported in {nameof(RemoteDeviceConnection)}"));
        }

        /// <summary>Subscribes to the notification of a characteristic.</summary>
        /// <param name="serviceUuid">The UUID of the service that the characteristic is a member of.</param>
        /// <param name="characteristicUuid">The characteristic to subscribe to.</param>
        public async Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

            _logger.Debug(FormattableString.Invariant($"{nameof(SubscribeToCharacteristicNotificationsAsync)} requested for {characteristicUuid}."));
            await _messageHandler
                .GetComponent<ISubscribeToCharacteristicCommand>()
                .SubscribeToCharacteristicNotificationsAsync(MessageSide, characteristicUuid).ConfigureAwait(false);
        }

        #endregion

        #region Event Subscription/Unsubscription

        private void SubscribeToEvents()
        {
            _messageHandler.ProgrammerDisconnecting += MessageHandler_ProgrammerDisconnecting;
            _messageHandler.DeviceConnected += MessageHandler_DeviceConnected;
            _messageHandler.DeviceDisconnected += MessageHandler_DeviceDisconnected;
            _messageHandler.CharacteristicChanged += MessageHandler_CharacteristicChanged;
        }

        private void UnsubscribeFromEvents()
        {
            _messageHandler.ProgrammerDisconnecting -= MessageHandler_ProgrammerDisconnecting;
            _messageHandler.DeviceConnected -= MessageHandler_DeviceConnected;
            _messageHandler.DeviceDisconnected -= MessageHandler_DeviceDisconnected;
            _messageHandler.CharacteristicChanged -= MessageHandler_CharacteristicChanged;
        }

        private void MessageHandler_ProgrammerDisconnecting(object sender, EventArgs e)
        {
            // Blocks this event thread until the disconnect completes, and raises Disconnected
            // with a remote-user-terminated code.
            Disconnect();
        }

        /// <summary>Executed when [ble characteristic changed].</summary>
        private void MessageHandler_CharacteristicChanged(object sender, DeviceCharacteristicChangedEventArgs e)
        {
            // The message handler is shared by both sides, so each connection forwards only the
            // events for its own side.
            if (e.Side == MessageSide)
            {
                CharacteristicChanged?.Invoke(sender, e);
            }
        }
        
        private void MessageHandler_DeviceDisconnected(object sender, DeviceDisconnectedEventArgs e)
        {
            if (e.Side == MessageSide)
            {
                // Forwards the remote error code instead of the fixed code used by a local
                // disconnect.
                Disconnected?.Invoke(sender, new BluetoothDeviceDisconnectedEventArgs(e.BluetoothErrorCode));
            }
        }

        private void MessageHandler_DeviceConnected(object sender, DeviceConnectedEventArgs e)
        {
            if (e.Side == MessageSide)
            {
                // Both events fire for every device-connected notice, in this order.
                Connected?.Invoke(sender, EventArgs.Empty);
                ConnectionEstablished?.Invoke(sender, EventArgs.Empty);
            }
        }
        #endregion

        #region Implementation of IDeviceExchangeConnection

        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            throw new NotImplementedException(FormattableString.Invariant($"{nameof(ExchangeData)} is not supported on {nameof(RemoteDeviceConnection)}."));
        }

        public Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            throw new NotImplementedException(FormattableString.Invariant($"{nameof(ExchangeDataAsync)} is not supported on {nameof(RemoteDeviceConnection)}."));
        }

        #endregion

        #region Dispose Pattern

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Disconnect runs before the fields are cleared, because it still logs through
                    // _logger.
                    Disconnect();
                    _logger = null;
                    _serviceAndCharacteristicCache = null;
                    _responseAutoResetEvent = null;
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
