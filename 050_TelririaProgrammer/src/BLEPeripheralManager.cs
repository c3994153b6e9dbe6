/*
 * A Bluetooth LE central that runs on a remote peer: every operation is forwarded to an
 * APRPCClient, and the peer's answers come back as client events that the manager routes.
 * Peripherals live in one dictionary keyed by UUID text. Discovery and loading go through
 * Register, so a peripheral reported twice stays one object, and updates are looked up there by
 * UUID and applied. InitializeManager must run before ConnectWithPeerID; a disconnect from either
 * side resets CentralState and raises OnPeerDisconnectionEvent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telriria.Programmer.Core;
using Telriria.Programmer.Core.InternalEvents;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.RPC;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Events;

namespace Telriria.Programmer
{
    /// <summary>
    /// The Bluetooth LE central of a remote programmer: it connects to the programmer's peer over
    /// the transport of its type, scans, and keeps one peripheral per UUID, to which it applies the
    /// updates the peer sends.
    /// </summary>
    public sealed class BLEPeripheralManager
    {
        private readonly APRPCClient _client;
        /// <summary>
        /// Keyed by the UUID string rather than the UUID object, so a lookup matches on the text
        /// alone.
        /// </summary>
        private readonly ConcurrentDictionary<string, BLEPeripheral> _peripherals = new ConcurrentDictionary<string, BLEPeripheral>();

        public BLEPeripheralManager(TransportLayerType transportLayerType)
        {
            _client = new APRPCClient(transportLayerType);
            _client.OnCentralStateUpdateEvent += OnCentralStateUpdate;
            _client.OnUpdateDiscoveredPeripheralsEvent += OnPeripheralDiscovered;
            _client.OnPeripheralUpdateEvent += OnPeripheralUpdate;
            _client.OnCharacteristicValueChangeEvent += OnCharacteristicValueChange;
            _client.OnDescriptorValueChangeEvent += OnDescriptorValueChange;
            // A drop by the peer is handled like a local disconnect, so both paths share one
            // reset.
            _client.OnDisconnectPeerEvent += (_, __) => OnPeerDisconnected();
        }

        /// <summary>The state of the peer's Bluetooth central; unknown until the peer reports it.</summary>
        public BLECentralState CentralState { get; private set; } = BLECentralState.UnknownState;

        public bool Initialized { get; private set; }

        public event EventHandler OnCentralStateUpdatedEvent;
        public event EventHandler OnPeerDisconnectionEvent;
        public event EventHandler<BLEPeripheralDiscoverEvent> OnPeripheralDiscoveredEvent;

        /// <summary>Readies the manager; the transport itself starts with the connection to the peer.</summary>
        public Task InitializeManager()
        {
            Initialized = true;
            return Task.CompletedTask;
        }

        public Task ConnectWithPeerID(string peerID, CancellationToken cancellationToken = default)
        {
            // Only the flag is checked, and InitializeManager is the only place that sets it.
            if (!Initialized)
            {
                throw new TelririaProgrammerBluetoothException(BLEErrorType.ManagerNotInitialized);
            }

            return _client.ConnectWithPeerID(peerID, cancellationToken);
        }

        public async Task DisconnectFromPeer()
        {
            await _client.DisconnectPeer().ConfigureAwait(false);
            // Runs only after the peer call finishes; if that call throws, the state is not reset
            // and no event is raised.
            OnPeerDisconnected();
        }

        public Task StartScanning(bool ignoreNonConnectable, params UUID[] serviceUUIDs)
            => _client.StartScanning(ignoreNonConnectable, serviceUUIDs);

        public Task StopScanning() => _client.StopScanning();

        /// <summary>The peripherals found so far, by scanning or loading.</summary>
        public IEnumerable<IBLEPeripheral> RetrievePeripherals() => _peripherals.Values.ToList();

        /// <summary>The peripherals the peer's system is already connected to, with those services.</summary>
        public async Task<IEnumerable<IBLEPeripheral>> LoadAndRetrieveConnectedPeripherals(UUID[] serviceUUIDs)
        {
            var response = await _client.LoadConnectedPeripherals(serviceUUIDs).ConfigureAwait(false);
            // A null response gives an empty list. Otherwise each reported peripheral goes through
            // Register, so for one already known the stored object is returned instead of the
            // reported copy.
            return response?.Peripherals.Select(Register).ToList() ?? new List<BLEPeripheral>();
        }

        /// <summary>Disconnects every peripheral and forgets them.</summary>
        public async Task DisposePeripherals()
        {
            await _client.DisconnectAllPeripherals().ConfigureAwait(false);
            // Peripherals are forgotten only after the disconnect completes; if it throws, they
            // remain.
            _peripherals.Clear();
        }

        internal BLEPeripheral Find(UUID uuid)
            => uuid != null && _peripherals.TryGetValue(uuid.Uuid, out var peripheral) ? peripheral : null;

        /// <summary>The peripheral kept for that UUID; a new report only refreshes its name and signal.</summary>
        private BLEPeripheral Register(BLEPeripheral reported)
        {
            // GetOrAdd keeps the first object stored for a UUID; any later report only refreshes
            // that object. Example: a peripheral first seen as "Tag" and then reported with an
            // empty name keeps "Tag" but takes the new RSSI.
            var peripheral = _peripherals.GetOrAdd(reported.UUID.Uuid, reported);
            if (!ReferenceEquals(peripheral, reported))
            {
                peripheral.Name = string.IsNullOrEmpty(reported.Name) ? peripheral.Name : reported.Name;
                peripheral.RSSI = reported.RSSI;
            }

            // The client is set on every call, for new and known peripherals alike, so any
            // peripheral handed out can reach the peer.
            peripheral.Client = _client;
            return peripheral;
        }

        private void OnCentralStateUpdate(object sender, InternalCentralStateUpdateEvent e)
        {
            // The peer's state number is cast straight to the enum, so a value outside it is kept
            // as it is.
            CentralState = (BLECentralState)e.NewState;
            OnCentralStateUpdatedEvent?.Invoke(this, EventArgs.Empty);
        }

        private void OnPeripheralDiscovered(object sender, InternalPeripheralDiscoverEvent e)
        {
            var peripheral = Register(e.Peripheral);
            OnPeripheralDiscoveredEvent?.Invoke(this, new BLEPeripheralDiscoverEvent(peripheral, e.AdvertisementData, e.IsConnectable));
        }

        private void OnPeripheralUpdate(object sender, InternalPeripheralUpdateEvent e)
        {
            var peripheral = Find(e.UpdateMessage.Peripheral?.UUID);
            if (peripheral == null)
            {
                // An update for a peripheral not registered here is logged and dropped.
                LogManager.InternalLogger.WarnFormat("BLEPeripheralManager: update for unknown peripheral {0}", e.UpdateMessage.Peripheral?.UUID);
                return;
            }

            peripheral.ApplyUpdate(e.UpdateMessage);
        }

        /// <summary>A value for a characteristic not known here is refused back to the peer.</summary>
        private void OnCharacteristicValueChange(object sender, InternalCharacteristicValueChangedEvent e)
        {
            var request = e.RequestCharacteristic;
            var peripheral = Find(request.PeripheralUUID);
            // The peer's error is passed on only when the event is marked errored.
            var error = e.IsErrored ? e.ErrorMessage : null;
            if (peripheral == null)
            {
                // The refusal is written into the event args because the handler returns nothing;
                // a false from ApplyCharacteristicValue is reported as InvalidCharacteristic.
                e.ErrorMessage = new ErrorMessage { ErrorCode = BLEErrorCode.PeripheralNotFound };
            }
            else if (!peripheral.ApplyCharacteristicValue(request, e.IsWriteResponse, error))
            {
                e.ErrorMessage = new ErrorMessage { ErrorCode = BLEErrorCode.InvalidCharacteristic };
            }
        }

        private void OnDescriptorValueChange(object sender, InternalDescriptorValueChangedEvent e)
        {
            var request = e.RequestDescriptor;
            // A descriptor change for an unknown peripheral is dropped silently, whereas an
            // unknown peripheral update is logged.
            Find(request.PeripheralUUID)?.ApplyDescriptorValue(request, e.IsErrored ? e.ErrorMessage : null);
        }

        private void OnPeerDisconnected()
        {
            CentralState = BLECentralState.UnknownState;
            OnPeerDisconnectionEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
