// Stand-in for the NOAHlink Wireless 2 SDK (Nibelung2, not served): a hearing aid (BLE peripheral) as the programmer
// sees it, its security manager and bond identity, advertising data and events. The programmer is a device with a
// radio that this machine lacks: no hearing aid is in range, so a connection attempt ends, after the programmer's
// connection timeout, with a ConnectException, and nothing is ever scanned. Only the members its callers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nibelung2.Communication.Base;
using Nibelung2.Communication.Base.HCI;
using Nibelung2.Communication.Base.HCI.LeConnect;
using Nibelung2.CPD.Exceptions;
using Nibelung2.CPD.GATT;
using Nibelung2.Domain;
using Nibelung2.Domain.DataTypes;
using Nibelung2.GATT.Domain;
using Nibelung2.GATT.Server;

namespace Nibelung2.CPD.Device
{
    public enum BleAddressType
    {
        Unknown,
        Public,
        Random,
        ProprietaryPrivate,
        PublicIdentity,
    }

    [Flags]
    public enum AdvertisementTypes
    {
        None = 0,
        Connectable = 1,
        Scannable = 2,
        Legacy = 4,
        Extended = 8,
        PeriodicExtended = 16,
    }

    /// <summary>The advertising data structures of one advertisement, grouped by name.</summary>
    public class AdDataTypeCollection
    {
        public AdDataTypeCollection(IReadOnlyDictionary<string, BaseDataType[]> items) { Items = items; }

        public IReadOnlyDictionary<string, BaseDataType[]> Items { get; }

        public BaseDataType[] GetByName(string name) => Items.TryGetValue(name, out var items) ? items : null;
    }

    public interface IAdData
    {
        AdDataTypeCollection DataTypes { get; }
    }

    public interface IAdvertisingDataStore
    {
        int RSSI { get; }

        AdvertisementTypes Advertisement { get; }

        IAdData AdDataLegacy { get; }

        IAdData AdDataExtended { get; }

        IAdData AdData { get; }
    }

    public class DisconnectEventArgs : EventArgs
    {
        public DisconnectEventArgs(byte reason, string reasonText, string address)
        {
            Reason = reason;
            ReasonText = reasonText;
            Address = address;
        }

        public byte Reason { get; }

        public string ReasonText { get; }

        public string Address { get; }
    }

    public class USBDisconnectEventArgs : EventArgs
    {
        public USBDisconnectEventArgs(string reason) { Reason = reason; }

        public string Reason { get; }
    }

    public class NotificationEventArgs : EventArgs
    {
        public NotificationEventArgs(ICharacteristic characteristic, IReadOnlyList<byte> value)
        {
            Characteristic = characteristic;
            Value = value;
        }

        public ICharacteristic Characteristic { get; }

        public IReadOnlyList<byte> Value { get; }
    }

    public class IndicationEventArgs : NotificationEventArgs
    {
        public IndicationEventArgs(ICharacteristic characteristic, IReadOnlyList<byte> value) : base(characteristic, value) { }
    }

    /// <summary>The connection parameters of a link.</summary>
    public class ConnectionParameters
    {
        public double Interval { get; init; }

        public ushort Latency { get; init; }

        public ushort SupervisionTimeout { get; init; }
    }

    /// <summary>A bond with a peer: its address, keys (most significant byte first) and the options agreed.</summary>
    public class DeviceIdentity
    {
        private DeviceIdentity() { }

        public Address Address { get; private set; }

        public Address CentralAddress { get; private set; }

        public ushort Ediv { get; private set; }

        public byte[] Irk { get; private set; }

        public byte[] Ltk { get; private set; }

        public byte[] Rand { get; private set; }

        public byte[] Csrk { get; private set; }

        public bool SecurityLevelIsMasked { get; private set; }

        public bool SecureConnections { get; private set; }

        public bool HasIrk => Irk != null;

        public bool IsOnResolvingList { get; set; }

        public static DeviceIdentity CreateFromKnownValues(Address peerAddress, ushort ediv, byte[] irk, byte[] ltk,
            byte[] rand, byte[] csrk, Address centralAddress, bool securityLevelIsMasked, bool usesSecureConnections,
            bool useLatestLinkEncryptionKeySize, bool peripheralAllowsConnectionCreation, LePrivacyMode addressTimeoutMode,
            ClientSupportedFeaturesOptions clientSupportedFeatures, DatabaseHash peripheralDatabaseHash)
        {
            return new DeviceIdentity
            {
                Address = peerAddress ?? throw new ArgumentNullException(nameof(peerAddress)),
                CentralAddress = centralAddress,
                Ediv = ediv,
                Irk = irk,
                Ltk = ltk,
                Rand = rand,
                Csrk = csrk,
                SecurityLevelIsMasked = securityLevelIsMasked,
                SecureConnections = usesSecureConnections,
            };
        }
    }

