using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Piccolo wireless packet transport.  Translates AID messages into packets and sends them
    /// using the supplied <see cref="IBleDeviceConnection"/> with <see cref="WirelessPacketTransport"/>.
    /// </summary>
    public class WirelessPacketTransport : PiccoloPacketTransport
    {
        /// <summary>
        /// Maximum length of data in a characteristic defined as the maximum transmission
        /// unit (MTU) minus the 3 bytes used for each header.
        /// </summary>
        private const int AttributeProtocolReadWriteNotifyHeaderLength = 3;
        private readonly Uuid _piccoloAccessPointGattCharacteristicUuid;
        private readonly IBleDeviceConnection _connection;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Serializes every characteristic write so the segments of two packets sent concurrently
        /// never interleave on the link.
        /// </summary>
        private readonly AsyncLock _gattCharacteristicWriteLock = new AsyncLock();
        private readonly Uuid _piccoloServiceUuid = ZenrovioBleUuids.PiccoloServiceUuid;

        /// <summary>Can be used by subclasses to determine whether this transport supports executing more than one service request (e.g. Afs and DFU) simultaneously.</summary>
        protected override bool EnableConcurrentServiceRequests => true;

        /// <summary>
        /// Creates the transport after verifying that the Piccolo characteristic is available on the device
        /// and subscribing to its notifications.
        /// </summary>
        public static async Task<WirelessPacketTransport> CreateAsync(IBleDeviceConnection connection,
                                Uuid piccoloAccessPointGattCharacteristic,
                                ICategorizedLogger logger,
                                TimeSpan? interPacketTimeout = null,
                                TimeSpan? requestCompletionTimeout = null,
                                ConcurrentDictionary<(string packetTransportSessionName, DeviceAddress deviceAddress), SessionInfo> deviceCacheOverride = null,
                                IPacketTransportCommunicationCounter communicationCounterOverrideForTests = null)
        {
            piccoloAccessPointGattCharacteristic.ThrowIfNull(nameof(piccoloAccessPointGattCharacteristic));
            connection.ThrowIfNull(nameof(connection));
            var serviceUuid = ZenrovioBleUuids.PiccoloServiceUuid;

            //the characteristic must be present before the transport can be used
            if (!await connection.IsCharacteristicAvailableOnServiceAsync(piccoloAccessPointGattCharacteristic, serviceUuid).ConfigureAwait(false))
            {
                logger.Error($"Piccolo GATT characteristic {piccoloAccessPointGattCharacteristic} is not available on service {serviceUuid} on device {connection.DeviceAddress}.");
                throw new InvalidOperationException($"Piccolo GATT characteristic {piccoloAccessPointGattCharacteristic} is not available on service {serviceUuid} on device {connection.DeviceAddress}.");
            }

            // Notifications must be on before the transport is built, otherwise replies sent right
            // after the first request could be missed.
            await connection.ThrowIfNull(nameof(connection))
                            .SubscribeToCharacteristicNotificationsAsync(serviceUuid, piccoloAccessPointGattCharacteristic)
                            .ConfigureAwait(false);

            return new WirelessPacketTransport(connection, piccoloAccessPointGattCharacteristic, logger, interPacketTimeout, requestCompletionTimeout, deviceCacheOverride, communicationCounterOverrideForTests);
        }

        private WirelessPacketTransport(IBleDeviceConnection connection,
                                Uuid piccoloAccessPointGattCharacteristic,
                                ICategorizedLogger logger,
                                TimeSpan? interPacketTimeout = null,
                                TimeSpan? requestCompletionTimeout = null,
                                ConcurrentDictionary<(string packetTransportSessionName, DeviceAddress deviceAddress), SessionInfo> deviceCacheOverride = null,
                                IPacketTransportCommunicationCounter communicationCounterOverrideForTests = null) :
            base(connection, logger, interPacketTimeout, requestCompletionTimeout, deviceCacheOverride, communicationCounterOverrideForTests)
        {
            _logger = logger;
            _connection = connection;
            _piccoloAccessPointGattCharacteristicUuid = piccoloAccessPointGattCharacteristic.ThrowIfNull(nameof(piccoloAccessPointGattCharacteristic));   //identifies the characteristic where we will read/write

            // Handlers are attached before the MTU check; if that check throws, the subscriptions
            // stay on the connection because CleanUpTransportEventsAndResources is never reached
            // for the discarded instance.
            _connection.CharacteristicChanged += OnCharacteristicChanged;
            _connection.Disconnected += OnDisconnected;                                                        //track Disconnected event
            _connection.Connected += OnConnected;                                                              //track Connected event

            //throw if mtu is 3 or below
            if (_connection.MaximumTransmissionUnit <= AttributeProtocolReadWriteNotifyHeaderLength)
            {
                throw new InvalidOperationException($"Cannot write any Piccolo requests with a MTU of {_connection.MaximumTransmissionUnit}");
            }
        }

        /// <summary>Sends the Packet to the device</summary>
        protected override async Task SendPacketAsync(Packet packet, CancellationToken cancellationToken = default)
        {
            var service = packet.Header.Service;      // the Piccolo service for this packet
            var bytesWritten = 0;                                       //keep track of sent bytes
            // Each segment carries at most MTU minus the 3-byte ATT header, so with an MTU of 23 a
            // 50-byte packet goes out as 20, 20 and 10 bytes.
            var bytesToWriteForNextSegment = Math.Min(packet.Count - bytesWritten, _connection.MaximumTransmissionUnit - AttributeProtocolReadWriteNotifyHeaderLength);
            // A zero-length packet also lands here, because the minimum becomes zero; such a
            // packet is rejected rather than written as an empty segment.
            if (bytesToWriteForNextSegment <= 0)
            {
                _logger.Error($"The connection's MTU of {_connection.MaximumTransmissionUnit} is below the minimum required size to be able to send Piccolo requests.");
                throw new InvalidOperationException($"The connection's MTU of {_connection.MaximumTransmissionUnit} is below the minimum required size to be able to send Piccolo requests.");
            }

            //Intentionally using a lock to side step potential bugs in devices that may not correctly handle two write attributes at the same time
            using (await _gattCharacteristicWriteLock.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                //loop as needed to write all bytes
                do
                {
                    // Copies the next slice into its own array, so each write receives only the
                    // bytes belonging to this segment.
                    var bytesForNextSegment = packet.Skip(bytesWritten)
                                                    .Take(bytesToWriteForNextSegment)
                                                    .ToArray();

                    await _connection.WriteToCharacteristicAsync(_piccoloServiceUuid,
                                                                  _piccoloAccessPointGattCharacteristicUuid,
                                                                  bytesForNextSegment,
                                                                  false)
                                                            .ConfigureAwait(false);

                    // Advances by the planned segment size, not by the array length; this matches
                    // because Take never returns more than the remaining count.
                    bytesWritten += bytesToWriteForNextSegment;                 //update bytes sent

                    //determine the minimum of either remaining bytes to send or max bytes per segment
                    bytesToWriteForNextSegment = Math.Min(packet.Count - bytesWritten, _connection.MaximumTransmissionUnit - AttributeProtocolReadWriteNotifyHeaderLength);
                    //loop if there are additional segments of this packet to send to the device
                } while (bytesWritten < packet.Count);
            }
        }

        #region EVENT HANDLERS
        /// <summary>Handles characteristic changed events.</summary>
        private void OnCharacteristicChanged(object sender, CharacteristicChangedEventArgs args)
        {
            //we are only interested in the piccolo AP characteristic changes
            if (args.CharacteristicUuid == _piccoloAccessPointGattCharacteristicUuid)
            {
                // Exceptions are caught because this runs inside the connection's event callback,
                // and an escaping exception would surface in the BLE layer, not in the request.
                try
                {
                    //inform the transport of the incoming data
                    ProcessDeviceResponse(args.Data.ToArray());
                }
                catch (Exception e)
                {
                    _logger.Error($"Caught unhandled exception {e.Message} in wireless packet transport characteristic changed handler.", e);
                }
            }
        }

        /// <summary>Handle the connection disconnected event.</summary>
        private void OnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs args)
        {
            _logger.Info($"{nameof(WirelessPacketTransport)}:{PiccoloSessionId} {nameof(OnDisconnected)} invoked.");
            // The snapshot is taken once so that the log lines and the exception report the same
            // partial responses.
            var receivedResponses = GetSnapshotOfReceivedResponses();
            _logger.Info($"BLE disconnect reported to {nameof(PiccoloPacketTransport)} session {PiccoloSessionId}, reason: {args.DisconnectReason}, requested: {args.DisconnectRequestedByLocalHost}.{Environment.NewLine}" +
                          $"Pending responses on services: {receivedResponses.Where(x => x.Value?.Length > 0).Select(x => (byte) x.Key).ToHexString(" ")}");
            _logger.Debug(() =>
                {
                    var logBuilder = new StringBuilder();
                    foreach (var received in receivedResponses)
                    {
                        logBuilder.AppendLine($"\tService:{received.Key}{Environment.NewLine}\t\tReceived Reponse Bytes:{received.Value?.ToHexString(" ")}");
                    }
                    return logBuilder.ToString();
                });
            // Pending requests fail immediately rather than waiting for the completion timeout,
            // and each carries the bytes received so far.
            SetExceptionOnAllIncompleteResponseTasks(new PiccoloClientDisconnectedException($"BLE device disconnected while a Piccolo command was being executed, reason: {args.DisconnectReason}, requested: {args.DisconnectRequestedByLocalHost}.", receivedResponses));
            SetConnectionState(false);
        }

        /// <summary>Handle the connected event.</summary>
        private void OnConnected(object sender, EventArgs args)
        {
            _logger.Info($"{nameof(WirelessPacketTransport)}:{PiccoloSessionId} {nameof(OnConnected)} invoked.");
            // GATT notification subscriptions do not survive a reconnect, so they are renewed here
            // before the transport is marked connected.
            _connection.SubscribeToCharacteristicNotificationsAsync(_piccoloServiceUuid, _piccoloAccessPointGattCharacteristicUuid).AwaitSynchronously();
            SetConnectionState(true);
        }
        #endregion

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            var isConnected = false;
            try
            {
                // Any failure while asking for the state counts as disconnected, so pending
                // requests are never left waiting on a dead link.
                isConnected = _connection?.IsConnected() == true;
            }
            catch (Exception e)
            {
                _logger.Info($"Could not check connection status in packet transport instance {PiccoloSessionId}, assuming not connected, {e.Message}");
            }

            //Need to cancel the request if the dongle disconnects
            if (!isConnected)
            {
                SetExceptionOnAllIncompleteResponseTasks(new ObjectDisposedException($"Piccolo packet transport instance {PiccoloSessionId} was disposed and the BLE device is no longer connected."));
                SetConnectionState(false);
            }

            base.Dispose(disposing);
        }

        /// <inheritdoc />
        protected override void CleanUpTransportEventsAndResources()
        {
            // Detaches every handler attached in the constructor so the connection no longer keeps
            // this instance alive or calls into it.
            _connection.CharacteristicChanged -= OnCharacteristicChanged;
            _connection.Disconnected -= OnDisconnected;
            _connection.Connected -= OnConnected;
        }
    }
}
