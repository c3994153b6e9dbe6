/*
 * Disposable factory that lists attached Nibelung programmers and creates a connection instance
 * from a serial number.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWirelessBase.Interfaces;

public interface INibelungProgrammerConnectionFactory : IDisposable
{
	public Task<INibelungProgrammerConnection> CreateDeviceInstanceAsync(string serialNumber);

	/// <summary>
	/// Enumeration requires a cancellation token; none is defaulted.
	/// </summary>
	public Task<ReadOnlyCollection<INibelungEnumeratedDevice>> EnumerateDevicesAsync(CancellationToken cancellationToken);
}
