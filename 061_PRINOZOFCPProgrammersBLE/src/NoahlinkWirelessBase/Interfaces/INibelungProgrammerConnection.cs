using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Enums;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

/// <summary>
/// Session with one programmer over USB. It must be disposed to release the device.
/// </summary>
public interface INibelungProgrammerConnection : IDisposable
{
	/// <summary>
	/// Programmer's identity resolving key.
	/// </summary>
	public ReadOnlyCollection<byte> IdentityResolvingKey { get; }
	/// <summary>
	/// Reports whether the session is currently open.
	/// </summary>
	public bool IsOpen { get; }

	/// <summary>
	/// Raised when the USB link is lost.
	/// </summary>
	public event INibelungEventHandler.AsyncEventHandler<EventArgs> OnUsbDisconnect;
	/// <summary>
	/// Raised when the list of scanned devices changes.
	/// </summary>
	public event INibelungEventHandler.AsyncEventHandler<EventArgs> OnScannedDevicesUpdates;

	/// <summary>
	/// Device information for this programmer.
	/// </summary>
	public INibelungEnumeratedDevice NibelungDeviceInfo { get; }
	/// <summary>
	/// LED control for this programmer.
	/// </summary>
	public INibelungLedControl NibelungLedControl { get; }

	/// <summary>
	/// Creates a connection object only. No link is made until ConnectAsync is called on it.
	/// </summary>
	public INibelungDeviceConnection CreateBleDevice(DeviceAddress deviceAddress, NibelungAddressType nibelungAddressType);

	/// <summary>
	/// Returns null if the device information cannot be read.
	/// </summary>
	public Task<INibelungEnumeratedDevice?> DeviceInfoAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Returns null if LED control is not available.
	/// </summary>
	public Task<INibelungLedControl?> GetLedAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Returns null if the local address cannot be read.
	/// </summary>
	public Task<DeviceAddress?> GetLocalBluetoothAddressAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Must run before scanning or connecting. It sets the static random address and the IRK the
	/// programmer uses.
	/// </summary>
	public Task InitializeAsync(DeviceAddress staticRandomAddress, byte[] irk,
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Disables the default no-auto-discard behavior and configured the software to
	/// keep around the specified number of connections until the connection disconnects
	/// and only prioritize connections on the high priority list.
	/// <para/>
	/// Note that there are reserved connection slots for high priority connections, defined as
	/// connections explicitly added to this high priority list.
	/// </summary>
	/// <param name="numberOfHighPriorityConnections">The number of the total available connections for which the softwhare can only use for high priority connections.</param>
	/// <param name="numberOfLowPriorityConnections">The number of the total available connections that do not have any reserved connections.</param>
	public Task SetConnectionPolicyAsync(int numberOfHighPriorityConnections,
		int numberOfLowPriorityConnections, float minConnectionIntervalMs,
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// A null value leaves that timeout unchanged.
	/// </summary>
	public void SetHciCommandTimeout(NibelungHciCommandType hciCommand, TimeSpan? commandStatusTimeout,
		TimeSpan? commandCompletedTimeout);

	/// <summary>
	/// If once is true, each device is reported only once. If active is true, scan requests are
	/// sent.
	/// </summary>
	public Task StartScanningAsync(bool once, bool active, TimeSpan duration,
		CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Stops a scan that is running.
	/// </summary>
	public Task StopScanningAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	/// Completes when scanning stops, and reports why it stopped.
	/// </summary>
	public Task<NibelungScanStopReason> WaitForScanAsync(CancellationToken cancellationToken);
}
