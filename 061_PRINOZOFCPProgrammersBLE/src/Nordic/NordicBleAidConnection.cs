/*
 * Wraps one BLE peripheral, reached through a dongle, as a programmer connection. It covers
 * connecting, encryption with stored bond keys, GATT service and characteristic discovery, reads,
 * writes, subscriptions and disconnect handling. ConnectAsync holds the resolving-list reader lock
 * and the disconnect-handler lock, loads any known keys into the dongle, opens the link and then
 * tries to encrypt. On a security error it clears the keys on both sides and reconnects once.
 * Disconnects come either from a local call, which waits for the peripheral's event, or from that
 * event alone, and both run one cleanup that raises Disconnected at most once between connect
 * attempts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.Central;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Peripheral;

namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
	/// <summary>
	/// The instance subscribes to the peripheral's disconnect event in the constructor and
	/// unsubscribes only in Dispose, so one instance tracks one peripheral for its whole lifetime.
	/// </summary>
	public sealed class NordicBleAidConnection : IExtendedBleDeviceConnection
	{
		/// <summary>
		/// Prefix added to every line LogString sends to the BLE log.
		/// </summary>
		private const string LogHeader = "Nordic AidConnection: ";

		/// <summary>
		/// Packet size requested through SetConnDataLength after each open.
		/// </summary>
		private const int OptimalMaxPacketSizeInBytes = 251;

		/// <summary>
		/// Transmit time passed with the packet size to SetConnDataLength.
		/// </summary>
		private const int DataLengthExtensionTransmitTime = 2120;

		/// <summary>
		/// Set true by each ConnectInternal and cleared the first time
		/// LogAndInvokeDisconnectedEvent fires, so the local cleanup and the peripheral's event
		/// cannot both raise Disconnected for one link.
		/// </summary>
		private bool _disconnectEventCanBeRaisedForLastDisconnect = true;
		/// <summary>
		/// Serializes ConnectAsync against PerformDisconnectStateCleanupAsync; AsyncLock is not
		/// reentrant, which is why the connect retry path releases its handle before calling the
		/// cleanup.
		/// </summary>
		private readonly AsyncLock _disconnectHandlerLock = new AsyncLock();

		private readonly object _waitingForDisconnectEventLock = new object();
		/// <summary>
		/// True only while a local disconnect waits for the peripheral's disconnect event; read and
		/// written under its lock so the event handler and the waiting cleanup agree on which of
		/// them does the cleanup.
		/// </summary>
		private bool _waitingForDisconnectEvent;

		/// <summary>
		/// Reset before each locally waited close and set by the event handler when that close is
		/// acknowledged.
		/// </summary>
		private readonly AsyncManualResetEvent _disconnectEvent = new AsyncManualResetEvent();

		private readonly IBLEPeripheral _peripheral;

		/// <summary>
		/// Taken as a reader for the whole connect sequence and, from EncryptAsync, around pairing.
		/// </summary>
		private readonly IInternalNordicResolvingListLock _resolvingListLock;

		private readonly INordicBLEDongle _dongle;

		/// <summary>
		/// Last requested interval, timeout and latency; set by ConnectAsync and
		/// UpdateConnectionParametersAsync, read when opening and when bounding the disconnect
		/// wait, and null until one of those runs.
		/// </summary>
		private IBleConnectionParameters _connectionSettings;
		private readonly ICategorizedLogger _log;

		/// <summary>
		/// Guards _bondKeys and _asDeviceIdentity together so DeviceIdentity always matches the
		/// current keys.
		/// </summary>
		private readonly object _deviceIdentityLock = new object();
		private readonly IBleProgrammerIdentityDictionary _programmerIdentityStore;
		/// <summary>
		/// Identity derived from _bondKeys; null whenever _bondKeys is null.
		/// </summary>
		private IBleDeviceIdentity _asDeviceIdentity;
		private IPeripheralSecretStore _bondKeys;

		private bool _disposed;

		public bool IsEncrypted
		{
			get
			{
				// Encryption is judged by the Bonded flag on an open link, so a link that is
				// secured but reports no bond reads as false.
				return _peripheral.IsOpen && _peripheral.SecurityState.HasFlag(SecurityFlags.Bonded);
			}
		}

		public bool BondExists
		{
			get
			{
				// Counts a bond when an LTK array is present, even an empty one; ConnectAsync
				// separately requires a non-empty LTK before it tries to encrypt.
				return (BondKeys?.LTK != null);
			}
		}

		public bool IsIdentified
		{
			get
			{
				// Identified means an IRK array is present in the current keys.
				return (BondKeys?.IRK != null);
			}
		}

		/// <summary>
		/// Reflects the MTU exchange done in ConnectInternal.
		/// </summary>
		public int MaximumTransmissionUnit => _peripheral.MTU;

		/// <summary>
		/// Setting the keys recomputes the device identity under the same lock; null clears both
		/// fields.
		/// </summary>
		private IPeripheralSecretStore BondKeys
		{
			get
			{
				lock (_deviceIdentityLock)
				{
					return _bondKeys;
				}
			}
			set
			{
				lock (_deviceIdentityLock)
				{
					_bondKeys = value;
					if (value != null)
					{
						_asDeviceIdentity = DeviceIdentityConverter.CreateDeviceIdentityFromPeripheralSecretStore(value);
					}
					else
					{
						_asDeviceIdentity = null;
					}
				}
			}
		}

		public IBleDeviceIdentity DeviceIdentity
		{
			get
			{
				lock (_deviceIdentityLock)
				{
					return _asDeviceIdentity;
				}
			}
		}

		public event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;
		public event EventHandler<DeviceIdentifiedEventArgs> DeviceIdentified;

		public event EventHandler Connected;

		public DeviceAddress Address { get; }

		private readonly ConcurrentDictionary<ushort, IGATTService> _notificationHandleToServiceCache = new ConcurrentDictionary<ushort, IGATTService>();

		#region IPhysicalDeviceConnection

		public DateTimeOffset ConnectionStartTime => DateTimeOffset.UtcNow;

		public Side Side => Side.Both;

		public bool IsWireless => true;

		#endregion // IPhysicalDeviceConnection

		#region IProgrammerConnection

		public IHasSerialNumber ProgrammerId { get; }

		#endregion // IProgrammerConnection

		#region IHasDeviceAddress

		public DeviceAddress DeviceAddress => Address;

		#endregion // IHasDeviceAddress

		#region IHasSignalStrength

		/// <summary>
		/// Blocks the caller on the async RSSI read; gives 0 when the link is closed or the read
		/// fails.
		/// </summary>
		public int SignalStrength => GetConnectionStrengthAsync().AwaitSynchronously();

		#endregion // IHasSignalStrength

		public event EventHandler<BluetoothDeviceDisconnectedEventArgs> Disconnected;

		/// <summary>
		/// Required dependencies throw when null and the logger falls back to the shared BLE
		/// category. The address prefers the identity address over the last advertising address,
		/// and the disconnect handler is attached here for the instance's lifetime.
		/// </summary>
		public NordicBleAidConnection(
			IBleProgrammerIdentityDictionary programmerIdentityStore,
			INordicBLEDongle dongle,
			IInternalNordicResolvingListLock resolvingListLock,
			string programmerIdentifier,
			IBLEPeripheral peripheral,
			IPeripheralSecretStore bondKeys = null,
			ICategorizedLogger log = null)
		{
			_programmerIdentityStore = programmerIdentityStore.ThrowIfNull(nameof(programmerIdentityStore));
			_dongle = dongle.ThrowIfNull(nameof(dongle));
			_resolvingListLock = resolvingListLock.ThrowIfNull(nameof(resolvingListLock));
			ProgrammerId = new ProgrammerSerialNumber(programmerIdentifier);
			_peripheral = peripheral.ThrowIfNull(nameof(peripheral));
			// Goes through the setter, so a passed key store also yields DeviceIdentity straight
			// away.
			BondKeys = bondKeys;
			_log = log ?? Logger.Common().BindCategory("BLE");

			// If the peripheral have resolved its identity (IRK is set to >0 bytes) then always prefer using that
			Address = _peripheral.IdentityAddress?.ToDeviceAddress() ?? _peripheral.LastKnownAdvertisingAddress.ToDeviceAddress();
			_peripheral.DeviceDisconnected += PeripheralDeviceDisconnected;
		}

		#region Connection related APIs

		/// <summary>
		/// Blocks until the async connect finishes, using the peripheral's current link parameters.
		/// </summary>
		public void Connect()
		{
			ConnectAsync().AwaitSynchronously();
		}

		/// <summary>
		/// Reuses the parameters the peripheral currently reports, so a reconnect keeps its
		/// interval, timeout and latency.
		/// </summary>
		public Task ConnectAsync()
		{
			var connectionSettings = GetCurrentConnectionParameters();
			return ConnectAsync(connectionSettings.ConnectionInterval, connectionSettings.SupervisionTimeout, connectionSettings.Latency);
		}

		public bool IsConnected()
		{
			// Assumption is that if the device is open, communication has occurred so the device is connected. This may not be accurate when the device shuts down though.
			return _peripheral?.IsOpen ?? false;
		}

		public Task<bool> IsConnectedAsync()
		{
			return Task.FromResult(_peripheral?.IsOpen ?? false);
		}

		/// <summary>
		/// True when the discovery service UUID is found; false when closed or when discovery
		/// throws.
		/// </summary>
		public Task<bool> IsZenrovioAidAsync()
		{
			return DiscoverServiceAsync(ZenrovioBleUuids.HearingDeviceDiscoveryService);
		}

		/// <summary>
		/// Returns at once on an open link without raising Connected. Connected is raised only
		/// after both locks are released and the full sequence, including any retry, has succeeded.
		/// </summary>
		public async Task ConnectAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
		{
			_log.Info($"{nameof(ConnectAsync)} called for {_peripheral.MACAddress} (if known - identity address: {_peripheral.IdentityAddress}, advertising address: {_peripheral.LastKnownAdvertisingAddress}");
			if (_peripheral.IsOpen)
			{
				return;
			}

			// Use a reader-lock to get atomic access to the list of bond keys at the time of connection
			using (await _resolvingListLock.AcquireClearResolvingListLockAsReaderAsync().ConfigureAwait(false))
			using (var disconnectHandlerLockHandle = await _disconnectHandlerLock.LockAsync().ConfigureAwait(false))
			{
				// Snapshot taken under both locks; the later steps work on this local rather than
				// re-reading BondKeys.
				IPeripheralSecretStore maybeKeys = BondKeys;

				try
				{
					// If keys are known, load them to the dongle
					if (maybeKeys != null)
					{
						// Known keys go to the dongle before the link opens so they are in place
						// for this peer.
						await _dongle.WritePeerSecretToStoreAsync(maybeKeys).ConfigureAwait(false);
					}

					// Stored before ConnectInternal, which reads it for the parameter update and
					// the open timeout.
					_connectionSettings = new BleConnectionParameters(connectionInterval, supervisionTimeout, latency);
					await ConnectInternal().ConfigureAwait(false);

					// If keys weren't present locally before, get them afterwards if present and persist them
					if (maybeKeys == null)
					{
						// Keys the peripheral holds after opening become the connection's keys;
						// they may still be null.
						BondKeys = maybeKeys = await _peripheral.GetPeripheralKeysIfPresentAsync().ConfigureAwait(false);
					}

					// If keys are locally stored at the programmer (either were already, or were acquired above)
					// then attempt to encrypt, and if that fails, clear the keys and connect again
					if ((maybeKeys?.LTK?.Any()).GetValueOrDefault())
					{
						// Bonded, give device time to setup
						await Task.Delay(TimeSpan.FromMilliseconds(250)).ConfigureAwait(false);
						// Only security errors start the recovery path; other exceptions
						// propagate, and the BLE library's own exception type is logged and
						// rethrown by the outer catch.
						try
						{
							// Both flags are false: the reader lock is already held here, and the
							// recovery below disconnects and clears keys itself.
							await EncryptImplementationAsync(false, false).ConfigureAwait(false);
						}
						catch (SecurityManagerException ex)
						{
							LogString(FormattableString.Invariant($"Received security error code {ex.SecurityManagerErrorCode} on connection attempt to {Address}, bond keys were likely cleared on the peripheral."));
							LogString(FormattableString.Invariant($"Clearing our stored keys, disconnecting, and trying to connect again to {Address}"));
							// Released early because PerformDisconnectStateCleanupAsync takes the
							// same lock; the rest of the retry runs without the handler lock.
							disconnectHandlerLockHandle.Dispose();

							// Disconnect and wait for connection to be closed from dongle
							await PerformDisconnectStateCleanupAsync((BluetoothErrorCode)ex.SecurityManagerErrorCode, true).ConfigureAwait(false);

							// IRK saved before BondKeys is cleared so it can be put back on the
							// resolving list below; maybeKeys is non-null here because its LTK was
							// checked.
							var currentIrk = maybeKeys?.IRK;
							IBLEAddr currentAddress = maybeKeys.PeerAddress;

							// Make sure we convert keys from either "identity address"
							// back to their original type so the entry can be removed.
							if (currentAddress.AddrType == AddressType.PublicId)
							{
								// Identity address types map back to plain Public or Random with
								// the same physical address so the dongle finds the entry to
								// delete; other types pass through unchanged.
								currentAddress = new BLEAddr
								{
									AddrType = AddressType.Public,
									PhysicalAddress = maybeKeys.PeerAddress.PhysicalAddress,
								};
							}
							else if (currentAddress.AddrType == AddressType.RandomId)
							{
								currentAddress = new BLEAddr
								{
									AddrType = AddressType.Random,
									PhysicalAddress = maybeKeys.PeerAddress.PhysicalAddress
								};
							}

							// A failed delete is only logged and the reconnect still goes ahead.
							try
							{
								await _dongle.ClearBondKeysByAddressAsync(currentAddress).ConfigureAwait(false);
							}
							catch (Exception e)
							{
								_log.Debug($"Caught {e.Message} attempting to clear bond keys for {currentAddress}", ex);
							}

							// Clear keys, reconnect and try to bond.
							BondKeys = null;

							// Re-adds the identity address with its IRK only when the IRK has at
							// least one non-zero byte, so the reconnect can still resolve the
							// peer's private address without the old LTK.
							if (_peripheral.IdentityAddress != null && currentIrk != null && currentIrk.Any(x => x != 0))
							{
								await _dongle.AddEntryToResolvingListAsync(_peripheral.IdentityAddress, currentIrk).ConfigureAwait(false);
							}

							// Second and last attempt: no encryption follows it, so the link comes
							// back without keys, and a failure here propagates to the caller.
							await ConnectInternal().ConfigureAwait(false);
						}
					}
				}
				catch (NordicBLEException ex)
				{
					_log.Error($"Timed out attempting to connect to {DeviceAddress}, make sure the device is advertising, {ex.Message}, ex");
					throw;
				}
			}

			// Raised outside both locks, so handlers can call connect or disconnect without
			// waiting on this method.
			Connected?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Resets per-link state, then sets parameters, opens, and negotiates MTU, data length and
		/// PHY in that order; any failure is logged and rethrown.
		/// </summary>
		private async Task ConnectInternal()
		{
			// Re-arms Disconnected for the new link.
			_disconnectEventCanBeRaisedForLastDisconnect = true;
			// Handle-to-service entries belong to the previous link and are dropped.
			_notificationHandleToServiceCache.Clear();
			try
			{
				LogString("=== Connect attempt on {0} with settings Min={1} Max={2} Latency={3} SupervisionTimeout={4} ===", Address, _connectionSettings.ConnectionInterval, _connectionSettings.ConnectionInterval, _connectionSettings.Latency, _connectionSettings.SupervisionTimeout);
				// Parameters are applied before opening so the open uses them.
				await _peripheral.UpdateConnectionParameters(_connectionSettings.ToIGAPConnectionParameters()).ConfigureAwait(false);
				// Open timeout is the supervision timeout times 1.25, read as milliseconds: a
				// timeout of 4000 gives 5000 ms.
				await _peripheral.OpenConnection(TimeSpan.FromMilliseconds(_connectionSettings.SupervisionTimeout * 1.25)).ConfigureAwait(false);
				await _peripheral.ExchangeMTUWithPeripheral().ConfigureAwait(false);
				LogString("Post-negotiation MTU size for {0} is {1}", Address, _peripheral.MTU);
				await _peripheral.SetConnDataLength((ushort)OptimalMaxPacketSizeInBytes, (ushort)DataLengthExtensionTransmitTime).ConfigureAwait(false);
				// Requests the 2M PHY for both transmit and receive.
				await _peripheral.SetPreferredPHYAndOptions(BLEGAPPHYMask.BLE_GAP_LE_PHY_2M_MASK, BLEGAPPHYMask.BLE_GAP_LE_PHY_2M_MASK, BLEGAPLEPHYOptions.BLE_GAP_LE_PHY_CODED_ANY).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LogString(FormattableString.Invariant($"Caught exception {ex.Message} on connection attempt to {Address}."));
				throw;
			}
		}

		/// <summary>
		/// Blocks until the async disconnect finishes.
		/// </summary>
		public void Disconnect()
		{
			DisconnectAsync().AwaitSynchronously();
		}

		/// <summary>
		/// A closed link returns at once and raises nothing; an open one is closed locally and
		/// waits for the peripheral's event.
		/// </summary>
		public Task DisconnectAsync()
		{
			if (!_peripheral.IsOpen)
			{
				return Task.CompletedTask;
			}

			return PerformDisconnectStateCleanupAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost, true);
		}

		/// <summary>
		/// async void because it is an event handler; every exception is caught and logged since
		/// nothing can await it.
		/// </summary>
		private async void PeripheralDeviceDisconnected(object sender, IDisconnectEvent e)
		{
			try
			{
				_log.Info($"{nameof(PeripheralDeviceDisconnected)} invoked with reason {(BluetoothErrorCode)e.Reason} for {_peripheral.MACAddress} (if known - identity address: {_peripheral.IdentityAddress}, advertising address: {_peripheral.LastKnownAdvertisingAddress}");
				LogString("ble device disconnect detected on {0}, HCI error code: {1}", Address, (BluetoothErrorCode)e.Reason);

				lock (_waitingForDisconnectEventLock)
				{
					// While a local disconnect waits, this handler only signals it, and the
					// waiting cleanup raises Disconnected, so the work isn't done twice.
					if (_waitingForDisconnectEvent)
					{
						// A local disconnect is waiting for this event and performs the cleanup itself
						_disconnectEvent.Set();
						return;
					}
				}

				// Peer-side or unexpected disconnect: cleanup without waiting; if the link already
				// reports closed, only the Disconnected event follows.
				await PerformDisconnectStateCleanupAsync((BluetoothErrorCode)e.Reason, false).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LogString("Caught exception in disconnect event handler for device {0}: {1}, swallowing exception", Address, ex.Message);
			}
		}

		/// <summary>
		/// Raises Disconnected once per link: the flag is cleared before invoking and only
		/// ConnectInternal sets it again.
		/// </summary>
		private void LogAndInvokeDisconnectedEvent(BluetoothErrorCode reason)
		{
			if (_disconnectEventCanBeRaisedForLastDisconnect)
			{
				_log.Info($"Invoking {nameof(Disconnected)} from the underlying BLEAidConnection for {Address}");
				_disconnectEventCanBeRaisedForLastDisconnect = false;
				Disconnected?.Invoke(this, new BluetoothDeviceDisconnectedEventArgs(reason));
			}
		}

		/// <summary>
		/// Takes the handler lock, closes an open link and optionally waits for the peripheral's
		/// event. The finally block clears the waiting flag it set and tries to raise Disconnected,
		/// even when closing throws or the link was already closed.
		/// </summary>
		private async Task PerformDisconnectStateCleanupAsync(BluetoothErrorCode disconnectReason, bool waitForEventFromProgrammer)
		{
			_log.Info($"Processing disconnect (reason: {disconnectReason}) for {_peripheral.MACAddress} (if known - identity address: {_peripheral.IdentityAddress}, advertising address: {_peripheral.LastKnownAdvertisingAddress}");
			using (await _disconnectHandlerLock.LockAsync().ConfigureAwait(false))
			{
				try
				{
					if (_peripheral.IsOpen)
					{
						if (waitForEventFromProgrammer)
						{
							// Flag and reset happen together under the lock, before the close, so
							// an event arriving during CloseConnection counts as the awaited one.
							lock (_waitingForDisconnectEventLock)
							{
								_disconnectEvent.Reset();
								_waitingForDisconnectEvent = true;
							}
						}

						await _peripheral.CloseConnection().ConfigureAwait(false);

						if (waitForEventFromProgrammer)
						{
							try
							{
								// If we are disconnecting we need to wait for the Disconnect event from
								// the central to know when the local connection has finished closing.
								await _disconnectEvent.WaitAsync().WithTimeout(TimeSpan.FromMilliseconds(Math.Min(_connectionSettings.SupervisionTimeout, 8000))).ConfigureAwait(false);
							}
							catch (TimeoutException)
							{
								_log.Info($"Timed out waiting for the Nordic API to invoke its disconnected event for {Address}.");
							}
						}
					}
				}
				catch (Exception e)
				{
					LogString("Caught exception on disconnect for device {0}: {1}", Address, e);
					throw;
				}
				finally
				{
					if (waitForEventFromProgrammer)
					{
						lock (_waitingForDisconnectEventLock)
						{
							_waitingForDisconnectEvent = false;
						}
					}

					LogAndInvokeDisconnectedEvent(disconnectReason);
				}
			}
		}

		/// <summary>
		/// A null UUID throws; a closed link or a discovery exception yields false rather than an
		/// error.
		/// </summary>
		public async Task<bool> DiscoverServiceAsync(Uuid serviceUuid)
		{
			if (serviceUuid == null)
			{
				throw new ArgumentNullException(nameof(serviceUuid));
			}

			if (!_peripheral.IsOpen)
			{
				LogString("Attempt to discover service {0} on {1} while not connected", serviceUuid, Address);
				return false;
			}

			try
			{
				var service = await _peripheral.FindServiceByUuidAsync(serviceUuid.ToNordicUUID()).ConfigureAwait(false);
				return service != null;
			}
			catch (Exception ex)
			{
				LogString("Exception on device {0} during discovery of service {1}: {2}.", Address, serviceUuid, ex);
				return false;
			}
		}

		/// <summary>
		/// Unlike the single-service lookup, a closed link throws here; the flag is passed straight
		/// to the peripheral's primary-service discovery.
		/// </summary>
		public async Task<IReadOnlyCollection<Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
		{
			LogString("DiscoverServices() called on device {0}...", Address);

			if (!_peripheral.IsOpen)
			{
				LogString("Attempt to discover services on {0} while not connected", Address);
				throw new BLEDeviceNotConnectedException(LogString("Device {0} is not connected for DiscoverServices.", Address));
			}

			var discoveredServices = await _peripheral.DiscoverPrimaryServicesAsync(forceRefreshOfDiscoveredServices).ConfigureAwait(false);
			// Converts each found UUID back to the program's own Uuid type.
			return discoveredServices.Select(i => i.Uuid.ToDORMEREX2Uuid()).ToList();
		}

		/// <summary>
		/// Reads the peripheral's live parameters, not the stored _connectionSettings.
		/// </summary>
		public IBleConnectionParameters GetCurrentConnectionParameters()
		{
			return _peripheral.ConnParams.ToBLEConnectionSettings();
		}

		/// <summary>
		/// A closed link gives false; otherwise true when both the service and the characteristic
		/// resolve.
		/// </summary>
		public async Task<bool> IsCharacteristicAvailableOnServiceAsync(Uuid characteristicUuid, Uuid serviceUuid)
		{
			if (!_peripheral.IsOpen)
			{
				LogString("Attempt to discover characteristic {0} from {1} while not connected", characteristicUuid, Address);
				return false;
			}

			var characteristic = await GetGattCharacteristicOnServiceWithDiscoveryAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
			return (characteristic != null);
		}

		/// <summary>
		/// Looks the characteristic up twice, once in the availability check and once for its
		/// flags, then ORs each parsed property, cast to CharacteristicProperties, into one value;
		/// null means not found or not connected.
		/// </summary>
		public async Task<CharacteristicProperties?> GetCharacteristicPropertiesAsync(Uuid characteristicUuid, Uuid serviceUuid)
		{
			var hasCharacteristic = await IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
			if (!hasCharacteristic)
			{
				LogString($"Could not find characteristic {characteristicUuid} on service {serviceUuid}");
				return null;
			}

			var nordicCharacteristic = await GetGattCharacteristicOnServiceWithDiscoveryAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
			var propertiesFlags = default(CharacteristicProperties);
			foreach (var charPropFlag in nordicCharacteristic.PropertiesParsed)
			{
				propertiesFlags = propertiesFlags | (CharacteristicProperties)charPropFlag;
			}

			return propertiesFlags;
		}

		/// <summary>
		/// Throws when closed or when the characteristic isn't found. ATT
		/// insufficient-authentication or insufficient-encryption errors become
		/// BleAttributeSecurityException, and other ATT errors are rethrown as they are.
		/// </summary>
		public async Task<byte[]> ReadFromCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid)
		{
			if (!_peripheral.IsOpen)
			{
				throw new BLEDeviceNotConnectedException(
					LogString("Attempt to read characteristic {0} from {1} while not connected", characteristicUuid, Address));
			}

			var characteristic = await GetGattCharacteristicOnServiceWithDiscoveryAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
			if (characteristic == null)
			{
				throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} for reading on device {1}", characteristicUuid, Address));
			}

			try
			{
				// Copies the returned payload into a new array.
				return (await _peripheral.ReadCharacteristic(characteristic).ConfigureAwait(false)).ToArray();
			}
			catch (AttProtocolException e)
			{
				var attErrorCode = (BluetoothAttributeProtocolErrorCode)e.AttErrorCode;
				if (attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientAuthentication || attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
				{
					LogString("Exception when subscribing to characteristic with UUID {0} on {1}: Insufficient Authentication", characteristicUuid, Address);
					throw new BleAttributeSecurityException(attErrorCode, characteristicUuid, FormattableString.Invariant($"Security required to read from {characteristicUuid} on {Address}"), e);
				}

				throw;
			}
		}

		// Disconnect and reconnects to the device.
		public async Task ResetConnectionAsync()
		{
			LogString("Calling ResetConnection on {0}", Address);

			if (_peripheral.IsOpen)
			{
				await DisconnectAsync().ConfigureAwait(false);
			}

			// ConnectAsync reads the peripheral's parameters only now, after any disconnect has
			// finished.
			await ConnectAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Public entry: takes its own reader lock, and on missing peer keys also disconnects and
		/// clears the peripheral's bond keys.
		/// </summary>
		public Task EncryptAsync()
		{
			return EncryptImplementationAsync(true, true);
		}

		/// <summary>
		/// Already-encrypted links return at once. A security error clears the keys and is
		/// rethrown; on success the keys the peripheral now holds replace BondKeys, and any
		/// identity they give is stored and announced.
		/// </summary>
		private async Task EncryptImplementationAsync(bool disconnectOnKeysInvalid, bool acquireResolvingListReaderlock)
		{
			if (IsEncrypted)
			{
				return;
			}

			if (!_peripheral.IsOpen)
			{
				throw new BLEDeviceNotConnectedException(
					LogString($"{Address} is not connected and cannot attempt to secure the connection."));
			}

			LogString("Attempting to pair if needed/encrypt the connection for {0}...", Address);

			// Acquired only when the caller doesn't already hold it; ConnectAsync passes false
			// because it keeps the reader lock for its whole sequence.
			IDisposable readerLockHandle = null;
			if (acquireResolvingListReaderlock)
			{
				readerLockHandle = await _resolvingListLock.AcquireClearResolvingListLockAsReaderAsync().ConfigureAwait(false);
			}

			try
			{
				await _peripheral.EstablishSecurityWithPeripheral().ConfigureAwait(false);
			}
			catch (SecurityManagerException ex)
			{
				LogString(FormattableString.Invariant($"Received security error code {ex.SecurityManagerErrorCode} on connection attempt to {Address}."));

				// If we were marked as bonded and received the "PIN or key missing" error code then this peripheral thinks
				// that we have previously bonded, when in fact it does not have the keys anymore. It could have either lost its
				// keys and forgotten about the programmer, or the device was power cycled before the keys were placed in persistent storage.
				if (ex.SecurityManagerErrorCode == BLELinkLayerErrorCodes.BLE_ERR_PINKEY_MISSING)
				{
					LogString(FormattableString.Invariant($"{Address} was previously bonded but doesn't have the keys anymore, clearing our key store of this peripheral."));

					// The stored identity is removed only when the peripheral knows its identity
					// address.
					if (_peripheral.IdentityAddress != null)
					{
						_programmerIdentityStore.RemoveDeviceIdentityFromStore(_peripheral.IdentityAddress.ToDeviceAddress(), true);
					}

					// Only the public path disconnects here; the connect-time caller disconnects
					// and clears keys itself.
					if (disconnectOnKeysInvalid)
					{
						await _peripheral.DisconnectAndClearBondKeysByPeripheralAddressIfPresentAsync().ConfigureAwait(false);
					}
				}

				// Any security error, not just missing keys, drops the local keys and identity
				// before rethrowing.
				BondKeys = null;
				throw;
			}
			finally
			{
				// Released before the keys are read and DeviceIdentified is raised below.
				if (acquireResolvingListReaderlock)
				{
					readerLockHandle?.Dispose();
				}
			}

			// Fetched after pairing, so keys from a fresh bond are picked up.
			var availableIdentity = await _peripheral.GetPeripheralKeysIfPresentAsync().ConfigureAwait(false);
			IBleDeviceIdentity maybeSafeIrk;
			// Sets the fields directly instead of through the BondKeys setter so the identity can
			// be captured under the same lock and used after it.
			lock (_deviceIdentityLock)
			{
				_bondKeys = availableIdentity;
				_asDeviceIdentity = availableIdentity != null ? DeviceIdentityConverter.CreateDeviceIdentityFromPeripheralSecretStore(availableIdentity) : null;
				maybeSafeIrk = _asDeviceIdentity;
			}

			// If a safe IRK was negotiated, then:
			//   Save a device identity to the programmer's device identity dictionary, then raise device identified event
			//   This device identity could be the "PC identity", so upstream API users need to check the validity of the device identity in the event
			if (maybeSafeIrk != null)
			{
				_programmerIdentityStore.AddOrUpdateKnownValidDeviceIdentity(maybeSafeIrk);
				DeviceIdentified?.Invoke(this, new DeviceIdentifiedEventArgs(maybeSafeIrk));
			}
		}

		#endregion // Connection related APIs

		#region Characteristic read/write API members

		/// <summary>
		/// Passes true to request indications; both subscribe paths share the lookup helper and the
		/// same callback.
		/// </summary>
		public async Task SubscribeToCharacteristicIndicationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
		{
			var characteristic = await RetrieveCharacteristicForSubscriptionAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);

			try
			{
				await _peripheral.SubscribeToNotifications(characteristic, true, true, CharacteristicNotificationOrIndicationCallback, default).ConfigureAwait(false);
			}
			catch (AttProtocolException e)
			{
				var attErrorCode = (BluetoothAttributeProtocolErrorCode)e.AttErrorCode;
				if (attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientAuthentication || attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
				{
					LogString("Exception when subscribing to characteristic with UUID {0} on {1}: Insufficient Authentication", characteristicUuid, Address);
					throw new BleAttributeSecurityException(attErrorCode, characteristicUuid, FormattableString.Invariant($"Security required to subscribe to {characteristicUuid} on {Address}"), e);
				}

				throw;
			}
		}

		public async Task SubscribeToCharacteristicNotificationsAsync(Uuid serviceUuid, Uuid characteristicUuid)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

			var characteristic = await RetrieveCharacteristicForSubscriptionAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
			try
			{
				// false selects notifications rather than indications.
				await _peripheral.SubscribeToNotifications(characteristic, false, true, CharacteristicNotificationOrIndicationCallback, default).ConfigureAwait(false);
			}
			catch (AttProtocolException e)
			{
				var attErrorCode = (BluetoothAttributeProtocolErrorCode)e.AttErrorCode;
				if (attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientAuthentication || attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
				{
					LogString("Exception when subscribing to characteristic with UUID {0} on {1}: Insufficient Authentication", characteristicUuid, Address);
					throw new BleAttributeSecurityException(attErrorCode, characteristicUuid, FormattableString.Invariant($"Security required to subscribe to {characteristicUuid} on {Address}"), e);
				}

				throw;
			}
		}

		/// <summary>
		/// Stores the new values for later timeouts, then forwards them to the peripheral without
		/// checking whether the link is open.
		/// </summary>
		public Task UpdateConnectionParametersAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
		{
			_connectionSettings = new BleConnectionParameters(connectionInterval, supervisionTimeout, latency);
			var nordicSettings = _connectionSettings.ToIGAPConnectionParameters();
			return _peripheral.UpdateConnectionParameters(nordicSettings);
		}

		public async Task WriteToCharacteristicAsync(Uuid serviceUuid, Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

			// A null array throws; an empty one returns without touching the link, even when it is
			// closed.
			if ((data ?? throw new ArgumentNullException(nameof(data))).Length < 1 || !data.Any())
			{
				// Nothing to write, just exit
				return;
			}

			if (!_peripheral.IsOpen)
			{
				LogString("Attempt to write to characteristic {0} while device {1} is disconnected.", characteristicUuid, Address);
				throw new BLEDeviceNotConnectedException(
					LogString("Device {0} is not connected for WriteToCharacteristicAsync.", Address));
			}

			var characteristic = await GetGattCharacteristicOnServiceWithDiscoveryAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
			if (characteristic == null)
			{
				LogString("Characteristic {0} is not supported by device {1}", characteristicUuid, Address);
				throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} for writing on device {1}", characteristicUuid, Address));
			}

			try
			{
				// Defaults to a write without response unless writeWithResponse is set.
				await _peripheral.WriteCharacteristic(writeWithResponse, characteristic, data).ConfigureAwait(false);
			}
			catch (AttProtocolException e)
			{
				var attErrorCode = (BluetoothAttributeProtocolErrorCode)e.AttErrorCode;
				if (attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientAuthentication || attErrorCode == BluetoothAttributeProtocolErrorCode.InsufficientEncryption)
				{
					LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Authentication", characteristicUuid, Address);
					throw new BleAttributeSecurityException(attErrorCode, characteristicUuid, FormattableString.Invariant($"Security required to write to {characteristicUuid} on {Address}"), e);
				}

				throw;
			}
		}

		/*
		 *  Retrieves a characteristic for ReadFromCharacteristicAsync/SetNotification/SetIndication/WriteToCharacteristicAsync
		 */

		private async Task<IGATTCharacteristic> GetGattCharacteristicOnServiceWithDiscoveryAsync(Uuid serviceUuid, Uuid characteristicUuid)
		{
			// Uses the peripheral's known services first and falls back to a UUID lookup; returns
			// null when the service is absent, and otherwise the characteristic lookup result,
			// which may be null.
			var nordicServiceUuid = serviceUuid.ToNordicUUID();
			var nordicCharacteristicUuid = characteristicUuid.ToNordicUUID();

			if (!_peripheral.KnownServices.TryGetValue(nordicServiceUuid, out var service))
			{
				service = await _peripheral.FindServiceByUuidAsync(nordicServiceUuid).ConfigureAwait(false);
				if (service == null)
				{
					return null;
				}
			}

			return await _peripheral.DiscoverCharacteristicOfServiceByUuidAsync(service, nordicCharacteristicUuid).ConfigureAwait(false);
		}

		private void CharacteristicNotificationOrIndicationCallback(ICharacteristicNotification notification)
		{
			// First determine which service handle this was for, so we can determine which service this characteristic UUID was discovered in
			// and get the associated service uuid. This isn't strictly needed (could just use dictionary of characteristic uuid -> service uuid).
			if (!_notificationHandleToServiceCache.TryGetValue(notification.AttrHandle, out var nordicService))
			{
				// Cache miss
				nordicService = _peripheral.KnownServices.Values.ToList().FirstOrDefault(x => (x.StartHandle <= notification.AttrHandle) && !(notification.AttrHandle > x.EndHandle));
				if (nordicService != null)
				{
					// Only hits are cached, so a miss is searched again on the next notification.
					nordicService = _notificationHandleToServiceCache[notification.AttrHandle] = nordicService;
				}
				else
				{
					// If this ever happens, then the incoming characteristic notification will get reported without a service UUID.
					_log.Warn(
						$"{_peripheral.MACAddress}: No service containing handle from notification/indication {notification.AttrHandle}");
				}
			}

			var charUuid = notification.CharacteristicUuid.ToDORMEREX2Uuid();

			// The service is looked up by attribute handle range, so the service UUID may not be exact; the characteristic UUID is.
			CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(nordicService?.Uuid?.ToDORMEREX2Uuid(), charUuid, notification.Payload.ToArray(), !notification.Indication));
		}

		/// <summary>
		/// Shared by both subscribe methods: null arguments throw, a closed link throws
		/// not-connected, and a missing characteristic throws a communication error.
		/// </summary>
		private async Task<IGATTCharacteristic> RetrieveCharacteristicForSubscriptionAsync(Uuid serviceUuid, Uuid characteristicUuid)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

			if (!_peripheral.IsOpen)
			{
				LogString("Attempt to subscribe to characteristic {0} while device {1} is disconnected.", characteristicUuid, Address);
				throw new BLEDeviceNotConnectedException(LogString("Device {0} is not connected for SubscribeToCharacteristicChangesAsync.", Address));
			}

			var characteristic = await GetGattCharacteristicOnServiceWithDiscoveryAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);
			if (characteristic == null)
			{
				LogString("Characteristic {0} is not supported by device {1}", characteristicUuid, Address);
				throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} on device {1}", characteristicUuid, Address));
			}

			return characteristic;
		}

		#endregion // Characteristic read/write API members

		#region Helpers

		/// <summary>
		/// Returns 0 both when closed and when the read fails, so a 0 can't be told apart from
		/// those cases.
		/// </summary>
		private async Task<int> GetConnectionStrengthAsync()
		{
			if (!_peripheral.IsOpen)
			{
				LogString("Attempt to retrieve RSSI from {0} while not connected", Address);
				return 0;
			}

			var rssi = 0;
			try
			{
				rssi = await _peripheral.GetRSSI().ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				LogString("Exception on {0} while getting RSSI: {1}", Address, ex);
			}

			return rssi;
		}

		/// <summary>
		/// Formats with the invariant culture and returns the text even when BLE logging is off, so
		/// callers also use it as exception messages.
		/// </summary>
		private static string LogString(string format, params object[] parameters)
		{
			var sb = string.Format(CultureInfo.InvariantCulture, format, parameters);
			if (BLELogging.Enabled)
			{
				BLELogging.LogString(LogHeader + sb, true);
			}

			return sb;
		}

		/// <summary>
		/// Raw data exchange isn't supported on this connection; both forms throw.
		/// </summary>
		public byte[] ExchangeData(byte[] buffer, int recvCount)
		{
			throw new NotSupportedException();
		}

		public Task<byte[]> ExchangeDataAsync(byte[] buffer, int recvCount)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Completes without doing any work.
		/// </summary>
		public Task DeleteBondOnDisconnectAsync()
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Runs the local cleanup, waiting for the peripheral's event, then detaches the handler
		/// and disposes the peripheral; errors from either step are only logged, and a second call
		/// does nothing.
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				try
				{
					PerformDisconnectStateCleanupAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost, true).AwaitSynchronously();
				}
				catch (Exception ex)
				{
					_log.Debug($"Caught {ex.Message} disposing the connection to {Address}", ex);
				}
				finally
				{
					// Detached before the peripheral is disposed so a late event can't start
					// cleanup on this instance.
					_peripheral.DeviceDisconnected -= PeripheralDeviceDisconnected;
					try
					{
						_peripheral?.DisposeAsync().AwaitSynchronously();
					}
					catch (Exception ex)
					{
						_log.Debug($"Caught {ex.Message} disposing the peripheral instance associated with {Address}", ex);
					}
				}

				_disposed = true;
			}
		}

		#endregion // Helpers
	}
}
