/*
 * Runs one Bluetooth LE link to a hearing aid through a NoahlinkWireless2ProgrammerConnection:
 * connecting, MTU and link-layer packet length negotiation, bonding, GATT service and
 * characteristic discovery with caches, reads, writes, subscriptions, and a chunked SSI
 * request/response exchange. ConnectImplementationAsync creates or reuses the IBleDevice,
 * negotiates sizes and sets the state to Connected. Discovery fills _services and
 * _characteristicCache, and every later lookup goes through TryGetCharacteristicOnServiceAsync,
 * which checks the caches first. The SSI exchange writes chunks without response, then blocks on
 * _communicationsSignal until SsiResponseCallback has gathered notifications up to a Last
 * characteristic. Disconnect and error paths call ClearCachedStateInformation, so flags and caches
 * are rebuilt on the next connection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.Gatt;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using Nibelung2.ATT;
using Nibelung2.ATT.Exceptions.Response;
using Nibelung2.Communication.Base.HCI;
using Nibelung2.CPD.Device;
using Nibelung2.CPD.Exceptions;
using Nibelung2.CPD.GATT;
using Nibelung2.Domain;
using Nibelung2.GATT.Domain;

namespace PRINOZO.FCP.Programmers.BLE.NoahlinkWireless2
{
	public class NoahlinkWireless2AidConnection :
		BLEAidConnection
	{
		/// <summary>
		/// Converted once into the device library's uuid form so it can be compared directly with
		/// the Descriptors of a characteristic in RetrieveCharacteristicForSubscriptionAsync.
		/// </summary>
		private static readonly Nibelung2.Domain.Uuid _clientCharacteristicConfigDescriptorUuid = NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.ClientCharacteristicConfigurationDescriptorType);

		/// <summary>
		/// Link-layer packet length requested from the device, both by GetLinkLayerDataLengthAsync
		/// and by the long-write setup in ExchangeHearingAidDataAsync.
		/// </summary>
		private const int OptimalMaxPacketSizeInBytes = 248;

		/// <summary>
		/// Reset before each exchange and set by SsiResponseCallback once the last part of a
		/// response has arrived; both ExchangeHearingAidDataAsync overloads block on it for up to
		/// 25 seconds.
		/// </summary>
		private readonly ManualResetEventSlim _communicationsSignal = new ManualResetEventSlim();

		/// <summary>
		/// Keys use the big-endian uuids that callers pass in, while the values are the device
		/// library's characteristic objects. It is cleared on every full discovery and by
		/// ClearCachedStateInformation, so no entry outlives a connection.
		/// </summary>
		private readonly ConcurrentDictionary<(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid), ICharacteristic> _characteristicCache =
			new ConcurrentDictionary<(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid), ICharacteristic>();

		/// <summary>
		/// Service cache keyed by big-endian uuid, filled either by a full discovery or one service
		/// at a time by TryGetServiceAsync; its keys are what DiscoverServicesAsync returns.
		/// </summary>
		private readonly ConcurrentDictionary<PRINOZO.FCP.Programmers.Connection.Gatt.Uuid, IService> _services;

		/// <summary>
		/// Records which characteristics hold a notification subscription, so the shared
		/// GattNotificationCallback handler is detached only when the last one is removed. Only the
		/// presence of a key matters; the stored value is always true.
		/// </summary>
		private readonly ConcurrentDictionary<(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid), bool> _notificationSubscriptions =
			new ConcurrentDictionary<(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid), bool>();

		/// <summary>
		/// Collects SSI notification payloads in arrival order until a Last characteristic
		/// notification completes the response.
		/// </summary>
		private readonly List<byte> _responseBuffer = new List<byte>();

		private readonly NoahlinkWireless2ProgrammerConnection _noahlinkWireless2ProgrammerConnection;

		/// <summary>
		/// The finished response copied out of _responseBuffer; the exchange methods return it
		/// after the signal fires.
		/// </summary>
		private byte[] _responseData;

		/// <summary>
		/// Chooses between the long and short SSI Next/Last characteristic pairs. It is set on the
		/// first exchange when the long Next characteristic exists, and only
		/// ClearCachedStateInformation sets it back to false.
		/// </summary>
		private bool _deviceSupportsLongWrite;

		/// <summary>
		/// Becomes true once the Next subscription has succeeded. It skips the one-time setup in
		/// ExchangeHearingAidDataAsync and keeps SsiResponseCallback from being attached a second
		/// time.
		/// </summary>
		private bool _ssiCharacteristicsSubscribed;

		/// <summary>
		/// Set after a full primary service discovery; from then on TryGetServiceAsync treats a
		/// cache miss as a missing service instead of asking the device.
		/// </summary>
		private bool _allServicesDiscovered;

		/// <summary>
		/// Used by MaximumTransmissionUnit when no device object exists; 23 bytes is the default
		/// ATT MTU of Bluetooth LE, and ClearCachedStateInformation restores it.
		/// </summary>
		private int _mtuInBytes = 23;

		private IBleDevice _bleDevice;

		/// <summary>
		/// Guards only the read and the replacement of the device reference; calls made on the
		/// returned device run outside the lock.
		/// </summary>
		private object _deviceConnectionInstanceLock = new object();

		internal IBleDevice BleDevice
		{
			get
			{
				lock (_deviceConnectionInstanceLock)
				{
					return _bleDevice;
				}
			}
			private set
			{
				lock (_deviceConnectionInstanceLock)
				{
					_bleDevice = value;
				}
			}
		}

		/// <summary>
		/// Backing field of ConnectionState; inside this class it is written only through
		/// SetConnectionState.
		/// </summary>
		protected ConnectionState ProtectedConnectionState;

		public NoahlinkWireless2AidConnection(
			IInternalBleProgrammerConnection bleProgrammerConnection,
			DeviceAddress address,
			bool isPublicDeviceAddress,
			IBleConnectionParameters connectionSettings = null,
			Side side = default) : base(bleProgrammerConnection, address, isPublicDeviceAddress, connectionSettings, side)
		{
			if (bleProgrammerConnection == null)
			{
				throw new ArgumentNullException(nameof(bleProgrammerConnection));
			}

			// An 'as' cast, so any other IInternalBleProgrammerConnection implementation gives
			// null and is rejected below. Connecting, identity resolution and USB disconnect
			// events all come from this concrete type.
			_noahlinkWireless2ProgrammerConnection = bleProgrammerConnection as NoahlinkWireless2ProgrammerConnection;

			if(_noahlinkWireless2ProgrammerConnection == null)
			{
				throw new ArgumentException("NoahlinkWireless2AidConnection requires a NLW programmer connection.", nameof(bleProgrammerConnection));
			}

			_services = new ConcurrentDictionary<PRINOZO.FCP.Programmers.Connection.Gatt.Uuid, IService>();
			// Both branches pass the settings through
			// GetNoahlinkWireless2FriendlyConnectionSettings, so _connectionSettings always holds
			// the adjusted form of what was requested or of the programmer connection's defaults.
			if (connectionSettings == null)
			{
				Log("Connecting settings null, using defaults.");
				_connectionSettings = _bleProgrammerConnection.DefaultBleConnectionParameters.GetNoahlinkWireless2FriendlyConnectionSettings();
			}
			else
			{
				_connectionSettings = connectionSettings.GetNoahlinkWireless2FriendlyConnectionSettings();
			}
		}

		public override ConnectionState ConnectionState => ProtectedConnectionState;

		public override bool IsEncrypted => BleDevice?.SecurityManager?.IsEncrypted ?? false;

		/// <summary>
		/// Builds parameters from the arguments, stores the adjusted form when they differ from the
		/// current settings, then runs ConnectImplementationAsync. On any failure
		/// DisconnectDueToErrorDuringConnectAsync disposes the device and clears the state before
		/// the original exception is rethrown.
		/// </summary>
		protected override async Task ConnectToBleDeviceImplementationAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
		{
			Log($"Attempting to connect to {Address} with connection interval: {connectionInterval}, supervision timeout: {supervisionTimeout}, latency: {latency}.");

			// Only logged; the connection attempt still goes ahead.
			if (!_noahlinkWireless2ProgrammerConnection.Programmer.IsOpen)
			{
				Log("Programmer is not open.");
			}

			// While a disconnect is under way the call returns without connecting and without
			// error.
			if (ProtectedConnectionState == ConnectionState.Disconnecting)
			{
				return;
			}

			IBleConnectionParameters parameters = new BleConnectionParameters(
				connectionInterval,
				supervisionTimeout,
				latency);

			if (!_connectionSettings.Equals(parameters))
			{
				_connectionSettings = parameters.GetNoahlinkWireless2FriendlyConnectionSettings();
			}

			try
			{
				await ConnectImplementationAsync().ConfigureAwait(false);
			}
			catch
			{
				await DisconnectDueToErrorDuringConnectAsync().ConfigureAwait(false);
				throw;
			}
		}

		/// <summary>
		/// Detaches the device's disconnect handler first and passes a 100 ms delay only when the
		/// device was connected; otherwise the delay is null. In both cases the base disconnect
		/// work runs with the local-host termination code.
		/// </summary>
		public override async Task DisconnectAsync()
		{
			BLELogging.LogMethodCall();

			TimeSpan? disconnectDelay = null;
			if (BleDevice?.IsConnected == true)
			{
				//remove device event handlers. Manually disconnect in PerformDisconnect
				BleDevice.OnDisconnect -= DeviceOnDisconnect;
				disconnectDelay = TimeSpan.FromMilliseconds(100);
			}

			await PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost, false, disconnectDelay).ConfigureAwait(false);
		}

		public override Task EncryptAsync()
		{
			// Already encrypted links complete at once; otherwise a bond is attempted, which
			// throws if the aid is not connected.
			return IsEncrypted ? Task.CompletedTask : PerformPairingOrBondingAsync();
		}

		/// <summary>
		/// Bonds with device privacy, stores the returned identity through the programmer
		/// connection and raises OnDeviceIdentified with the resulting record. An "already
		/// established" bond error is swallowed, and the method then ends at the null identity
		/// check without raising the event.
		/// </summary>
		private async Task PerformPairingOrBondingAsync()
		{
			if (IsEncrypted)
			{
				return;
			}

			if (BleDevice?.IsConnected != true)
			{
				throw new BLEDeviceNotConnectedException(Log("Aid is not connected and cannot attempt to pair."));
			}

			Log("Attempting to do secure bond...");
			DeviceIdentity newDeviceIdentity = null;

			try
			{
				newDeviceIdentity = await BleDevice.SecurityManager.PerformBondingAsync(LePrivacyMode.DevicePrivacy).ConfigureAwait(false);
			}
			catch (HciCommandException ex)
			{
				// Only an HCI error whose message starts with "Failed to" and ends with "HCI
				// Command Disallowed(12)" forces a disconnect before being rethrown; every other
				// HCI error is rethrown unchanged.
				if (ex.Message?.StartsWith("Failed to", StringComparison.OrdinalIgnoreCase) == true &&
				    ex.Message.EndsWith("HCI Command Disallowed(12)", StringComparison.OrdinalIgnoreCase))
				{
					Log(
						$"Pair/Bond failed - Could not add/remove the identity address of {BleDevice.Address} to the resolving list, will force a disconnect: {ex.Message}");

					await DisconnectAsync()
						.ConfigureAwait(false);
				}

				throw;
			}
			catch (BondingException ex)
			{
				// The message test is null-safe, so a BondingException with no message is logged
				// and rethrown like any other bonding failure.
				if (ex?.Message?.Contains("Bond has already been established") != true)
				{
					Log($"Exception during secure bonding: {ex}");
					throw;
				}
				//else it says the bond was already established, so we can ignore the exception and carry on
			}
			catch (Exception ex)
			{
				Log($"Exception during secure bonding: {ex}");
				throw;
			}

			if (newDeviceIdentity == null)
			{
				Log("No device identity returned after attempting to bond.");
				return;
			}

			// The record returned by AddOrUpdateBleDeviceIdentity, not the raw identity, is what
			// the event carries.
			var knownBondRecord = _noahlinkWireless2ProgrammerConnection.AddOrUpdateBleDeviceIdentity(newDeviceIdentity);

			OnDeviceIdentified(new DeviceIdentifiedEventArgs(knownBondRecord));
		}

		/// <summary>
		/// Takes the device library's uuid and converts it back to big-endian to look up the
		/// characteristic on the SHIP service. It returns false when the device is disconnected,
		/// the characteristic is missing or enabling fails for a general reason. Encryption and
		/// authentication failures are raised instead as BleAttributeSecurityException, carrying
		/// the ATT error code and the big-endian uuid.
		/// </summary>
		private async Task<bool> LegacySsiSubscribeToNotificationsOnCharacteristicAsync(Nibelung2.Domain.Uuid targetUuid)
		{
			if (BleDevice?.IsConnected != true)
			{
				Log($"Device is not connected. Cannot subscribe to notifications on characteristic {targetUuid}.");
				return false;
			}

			var bleCharacteristicSSI = await TryGetCharacteristicOnServiceAsync(targetUuid.ConvertNoahLinkWirelessUuidToBigEndianUuid(),
				ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false);

			if (bleCharacteristicSSI != null)
			{
				try
				{
					// The enable call is awaited synchronously, so any failure lands in the catch
					// blocks below.
					BleDevice.EnableNotificationsAsync(bleCharacteristicSSI).AwaitSynchronously();

					// The Next subscription runs while the flag is still false and attaches the
					// handler. The caller sets the flag before subscribing to Last, so the second
					// call skips this block. Removing before adding keeps the handler attached
					// only once even if this runs again.
					if (!_ssiCharacteristicsSubscribed)
					{
						// So only subscribe to GattNotification once for both SSI notifications.
						BleDevice.OnNotification -= SsiResponseCallback;
						BleDevice.OnNotification += SsiResponseCallback;
					}

					return true;
				}
				catch (AttInsufficientEncryptionException ex)
				{
					var uuid = targetUuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
					throw new
						BleAttributeSecurityException(
							ex.ErrorCode,
							uuid,
							Log($"Insufficient Encryption when attempting to subscribe to {uuid}."), ex);
				}
				catch (AttInsufficientAuthenticationException ex)
				{
					var uuid = targetUuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
					throw new
						BleAttributeSecurityException(
							ex.ErrorCode,
							uuid,
							Log($"Insufficient Authentication when attempting to subscribe to {uuid}."), ex);
				}
				catch (Exception ex)
				{
					Log(
						$"Exception caught while attempting to subscribe to notifications on characteristic {targetUuid}: {ex}");
					return false;
				}
			}
			else
			{
				Log($"Characteristic {targetUuid} was not discovered on device.");
				return false;
			}
		}

		/// <summary>
		/// Never throws: it returns 248 when the device accepts that packet length and 27 on any
		/// failure. ConnectImplementationAsync stores the result in _maxLinkLayerPayloadByteCount.
		/// </summary>
		private async Task<int> GetLinkLayerDataLengthAsync()
		{
			try
			{
				await BleDevice.UpdatePacketLengthAsync(OptimalMaxPacketSizeInBytes).ConfigureAwait(false);
				return OptimalMaxPacketSizeInBytes;
			}
			catch (Exception ex)
			{
				Log($"Caught exception {ex.Message} attempting to negotiate the link layer data length.");
			}

			return 27;
		}

		/// <summary>
		/// Does nothing unless a device exists and is connected. Otherwise it disconnects and
		/// clears all cached state, then connects again; a failed reconnect is torn down the same
		/// way as a failed first connect before rethrowing.
		/// </summary>
		public override async Task ResetConnectionAsync()
		{
			BLELogging.LogMethodCall();
			if (BleDevice != null)
			{
				if (BleDevice.IsConnected is true)
				{
					await PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost)
						.ConfigureAwait(false);

					Log("Disconnected and cleaned connection state. Attempting to reconnect.");

					try
					{
						await ConnectImplementationAsync().ConfigureAwait(false);
					}
					catch
					{
						await DisconnectDueToErrorDuringConnectAsync().ConfigureAwait(false);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// The live link is left unchanged. Only the stored settings are replaced, with the
		/// adjusted form, and ConnectImplementationAsync uses them on the next connection whether
		/// or not the aid is connected now.
		/// </summary>
		public override Task UpdateConnectionParametersAsync(IBleConnectionParameters connectionSettings)
		{
			BLELogging.LogMethodCall();
			connectionSettings.ThrowIfNull(nameof(connectionSettings));
			var requestedConnectionSettings = connectionSettings.GetNoahlinkWireless2FriendlyConnectionSettings();

			Log(
				$"Parameters requested {connectionSettings} but will not be used until the next time the device is connected.");

			if (!BleDeviceConnected)
			{
				Log("Aid is not currently connected, updating connection settings.");
			}

			_connectionSettings = requestedConnectionSettings;
			return Task.CompletedTask;
		}

		/// <summary>
		/// Returns 0 both when the programmer is closed and when reading the RSSI fails, so a
		/// caller cannot tell those cases from a real reading of 0.
		/// </summary>
		public override Task<int> GetConnectionStrengthAsync()
		{
			if (!_noahlinkWireless2ProgrammerConnection.Programmer.IsOpen)
			{
				Log("Programmer is not open.");
				return Task.FromResult(0);
			}

			var rssiInDb = 0;
			try
			{
				rssiInDb = BleDevice.GetRSSIAsync().AwaitSynchronously();
			}
			catch (Exception e)
			{
				Log($"Exception while getting RSSI: {e}");
			}

			return Task.FromResult(rssiInDb);
		}

		/// <summary>
		/// On the first call after a connection it picks the long or short SSI pair, subscribes to
		/// Next and Last, and may enlarge the packet length. It then splits dataOut into chunks of
		/// at most MaxAttPayloadByteCountPerPDU bytes, writes them without response and, when a
		/// response is expected, blocks until SsiResponseCallback signals a complete reply.
		/// </summary>
		public override async Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> next,
			BLECharacteristic<byte[]> last, byte[] dataOut, bool expectResponse = true)
		{
			if (!_ssiCharacteristicsSubscribed)
			{
				// Whether the long Next characteristic exists on the SHIP service is the only test
				// for long-write support.
				var nextCharacteristic = await TryGetCharacteristicOnServiceAsync(
					ZenrovioBleUuids.SsiLongNextCharacteristicUuid,
					ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false);

				//determine if we're going to be doing a long write, or the normal short write.
				if (nextCharacteristic != null)
				{
					_deviceSupportsLongWrite = true;
				}

				Nibelung2.Domain.Uuid nlwNextUuid;
				Nibelung2.Domain.Uuid nlwLastUuid;

				if (_deviceSupportsLongWrite)
				{
					nlwNextUuid =
						NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids
							.SsiLongNextCharacteristicUuid);
					nlwLastUuid =
						NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiLongLastCharacteristicUuid);

					//check for longer characteristics
					await BleDevice.DiscoverAllDescriptorsAsync(nextCharacteristic).ConfigureAwait(false);
					var lastCharacteristic = await TryGetCharacteristicOnServiceAsync(
						ZenrovioBleUuids.SsiLongLastCharacteristicUuid,
						ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false);
					await BleDevice.DiscoverAllDescriptorsAsync(lastCharacteristic)
						.ConfigureAwait(false);

					var nlwLongerPacketDescriptor = NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids
						.SsiLongNextPacketLengthDescriptorUuid);

					//If the NLW supports a longer PDU size, set it.
					if (nextCharacteristic.Descriptors.Any(d => d.Uuid == nlwLongerPacketDescriptor))
					{
						// Only the device's packet length changes here;
						// _maxLinkLayerPayloadByteCount keeps the value set during connection.
						await BleDevice.UpdatePacketLengthAsync(OptimalMaxPacketSizeInBytes).ConfigureAwait(false);
						Log("Long descriptor for message size.");
					}
				}
				else
				{
					nlwNextUuid =
						NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids
							.SsiShortNextCharacteristicUuid);
					nlwLastUuid =
						NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiShortLastCharacteristicUuid);
				}

				// A missing SHIP service is reported here as its own error, although the
				// characteristic lookups above would already have returned null without it.
				var serviceExists = await TryGetServiceAsync(ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false);

				if (serviceExists is null)
				{
					throw new BLEDeviceCommunicationException(Log("SHIP service could not not be discovered."));
				}

				// Next is subscribed first and Last only if Next succeeded. The flag is set
				// between the two calls so the Last subscription does not attach
				// SsiResponseCallback again; any failure resets the flag and throws, so the next
				// call retries the whole setup.
				var subscribed = await LegacySsiSubscribeToNotificationsOnCharacteristicAsync(nlwNextUuid)
					.ConfigureAwait(false);

				if (subscribed)
				{
					_ssiCharacteristicsSubscribed = true;
					subscribed = await LegacySsiSubscribeToNotificationsOnCharacteristicAsync(nlwLastUuid)
						.ConfigureAwait(false);
				}

				if (!subscribed)
				{
					_ssiCharacteristicsSubscribed = false;
					throw new BLEDeviceCommunicationException(Log("Failed to subscribe to SSI Next and Last characteristics."));
				}
			}

			byte[] responseValue = null;

			if (BleDeviceConnected)
			{
				// Both handles are looked up again on every call, normally from the cache. Null
				// means the cache was cleared by a disconnect since setup.
				var ssiNextHandle = _deviceSupportsLongWrite switch
				{
					true => await TryGetCharacteristicOnServiceAsync(ZenrovioBleUuids.SsiLongNextCharacteristicUuid,
						ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false),
					_ => await TryGetCharacteristicOnServiceAsync(ZenrovioBleUuids.SsiShortNextCharacteristicUuid,
						ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false)
				};

				var ssiLastHandle = _deviceSupportsLongWrite switch
				{
					true => await TryGetCharacteristicOnServiceAsync(ZenrovioBleUuids.SsiLongLastCharacteristicUuid,
						ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false),
					_ => await TryGetCharacteristicOnServiceAsync(ZenrovioBleUuids.SsiShortLastCharacteristicUuid,
						ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false)
				};

				if (ssiNextHandle is null)
				{
					throw new BLEDeviceCommunicationException(Log(
						"SSI Next characteristic not found, a disconnect has occurred before trying to send SSI command."));
				}

				if (ssiLastHandle is null)
				{
					throw new BLEDeviceCommunicationException(Log(
						"SSI Last characteristic not found, a disconnect has occurred before trying to send SSI command."));
				}

				ICharacteristic handleToUse;

				Log($"Start SSI send message of {dataOut.Length} bytes");
				var remaining = 0;
				var bytesToSend = 0;

				// Clearing the buffer and resetting the signal before the first write keeps
				// leftover bytes or an earlier completion from being taken as the reply to this
				// request.
				_responseBuffer.Clear();
				_communicationsSignal.Reset();

				var index = 0;
				// An empty dataOut writes nothing, yet the method still waits for a response when
				// one is expected.
				while (index < dataOut.Length)
				{
					remaining = dataOut.Length - index;
					bytesToSend = Math.Min(MaxAttPayloadByteCountPerPDU, remaining);

					var buffer = new byte[bytesToSend];
					Buffer.BlockCopy(dataOut, index, buffer, 0, bytesToSend);
					// Every chunk goes to Next except the one that holds the final bytes. With a
					// payload limit of 20 and 50 bytes: remaining 50 sends 20 to Next, remaining
					// 30 sends 20 to Next, remaining 10 sends 10 to Last. With 40 bytes the second
					// chunk has remaining 20, which is not greater than 20, so it goes to Last.
					handleToUse = remaining > MaxAttPayloadByteCountPerPDU ? ssiNextHandle : ssiLastHandle;
					try
					{
						// The reference comparison only chooses the label for the log line.
						var characteristicName = ReferenceEquals(handleToUse, ssiLastHandle) ? "Last" : "Next";
						Log($"Sending {characteristicName} characteristic (data: {ByteArrayToHexString(buffer)}");
						await BleDevice.WriteValueWithoutResponseAsync(handleToUse, buffer).ConfigureAwait(false);
					}
					catch (AttInsufficientEncryptionException ex)
					{
						var uuid = NoahlinkWireless2UuidConverter.ConvertNoahLinkWirelessUuidToBigEndianUuid(handleToUse.Uuid);
						throw new
							BleAttributeSecurityException(
								ex.ErrorCode,
								uuid,
								Log($"Insufficient Encryption when attempting to write to {uuid}"), ex);
					}
					catch (AttInsufficientAuthenticationException ex)
					{
						var uuid = NoahlinkWireless2UuidConverter.ConvertNoahLinkWirelessUuidToBigEndianUuid(handleToUse.Uuid);
						throw new
							BleAttributeSecurityException(
								ex.ErrorCode,
								uuid,
								Log($"Insufficient Authentication when attempting to write to {uuid}"),
								ex);
					}
					catch (Exception ex)
					{
						// Other write failures become a communication exception whose message
						// includes the original exception's text.
						throw new BLEDeviceCommunicationException(Log(
							$"Exception when trying to write SSI command for aid: {ex}"));
					}

					// Advancing by the full limit rather than by bytesToSend is safe here, because
					// only the final chunk can be shorter and the loop ends after it.
					index += MaxAttPayloadByteCountPerPDU;
				}

				Log("Aid SSI send end message");

				// Without an expected response the method returns null as soon as the last chunk
				// is written.
				if (expectResponse)
				{
					// This blocks the calling thread for up to 25,000 ms; timing out throws, so a
					// partial response is never returned.
					if (!_communicationsSignal.Wait(25000))
					{
						throw new BLEDeviceTimeoutException(Log("Timeout waiting for aid to respond to SSI command."));
					}

					// The array SsiResponseCallback stored when it saw a Last notification.
					responseValue = _responseData;
				}
			}
			else
			{
				throw new BLEDeviceNotConnectedException(Log("Device is not connected for SSI data exchange."));
			}

			return responseValue;
		}

		public override async Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> characteristic,
			byte[] dataOut)
		{
			if (BleDeviceConnected)
			{
				var ssiHandle = await TryGetCharacteristicOnServiceAsync(
					characteristic.Uuid.ToDORMEREX2Uuid(),
					ZenrovioBleUuids.ShipServiceUuid).ConfigureAwait(false);

				if (ssiHandle is null)
				{
					throw new BLEDeviceCommunicationException(Log("Cannot find wireless discovery characteristic."));
				}

				_responseBuffer.Clear();
				_communicationsSignal.Reset();

				var remainingBytes = 0;
				var bytesToSend = 0;
				var index = 0;
				while (index < dataOut.Length)
				{
					remainingBytes = dataOut.Length - index;
					// Same chunking as the other overload, except every chunk, including the final
					// shorter one, goes to the same characteristic.
					bytesToSend = Math.Min(MaxAttPayloadByteCountPerPDU, remainingBytes);

					var dataToWrite = new byte[bytesToSend];
					Buffer.BlockCopy(dataOut, index, dataToWrite, 0, bytesToSend);
					try
					{
						await BleDevice.WriteValueWithoutResponseAsync(ssiHandle, dataToWrite).ConfigureAwait(false);
					}
					catch (AttInsufficientEncryptionException ex)
					{
						throw new
							BleAttributeSecurityException(
								ex.ErrorCode,
								characteristic.Uuid.ToDORMEREX2Uuid(),
								Log($"Insufficient Encryption when attempting to write to {characteristic.Uuid.ToDORMEREX2Uuid()}"), ex);
					}
					catch (AttInsufficientAuthenticationException ex)
					{
						throw new
							BleAttributeSecurityException(
								ex.ErrorCode,
								characteristic.Uuid.ToDORMEREX2Uuid(),
								Log(
									$"Insufficient Authentication when attempting to write to {characteristic.Uuid.ToDORMEREX2Uuid()}."),
								ex);
					}
					catch (Exception ex)
					{
						throw new BLEDeviceCommunicationException(Log(
							$"Exception while sending wireless discovery info request: {ex}"));
					}

					index += MaxAttPayloadByteCountPerPDU;
				}

				// Times out after 25 seconds; on success it returns the same _responseData field
				// the SSI callback fills.
				if (!_communicationsSignal.Wait(TimeSpan.FromSeconds(25)))
				{
					throw new BLEDeviceTimeoutException(Log(
						"Timeout waiting for aid to respond to wireless discovery info request"));
				}
			}
			else
			{
				throw new BLEDeviceNotConnectedException(Log("Device is not connected for wireless discovery info request."));
			}

			return _responseData;
		}

		public override async Task<IReadOnlyCollection<PRINOZO.FCP.Programmers.Connection.Gatt.Uuid>> DiscoverServicesAsync(
			bool forceRefreshOfDiscoveredServices = false)
		{
			return await DiscoverServicesInternalAsync(forceRefreshOfDiscoveredServices)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// A disconnected or disconnecting state throws, while a closed programmer returns an empty
		/// list without error. After one full discovery the cached keys are returned unless a
		/// refresh is forced, in which case the device first forgets its services.
		/// </summary>
		private async Task<IReadOnlyCollection<PRINOZO.FCP.Programmers.Connection.Gatt.Uuid>> DiscoverServicesInternalAsync(
			bool forceRefreshOfDiscoveredServices = false)
		{
			BLELogging.LogMethodCall();
			var typeStringUuids = new List<PRINOZO.FCP.Programmers.Connection.Gatt.Uuid>();

			if (ConnectionState == ConnectionState.Disconnected || ConnectionState == ConnectionState.Disconnecting)
			{
				throw new
					BLEDeviceNotConnectedException(Log("Device is not connected for service discovery."));
			}

			if (!_noahlinkWireless2ProgrammerConnection.Programmer.IsOpen)
			{
				Log("Attempt to discover services while programmer is not open");
				return typeStringUuids;
			}

			if (_allServicesDiscovered && !forceRefreshOfDiscoveredServices)
			{
				return _services.Keys.ToList();
			}

			if (forceRefreshOfDiscoveredServices)
			{
				BleDevice.ForgetServices();
			}

			var services = await BleDevice.DiscoverPrimaryServicesAsync().ConfigureAwait(false);

			// From this point TryGetServiceAsync stops asking the device for services that are
			// missing from the cache.
			_allServicesDiscovered = true;

			await UpdateCachedServicesAndCharacteristicsAsync(services).ConfigureAwait(false);

			return _services.Keys.ToList();
		}

		/// <summary>
		/// Replaces or adds each discovered service, discovers its characteristics, and for the
		/// SHIP, Scatternet, hearing device discovery and Piccolo services fills the characteristic
		/// cache. Characteristics of other services are found lazily by
		/// TryGetCharacteristicOnServiceAsync.
		/// </summary>
		private async Task UpdateCachedServicesAndCharacteristicsAsync(ServiceCollection serviceCollection)
		{
			//invalidate the characteristic cache, as logically it must no longer be valid.
			_characteristicCache.Clear();

			foreach (var service in serviceCollection)
			{
				var serviceUuid = service.Uuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
				if (_services.TryGetValue(serviceUuid, out var existingService))
				{
					Log($"Service {serviceUuid} previously discovered, replacing in cache.");
					// TryUpdate replaces the entry only if it still holds existingService; if
					// another thread changed it in between, the newer value stays.
					_services.TryUpdate(serviceUuid, service, existingService);
				}
				else
				{
					_services.TryAdd(serviceUuid, service);
				}

				await BleDevice.DiscoverAllCharacteristicsAsync(service).ConfigureAwait(false);

				if (serviceUuid == ZenrovioBleUuids.ShipServiceUuid
				    || serviceUuid == ZenrovioBleUuids.ScatternetServiceUuid
				    || serviceUuid == ZenrovioBleUuids.HearingDeviceDiscoveryService
				    || serviceUuid == ZenrovioBleUuids.PiccoloServiceUuid)
				{
					//pre-populate supported characteristics
					for (var c = 0; c < service.Characteristics.Count; c++)
					{
						var characteristic = service.Characteristics[c];
						// TryAdd keeps the first entry when two characteristics of a service share
						// a uuid.
						_characteristicCache.TryAdd((serviceUuid,
								NoahlinkWireless2UuidConverter.ConvertNoahLinkWirelessUuidToBigEndianUuid(characteristic.Uuid)),
							characteristic);
					}
				}
			}
		}

		/// <summary>
		/// True only when the programmer is open, the device is connected and TryGetServiceAsync
		/// finds the service; a closed programmer is logged, a disconnected device is not.
		/// </summary>
		public override async Task<bool> DiscoverServiceAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid uuidService)
		{
			if (uuidService == null)
			{
				throw new ArgumentNullException(nameof(uuidService));
			}

			if (_noahlinkWireless2ProgrammerConnection.Programmer.IsOpen)
			{
				if (BleDeviceConnected)
				{
					return (await TryGetServiceAsync(uuidService)
						.ConfigureAwait(false)) != null;
				}
			}
			else
			{
				Log($"Attempt to discover service {uuidService} while programmer is not open");
			}

			return false;
		}

		public override async Task<bool> IsCharacteristicAvailableOnServiceAsync(
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid uuidOfCharacteristic,
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid uuidOfService)
		{
			// The connection test comes before the null checks, so null uuids only throw while the
			// device is connected.
			if (!BleDeviceConnected)
			{
				Log($"Attempt to find characteristic {uuidOfCharacteristic} while device is disconnected.");
				return false;
			}

			uuidOfCharacteristic.ThrowIfNull(nameof(uuidOfCharacteristic));
			uuidOfService.ThrowIfNull(nameof(uuidOfService));

			return (await TryGetCharacteristicOnServiceAsync(uuidOfCharacteristic, uuidOfService)
				.ConfigureAwait(false)) != null;
		}

		public override event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

		/// <summary>
		/// A null array throws, but an empty array returns before the connection check, so writing
		/// nothing to a disconnected aid succeeds silently. Failures after the lookup follow the
		/// same exception mapping as reads and subscriptions.
		/// </summary>
		public override async Task WriteToCharacteristicAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid,
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

			if ((data ?? throw new ArgumentNullException(nameof(data))).Length < 1)
				return;

			if (!BleDeviceConnected)
			{
				throw new BLEDeviceNotConnectedException(Log("Device is not connected for write to characteristic."));
			}

			ICharacteristic bleCharacteristic = await TryGetCharacteristicOnServiceAsync(characteristicUuid, serviceUuid)
				.ConfigureAwait(false);

			if(bleCharacteristic == null)
			{
				throw new BLEDeviceCommunicationException(Log($"Cannot find characteristic {characteristicUuid} for writing."));
			}

			try
			{
				if (writeWithResponse)
				{
					await BleDevice.WriteValueAsync(bleCharacteristic, data).ConfigureAwait(false);
				}
				else
				{
					await BleDevice.WriteValueWithoutResponseAsync(bleCharacteristic, data).ConfigureAwait(false);
				}

				Log($"Write characteristic {characteristicUuid} (data={ByteArrayToHexString(data)})");
			}
			catch (AttInsufficientEncryptionException ex)
			{
				throw new
					BleAttributeSecurityException(
						ex.ErrorCode,
						characteristicUuid,
						Log($"Insufficient Encryption when attempting to write to {characteristicUuid}"), ex);
			}
			catch (AttInsufficientAuthenticationException ex)
			{
				throw new
					BleAttributeSecurityException(
						ex.ErrorCode,
						characteristicUuid,
						Log($"Insufficient Authentication when attempting to write to {characteristicUuid}"),
						ex);
			}
			catch (Exception ex)
			{
				throw new
					BLEDeviceCommunicationException(
						Log($"Exception during WriteCharacteristic {bleCharacteristic.Uuid}"), ex);
			}
		}

		/// <summary>
		/// Returns the characteristic's properties only when it is both found by lookup and
		/// reported as available; in every other case it logs the reason and returns null.
		/// </summary>
		public override async Task<PRINOZO.FCP.Programmers.Connection.Gatt.CharacteristicProperties?> GetCharacteristicPropertiesAsync(
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid,
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid)
		{
			Log($"Attempting to get properties for characteristic {characteristicUuid} on service {serviceUuid}");

			var characteristic = await TryGetCharacteristicOnServiceAsync(characteristicUuid, serviceUuid)
				.ConfigureAwait(false);

			var isCharacteristicAvailable = await IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid)
				.ConfigureAwait(false);

			if (isCharacteristicAvailable == false)
			{
				Log(
					$"Characteristic {characteristicUuid} is not supported on service {serviceUuid}, or the service isn't supported.");
			}
			else if (characteristic == null)
			{
				Log(
					$"Characteristic {characteristicUuid} is supported on service {serviceUuid}, but the local GATT database cache has been recently cleared due to a disconnect.");
			}
			else
			{
				var characteristicProperties = characteristic.Properties;
				Log(
					$"Characteristic {characteristicUuid} on service {serviceUuid} has properties {characteristicProperties}.");

				return characteristicProperties;
			}

			return null;
		}

		/// <summary>
		/// Throws when disconnected or when the characteristic cannot be found; otherwise it
		/// returns a new array copied from the read value, with encryption and authentication
		/// failures raised as BleAttributeSecurityException.
		/// </summary>
		public override async Task<byte[]> ReadFromCharacteristicAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid,
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

			if (!BleDeviceConnected)
			{
				throw new BLEDeviceNotConnectedException(Log($"Device is not connected for characteristic read."));
			}

			var characteristic = await TryGetCharacteristicOnServiceAsync(characteristicUuid, serviceUuid)
				.ConfigureAwait(false);

			if (characteristic != null)
			{
				{
					byte[] value;
					try
					{
						var gattValue = await BleDevice.ReadCharacteristicValueAsync(characteristic)
							.ConfigureAwait(false);

						value = gattValue.Data.ToArray();

						Log($"Read characteristic {characteristicUuid} (data: {ByteArrayToHexString(value)})");
					}
					catch (AttInsufficientEncryptionException ex)
					{
						throw new
							BleAttributeSecurityException(
								ex.ErrorCode,
								characteristicUuid,
								Log(
									$"Insufficient Encryption when attempting to read from {characteristicUuid}"), ex);
					}
					catch (AttInsufficientAuthenticationException ex)
					{
						throw new
							BleAttributeSecurityException(
								ex.ErrorCode,
								characteristicUuid,
								Log(
									$"Insufficient Authentication when attempting to read from {characteristicUuid}"),
								ex);
					}
					catch (Exception ex)
					{
						throw new
							BLEDeviceCommunicationException(
								Log(
									$"Caught exception {ex.Message} attempting to read from characteristic {characteristicUuid}"), ex);
					}

					return value;
				}
			}
			else
			{
				throw new BLEDeviceCommunicationException(Log($"Cannot find characteristic {characteristicUuid} for read."));
			}
		}

		/// <summary>
		/// Notifications are used when the characteristic can notify and the caller did not ask for
		/// indications; otherwise indications are used. For example, CanNotify true with an
		/// indication request and CanIndicate true gives indications, while CanNotify and
		/// CanIndicate both false only logs and returns.
		/// </summary>
		protected override async Task ModifyCharacteristicSubscriptionAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid,
			PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid, bool isIndicationSubscription, bool subscribe)
		{
			var characteristic = await RetrieveCharacteristicForSubscriptionAsync(serviceUuid, characteristicUuid).ConfigureAwait(false);

			if (characteristic == null)
			{
				throw new BLEDeviceCommunicationException(Log($"Characteristic {characteristicUuid} not found on service {serviceUuid}."));
			}

			// When an indication is requested this is false even for a notifying characteristic,
			// which sends every later branch down the indication path.
			var characteristicSupportsNotify = characteristic.CanNotify && !isIndicationSubscription;
			var characteristicSupportsIndications = characteristic.CanIndicate;

			if (!characteristicSupportsNotify && !characteristicSupportsIndications)
			{
				Log(
					$"Characteristic {characteristicUuid} on service {serviceUuid} does not support notifications or indications, cannot (un)subscribe to it.");
				return;
			}

			if (!isIndicationSubscription && !characteristicSupportsNotify)
			{
				Log(
					$"Characteristic {characteristicUuid} on service {serviceUuid} does not support notifications or indications, cannot (un)subscribe to it.");
				return;
			}

			var typeText = characteristicSupportsNotify ? "notifications" : "indications";

			var actionText = subscribe ? "subscribed" : "unsubscribed";

			// The handler is attached before enabling on the device, so no early event is missed.
			// If enabling throws, the finally block detaches it again unless other notification
			// subscriptions remain.
			var unsubscribeFromDelegateIfExceptionInSubscribe = true;
			try
			{
				if (subscribe && characteristicSupportsNotify)
				{
					BleDevice.OnNotification -= GattNotificationCallback;
					BleDevice.OnNotification += GattNotificationCallback;
					await BleDevice.EnableNotificationsAsync(characteristic).ConfigureAwait(false);
					// The subscription is recorded only after enabling succeeded, and clearing the
					// flag below keeps the finally block from detaching the handler.
					_notificationSubscriptions[(serviceUuid, characteristicUuid)] = true;
					unsubscribeFromDelegateIfExceptionInSubscribe = false;
				}
				else if(subscribe && !characteristicSupportsNotify)
				{
					BleDevice.OnIndication += GattIndicationCallback;
					await BleDevice.EnableIndicationsAsync(characteristic).ConfigureAwait(false);
					unsubscribeFromDelegateIfExceptionInSubscribe = false;
				}
				else if (!subscribe && characteristicSupportsNotify)
				{
					// The entry is removed first so that only the last remaining notification
					// subscription detaches the shared handler, and others keep receiving events.
					_notificationSubscriptions.TryRemove((serviceUuid, characteristicUuid), out _);
					if (_notificationSubscriptions.IsEmpty)
					{
						BleDevice.OnNotification -= GattNotificationCallback;
					}
					await BleDevice.DisableNotificationsAsync(characteristic).ConfigureAwait(false);
				}
				else if(!subscribe && !characteristicSupportsNotify)
				{
					BleDevice.OnIndication -= GattIndicationCallback;
					await BleDevice.DisableIndicationsAsync(characteristic).ConfigureAwait(false);
				}

				Log($"{actionText} to {typeText} on characteristic {characteristicUuid} on service {serviceUuid}.");
			}
			catch (AttInsufficientEncryptionException ex)
			{
				throw new
					BleAttributeSecurityException(
						ex.ErrorCode,
						characteristicUuid,
						Log($"Insufficient Encryption when attempting to {actionText} to {characteristicUuid}"), ex);
			}
			catch (AttInsufficientAuthenticationException ex)
			{
				throw new
					BleAttributeSecurityException(
						ex.ErrorCode,
						characteristicUuid,
						Log(
							$"Insufficient Authentication when attempting to {actionText} to {characteristicUuid}"),
						ex);
			}
			catch (Exception ex)
			{
				// General failures become a communication exception whose message includes the
				// original exception's text.
				throw new
					BLEDeviceCommunicationException(
						Log(
							$"Exception when {actionText} to {typeText} on characteristic {characteristicUuid}: {ex}"));
			}
			finally
			{
				if (subscribe && unsubscribeFromDelegateIfExceptionInSubscribe)
				{
					//we know that subscribe should have occurred, so if an exception was raised the handler should
					//be removed.
					if (isIndicationSubscription)
					{
						BleDevice.OnIndication -= GattIndicationCallback;
					}
					else if (_notificationSubscriptions.IsEmpty)
					{
						BleDevice.OnNotification -= GattNotificationCallback;
					}
				}
			}
		}

		/// <summary>
		/// Throws for null uuids, a disconnected device or a missing characteristic, so the method
		/// never returns null. For characteristics that can notify or indicate, it discovers
		/// descriptors when the client configuration descriptor is not yet known.
		/// </summary>
		private async Task<ICharacteristic> RetrieveCharacteristicForSubscriptionAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid)
		{	
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));

			if (!BleDeviceConnected)
			{
				throw new
					BLEDeviceNotConnectedException(Log("Device is not connected for characteristic subscription."));
			}

			var characteristic = await TryGetCharacteristicOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);

			if (characteristic == null)
			{
				throw new BLEDeviceCommunicationException(Log($"Cannot find characteristic {characteristicUuid}."));
			}

			if (characteristic.CanIndicate || characteristic.CanNotify)
			{
				//Descriptors are not populated until requested. Do it here if the configuration descriptor is missing.
				if (characteristic.Descriptors == null || !characteristic.Descriptors.Any(d => d.Uuid == _clientCharacteristicConfigDescriptorUuid))
				{
					await BleDevice.DiscoverAllDescriptorsAsync(characteristic).ConfigureAwait(false);
				}
			}

			return characteristic;
		}

		/// <summary>
		/// Handles every notification the device raises, SSI ones included, converts the uuids to
		/// big-endian and raises CharacteristicChanged with the flag set to true.
		/// </summary>
		private Task GattNotificationCallback(object sender, NotificationEventArgs notificationEventArgs, CancellationToken cancellationToken)
		{
			var data = notificationEventArgs.Value.ToArray();
			var changedCharacteristicUuid =
				notificationEventArgs.Characteristic.Uuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
			var changedServiceUuid =
				notificationEventArgs.Characteristic.Service.Uuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
			Log($"Notification on service {changedServiceUuid} characteristic {changedCharacteristicUuid} (data={ByteArrayToHexString(data)})");
			CharacteristicChanged?.Invoke(this,
				new CharacteristicChangedEventArgs(changedServiceUuid, changedCharacteristicUuid, data, true));

			return Task.CompletedTask;
		}

		/// <summary>
		/// Same as the notification handler, but raises CharacteristicChanged with the flag set to
		/// false to mark an indication.
		/// </summary>
		private Task GattIndicationCallback(object sender, IndicationEventArgs indicationEventArgs, CancellationToken cancellationToken)
		{
			var data = indicationEventArgs.Value.ToArray();
			var changedCharacteristicUuid =
				indicationEventArgs.Characteristic.Uuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
			var changedServiceUuid =
				indicationEventArgs.Characteristic.Service.Uuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
			Log($"Indication on service {changedServiceUuid} characteristic {changedCharacteristicUuid} (data={ByteArrayToHexString(data)})");
			CharacteristicChanged?.Invoke(this,
				new CharacteristicChangedEventArgs(changedServiceUuid, changedCharacteristicUuid, data, false));

			return Task.CompletedTask;
		}

		public override bool IsConnected()
		{
			return BleDevice?.IsConnected == true;
		}

		private bool BleDeviceConnected => BleDevice?.IsConnected == true;

		/// <summary>
		/// Reads the live MTU while a device object exists and falls back to the cached value
		/// otherwise.
		/// </summary>
		public override int MaximumTransmissionUnit => BleDevice?.MtuSize ?? _mtuInBytes;

		/// <summary>
		/// Skips connecting when the device is already connected. Under the connect lock it either
		/// creates a device from the address or reconnects the existing one, negotiates the MTU,
		/// sets Connected, reports a known bond, and negotiates the link-layer packet length. It
		/// then fails if a disconnect was raised meanwhile, and finally makes the device forget
		/// services left over from before.
		/// </summary>
		private async Task ConnectImplementationAsync()
		{
			if (!BleDeviceConnected)
			{
				IBleDeviceIdentity knownBondRecord = null;
				bool disconnectRaisedDuringConnection;
				try
				{
					using (await AcquireConnectLockForConnectionAttemptAsync().ConfigureAwait(false))
					{
						try
						{
							Log(
								$"=== Connect attempt on {Address} with settings Connection Interval={_connectionSettings.ConnectionInterval} Latency={_connectionSettings.Latency} SupervisionTimeout={_connectionSettings.SupervisionTimeout} ===");
							if (BleDevice == null)
							{
								var bleAddress =
									(BLEAddress)Address;
								var deviceAddress = bleAddress.ToDeviceAddress();

								// A public address with a known identity connects as
								// PublicIdentity and a public address without one as Public; a
								// random address connects as Random whether or not an identity is
								// known.
								var bleAddressType = _isPublicDeviceAddress
									? BleAddressType.Public
									: BleAddressType.Random;

								var knownDeviceIdentity = _noahlinkWireless2ProgrammerConnection.TryResolveKnownDeviceIdentity(
									deviceAddress,
									bleAddressType.ToZenrovioBleDeviceAddressType());

								// Removing before adding keeps repeated connects from stacking USB
								// disconnect handlers.
								_noahlinkWireless2ProgrammerConnection.Programmer.OnUSBDisconnect -= DeviceOnUSBDisconnect;
								_noahlinkWireless2ProgrammerConnection.Programmer.OnUSBDisconnect += DeviceOnUSBDisconnect;

								Nibelung2.Domain.Address nlwAddress;
								if (knownDeviceIdentity != null && _isPublicDeviceAddress)
								{
									nlwAddress = new Nibelung2.Domain.Address(AddressType.PublicIdentity,
										deviceAddress.GetAddressBytes());
								}
								else if (knownDeviceIdentity == null && _isPublicDeviceAddress)
								{
									nlwAddress = new Nibelung2.Domain.Address(AddressType.Public,
										deviceAddress.GetAddressBytes());
								}
								else
								{
									nlwAddress = new Nibelung2.Domain.Address(AddressType.Random,
										deviceAddress.GetAddressBytes());
								}

								(IBleDevice bleDevice, IBleDeviceIdentity deviceIdentity) newDevice =
									await _noahlinkWireless2ProgrammerConnection.ConnectToBleDeviceByAddressAsync(
											nlwAddress,
											_connectionSettings,
											DeviceOnDisconnect)
										.ConfigureAwait(false);

								BleDevice = newDevice.bleDevice;
								knownBondRecord = newDevice.deviceIdentity;
							}
							else
							{
								(IBleDeviceIdentity knownBondRecord, IBleDevice disposableDevice) connectResult =
									await _noahlinkWireless2ProgrammerConnection.ConnectToBleDeviceAsync(
											BleDevice,
											_connectionSettings,
											DeviceOnDisconnect)
										.ConfigureAwait(false);

								knownBondRecord = connectResult.knownBondRecord;
								var disposableDevice = connectResult.disposableDevice;

								// When the connection returns a replacement device, the old one is
								// disposed and the replacement takes its place.
								if (disposableDevice != null)
								{
									BleDevice.Dispose();
									BleDevice = disposableDevice;
								}
							}
						}
						catch (Exception ex)
						{
							// The "Already connected to address" ConnectException is only logged,
							// and the MTU negotiation below still runs on the current device.
							if (ex is ConnectException && ex.Message.Contains("Already connected to address"))
							{
								Log("Attempted to connect, but NLW framework says we're already connected.");
							}
							else
							{
								Log($"Exception when connecting to device: {ex}");
								throw;
							}
						}

						try
						{
							var preMtuNegotiationTimestamp = DateTimeOffset.UtcNow;
							Log($"Pre-negotiation MTU size is {BleDevice.MtuSize}");

							var negotiatedMtu = await BleDevice.NegotiateMTUAsync(512).ConfigureAwait(false);
							_mtuInBytes = negotiatedMtu;

							Log($"Post-negotiation MTU size is {_mtuInBytes}");

							// A minimum-size MTU counts as a timeout only when negotiation took
							// longer than 3 seconds: the minimum after 4 seconds throws, while the
							// same size within 1 second is accepted as the peer's limit.
							if (_mtuInBytes == AttConsts.MinMTUSize &&
								(DateTimeOffset.UtcNow - preMtuNegotiationTimestamp) > TimeSpan.FromSeconds(3))
							{
								Log("MTU negotiation timed out, disconnecting.");
								throw new BLEDeviceCommunicationException(
									$"MTU negotiation timed out on {DeviceAddress}, disconnecting.");
							}

							// Connected is set before the link-layer negotiation and the final
							// connected check; if those fail, the exception reaches the caller,
							// whose catch tears the connection down.
							SetConnectionState(ConnectionState.Connected);


							if (knownBondRecord != null)
							{
								OnDeviceIdentified(new DeviceIdentifiedEventArgs(knownBondRecord));
							}

							// The variable is reused for the link-layer packet length, which is
							// always 248 or 27.
							negotiatedMtu = await GetLinkLayerDataLengthAsync().ConfigureAwait(false);
							_maxLinkLayerPayloadByteCount = negotiatedMtu;

							Log(
								$"ATT characteristic operations max payload per link layer packet is {_maxLinkLayerPayloadByteCount} bytes.");
						}
						catch (Exception ex)
						{
							Log($"Exception after connection: {ex}");
							throw;
						}

						if (!BleDeviceConnected)
						{
							Log("Not connected after MTU negotiation.");
							throw new BLEDeviceNotConnectedException($"Aid {DeviceAddress} not connected after MTU negotiation.");
						}
					}
				}
				finally
				{
					// Runs even when an exception is leaving the block; the check after it is
					// reached only when the connection steps succeeded.
					disconnectRaisedDuringConnection = await WasDisconnectEventRaisedDuringConnectionAsync().ConfigureAwait(false);
				}

				if (disconnectRaisedDuringConnection)
				{
					//Device disconnected during the connection attempt
					throw
						new BLEDeviceNotConnectedException($"Aid {DeviceAddress} disconnected during or shortly after the connection attempt.");
				}
			}

			if (BleDeviceConnected)
			{
				try
				{
					// Services still known to the device object are dropped so that discovery
					// starts fresh; a CPDException while checking is ignored.
					if (BleDevice.Services?.Count > 0)
					{
						Log("Services existed on device after connecting to it.");

						BleDevice.ForgetServices();
					}
				}
				catch (CPDException)
				{
				}

				Log("Initial connection successful.");
			}
			else
			{
				throw
					new BLEDeviceNotConnectedException($"Aid {DeviceAddress} disconnected during or shortly after the connection attempt.");
			}
		}

		/// <summary>
		/// Cancels any pending connection, then disconnects, logging rather than throwing on
		/// failure. The finally block always clears handlers, disposes and drops the device, sets
		/// Disconnected and clears every cache, whichever return is taken.
		/// </summary>
		private async Task DisconnectDueToErrorDuringConnectAsync()
		{
			Log("Attempting internal disconnect from due to problems during connection.");

			try
			{
				if (BleDevice != null)
				{
					await BleDevice.CancelConnectionAsync().ConfigureAwait(false);
					await BleDevice.DisconnectAsync().ConfigureAwait(false);
				}

				return;
			}
			catch (Exception ex)
			{
				Log($"Exception during requested disconnect during connect: {ex}");
				return;
			}
			finally
			{
				BleDevice?.ClearAllPublicHandlers();
				BleDevice?.Dispose();
				BleDevice = null;

				SetConnectionState(ConnectionState.Disconnected);
				ClearCachedStateInformation();
			}
		}

		/// <summary>
		/// Returns every per-connection flag and cache to its starting value, so a later connection
		/// repeats discovery, the SSI setup and size negotiation from scratch.
		/// </summary>
		protected override void ClearCachedStateInformation()
		{
			// GetLinkLayerDataLengthAsync will always set the maximum packet size to either OptimalMaxPacketSizeInBytes, or a default of 27 bytes if it encounters a failure, so set to the default.
			_maxLinkLayerPayloadByteCount = 27;
			_ssiCharacteristicsSubscribed = false;
			_deviceSupportsLongWrite = false;
			_allServicesDiscovered = false;
			_mtuInBytes = 23;
			_services.Clear();
			_characteristicCache.Clear();
			_notificationSubscriptions.Clear();
		}

		private async void DeviceOnUSBDisconnect(object sender, USBDisconnectEventArgs e)
		{
			//This is needed because we unsubscribe from the device's disconnect handler in Disconnect() by design.
			//but the device is subscribed to USB events to disconnect. 
			Log("Programmer USB disconnected. Cleaning up connection.");
			// The USB event is passed on as a disconnect with the HardwareFailure reason, so the
			// same HandleDeviceDisconnectAsync path runs.
			await DeviceOnDisconnect(sender, new DisconnectEventArgs((byte)BluetoothErrorCode.HardwareFailure, "USB disconnect", DeviceAddress.ToString("aa:bb:cc:dd:ee:ff")), default).ConfigureAwait(false);
		}

		/// <summary>
		/// The message is logged through Log and again to the common logger's BLE category, then
		/// the reason byte is handed to HandleDeviceDisconnectAsync as a BluetoothErrorCode.
		/// </summary>
		private async Task DeviceOnDisconnect(object sender, DisconnectEventArgs e, CancellationToken cancellationToken)
		{
			var message = Log($"BLE device disconnect detected: ({nameof(e.Reason)} = {e.Reason}) (ReasonText = {e.ReasonText})");
			((Logger)Logger.Common()).BindCategory("BLE").Info(message);
			await HandleDeviceDisconnectAsync((BluetoothErrorCode)e.Reason).ConfigureAwait(false);
		}

		/// <summary>
		/// Ignores everything except the four SSI characteristics. Next payloads are appended; a
		/// Last payload is appended, then the whole buffer is published and the waiting exchange
		/// released. For example, Next 20 bytes, Next 20 bytes and Last 5 bytes give a 45-byte
		/// response, and a lone Last gives a single-packet response.
		/// </summary>
		private Task SsiResponseCallback(object sender, NotificationEventArgs notificationEventArgs, CancellationToken cancellationToken)
		{
			var changedCharacteristicBigEndianUuid = notificationEventArgs.Characteristic.Uuid.ConvertNoahLinkWirelessUuidToBigEndianUuid();
			if (!changedCharacteristicBigEndianUuid.Equals(ZenrovioBleUuids.SsiShortLastCharacteristicUuid) &&
				!changedCharacteristicBigEndianUuid.Equals(ZenrovioBleUuids.SsiLongLastCharacteristicUuid) &&
				!changedCharacteristicBigEndianUuid.Equals(ZenrovioBleUuids.SsiShortNextCharacteristicUuid) &&
				!changedCharacteristicBigEndianUuid.Equals(ZenrovioBleUuids.SsiLongNextCharacteristicUuid))
			{
				return Task.CompletedTask;
			}

			Log("SSI Response packet received: " +
				ByteArrayToHexString(notificationEventArgs.Value.ToArray()));

			_responseBuffer.AddRange(notificationEventArgs.Value);
			if (changedCharacteristicBigEndianUuid.Equals(ZenrovioBleUuids.SsiShortLastCharacteristicUuid) ||
				changedCharacteristicBigEndianUuid.Equals(ZenrovioBleUuids.SsiLongLastCharacteristicUuid))
			{
				Log("SSI Response complete.");

				_responseData = _responseBuffer.ToArray();
				_responseBuffer.Clear();

				_communicationsSignal.Set();
			}

			return Task.CompletedTask;
		}
		/// <summary>
		/// Returns null when disconnected, the cached service on a hit, and null on a miss once a
		/// full discovery has run. Otherwise it asks the device for that single service; discovery
		/// exceptions are logged and treated as not found. A newly found service gets its
		/// characteristics discovered and, for the four listed services, cached.
		/// </summary>
		private async Task<IService> TryGetServiceAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid uuid)
		{
			if (!BleDeviceConnected)
			{
				Log($"Attempt to get service {uuid} while device is disconnected.");
				return null;
			}

			if (!_services.TryGetValue(uuid, out var service))
			{
				if (_allServicesDiscovered)
				{
					return null;
				}

				var nlwUuidServiceToFind = NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(uuid);

				try
				{
					service = await BleDevice.DiscoverServiceAsync(nlwUuidServiceToFind).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					Log($"Exception during discovery of service {uuid}: {ex}.");
				}

				if (service != null)
				{
					Log($"Service {uuid} found.");

					_services.TryAdd(uuid, service);
					await BleDevice.DiscoverAllCharacteristicsAsync(service).ConfigureAwait(false);

					if (uuid == ZenrovioBleUuids.ShipServiceUuid
						|| uuid == ZenrovioBleUuids.ScatternetServiceUuid
						|| uuid == ZenrovioBleUuids.HearingDeviceDiscoveryService
						|| uuid == ZenrovioBleUuids.PiccoloServiceUuid)
					{
						//pre-populate supported characteristics
						for (var c = 0; c < service.Characteristics.Count; c++)
						{
							var characteristic = service.Characteristics[c];
							_characteristicCache.TryAdd((uuid,
								NoahlinkWireless2UuidConverter.ConvertNoahLinkWirelessUuidToBigEndianUuid(characteristic.Uuid)),
								characteristic);
						}
					}
				}
				else
				{
					Log($"Service {uuid} was NOT found.");
				}
			}
			else
			{
				Log($"Service {uuid} was cached previously. Returning cached version.");
			}

			return service;
		}

		/// <summary>
		/// Checks the cache, then fetches the service, whose discovery may have filled the cache.
		/// If the known characteristics reach the service's end handle, the list is treated as
		/// complete and searched locally, so a miss returns null without asking the device;
		/// otherwise the device is asked for characteristics with that uuid.
		/// </summary>
		private async Task<ICharacteristic> TryGetCharacteristicOnServiceAsync(PRINOZO.FCP.Programmers.Connection.Gatt.Uuid characteristicUuid, PRINOZO.FCP.Programmers.Connection.Gatt.Uuid serviceUuid)
		{
			if (_characteristicCache.TryGetValue((serviceUuid, characteristicUuid), out var characteristic))
			{
				return characteristic;
			}

			var nlwUuid = NoahlinkWireless2UuidConverter.ConvertBigEndianUuidToNoahLinkWirelesssUuid(characteristicUuid);

			var service = await TryGetServiceAsync(serviceUuid).ConfigureAwait(false);
			if (service == null)
			{
				return null;
			}

			//TryGetServiceAsync may have discovered the service's characteristics, so the result may now be in our cache.
			if (_characteristicCache.TryGetValue((serviceUuid, characteristicUuid), out characteristic))
			{
				return characteristic;
			}

			if (service.Characteristics?.Any(x => (x?.ValueHandle == service.ServiceEndHandle) || x?.DescriptorEndHandle == service.ServiceEndHandle) == true)
			{
				characteristic =
					service.Characteristics.FirstOrDefault(x => x.Uuid == nlwUuid);

				if (characteristic == null)
				{
					return null;
				}

				// The indexer overwrites any existing entry, unlike the TryAdd calls used
				// elsewhere.
				_characteristicCache[(serviceUuid, characteristicUuid)] = characteristic;

				return characteristic;
			}
			else
			{
				// Each match is cached with TryAdd, which keeps the first one, while the returned
				// value is the last match found.
				foreach (var discoveredCharacteristic in await BleDevice
					.DiscoverCharacteristicsUuidAsync(service, nlwUuid)
					.ConfigureAwait(false))
				{
					if (discoveredCharacteristic.Uuid == nlwUuid)
					{
						characteristic = discoveredCharacteristic;
						_characteristicCache.TryAdd((serviceUuid, characteristicUuid), characteristic);
					}
				}

			}

			return characteristic;
		}

		/// <summary>
		/// Formats bytes as lowercase two-digit hex separated by single spaces, for example 0x0A,
		/// 0xFF gives "0a ff". It returns an empty string when BLE logging is disabled or the data
		/// is null or empty.
		/// </summary>
		private static string ByteArrayToHexString(byte[] data)
		{
			if(!BLELogging.Enabled)
			{
				return string.Empty;
			}

			if(data == null || data.Length == 0)
			{
				return string.Empty;
			}

			var sb = new StringBuilder();

			foreach(var datum in data)
			{
				sb.Append(datum.ToString("x2", System.Globalization.CultureInfo.InvariantCulture));
				sb.Append(" ");
			}
			//remove the last space.
			sb.Remove(sb.Length - 1, 1);

			return sb.ToString();
		}

		/// <summary>
		/// To detect redundant calls
		/// </summary>
		private bool _disposedValue;

		/// <summary>
		/// This code added to correctly implement the disposable pattern.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Cleanup runs only once and only on the disposing path: a synchronous disconnect,
			// removing the USB handler, disposing the signal and the device, then the base class.
			// The flag is set only inside that branch, so a call with disposing false does
			// nothing.
			if (!_disposedValue)
			{
				if (disposing)
				{
					PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ConnectionTerminatedByLocalHost)
						.AwaitSynchronously();

					if (_noahlinkWireless2ProgrammerConnection != null)
					{
						_noahlinkWireless2ProgrammerConnection.Programmer.OnUSBDisconnect -= DeviceOnUSBDisconnect;
					}

					_communicationsSignal?.Dispose();

					BleDevice?.ClearAllPublicHandlers();
					BleDevice?.Dispose();
					BleDevice = null;
					_disposedValue = true;
					base.Dispose(true);
				}
			}
		}

		/// <summary>
		/// While connected, the aid's live parameters are converted into a BleConnectionParameters;
		/// otherwise the stored settings are returned, filled with adjusted programmer defaults if
		/// none are set.
		/// </summary>
		public override IBleConnectionParameters GetCurrentConnectionParameters()
		{
			if (BleDeviceConnected)
			{
				var aidParameters = BleDevice.GetConnectionParameters();
				var connectionParameters = new BleConnectionParameters(aidParameters.Interval,
					(int)aidParameters.SupervisionTimeout, (int)aidParameters.Latency);

				return connectionParameters;
			}

			if (_connectionSettings == null)
			{
				_connectionSettings = _bleProgrammerConnection.DefaultBleConnectionParameters.GetNoahlinkWireless2FriendlyConnectionSettings();
			}

			return _connectionSettings;
		}

		/// <summary>
		/// The handlers are detached in the finally block so they come off even when the device's
		/// disconnect throws.
		/// </summary>
		protected override async Task DisconnectBleDeviceAsync()
		{
			if (BleDevice != null)
			{
				try
				{
					await BleDevice.DisconnectAsync().ConfigureAwait(false);
				}
				finally
				{
					BleDevice.OnIndication -= GattIndicationCallback;
					BleDevice.OnNotification -= GattNotificationCallback;
				}
			}
		}

		protected override void SetConnectionState(ConnectionState newState)
		{
			// Only assigns the field; no event or check runs here.
			ProtectedConnectionState = newState;
		}
	}
}
