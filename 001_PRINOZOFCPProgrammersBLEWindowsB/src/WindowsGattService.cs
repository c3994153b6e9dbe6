/*
 * Wraps one WinRT GATT service of a known device. Access is requested and the service opened once,
 * under an async lock, before any characteristic lookup. Characteristics found one at a time by
 * UUID, or all at once, are wrapped and cached in a dictionary under a plain lock, so later
 * lookups skip the device. A flag records when the full set has been read, and Dispose releases
 * the underlying service once.
 */
using System.Runtime.Versioning;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nito.AsyncEx;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using WinRT;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth;

[SupportedOSPlatform("windows10.0.16299.0")]
public sealed class WindowsGattService : IWindowsGattService
{
	private readonly GattDeviceService _service;
	private readonly ICategorizedLogger _log;
	private readonly DeviceAddressAndType _deviceAddressAndType;
	/// <summary>
	/// An async lock rather than a monitor, because the access and open calls are awaited while it
	/// is held; concurrent callers queue, and the later ones find access already granted.
	/// </summary>
	private readonly AsyncLock _stateChangesLock = new();
	/// <summary>
	/// Stays null until the first characteristic is found; keyed by characteristic UUID and read
	/// and written only under _characteristicListLock.
	/// </summary>
	private Dictionary<Uuid, IWindowsGattCharacteristic>? _characteristics;
	/// <summary>
	/// Guards both the cache and the all-discovered flag, so a reader never sees the flag set with
	/// a stale dictionary.
	/// </summary>
	private readonly object _characteristicListLock = new();
	/// <summary>
	/// Set only after access and open both succeed; if either throws, it stays false and the next
	/// call tries again.
	/// </summary>
	private bool _accessGranted;
	private bool _disposed;
	private bool _allCharacteristicsDiscovered;

	public Uuid ServiceUuid { get; }

	public bool AllCharacteristicsDiscovered
	{
		get
		{
			lock (_characteristicListLock)
				return _allCharacteristicsDiscovered;
		}
		private set
		{
			lock (_characteristicListLock)
				_allCharacteristicsDiscovered = value;
		}
	}

	public WindowsGattService(
		GattDeviceService service,
		ICategorizedLogger log,
		DeviceAddressAndType deviceAddressAndType)
	{
		_service = service.ThrowIfNull();
		_log = log.ThrowIfNull();
		_deviceAddressAndType = deviceAddressAndType;
		ServiceUuid = _service.Uuid.ToUuid();
	}

	public async Task RequestAccessAndOpenInExclusiveWriteModeIfRequiredAsync()
	{
		using var lockHandle = await _stateChangesLock.LockAsync()
			.ConfigureAwait(false);

		if (!_accessGranted)
		{
			try
			{
				_log.Debug($"{_deviceAddressAndType}: Calling {nameof(_service.RequestAccessAsync)}");
				var status = await _service.RequestAccessAsync().AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout)
					.ConfigureAwait(false);
				if (status != DeviceAccessStatus.Allowed)
					throw new BleProgrammerCommunicationException($"Received status {status} in response to requesting access on service {ServiceUuid}");
			}
			finally
			{
				_log.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(_service.RequestAccessAsync)}");
			}