    public interface ISecurityManager
    {
        bool IsKnown { get; }

        bool IsEncrypted { get; }

        Task ResolveDeviceIdentityAsync(DeviceIdentity deviceIdentity, CancellationToken cancellationToken);

        Task RestoreBondAsync(CancellationToken cancellationToken);

        Task<DeviceIdentity> PerformBondingAsync(LePrivacyMode privacyMode);

        void ClearIdentity();
    }

    public interface IBleDevice : IDisposable
    {
        event AsyncEventHandler<DisconnectEventArgs> OnDisconnect;

        event AsyncEventHandler<NotificationEventArgs> OnNotification;

        event AsyncEventHandler<IndicationEventArgs> OnIndication;

        string Address { get; }

        Address ActualAddress { get; }

        BleAddressType AddressType { get; }

        bool IsConnected { get; }

        int MtuSize { get; }

        ISecurityManager SecurityManager { get; }

        IAdvertisingDataStore AdvertisingDataStore { get; }

        ServiceCollection Services { get; }

        Task ConnectAsync(double minConnectionInterval, double maxConnectionInterval, ushort latency, bool highPriority,
            ushort supervisionTimeout, LeExtendedConnectFilterPolicy filterPolicy, Address localAddress, bool phyCoded,
            CancellationToken cancellationToken, bool phy2M);

        Task SetPhyAsync(LeAllPhys allPhys, LeTxPhys txPhys, LeRxPhys rxPhys);

        Task DisconnectAsync();

        Task CancelConnectionAsync();

        Task<AddressWithoutType> ReadPeerResolvablePrivateAddressAsync();

        void ClearAllPublicHandlers();

        Task<int> NegotiateMTUAsync(int mtuSize);

        Task UpdatePacketLengthAsync(int packetLength);

        Task<int> GetRSSIAsync();

        ConnectionParameters GetConnectionParameters();

        Task<ServiceCollection> DiscoverPrimaryServicesAsync();

        Task<IService> DiscoverServiceAsync(Nibelung2.Domain.Uuid uuid);

        Task DiscoverAllCharacteristicsAsync(IService service);

        Task<IReadOnlyList<ICharacteristic>> DiscoverCharacteristicsUuidAsync(IService service, Nibelung2.Domain.Uuid uuid);

        Task DiscoverAllDescriptorsAsync(ICharacteristic characteristic);

        void ForgetServices();

        Task EnableNotificationsAsync(ICharacteristic characteristic);

        Task DisableNotificationsAsync(ICharacteristic characteristic);

        Task EnableIndicationsAsync(ICharacteristic characteristic);

        Task DisableIndicationsAsync(ICharacteristic characteristic);

        Task WriteValueAsync(ICharacteristic characteristic, byte[] value);

        Task WriteValueWithoutResponseAsync(ICharacteristic characteristic, byte[] value);

        Task<GattValue> ReadCharacteristicValueAsync(ICharacteristic characteristic);
    }

    /// <summary>
    /// A peripheral at an address, reached through the programmer's radio. No peripheral answers here, so it never
    /// connects: every link operation reports that it is not connected.
    /// </summary>
    internal sealed class BleDevice : IBleDevice, ISecurityManager
    {
        private readonly Func<TimeSpan> _connectTimeout;
        private DeviceIdentity _identity;
        private bool _disposed;

        public BleDevice(Address address, Func<TimeSpan> connectTimeout)
        {
            ActualAddress = address ?? throw new ArgumentNullException(nameof(address));
            _connectTimeout = connectTimeout;
            AddressType = address.AddressType switch
            {
                Nibelung2.Domain.AddressType.Public => BleAddressType.Public,
                Nibelung2.Domain.AddressType.PublicIdentity => BleAddressType.PublicIdentity,
                _ => BleAddressType.Random,
            };
        }

        public event AsyncEventHandler<DisconnectEventArgs> OnDisconnect;

        public event AsyncEventHandler<NotificationEventArgs> OnNotification;

        public event AsyncEventHandler<IndicationEventArgs> OnIndication;

        public string Address => (string)(AddressWithoutType)ActualAddress;

        public Address ActualAddress { get; }

        public BleAddressType AddressType { get; }

        public bool IsConnected => false;

