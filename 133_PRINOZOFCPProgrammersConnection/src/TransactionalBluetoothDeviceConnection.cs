/*
 * Wraps a BLE device connection so that most calls on it run as tasks on the shared DeviceQueue
 * instead of directly. The synchronous Connect, Disconnect and ExchangeData enqueue their work and
 * then block the caller until it finishes. Event subscriptions, ConnectAsync, DisconnectAsync,
 * SignalStrength and MaximumTransmissionUnit go straight to the wrapped connection without
 * queueing. The constructor sets _connection and the base class's Connection field to the same
 * object, so methods use either one.
 */
namespace PRINOZO.FCP.Programmers.Connection
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.FCP.Programmers.Connection.Gatt;

    public class TransactionalBluetoothDeviceConnection
        : TransactionalDeviceConnectionBase<IBleDeviceConnection>, IGattCharacteristicChangedNotifier, IBleDeviceConnection
    {
        private readonly IBleDeviceConnection _connection;

        public TransactionalBluetoothDeviceConnection(IBleDeviceConnection connection, ICommunicationQueue deviceQueue)
            : base(connection, deviceQueue)
        {
            _connection = connection;
        }

        public void Connect()
        {
            // Queues the wrapped connection's synchronous Connect and blocks until the queue has
            // run it, so it takes its turn among other queued device work.
            this.DeviceQueue.RunTaskAsync(() => _connection.Connect()).AwaitSynchronously();
        }

        public void Disconnect()
        {
            this.DeviceQueue.RunTaskAsync(() => _connection.Disconnect()).AwaitSynchronously();
        }

        public Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.DiscoverServiceAsync(serviceUuid));
        }

        public Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.DiscoverServicesAsync(forceRefreshOfDiscoveredServices));
        }

        public byte[] ExchangeData(byte[] buffer, int recvCount)
        {
            // Blocking form of ExchangeDataAsync. The buffer and recvCount reach the wrapped
            // connection unchanged once the queue runs the task.
            return this.ExchangeDataAsync(buffer, recvCount).AwaitSynchronously();
        }

        public Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
        {
            return this.DeviceQueue.RunTaskAsync(() => this.Connection.ExchangeDataAsync(buffer, recvCount));
        }

        public Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid));
        }

        public Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.GetCharacteristicPropertiesAsync(characteristicUuid, serviceUuid));
        }

        /// <summary>
        /// NOT IMPLEMENTED
        /// </summary>
        public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged {
            add { }
            remove { }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.ReadFromCharacteristicAsync(serviceUuid, characteristicUuid));
        }

        /// <summary>
        /// Read directly from the wrapped connection, outside the queue.
        /// </summary>
        public int SignalStrength { get { return this.Connection.SignalStrength; } }

        public Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.SubscribeToCharacteristicNotificationsAsync(serviceUuid, characteristicUuid));
        }

        public Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
        {
            return this.DeviceQueue.RunTaskAsync(() => _connection.SubscribeToCharacteristicIndicationsAsync(serviceUuid, characteristicUuid));
        }

        // The outer don't need the device queue because the underlying connection should raise an event when it is disconnected

        public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected {
            // Handlers are attached to the wrapped connection itself, so the sender they receive
            // is whatever that connection passes, not this wrapper.
            add { _connection.Disconnected += value; }
            remove { _connection.Disconnected -= value; }
        }

        public event EventHandler Connected
        {
            add { _connection.Connected += value; }
            remove { _connection.Connected -= value; }
        }

        public int MaximumTransmissionUnit { get { return _connection.MaximumTransmissionUnit; } }

        /// <summary>
        /// Unlike Connect, this call is not queued; the returned task is the wrapped connection's
        /// own.
        /// </summary>
        public Task ConnectAsync()
        {
            return _connection.ConnectAsync();
        }

        public Task DisconnectAsync()
        {
            return _connection.DisconnectAsync();
        }

        public Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
        {
            // The queued lambda captures the data array reference, so the write uses the array's
            // contents as they are when the queue runs the task. writeWithResponse is passed
            // through unchanged.
            return this.DeviceQueue.RunTaskAsync(() => _connection.WriteToCharacteristicAsync(serviceUuid, characteristicUuid, data, writeWithResponse));
        }
    }
}
