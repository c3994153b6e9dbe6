/*
 * Mirrors a remote BLE peripheral: each call sends this peripheral's UUID and its arguments
 * through the RPC client held in Client, and the result comes back later as an update handed to
 * ApplyUpdate, ApplyCharacteristicValue or ApplyDescriptorValue. Those methods build BLEService
 * and BLECharacteristic objects from the reported descriptions, merge them into the held tree and
 * raise the event on the peripheral, service or characteristic concerned. Lookups walk the whole
 * tree, nested included services too, matching IDs by UUID value. Client must be set before any
 * call, or the call throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telriria.Programmer.Core.RPC;
using Telriria.Programmer.Events;

namespace Telriria.Programmer.Core.RPC.Model
{
    /// <summary>
    /// The peripheral message is also the peripheral the programmer's users hold: the manager keeps
    /// one per UUID, sends its calls to the peer and applies the peer's updates to it.
    /// </summary>
    public sealed partial class BLEPeripheral : IBLEPeripheral
    {
        /// <summary>
        /// Null until set through Client; the methods below read it through Client, which throws
        /// while it is null.
        /// </summary>
        private APRPCClient _client;

        /// <summary>
        /// The enum cast keeps the numeric value, so the reported state maps by number onto
        /// Disconnected 0 through Disconnecting 3.
        /// </summary>
        public BLEPeripheralState State => (BLEPeripheralState)ConnectionState;

        public bool IsConnected => ConnectionState == PeripheralState.Connected;

        /// <summary>The services discovered so far; kept across updates, so their subscribers stay.</summary>
        public List<BLEService> Services { get; } = new List<BLEService>();

        IEnumerable<IBLEService> IBLEPeripheral.Services => Services;

        public event EventHandler<BLEPeripheralErrorEventArgs> OnPeripheralStateChangedEvent;
        public event EventHandler<BLEPeripheralErrorEventArgs> OnPeripheralServicesUpdatedEvent;

        internal APRPCClient Client
        {
            // Throwing here instead of returning null makes each forwarding method fail with a
            // clear message when the peripheral has no client.
            get => _client ?? throw new TelririaProgrammerException($"Peripheral {UUID?.Uuid} is not known to a peripheral manager.");
            set => _client = value;
        }

        public Task Connect(CancellationToken cancellationToken = default) => Client.Connect(UUID, cancellationToken);

        public Task Disconnect() => Client.Disconnect(UUID);

        public Task CancelConnection() => Client.CancelPeripheralConnection(UUID);

        public Task DiscoverServices(params UUID[] serviceUUIDs) => Client.DiscoverServices(UUID, serviceUUIDs);

        /// <summary>
        /// A null reply gives 0, not an exception.
        /// </summary>
        public async Task<int> ReadMTU(bool withResponse)
            => (await Client.ReadPeripheralMTU(UUID, withResponse).ConfigureAwait(false))?.Value ?? 0;

        internal Task DiscoverCharacteristicsForService(UUID[] characteristicUUIDs, UUID serviceID)
            => Client.DiscoverCharateristicsForService(UUID, serviceID, characteristicUUIDs);

        internal Task DiscoverIncludedServices(BLEService service, UUID[] serviceUUIDs)
            => Client.DiscoverIncludedServices(UUID, service.ID, serviceUUIDs);

        internal Task DiscoverDescriptorsForCharateristic(UUID characteristicID, UUID serviceID)
            => Client.DiscoverDescriptors(UUID, serviceID, characteristicID);

        internal Task WriteCharacteristicValue(UUID serviceID, UUID characteristicID, byte[] data, bool withResponse, bool fast)
            => Client.WriteCharacteristicValue(UUID, serviceID, characteristicID, withResponse, data, fast);

        internal Task ReadCharacteristicValue(UUID serviceID, UUID characteristicID, bool fast)
            => Client.ReadCharacteristicValue(UUID, serviceID, characteristicID, fast);

        internal Task SetNotifyValueEnabled(UUID serviceID, UUID characteristicID, bool enabled, bool fast)
            => Client.SetNotifyCharacteristicValue(UUID, serviceID, characteristicID, enabled, fast);

        internal Task WriteDescriptorValue(UUID serviceID, UUID characteristicID, UUID descriptorID, byte[] data)
            => Client.WriteDescriptorValue(UUID, serviceID, characteristicID, descriptorID, data);

        internal Task ReadDescriptorValue(UUID serviceID, UUID characteristicID, UUID descriptorID)
            => Client.ReadDescriptorValue(UUID, serviceID, characteristicID, descriptorID);

        /// <summary>
        /// Takes what the peer reports: name, signal strength and state always, then, by the kind of
        /// update, the services, a service's included services or characteristics, or a
        /// characteristic's descriptors or notification state, and raises the matching event.
        /// </summary>
        internal void ApplyUpdate(UpdatePeripheralRequest update)
        {
            var error = update.Error;
            var source = update.Peripheral;
            if (source != null)
            {
                // An update without a name keeps the name known before, while signal strength and
                // state are overwritten by each update that carries a peripheral.
                if (!string.IsNullOrEmpty(source.Name))
                {
                    Name = source.Name;
                }

                RSSI = source.RSSI;
                ConnectionState = source.ConnectionState;
            }

            // Kinds not listed here change only the fields above and raise no event.
            switch (update.Kind)
            {
                case PeripheralUpdateKind.State:
                    OnPeripheralStateChangedEvent?.Invoke(this, new BLEPeripheralErrorEventArgs(error));
                    break;
                case PeripheralUpdateKind.Services:
                    // An update without a peripheral merges an empty list, which removes every
                    // held service.
                    MergeServices(source?.ServiceDescriptions.Select(ToService).ToList() ?? new List<BLEService>());
                    OnPeripheralServicesUpdatedEvent?.Invoke(this, new BLEPeripheralErrorEventArgs(error));
                    break;
                case PeripheralUpdateKind.IncludedServices:
                    // If the parent service is not held here, the included services are dropped
                    // and no event fires; Describe finds the parent in the reported tree at any
                    // depth.
                    var parent = FindService(update.ServiceUUID);
                    parent?.MergeIncludedServices(Describe(source, update.ServiceUUID)?.IncludedServices.Select(ToService).ToList() ?? new List<BLEService>());
                    parent?.FireOnServiceIncludedServicesUpdatedEvent(error);
                    break;
                case PeripheralUpdateKind.Characteristics:
                    var service = FindService(update.ServiceUUID);
                    service?.MergeCharacteristics(Describe(source, update.ServiceUUID)?.Characteristics.Select(ToCharacteristic).ToList() ?? new List<BLECharacteristic>());
                    service?.FireOnServiceCharacteristicsUpdatedEvent(error);
                    break;
                case PeripheralUpdateKind.Descriptors:
                    // Descriptors are only signalled; no descriptor data is stored here.
                    FindCharacteristic(update.ServiceUUID, update.CharacteristicUUID)?.FireOnDescriptorUpdated(error);
                    break;
                case PeripheralUpdateKind.NotifyState:
                    var characteristic = FindCharacteristic(update.ServiceUUID, update.CharacteristicUUID);
                    var described = Describe(source, update.ServiceUUID)?.Characteristics.FirstOrDefault(c => c.ID == update.CharacteristicUUID);
                    // IsNotifying is copied only when the characteristic is both held here and
                    // reported; the event below fires for any held characteristic, so it can fire
                    // with the flag unchanged.
                    if (characteristic != null && described != null)
                    {
                        characteristic.IsNotifying = described.IsNotifying;
                    }

                    characteristic?.FireOnNotificationStateChanged(error);
                    break;
            }
        }

        /// <summary>A value read, written or notified; false when the characteristic is unknown here.</summary>
        internal bool ApplyCharacteristicValue(CharacteristicValueRequest request, bool isWriteResponse, ErrorMessage error)
        {
            var characteristic = FindCharacteristic(request.ServiceUUID, request.CharacteristicUUID);
            if (characteristic == null)
            {
                return false;
            }

            // Write responses and errors leave the stored value as it was; the event fires in
            // every case, with the error and whether it answers a write.
            if (!isWriteResponse && error == null)
            {
                characteristic.Value = request.Value.ToByteArray();
            }

            characteristic.FireOnValueChanged(error, isWriteResponse);
            return true;
        }

        /// <summary>
        /// Only raises the descriptor event; the value in the request is not stored. False when the
        /// characteristic is unknown.
        /// </summary>
        internal bool ApplyDescriptorValue(DescriptorValueRequest request, ErrorMessage error)
        {
            var characteristic = FindCharacteristic(request.ServiceUUID, request.CharacteristicUUID);
            characteristic?.FireOnDescriptorUpdated(error);
            return characteristic != null;
        }

        /// <summary>
        /// Depth-first, each service before its included services, so the first service with the ID
        /// wins; FindCharacteristic then searches only that service.
        /// </summary>
        internal BLEService FindService(UUID serviceID) => AllServices(Services).FirstOrDefault(s => s.ID == serviceID);

        internal BLECharacteristic FindCharacteristic(UUID serviceID, UUID characteristicID)
            => FindService(serviceID)?.Characteristics.FirstOrDefault(c => c.ID == characteristicID);

        private static IEnumerable<BLEService> AllServices(IEnumerable<BLEService> services)
            => services.SelectMany(s => new[] { s }.Concat(AllServices(s.IncludedServices)));

        /// <summary>
        /// The same walk as AllServices, over the reported descriptions; null when there is no
        /// reported peripheral or no service with the ID.
        /// </summary>
        private static BLEServiceDescription Describe(BLEPeripheral source, UUID serviceID)
        {
            IEnumerable<BLEServiceDescription> All(IEnumerable<BLEServiceDescription> services)
                => services.SelectMany(s => new[] { s }.Concat(All(s.IncludedServices)));
            return source == null ? null : All(source.ServiceDescriptions).FirstOrDefault(s => s.ID == serviceID);
        }

        private BLEService ToService(BLEServiceDescription description)
        {
            // Setting Peripheral routes the new service's calls back through this peripheral;
            // included services are built recursively the same way.
            var service = new BLEService(description.ID) { IsPrimary = description.IsPrimary, Peripheral = this };
            service.MergeIncludedServices(description.IncludedServices.Select(ToService).ToList());
            service.MergeCharacteristics(description.Characteristics.Select(ToCharacteristic).ToList());
            return service;
        }

        /// <summary>
        /// An empty reported value becomes null, so an unread value and an empty one look alike.
        /// </summary>
        private static BLECharacteristic ToCharacteristic(BLECharacteristicDescription description)
            => new BLECharacteristic(description.ID) { Value = description.Value.IsEmpty ? null : description.Value.ToByteArray(), IsNotifying = description.IsNotifying };

        private void MergeServices(List<BLEService> reported)
        {
            // Holds the list's lock for the whole merge, so code that also locks Services never
            // sees it half merged.
            lock (Services)
            {
                // Walking backwards keeps RemoveAt from shifting entries not yet visited. Example:
                // held [A, B], reported [B, C]: B takes the reported contents through
                // MergeWithService, A is removed, C is appended, giving [B, C] with the same B
                // object and its subscribers.
                for (var i = Services.Count - 1; i >= 0; i--)
                {
                    var match = reported.Find(s => s == Services[i]);
                    if (match != null)
                    {
                        Services[i].MergeWithService(match);
                    }
                    else
                    {
                        Services.RemoveAt(i);
                    }
                }

                // Only reported services not already held are appended, after the kept ones, which
                // keep their old order.
                Services.AddRange(reported.Where(s => !Services.Contains(s)));
            }
        }
    }
}
