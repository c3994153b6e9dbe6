/*
 * Stands in front of a replaceable BLE device connection, forwarding each call to the connection
 * that is currently active while keeping its own subscribers and GATT subscriptions. Successful
 * notification and indication subscriptions are recorded as service and characteristic pairs. When
 * ReplaceActiveConnection swaps in a new connection, the proxy detaches its handlers from the old
 * one, replays every recorded subscription on the new one, then reattaches the Connected,
 * Disconnected and CharacteristicChanged handlers. Callers therefore hold one object and one set
 * of event subscriptions across reconnects. Some members read the base class's Connection property
 * and others this class's _connection field, which ReplaceActiveConnection keeps in step.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.Connection
{
    /// <summary>Proxy for an <see cref="IBleDeviceConnection"/> that keeps GATT subscriptions and events across connection replacement.</summary>
    public class BluetoothProxyDeviceConnection : ProxyDeviceConnectionBase<IBleDeviceConnection>, IBleDeviceConnection
    {
        /// <summary>
        /// Connection members not forwarded through the base's current connection go to this
        /// connection, which follows the active replacement.
        /// </summary>
        private IBleDeviceConnection _connection;
        /// <summary>
        /// Service and characteristic UUID pairs with notifications turned on. Because this is a
        /// HashSet, subscribing the same pair twice records it once, and it is replayed once.
        /// </summary>
        private HashSet<(Uuid, Uuid)> _subscribedCharacteristicNotifications;
        private HashSet<(Uuid, Uuid)> _subscribedCharacteristicIndications;

        public BluetoothProxyDeviceConnection(IBleDeviceConnection connection, ICategorizedLogger logger)
            : base(connection, logger)
        {
            connection.ThrowIfNull(nameof(connection));
            _connection = connection;
            _subscribedCharacteristicNotifications = new HashSet<(Uuid, Uuid)>();
            _subscribedCharacteristicIndications = new HashSet<(Uuid, Uuid)>();
            // Both sets are empty at construction, so this call only attaches the event handlers
            // to the first connection.
            SubscribedWrappedEvents();
        }

        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Side, address, wireless flag, signal strength, start time, exchange and connection
        /// checks read the base class's Connection property rather than _connection.
        /// </summary>
        public Side Side => Connection.Side;

        public DeviceAddress DeviceAddress => Connection.DeviceAddress;

        public bool IsWireless => Connection.IsWireless;

        public int SignalStrength => Connection.SignalStrength;

        public DateTimeOffset ConnectionStartTime => Connection.ConnectionStartTime;

        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            // Blocks on the asynchronous exchange.
            return ExchangeDataAsync(buffer, recvCount).AwaitSynchronously();
        }

        public Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            return Connection.ExchangeDataAsync(buffer, recvCount);
        }

        public bool IsConnected()
        {
            return IsConnectedAsync().AwaitSynchronously();
        }

        public Task<bool> IsConnectedAsync()
        {
            return Connection.IsConnectedAsync();
        }

        public void Connect()
        {
            _connection.Connect();
        }

        public void Disconnect()
        {
            _connection.Disconnect();
        }

        public Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
        {
            return _connection.DiscoverServiceAsync(serviceUuid);
        }

        public Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            return _connection.DiscoverServicesAsync(forceRefreshOfDiscoveredServices);
        }

        public Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            return _connection.IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid);
        }

        public Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            return _connection.ReadFromCharacteristicAsync(serviceUuid, characteristicUuid);
        }

        public async Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            try
            {
                await _connection.SubscribeToCharacteristicNotificationsAsync(serviceUuid, characteristicUuid)
                    .ConfigureAwait(false);
                // Recorded only after the connection accepts the subscription, so the replay list
                // holds only pairs that succeeded. If a later subscribe for an already recorded
                // pair fails, that pair is removed again.
                _subscribedCharacteristicNotifications.Add((serviceUuid, characteristicUuid));
            }
            catch
            {
                // A failed subscribe is passed on to the caller, and the pair is
                // forgotten so it is not replayed.
                _subscribedCharacteristicNotifications.Remove((serviceUuid, characteristicUuid));
                throw;
            }
        }

        public async Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            try
            {
                await _connection.SubscribeToCharacteristicIndicationsAsync(serviceUuid, characteristicUuid)
                    .ConfigureAwait(false);
                _subscribedCharacteristicIndications.Add((serviceUuid, characteristicUuid));
            }
            catch
            {
                _subscribedCharacteristicIndications.Remove((serviceUuid, characteristicUuid));
                throw;
            }
        }

        /// <summary>
        /// Read from the active connection each time, so the value changes when the connection is
        /// replaced.
        /// </summary>
        public int MaximumTransmissionUnit => _connection.MaximumTransmissionUnit;

        public IHasSerialNumber ProgrammerId => _connection.ProgrammerId;

        public override void ReplaceActiveConnection(IDeviceConnection connection)
        {
            // The cast throws InvalidCastException for a connection that is not a BLE connection,
            // before anything is detached or swapped.
            var bleConnection = (IBleDeviceConnection) connection;
            // Handlers come off the old connection first, so events it still raises no longer
            // reach this proxy's subscribers.
            UnsubscribeWrappedEvents();
            // The base class swaps the connection it forwards through, and _connection is updated
            // right after so both paths point at the same new connection.
            base.ReplaceActiveConnection(connection);
            _connection = bleConnection;
            SubscribedWrappedEvents();
        }

        public Task ConnectAsync()
        {
            return _connection.ConnectAsync();
        }

        public Task DisconnectAsync()
        {
            return _connection.DisconnectAsync();
        }

        public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

        public event EventHandler Connected;

        private void OnConnected(object sender, EventArgs eventArgs)
        {
            // Raised with the proxy as sender, so subscribers see the same object across
            // replacements.
            Connected?.Invoke(this, eventArgs);
        }

        private void OnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs eventArgs)
        {
            Disconnected?.Invoke(this, eventArgs);
        }

        private void OnCharacteristicChanged(object sender, CharacteristicChangedEventArgs e)
        {
            // Unlike the other two events, this passes the inner connection as sender, so the
            // sender changes when the connection is replaced.
            CharacteristicChanged?.Invoke(sender, e);
        }

        private void UnsubscribeWrappedEvents()
        {
            _connection.CharacteristicChanged -= OnCharacteristicChanged;
            _connection.Disconnected -= OnDisconnected;
            _connection.Connected -= OnConnected;
        }

        private void SubscribedWrappedEvents()
        {
            foreach (var (serviceUuid, characteristicUuid) in _subscribedCharacteristicNotifications)
            {
                // Each replay blocks until its subscribe call finishes, with notifications first
                // and then indications. The connection is called directly rather than through this
                // class's subscribe methods, so the sets being enumerated are not modified during
                // the loop.
                _connection.SubscribeToCharacteristicNotificationsAsync(serviceUuid, characteristicUuid)
                    .AwaitSynchronously();
            }

            foreach (var (serviceUuid, characteristicUuid) in _subscribedCharacteristicIndications)
            {
                _connection.SubscribeToCharacteristicIndicationsAsync(serviceUuid, characteristicUuid)
                    .AwaitSynchronously();
            }

            // Handlers are attached only after all recorded subscriptions have been replayed.
            _connection.CharacteristicChanged += OnCharacteristicChanged;
            _connection.Disconnected += OnDisconnected;
            _connection.Connected += OnConnected;
        }

        public Task<bool> IsZenrovioAidAsync()
        {
            return _connection.IsZenrovioAidAsync();
        }

        public Task WriteToCharacteristicAsync(
            Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
        {
            return _connection.WriteToCharacteristicAsync(serviceUuid, characteristicUuid, data, writeWithResponse);
        }

        public Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            return _connection.GetCharacteristicPropertiesAsync(characteristicUuid, serviceUuid);
        }
    }
}