        public int MtuSize => Nibelung2.ATT.AttConsts.MinMTUSize;

        public ISecurityManager SecurityManager => this;

        public IAdvertisingDataStore AdvertisingDataStore => null;

        public ServiceCollection Services { get; } = new ServiceCollection(new List<IService>());

        public bool IsKnown => _identity != null;

        public bool IsEncrypted => false;

        public async Task ConnectAsync(double minConnectionInterval, double maxConnectionInterval, ushort latency,
            bool highPriority, ushort supervisionTimeout, LeExtendedConnectFilterPolicy filterPolicy, Address localAddress,
            bool phyCoded, CancellationToken cancellationToken, bool phy2M)
        {
            ThrowIfDisposed();
            if (minConnectionInterval > maxConnectionInterval)
            {
                throw new ArgumentOutOfRangeException(nameof(minConnectionInterval));
            }

            // The controller initiates until the connection timeout ends it: nothing answers at this address.
            await Task.Delay(_connectTimeout(), cancellationToken).ConfigureAwait(false);
            throw new ConnectException($"Failed to connect to {Address}: connection not established before the timeout.",
                ConnectFailPhase.ConnectionComplete,
                new CPDException($"LE Create Connection timed out ({HciErrorCode.ConnectionFailedToBeEstablished})."));
        }

        public Task SetPhyAsync(LeAllPhys allPhys, LeTxPhys txPhys, LeRxPhys rxPhys) => NotConnected();

        public Task DisconnectAsync() => NotConnected();

        public Task CancelConnectionAsync() => Task.CompletedTask;

        public Task<AddressWithoutType> ReadPeerResolvablePrivateAddressAsync() => NotConnected<AddressWithoutType>();

        public void ClearAllPublicHandlers()
        {
            OnDisconnect = null;
            OnNotification = null;
            OnIndication = null;
        }

        public Task<int> NegotiateMTUAsync(int mtuSize) => NotConnected<int>();

        public Task UpdatePacketLengthAsync(int packetLength) => NotConnected();

        public Task<int> GetRSSIAsync() => NotConnected<int>();

        public ConnectionParameters GetConnectionParameters() => throw new CPDException($"{Address} is not connected.");

        public Task<ServiceCollection> DiscoverPrimaryServicesAsync() => NotConnected<ServiceCollection>();

        public Task<IService> DiscoverServiceAsync(Nibelung2.Domain.Uuid uuid) => NotConnected<IService>();

        public Task DiscoverAllCharacteristicsAsync(IService service) => NotConnected();

        public Task<IReadOnlyList<ICharacteristic>> DiscoverCharacteristicsUuidAsync(IService service, Nibelung2.Domain.Uuid uuid)
            => NotConnected<IReadOnlyList<ICharacteristic>>();

        public Task DiscoverAllDescriptorsAsync(ICharacteristic characteristic) => NotConnected();

        public void ForgetServices()
        {
        }

        public Task EnableNotificationsAsync(ICharacteristic characteristic) => NotConnected();

        public Task DisableNotificationsAsync(ICharacteristic characteristic) => NotConnected();

        public Task EnableIndicationsAsync(ICharacteristic characteristic) => NotConnected();

        public Task DisableIndicationsAsync(ICharacteristic characteristic) => NotConnected();

        public Task WriteValueAsync(ICharacteristic characteristic, byte[] value) => NotConnected();

        public Task WriteValueWithoutResponseAsync(ICharacteristic characteristic, byte[] value) => NotConnected();

        public Task<GattValue> ReadCharacteristicValueAsync(ICharacteristic characteristic) => NotConnected<GattValue>();

        public Task ResolveDeviceIdentityAsync(DeviceIdentity deviceIdentity, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            _identity = deviceIdentity ?? throw new ArgumentNullException(nameof(deviceIdentity));
            return Task.CompletedTask;
        }

        public Task RestoreBondAsync(CancellationToken cancellationToken) => NotConnected();

        public Task<DeviceIdentity> PerformBondingAsync(LePrivacyMode privacyMode) => NotConnected<DeviceIdentity>();

        public void ClearIdentity()
        {
            ThrowIfDisposed();
            _identity = null;
        }

        public void Dispose()
        {
            _disposed = true;
            ClearAllPublicHandlers();
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(BleDevice));
            }
        }

        private Task NotConnected() => NotConnected<bool>();

        private Task<T> NotConnected<T>()
        {
            ThrowIfDisposed();
            return Task.FromException<T>(new CPDException($"{Address} is not connected."));
        }
    }
}