			try
			{
				_log.Debug($"{_deviceAddressAndType}: Calling {nameof(_service.OpenAsync)}");
				// The service is opened in shared read-only mode.
				var status = await _service.OpenAsync(GattSharingMode.SharedReadOnly).AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout)
					.ConfigureAwait(false);
				// AlreadyOpened counts as success, so a service that is already open does not fail
				// this step.
				if (status != GattOpenStatus.Success && status != GattOpenStatus.AlreadyOpened)
					throw new BLEDeviceCommunicationException($"Received status {status} in response to opening service {ServiceUuid}");
			}
			finally
			{
				_log.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(_service.OpenAsync)}");
			}
		}

		_accessGranted = true;
	}

	public async Task<IWindowsGattCharacteristic?> GetCharacteristicByUuidAsync(Uuid uuid)
	{
		uuid.ThrowIfNull();

		// A hit here comes from an earlier single lookup or from full discovery, so no device
		// traffic is needed.
		if (TryGetDiscoveredCharacteristic(uuid, out var characteristic))
			return characteristic;

		await RequestAccessAndOpenInExclusiveWriteModeIfRequiredAsync()
			.ConfigureAwait(false);

		GattCharacteristicsResult characteristicsResult;
		try
		{
			_log.Debug($"{_deviceAddressAndType}: Calling {nameof(_service.GetCharacteristicsForUuidAsync)}");
			// Uncached makes Windows query the device rather than return its cached attribute
			// table.
			characteristicsResult = await _service.GetCharacteristicsForUuidAsync(uuid.ToWindowsGuid(), BluetoothCacheMode.Uncached).AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout)
				.ConfigureAwait(false);
		}
		finally
		{
			_log.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(_service.GetCharacteristicsForUuidAsync)}");
		}

		// A missing attribute means the characteristic is absent, so the method reports null
		// instead of throwing.
		if (characteristicsResult.Status == GattCommunicationStatus.ProtocolError &&
		    characteristicsResult.ProtocolError == GattProtocolError.AttributeNotFound)
		{
			return null;
		}

		if (characteristicsResult.Status != GattCommunicationStatus.Success)
			throw new BLEDeviceCommunicationException($"Received status {characteristicsResult.Status} in response to enumerating characteristics of service {ServiceUuid}");

		if (characteristicsResult.Characteristics.Count == 0)
			return null;
		var x = characteristicsResult.Characteristics.SingleOrDefault();
		var ch = new WindowsGattCharacteristic(this, x, _log, _deviceAddressAndType);

		lock (_characteristicListLock)
		{
			_characteristics ??= new Dictionary<Uuid, IWindowsGattCharacteristic>();
			// This overwrites any entry already present; two callers that both miss the cache for
			// the same UUID leave the last wrapper stored.
			_characteristics[uuid] = ch;
		}

		return ch;
	}

	public async Task<IReadOnlyCollection<IWindowsGattCharacteristic>> GetAllCharacteristicsAsync()
	{
		// A first check under the lock returns the cache without any device call once full
		// discovery has finished.
		lock (_characteristicListLock)
		{
			if (_allCharacteristicsDiscovered)
				return _characteristics?.Values.ToList() ?? new List<IWindowsGattCharacteristic>();
		}

		await RequestAccessAndOpenInExclusiveWriteModeIfRequiredAsync()
			.ConfigureAwait(false);

		GattCharacteristicsResult result;
		try
		{
			_log.Debug($"{_deviceAddressAndType}: Calling {nameof(_service.GetCharacteristicsAsync)}");
			result = await _service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached).AsTask().WithTimeout(WindowsBluetoothAidConnection.ArbitraryWindowsApiTimeout)
				.ConfigureAwait(false);
		}
		finally
		{
			_log.Debug($"{_deviceAddressAndType}: Control returned from calling {nameof(_service.GetCharacteristicsAsync)}");
		}

		if (result.Status != GattCommunicationStatus.Success)
			throw new BLEDeviceCommunicationException($"Received status {result.Status} in response to enumerating characteristics of service {ServiceUuid}");

		lock (_characteristicListLock)
		{
			if (_allCharacteristicsDiscovered) // Another concurrent call may have completed discovery meanwhile.
				return _characteristics?.Values.ToList() ?? new List<IWindowsGattCharacteristic>();

			// The flag is set inside the same lock that replaces the dictionary, so readers see
			// both together.
			_allCharacteristicsDiscovered = true;
			var characteristics = result.Characteristics.ToList();

			// Filter duplicated characteristic search results.
			if (ServiceUuid == Uuid.ParseFromHexString("184F"))
			{
				// Every 2BC8 result after the first is removed. For example, [A(2BC8), B, C(2BC8)]
				// becomes [A, B]. Except is a set operation, so repeated entries also collapse.
				characteristics = characteristics.Except(characteristics.Where(x => x.Uuid.ToUuid() == Uuid.ParseFromHexString("2BC8")).Skip(1)).ToList();
			}

			IWindowsGattCharacteristic CreateCharacteristic(GattCharacteristic x) => new WindowsGattCharacteristic(this, x, _log, _deviceAddressAndType);

			try
			{
				// ToDictionary throws ArgumentException if two wrappers report the same
				// CharacteristicUuid, which the catch logs and rethrows.
				_characteristics = characteristics.Select(
					CreateCharacteristic)
					.ToDictionary(x => x.CharacteristicUuid, x => x);
			}
			catch (ArgumentException ex)
			{
				_log.Error($"Something was likely wrong with the GUID or UUID conversion when discovering all characteristics of {_service.Uuid}", ex);
				throw;
			}

			return _characteristics.Values.ToArray();
		}
	}

	/// <returns><see langword="true"/> if the characteristic is discovered. <paramref name="characteristic"/> will be <see langword="null"/> if this returns <see langword="false"/>.</returns>
	public bool TryGetDiscoveredCharacteristic(Uuid characteristicUuid, out IWindowsGattCharacteristic? characteristic)
	{
		characteristic = null;
		lock (_characteristicListLock)
		{
			// A null dictionary gives null, which is not true, so a missing cache also returns
			// false with characteristic left null.
			if (_characteristics?.TryGetValue(characteristicUuid, out characteristic) != true)
				return false;
		}

		return true;
	}

	public void Dispose()
	{
		// Repeat calls do nothing once disposal has run.
		if (_disposed) return;

		try
		{
			_log.Debug($"{_deviceAddressAndType}: Disposing the {nameof(GattDeviceService)}");
			// Any exception from disposing the WinRT service is swallowed, so Dispose itself does
			// not throw from this call.
			_service?.Dispose();
		}
		catch
		{
		}
		finally
		{
			_log.Debug($"{_deviceAddressAndType}: Control returned from disposing the {nameof(GattDeviceService)}");
		}

		_disposed = true;
	}
}
