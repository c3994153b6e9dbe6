/*
 * Creates Windows BLE programmer connections and lists the Bluetooth adapters usable as
 * transceivers, with both paths gated by the same compatibility check. When the feature is off or
 * Windows is too old, creation throws and enumeration returns an empty list. Enumeration takes
 * each adapter found by WinRT and matches its VID/PID and ID against natively reported connected
 * adapters to get a better name. It then requires the adapter to be available through WMI and
 * enabled, and opens it. Any device failing a step is logged and skipped rather than ending the
 * scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

[SupportedOSPlatform("windows10.0.16299.0")]
public class WindowsBluetoothTransceiverFactory : BleTransceiverFactory
{
	private readonly ICategorizedLogger _log;
	private readonly IWindowsBluetoothCompatibility _compatibility;

	/// <summary>
	/// Create a Transceiver Factory for <see cref="WindowsBluetoothProgrammer"/>.
	/// </summary>
	public WindowsBluetoothTransceiverFactory()
		: this(null, Common.Logging.Logger.Common().BindCategory("WindowsBLE")) { }

	/// <summary>
	/// Create a Transceiver Factory for <see cref="WindowsBluetoothProgrammer"/>.
	/// </summary>
	public WindowsBluetoothTransceiverFactory(ICategorizedLogger log)
		: this(null, log) { }

	/// <summary>
	/// Create a Transceiver Factory for <see cref="WindowsBluetoothProgrammer"/>.
	/// </summary>
	public WindowsBluetoothTransceiverFactory(IWindowsBluetoothCompatibility? compatibility, ICategorizedLogger log)
	: base(log)
	{
		// A null compatibility falls back to the shared Common instance, the same one the detector
		// reads the Windows version from.
		_compatibility = compatibility ?? WindowsBluetoothCompatibility.Common;
		// The base class receives the log argument as given, possibly null, while this class uses
		// the fallback logger.
		_log = log ?? Common.Logging.Logger.Common().BindCategory("WindowsBLE");
	}

	protected override ProgrammerType ProgrammerType => ProgrammerType.WindowsBluetooth;

	/// <inheritdoc/>
	[SupportedOSPlatform("windows10.0.16299.0")]
	public override Task<IBleProgrammerConnection> CreateAsync(FCP.Programmers.Connection.BleTransceiverInfo info)
	{
		info.ThrowIfNull();

		// Either the feature flag or the minimum Windows version failing makes creation throw,
		// unlike enumeration, which returns nothing.
		if (_compatibility.IsEnabled is false || _compatibility.IsWindowsRecentEnoughToSupportBleProgramming is false)
		{
			throw new InvalidOperationException($"Cannot create a {nameof(WindowsBluetoothProgrammerConnection)}, feature enabled: {_compatibility.IsEnabled}, Windows meets minimum version: {_compatibility.IsWindowsRecentEnoughToSupportBleProgramming}");
		}

		// Runs after the compatibility check, so on an unsupported system that error is reported
		// first.
		if (string.IsNullOrEmpty(info.Port))
		{
			throw new ArgumentException("BleTransceiverInfo.Port cannot be null or empty.");
		}

		// No I/O happens here; the connection is built synchronously and wrapped in a completed
		// task.
		return Task.FromResult<IBleProgrammerConnection>(new WindowsBluetoothProgrammerConnection(info, _compatibility.WindowsVersion, _log));
	}

	/// <inheritdoc/>
	[SupportedOSPlatform("windows10.0.16299.0")]
	public override async Task<IReadOnlyCollection<FCP.Programmers.Connection.BleTransceiverInfo>> GetConnectedTransceiversAsync(CancellationToken cancellationToken = default)
	{
		if (_compatibility.IsEnabled is false || _compatibility.IsWindowsRecentEnoughToSupportBleProgramming is false)
		{
			return Array.Empty<FCP.Programmers.Connection.BleTransceiverInfo>();
		}

		var visibleDevices = await DeviceInformation.FindAllAsync(BluetoothAdapter.GetDeviceSelector()).AsTask().ConfigureAwait(false);
		// Fetched once and reused for every device in the loop.
		var bluetoothDevicesByVidAndPid = WindowsBluetoothPlatformInvokes.GetConnectedAndFunctioningBluetoothAdapters(_log);

		// The capacity is an upper bound; skipped devices leave the result shorter.
		var info = new List<FCP.Programmers.Connection.BleTransceiverInfo>(visibleDevices.Count);

		foreach (var deviceInfo in visibleDevices)
		{
			var deviceName = deviceInfo.Name;
			if (!WindowsBluetoothPlatformInvokes.TryExtractVidPidAndIdFromStringByRegex(deviceInfo.Id, out var vidAndIdFromBluetoothAdapter))
			{
				_log.Info($"Could not extract the VID/PID and ID from the Id string {deviceInfo.Id}");
				continue;
			}

			var (vidAndPid, id) = vidAndIdFromBluetoothAdapter;

			// With no natively reported adapters, every device is skipped, so the result is empty.
			if (bluetoothDevicesByVidAndPid.Count is 0)
			{
				continue;
			}

			var (name, _, _, _) = bluetoothDevicesByVidAndPid.FirstOrDefault(x => x.VidAndPid == vidAndPid && x.Id == id);
			// A match needs both VID/PID and ID to be equal, and only a non-empty matched name
			// replaces the WinRT name.
			if (!string.IsNullOrEmpty(name))
			{
				deviceName = name;
			}

			// This WMI device id becomes the third field of the stored info.
			var wmiDeviceId = WindowsBluetoothPlatformInvokes.GetWmiDeviceIdIfDeviceIsAvailable(vidAndPid, id, _log);
			if (string.IsNullOrEmpty(wmiDeviceId))
			{
				_log.Warn($"Could not locate device {deviceName} at {vidAndPid}:{id} using WMI, the device is not available.");
				continue;
			}
			else
			{
				_log.Info($"Device {deviceName} at {vidAndPid}:{id} is availble in WMI using DeviceId {wmiDeviceId}");
			}

			// Checked after the WMI lookup, so a disabled device still logs its WMI availability
			// before being skipped.
			if (!deviceInfo.IsEnabled)
			{
				_log.Info($"Unable to create an adapter for device {deviceName} at {vidAndPid}:{id}, the device information instance reports that it is disabled.");
				continue;
			}

			try
			{
				var bluetoothAdapter = await WindowsBluetoothPlatformInvokes.GetAdapterFromIdAsync(deviceInfo.Id, _log).ConfigureAwait(false);

				if (bluetoothAdapter is not null)
				{
					// Stores the opened adapter's DeviceId rather than the enumerated
					// deviceInfo.Id; a null adapter is skipped without logging.
					info.Add(new FCP.Programmers.Connection.BleTransceiverInfo(bluetoothAdapter.DeviceId, deviceName, wmiDeviceId, BleTransceiverType.WindowsBluetooth));
				}
			}
			catch (Exception ex)
			{
				// Catching per device lets one failing adapter be skipped while the rest are still
				// enumerated.
				_log.Info($"Caught {ex.Message} attempting to open device {deviceName} at {vidAndPid}:{id}, skipping it.", ex);
			}
		}

		return info;
	}
}
