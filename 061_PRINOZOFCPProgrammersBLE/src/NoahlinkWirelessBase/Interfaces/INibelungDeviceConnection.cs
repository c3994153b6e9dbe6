/*
 * Contract for one BLE connection to a remote device through a Nibelung programmer. It covers
 * connecting and disconnecting, discovering services, characteristics and descriptors, reading and
 * writing values, enabling indications or notifications, bonding, and tuning link parameters.
 * Disconnect and notification events use the async handler delegate, which also receives a
 * cancellation token. Discovery results come back as read-only collections, and every asynchronous
 * member accepts an optional cancellation token.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Enums;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

public interface INibelungDeviceConnection : IDisposable
{
	/// <summary>
	/// These handlers return Task, so whoever raises the event can await each subscriber.
	/// </summary>
	public event INibelungEventHandler.AsyncEventHandler<EventArgs> OnDisconnect;
	public event INibelungEventHandler.AsyncEventHandler<EventArgs> OnNotification;

	public bool IsConnected { get; }
	public bool IsBonded { get; }
	public int MtuSize { get; }
	public string Address { get; }
	public NibelungAddressType AddressType { get; }
	public ReadOnlyCollection<INibelungService> Services { get; }

	public Task CancelConnectionAsync(CancellationToken cancellationToken = default(CancellationToken));

	public void ClearAllPublicHandlers();

	/// <summary>
	/// Intervals are doubles while latency and supervision timeout are ushort, and phy2M defaults
	/// to false. Unlike UpdateConnectionParametersMsAsync, these parameter names carry no unit
	/// suffix.
	/// </summary>
	public Task ConnectAsync(double minConnectionInterval, double maxConnectionInterval, ushort latency, bool highPriority,
		ushort supervisionTimeout, CancellationToken cancellationToken = default(CancellationToken), bool phy2M = false);

	public Task DisconnectAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Descriptor discovery is scoped to one characteristic, just as characteristic discovery is
	/// scoped to one service.
	/// </summary>
	public Task<ReadOnlyCollection<INibelungDesciptor>> DiscoverAllDescriptorsAsync(INibelungCharacteristic characteristic,
		CancellationToken cancellationToken = default(CancellationToken));

	public Task<ReadOnlyCollection<INibelungCharacteristic>> DiscoverAllCharacteristicsAsync(INibelungService service,
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Filters characteristic discovery by UUID but still returns a collection.
	/// </summary>
	public Task<ReadOnlyCollection<INibelungCharacteristic>> DiscoverCharacteristicsUuidAsync(INibelungService service, Uuid uuid,
		CancellationToken cancellationToken = default(CancellationToken));

	public Task<ReadOnlyCollection<INibelungService>> DiscoverPrimaryServicesAsync(
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Returns a single service for the UUID rather than a collection.
	/// </summary>
	public Task<INibelungService> DiscoverServiceAsync(Uuid uuid, CancellationToken cancellationToken = default(CancellationToken));

	public Task EnableIndicationsAsync(INibelungCharacteristic characteristic,
		CancellationToken cancellationToken = default(CancellationToken));

	public Task EnableNotificationsAsync(INibelungCharacteristic characteristic,
		CancellationToken cancellationToken = default(CancellationToken));

	public void ForgetServices();
	/// <summary>
	/// Synchronous, unlike most members, and returns the parameters as a read-only list of ushort
	/// values.
	/// </summary>
	public ReadOnlyCollection<ushort> GetConnectionParameters();

	public Task<int> GetRssiAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Requests 512 unless told otherwise and returns an int, separately from the MtuSize property.
	/// </summary>
	public Task<int> NegotiateMTUAsync(ushort mtuSize = 512, CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Produces an IBleDeviceIdentity as the bonding result.
	/// </summary>
	public Task<IBleDeviceIdentity> PerformBondingAsync(CancellationToken cancellationToken = default(CancellationToken));

	public Task<ReadOnlyCollection<byte>> ReadCharacteristicValueAsync(INibelungCharacteristic characteristic,
		CancellationToken cancellationToken = default(CancellationToken));

	public Task<DeviceAddress> ReadPeerResolvablePrivateAddressAsync(
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Takes a full device identity and returns an int result.
	/// </summary>
	public Task<int> ResolveDeviceIdentityAsync(IBleDeviceIdentity deviceIdentity,
		CancellationToken cancellationToken = default(CancellationToken));

	public Task SetPhyAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Intervals and supervision timeout are in milliseconds, as the names say; latency stays a
	/// ushort.
	/// </summary>
	public Task UpdateConnectionParametersMsAsync(double minConnectionIntervalMs, double maxConnectionIntervalMs, ushort latency,
		ushort supervisionTimeoutMs, CancellationToken cancellationToken = default(CancellationToken));

	public Task UpdatePacketLengthAsync(int requestedLength,
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Writes with a response by default; pass withResponse false to write without one.
	/// </summary>
	public Task WriteValueAsync(INibelungCharacteristic characteristic, byte[] value, bool withResponse = true,
		CancellationToken cancellationToken = default(CancellationToken));
}
