/*
 * Manages one Bluetooth LE hearing-aid connection made through a USB programmer. It covers
 * connecting and bonding, GATT discovery with local caches, reads, writes and subscriptions, and a
 * chunked request/response exchange over a pair of write characteristics.
 * ConnectImplementationAsync creates or reuses the device object, negotiates the MTU, sets the
 * state to CONNECTED and derives the per-packet payload size, which later decides whether the long
 * or short characteristic pair is used. Callers pass big-endian UUIDs, while the stack keeps 16-
 * and 32-bit UUIDs in reversed byte order, so every lookup converts between the two. The exchange
 * methods reset a shared signal, write their chunks, then block until SsiResponseCallback has
 * assembled the reply and set that signal.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.NoahlinkWireless;
using PRINOZO.FCP.Programmers.Connection;
using PRINOZO.FCP.Programmers.Connection.SecurityManager;
using PRINOZO.FCP.ProgrammerSDK.BLE.Framework;
using ReSound.Nibelung.ATT.Exceptions.Response;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.GATT;
using Nibelung.Domain;
using ReSound.Nibelung.Core.Domain;
using Nito.AsyncEx;
using ReSound.Nibelung.ATT;
using ReSound.Nibelung.SMP.Exceptions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UInt16=System.UInt16;
using Uuid=Nibelung.Domain.Uuid;

using IBleDevice = Nibelung.CPD.Device.IBleDevice;

namespace PRINOZO.FCP.Programmers.BLE
{
	public class NoahlinkWirelessAidConnection : BLEAidConnection, IDisposable
	{
		/// <summary>
		/// Prefix added to every line written by LogString, so this connection's entries can be
		/// found in the shared BLE log.
		/// </summary>
		private const string LogHeader = "NLW AidConnection: ";
		private const int _oldMaxSSILongMessageLengthInBytes = 150;
		/// <summary>
		/// Used both as the link-layer packet length requested from the device and as the upper cap
		/// on the payload size computed in GetLinkLayerDataLength.
		/// </summary>
		private const int _optimalMaxPacketSizeInBytes = 248;

		/// <summary>
		/// Discovered services, keyed by the big-endian UUID that callers use rather than the
		/// stack's own UUID form.
		/// </summary>
		private readonly ConcurrentDictionary<Connection.Gatt.Uuid, IService> _services;
		private readonly NoahlinkWirelessProgrammerConnection _noahlinkWirelessProgrammerConnection;
		/// <summary>
		/// The lock only guards reading and replacing the reference; calls made on the returned
		/// device object run outside it.
		/// </summary>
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
        /// Set only by SsiResponseCallback when the final response packet arrives; both exchange
        /// methods reset it before writing and then wait on it.
        /// </summary>
        private readonly ManualResetEventSlim _communicationsSignal = new ManualResetEventSlim();
		/// <summary>
		/// Characteristics keyed by (service UUID, characteristic UUID), both big-endian, so
		/// repeated operations skip the GATT lookup.
		/// </summary>
		private readonly ConcurrentDictionary<(Connection.Gatt.Uuid, Connection.Gatt.Uuid), ICharacteristic> _characteristicCache = new ConcurrentDictionary<(Connection.Gatt.Uuid, Connection.Gatt.Uuid), ICharacteristic>();
		/// <summary>
		/// Collects notification payloads from the Next and Last characteristics until the Last
		/// packet completes a response.
		/// </summary>
		private readonly List<byte> _responseBuffer = new List<byte>();
		/// <summary>
		/// The most recent complete response, copied from _responseBuffer by SsiResponseCallback
		/// and returned by the exchange methods.
		/// </summary>
		private byte[] _responseData;
		/// <summary>
		/// Set by GetLinkLayerDataLength when the device has the long-write characteristic; it
		/// selects the long or short characteristic pair in ExchangeHearingAidDataAsync.
		/// </summary>
		private bool _deviceSupportsLongWrite = false;
		/// <summary>
		/// Notifications on the exchange characteristics are enabled once and stay enabled until
		/// ClearCachedStateInformation resets this flag.
		/// </summary>
		private bool _ssiCharacteristicsSubscribed = false;
		/// <summary>
		/// Starts at 23, the minimum ATT MTU, and is replaced by the result of NegotiateMTU during
		/// connect.
		/// </summary>
		private int _mtuInBytes = 23;
		/// <summary>
		/// Once true, TryGetService treats a UUID missing from _services as absent and does not
		/// query the device again.
		/// </summary>
		private bool _serviceDiscoveryPerformed;
		/// <summary>
		/// Set whenever this class creates or swaps in a device object;
		/// DisconnectDueToErrorDuringConnect only disposes the device when it is set.
		/// </summary>
		private bool _createdNewIBleDeviceInstance;
		private Nibelung.CPD.Device.IBleDevice _bleDevice;
		private object _deviceConnectionInstanceLock = new object();

		/// <summary>
		/// Only written through SetConnectionState; ConnectionState reports it directly.
		/// </summary>
		protected ConnectionState ProtectedConnectionState;
		public override ConnectionState ConnectionState => ProtectedConnectionState;
		/// <summary>
		/// Reports false when there is no device or no security manager.
		/// </summary>
		public override bool IsEncrypted => BleDevice?.SecurityManager?.IsEncrypted ?? false;

		/// <summary>
		/// The programmer connection must be the wireless-programmer subclass, because its
		/// Programmer, identity store and connect methods are used throughout. Missing settings
		/// fall back to the programmer's defaults, and either way they pass through
		/// GetNoahlinkWirelessFriendlyConnectionSettings before being stored.
		/// </summary>
		public NoahlinkWirelessAidConnection(IInternalBleProgrammerConnection bleProgrammerConnection, DeviceAddress address, bool isPublicDeviceAddress, IBleConnectionParameters connectionSettings = null, Side side = Side.NONE)
			: base(bleProgrammerConnection, address, isPublicDeviceAddress, connectionSettings, side)
		{
			if (bleProgrammerConnection is null)
			{
				throw new ArgumentNullException(nameof(bleProgrammerConnection));
			}
			this._noahlinkWirelessProgrammerConnection = bleProgrammerConnection as NoahlinkWirelessProgrammerConnection;
			if (this._noahlinkWirelessProgrammerConnection is null)
			{
				throw new ArgumentException($"{nameof(NoahlinkWirelessAidConnection)} requires a NLW programmer connection.", nameof(bleProgrammerConnection));
			}
			this._services = new ConcurrentDictionary<Connection.Gatt.Uuid, IService>();
			if (connectionSettings is null)
			{
				LogString($"Connecting settings null on {address}, using defaults.");
				this._connectionSettings = this._bleProgrammerConnection.DefaultBleConnectionParameters.GetNoahlinkWirelessFriendlyConnectionSettings();
			}
			else
			{
				this._connectionSettings = connectionSettings.GetNoahlinkWirelessFriendlyConnectionSettings();
			}
		}

		#region Connect/Disconnect

		/// <summary>
		/// A closed programmer is only logged; the connect attempt still goes ahead.
		/// </summary>
		protected override async Task ConnectToBleDeviceImplementationAsync(double connectionInterval, int supervisionTimeout, int latency = 0)
		{
			LogString("Attempting to connect to {0} with connection interval: {1}, supervision timeout: {2}, latency: {3}.", Address, connectionInterval, supervisionTimeout, latency);
			if (!this._noahlinkWirelessProgrammerConnection.Programmer.IsOpen)
			{
				LogString($"Connect attempt on {Address} while programmer is not open");
			}
			// While waiting for pairing the call returns without connecting and without touching
			// the stored settings.
			if (ProtectedConnectionState == ConnectionState.PAIR_WAIT)
			{
				return;
			}
			var connectionSettings = new BleConnectionParameters(connectionInterval, supervisionTimeout, latency);
			// Requested parameters replace the stored ones only when they differ, and they are
			// adjusted through the same conversion as in the constructor.
			if (!this._connectionSettings.Equals(connectionSettings))
			{
				this._connectionSettings = connectionSettings.GetNoahlinkWirelessFriendlyConnectionSettings();
			}
			try
			{
				await this.ConnectImplementationAsync().ConfigureAwait(continueOnCapturedContext: false);
			}
			catch
			{
				// Tears down the half-built connection before the original exception propagates,
				// so the next attempt starts with no device object and empty caches.
				DisconnectDueToErrorDuringConnect();
				throw;
			}
		}

		/// <summary>
		/// A closed programmer only changes the log message; the disconnect work runs in both
		/// cases.
		/// </summary>
		public override async Task DisconnectAsync()
		{
			if (!this._noahlinkWirelessProgrammerConnection.Programmer.IsOpen)
			{
				LogString($"Calling Disconnect() on address {Address} but the programmer is not open");
			}
			else
			{
				LogString($"Calling Disconnect() on address {Address}.");
			}
			await DisconnectInternalAsync()
				.ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Already encrypted links complete at once without any bonding attempt.
		/// </summary>
		public override Task EncryptAsync()
		{
			if (!IsEncrypted)
			{
				return this.PerformPairingOrBonding();
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Bonds with the connected device and publishes the resulting identity. A "Bond has
		/// already been established" bonding error counts as success, an SMP error with the
		/// instant-passed code gets one retry after 100 ms, and every other error is rethrown.
		/// </summary>
		private async Task PerformPairingOrBonding()
		{
			if (IsEncrypted)
			{
				return;
			}

			if (BleDevice?.IsConnected != true)
			{
				throw new BLEDeviceNotConnectedException(LogString($"{Address.Address?.ToString() ?? "Unknown"} aid is not connected and cannot attempt to pair."));
			}

			LogString("Attempting to do secure bond on {0}...", Address);
			Nibelung.CPD.Device.DeviceIdentity bondingIdentity = null;
			object boxedException = null;
			int boxedExceptionType = 0;
			try
			{
				// The SMP exception is only recorded here, because the retry needs an await and so
				// runs outside the catch block.
				bondingIdentity = this.BleDevice.SecurityManager.PerformBonding("");
			}
			catch (Nibelung.CPD.Exceptions.BondingException bondEx)
			{
				// The null-conditional chain makes a missing message count as a real failure,
				// which is rethrown.
				if (bondEx?.Message?.Contains("Bond has already been established") != true)
				{
					LogString("Exception on {0} during secure bonding: {1}", Address, bondEx);
					throw;
				}
			}
			catch (SmpDeviceException smpDeviceException)
			{
				boxedException = smpDeviceException;
				boxedExceptionType = 1;
			}
			catch (Exception ex)
			{
				LogString("Exception on {0} during secure bonding: {1}", Address, ex);
				throw;
			}

			// Type code 1 means an SMP exception was captured above; for any other outcome this
			// block is skipped.
			if (boxedExceptionType == 1)
			{
				var hciSmpDeviceException = (SmpDeviceException)boxedException;
				LogString("Exception on {0} during secure bonding: {1}", Address, hciSmpDeviceException);
				if (hciSmpDeviceException.ErrorCode == HciErrorCode.InstantPassesd)
				{
					// I have observed something when bonding with millons.
					// It appears that it can try to erase bond before and connection has completed
					// successfully.  In this case, there is an exception for
					// "LL instant passed".
					//
					// The emssage is:
					//
					// ReSound.Nibelung.SMP.Exceptions.SmpDeviceException: Exception in SMP: InstantPassesd (0x28)
					// at ReSound.Nibelung.SMP.Client.SmpPairingClient.onDevicePairingFailed(Object, PairingFailedEventArgs)
					// at ReSound.Nibelung.SMP.Client.SecurityManager._peripheral_PairingFailed(Object sender, PairingFailedEventArgs e)
					// at Nibelung.CPD.Device.BleDevice.SecurityManager_PairingFailed(Object sender, PairingFailedEventArgs e)
					// at Nibelung.CPD.Device.Device.SecurityManager_PairingFailed(Object sender, PairingFailedEventArgs e)
					//
					// There is a solution to this - you can just retry the bonding again.
					// This fixes the issue.  It is a timing issue.
					// I added this work around below.
					LogString("Retrying bond after waiting a little bit...");
					await Task.Delay(100).ConfigureAwait(false);
					bondingIdentity = this.BleDevice.SecurityManager.PerformBonding("");
				}
				else
				{
					var boxedExceptionAsException = boxedException as Exception;
					if (boxedException is Exception)
					{
						// ExceptionDispatchInfo rethrows the captured exception with its original
						// stack trace instead of starting a new one here.
						ExceptionDispatchInfo.Capture(boxedExceptionAsException).Throw();
					}
					else
					{
						throw (Exception)boxedException;
					}
				}
			}

			// An "already established" bond or a bonding call that returned nothing ends here with
			// nothing recorded and no event raised.
			if (bondingIdentity is null)
			{
				LogString("No device identity returned after attempting to bond with {0}", Address);
				return;
			}
			// The identity is stored with the programmer connection first, and the stored record
			// is what listeners receive through DeviceIdentified.
			IBleDeviceIdentity resultingIdentity =  _noahlinkWirelessProgrammerConnection.AddOrUpdateBleDeviceIdentity(bondingIdentity);
			OnDeviceIdentified(new DeviceIdentifiedEventArgs(resultingIdentity));
		}

		/// <summary>
		/// Returns the largest ATT payload per link-layer packet, from 27 up to 248, and sets
		/// _deviceSupportsLongWrite as a side effect. With a negotiated MTU of 247 the device with
		/// the access-point characteristic gets min(251, 248) = 248. A device with only the
		/// long-write characteristic gets min(251, 157) = 157, unless the long-length descriptor is
		/// present, in which case it also gets 248. An MTU of 23 gives 27 on every path.
		/// </summary>
		private int GetLinkLayerDataLength()
		{
			int mtu = 27;
			try
			{
				// If the packet-length update throws, the result falls back to 27 and the
				// long-write flag stays false.
				this.BleDevice.UpdatePacketLength(_optimalMaxPacketSizeInBytes);
			}
			catch (Exception ex)
			{
				LogString($"Caught exception {ex.Message} attempting to negotiate the link layer data length with device {Address}");
				return 27;
			}
			// A device that dropped during the update keeps the 27-byte default.
			if (this.BleDevice?.IsConnected != true)
			{
				return mtu;
			}

			// Is this a new Piccolo device or old style Millennium 3?
			ICharacteristic outCharacteristic;
			// The access-point check runs first; such devices always use long writes and skip the
			// descriptor check below.
			if (IsPiccoloDevice())
			{
				this._deviceSupportsLongWrite = true;
				return Math.Min(this._mtuInBytes + 4, _optimalMaxPacketSizeInBytes);
			}
			if (!TryGetCharacteristicOnService(ZenrovioBleUuids.SsiLongNextCharacteristicUuid, ZenrovioBleUuids.ShipServiceUuid, out outCharacteristic))
			{
				return mtu;
			}

			// If the characteristic to do a long write exists, see if the long
			// descriptor for the ATT size to allow by the writing device
			// also exists.  If it does not, then we do not write with the larger
			// size.
			this._deviceSupportsLongWrite = true;
			// Without the long-length descriptor the payload is capped at 157 bytes, even when the
			// MTU would allow more.
			mtu = Math.Min(this._mtuInBytes + 4, 157);
			try
			{
				Uuid nlwLongerPacketDescriptor = ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiLongNextPacketLengthDescriptorUuid);
				// The descriptor list uses the stack's UUID form, so the big-endian constant is
				// converted before comparing.
				if (outCharacteristic.Descriptors.Any(d => d.Uuid == nlwLongerPacketDescriptor))
				{
					mtu = Math.Min(this._mtuInBytes + 4, _optimalMaxPacketSizeInBytes);
					LogString($"Long descriptor for message size found on {Address}");
				}
			}
			catch (Exception e)
			{
				LogString("Exception on Aid {0} while trying to detect/set message size. Exception={1} - {2}", Address, e.Message, e.StackTrace);
			}
			return mtu;
		}

		/// <summary>
		/// Reports true when the access-point characteristic exists on the exchange service; as a
		/// side effect, a successful lookup adds it to the characteristic cache.
		/// </summary>
		private bool IsPiccoloDevice()
		{
			ICharacteristic outCharacteristic;
			return TryGetCharacteristicOnService(ZenrovioBleUuids.PiccoloAccessPoint1CharacteristicUuid, ZenrovioBleUuids.ShipServiceUuid, out outCharacteristic);
		}

		/// <summary>
		/// Does nothing when no device is connected. Otherwise it disconnects with the reset reason
		/// code and connects again, and a failed reconnect is cleaned up the same way as a failed
		/// first connect.
		/// </summary>
		public override async Task ResetConnectionAsync()
		{
			LogString("Calling ResetConnection on {0}", Address);
			if (BleDevice != null && BleDevice.IsConnected)
			{
				await PerformDisconnectWorkAndCleanConnectionStateAsync(Connection.BluetoothErrorCode.ResetConnectionRequested).ConfigureAwait(false);
				LogString("Calling connect for ResetConnection on {0}", Address);
				try
				{
					await ConnectImplementationAsync().ConfigureAwait(false);
				}
				catch
				{
					DisconnectDueToErrorDuringConnect();
					throw;
				}
			}
		}

		/// <summary>
		/// The settings are saved even when the device is disconnected, so the next connect uses
		/// them; if the update on a connected device throws, the old settings stay in place.
		/// </summary>
		public override Task UpdateConnectionParametersAsync(IBleConnectionParameters connectionSettings)
		{
			connectionSettings.ThrowIfNull(nameof(connectionSettings));

			LogString($@"Call to update connection settings for {Address}");
			var settings = connectionSettings.GetNoahlinkWirelessFriendlyConnectionSettings();
			LogString(FormattableString.Invariant($"{Address} parameters requested {connectionSettings}"));
			return Task.Run(() =>
			{
				if (BleDeviceConnected)
				{
					try
					{
						// The maximum interval is the minimum plus 10, and both are truncated to
						// UInt16; for example, an interval of 7.5 sends 7 as the minimum and 17 as
						// the maximum.
						var maxInterval = (UInt16)(settings.ConnectionInterval + (double)10);
						BleDevice.UpdateConnectionParameters(
								(UInt16)settings.ConnectionInterval,
								maxInterval,
								(UInt16)settings.Latency,
								(UInt16)settings.SupervisionTimeout);
					}
					catch (Exception ex)
					{
						throw new BLEDeviceCommunicationException(LogString("Update connection settings failed on {0}. {1}", this.Address, ex));
					}
				}
				else
				{
					LogString("Aid {0} is not currently connected, but will save new connection settings...", this.Address);
				}
				this._connectionSettings = settings;
			});
		}

		#endregion

		#region Link Quality

		/// <summary>
		/// Returns 0 when the programmer is closed or when reading the RSSI throws, so 0 stands for
		/// both a failure and a reading.
		/// </summary>
		public override Task<int> GetConnectionStrengthAsync()
		{
			if (!this._noahlinkWirelessProgrammerConnection.Programmer.IsOpen)
			{
				LogString($"Calling GetConnection strength on {Address} while programmer is not open");
				return Task.FromResult(0);
			}
			int rssi = 0;
			try
			{
				rssi = BleDevice.RSSI;
			}
			catch (Exception e)
			{
				LogString("Exception on {0} while getting RSSI: {1}", Address, e);
			}
			return Task.FromResult(rssi);
		}

		#endregion

		#region Hearing Aid Data

		/// <summary>
		/// Splits dataOut into MaxAttPayloadByteCountPerPDU-sized chunks and writes them without
		/// response. Every chunk but the final one goes to the Next characteristic and the final
		/// one goes to Last, then the call waits up to 25 s for the reply. It runs on a thread-pool
		/// thread because both the writes and the wait block. Returns null when expectResponse is
		/// false.
		/// </summary>
		public override Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> next, BLECharacteristic<byte[]> last, byte[] dataOut, bool expectResponse = true)
		{
			return Task.Run(() =>
			{
				// Notification subscription happens on the first exchange after connect, and again
				// after ClearCachedStateInformation has reset the flag.
				if (!this._ssiCharacteristicsSubscribed)
				{
					Uuid nextCharUuid;
					Uuid lastCharUuid;
					// The pair subscribed to must match the pair written below, so both choices
					// depend on the same _deviceSupportsLongWrite flag.
					if (this._deviceSupportsLongWrite)
					{
						nextCharUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiLongNextCharacteristicUuid);
						lastCharUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiLongLastCharacteristicUuid);
					}
					else
					{
						nextCharUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiShortNextCharacteristicUuid);
						lastCharUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(ZenrovioBleUuids.SsiShortLastCharacteristicUuid);
					}

					// Only checks that the exchange service exists; the service object is not used
					// further.
					if (!TryGetService(ZenrovioBleUuids.ShipServiceUuid, out IService ssiService))
					{
						throw new BLEDeviceCommunicationException($"SHIP service could not not be discovered on {this.Address}");
					}

					bool success = false;
					// The flag is set after Next succeeds, but it is cleared again below if Last
					// fails, so the next call retries both subscriptions.
					if (success = EnableSsiCharacteristicNotificates(nextCharUuid, (evArgs) => SsiResponseCallback(false, evArgs)))
					{
						this._ssiCharacteristicsSubscribed = true;
						success = EnableSsiCharacteristicNotificates(lastCharUuid, (evArgs) => SsiResponseCallback(true, evArgs));
					}
					if (!success)
					{
						LogString($"Failed to subscribe to SSI Next, Last characteristics on {this.Address}");
						this._ssiCharacteristicsSubscribed = false;
						throw new BLEDeviceCommunicationException($"Failed to subscribe to SSI Next, Last characteristics on {this.Address}");
					}
				}
				// Stays null when no response is expected.
				byte[] data = null;
				if (BleDeviceConnected)
				{
					ICharacteristic nextCharacteristic;
					if (!TryGetCharacteristicOnService(this._deviceSupportsLongWrite
							? ZenrovioBleUuids.SsiLongNextCharacteristicUuid
							: ZenrovioBleUuids.SsiShortNextCharacteristicUuid
						, ZenrovioBleUuids.ShipServiceUuid, out nextCharacteristic))
					{
						throw new BLEDeviceCommunicationException(LogString("SSI Next characteristic not found, a disconnect has occured before trying to send SSI command for aid {0}", this.Address));
					}

					ICharacteristic lastCharacteristic;
					if (!TryGetCharacteristicOnService(this._deviceSupportsLongWrite
							? ZenrovioBleUuids.SsiLongLastCharacteristicUuid
							: ZenrovioBleUuids.SsiShortLastCharacteristicUuid
						, ZenrovioBleUuids.ShipServiceUuid, out lastCharacteristic))
					{
						throw new BLEDeviceCommunicationException(LogString("SSI Last characteristic not found, a disconnect has occured before trying to send SSI command for aid {0}", this.Address));
					}
					ICharacteristic currentCharacteristic = null;
					LogString("Aid {0} start SSI send message of {1} bytes", this.Address, dataOut.Length);

					byte[] dataToSend;
					var remainingBytes = 0;
					var dataToLoadCountThisIteration = 0;
					// NOTE: Resetting the signal here admits a very small chance of a race condition:
					// if this code were executed before all notification events are received for the
					// previous command, the last response received would be read.
					this._responseBuffer.Clear();
					// The buffer is cleared and the signal reset before the first write, so a
					// notification from this request cannot be lost to a reset made after it
					// arrives.
					this._communicationsSignal.Reset();
					// With a 20-byte payload limit, 45 bytes go out as 20 (Next), 20 (Next) and 5
					// (Last), while exactly 40 bytes go out as 20 (Next) and 20 (Last). An empty
					// dataOut sends nothing, and with expectResponse it still waits the full 25 s
					// for a reply.
					for (int bytesIterator = 0; bytesIterator < dataOut.Length; bytesIterator += this.MaxAttPayloadByteCountPerPDU)
					{
						remainingBytes = dataOut.Length - bytesIterator;
						dataToLoadCountThisIteration = Math.Min(MaxAttPayloadByteCountPerPDU, remainingBytes);
						dataToSend = new byte[dataToLoadCountThisIteration];
						Buffer.BlockCopy(dataOut, bytesIterator, dataToSend, 0, dataToLoadCountThisIteration);
						
						// A chunk goes to Last only when the remaining bytes fit in one payload,
						// which is what marks the end of a message.
						currentCharacteristic = remainingBytes > MaxAttPayloadByteCountPerPDU ? nextCharacteristic : lastCharacteristic;
						try
						{
							LogString("Sending {0} characteristic to {1} with data packet: {2}", currentCharacteristic == lastCharacteristic ? "Last" : "Next", this.Address, ByteArrayToHexString(dataToSend));
							currentCharacteristic.WriteValueWithoutResponse(dataToSend);
						}
						catch (AttInsufficientEncryptionException ex)
						{
							// Security failures are rethrown as BleAttributeSecurityException
							// carrying the big-endian UUID, so callers can tell that pairing or
							// encryption is needed.
							var targetUuid = ConvertNoahLinkWirelessUuidToBigEndianUuid(currentCharacteristic.Uuid);
							LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Authentication", targetUuid, Address);
							throw new BleAttributeSecurityException(ex.ErrorCode, targetUuid, FormattableStringFactory.Create("Insufficient Encryption when attempting to write to {0} on {1}", targetUuid, Address).ToString(), ex);
						}
						catch (AttInsufficientAuthenticationException ex)
						{
							var targetUuid = ConvertNoahLinkWirelessUuidToBigEndianUuid(currentCharacteristic.Uuid);
							LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Authentication", targetUuid, Address);
							throw new BleAttributeSecurityException(ex.ErrorCode, targetUuid, FormattableStringFactory.Create("Insufficient Authentication when attempting to write to {0} on {1}", targetUuid, Address).ToString(), ex);
						}
						catch (Exception ex)
						{
							throw new BLEDeviceCommunicationException(LogString("Exception when trying to write SSI command for aid {0}: {1}", Address, ex));
						}
					}
					LogString("Aid {0} SSI send end message", this.Address);
					// As part of sending this packet, we now have to wait for the response
					if (expectResponse)
					{
						// The wait returns only when SsiResponseCallback sees a packet on the Last
						// characteristic.
						if (!this._communicationsSignal.Wait(25000))
						{
							throw new BLEDeviceTimeoutException(LogString("Timeout waiting for aid {0} to respond to SSI command.", this.Address));
						}
						// Reads the shared field that the callback filled; a later exchange
						// overwrites it.
						data = this._responseData;
					}
				}
				else
				{
					throw new BLEDeviceNotConnectedException(LogString($"Device {Address} is not connected for SSI data exchange."));
				}
				return data;
			});
		}

		/// <summary>
		/// Writes the whole payload in payload-sized chunks to a single characteristic on the
		/// exchange service, then always waits up to 25 s. The wait ends only through the same
		/// signal that SsiResponseCallback sets for the Last characteristic.
		/// </summary>
		public override Task<byte[]> ExchangeHearingAidDataAsync(BLECharacteristic<byte[]> characteristic, byte[] dataOut)
		{
			return Task.Run(() =>
			{
				if (BleDeviceConnected)
				{
					Connection.Gatt.Uuid targetUuid = characteristic.Uuid.ToDORMEREX2Uuid();
                    if (!TryGetCharacteristicOnService(targetUuid, ZenrovioBleUuids.ShipServiceUuid, out ICharacteristic currentCharacteristic))
					{
						LogString("Characteristic {0} is not supported by device {1}", targetUuid, Address);
						throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} on device {1}", targetUuid, Address));
					}

					byte[] dataToSend;
					var remainingBytes = 0;
					var dataToLoadCountThisIteration = 0;
					this._responseBuffer.Clear();
					this._communicationsSignal.Reset();
					// The chunking works as in the other overload, but every chunk, the final one
					// included, goes to the same characteristic.
					for (int bytesIterator = 0; bytesIterator < dataOut.Length; bytesIterator += this.MaxAttPayloadByteCountPerPDU)
					{
						remainingBytes = dataOut.Length - bytesIterator;
						dataToLoadCountThisIteration = Math.Min(MaxAttPayloadByteCountPerPDU, remainingBytes);
						dataToSend = new byte[dataToLoadCountThisIteration];
						Buffer.BlockCopy(dataOut, bytesIterator, dataToSend, 0, dataToLoadCountThisIteration);

						try
						{
							currentCharacteristic.WriteValueWithoutResponse(dataToSend);
						}
						catch (AttInsufficientEncryptionException ex)
						{
							LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Authentication", targetUuid, Address);
							throw new BleAttributeSecurityException(ex.ErrorCode, targetUuid, FormattableStringFactory.Create("Insufficient Encryption when attempting to write to {0} on {1}", targetUuid, Address).ToString(), ex);
						}
						catch (AttInsufficientAuthenticationException ex)
						{
							LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Authentication", targetUuid, Address);
							throw new BleAttributeSecurityException(ex.ErrorCode, targetUuid, FormattableStringFactory.Create("Insufficient Authentication when attempting to write to {0} on {1}", targetUuid, Address).ToString(), ex);
						}
						catch (Exception ex)
						{
							throw new BLEDeviceCommunicationException(LogString("Exception while sending wireless discovery info request for device {0}: {1}", Address, ex));
						}
					}
					// Times out unless the exchange notifications were enabled earlier, because no
					// other code path sets this signal.
					if (!this._communicationsSignal.Wait(25000))
					{
						throw new BLEDeviceTimeoutException(LogString("Timeout waiting for aid {0} to respond to wireless discovery info request", Address));
					}
				}
				else
				{
					throw new BLEDeviceNotConnectedException(LogString("Device {0} is not connected for wireless discovery info request.", Address));
				}
				// Returns whatever the callback stored last.
				return this._responseData;
			});
		}

		#endregion

		#region GATT

		/// <summary>
		/// Runs discovery on a thread-pool thread because the stack's discovery call blocks.
		/// </summary>
		public override Task<IReadOnlyCollection<Connection.Gatt.Uuid>> DiscoverServicesAsync(bool forceRefreshOfDiscoveredServices = false)
		{
			return Task.Run(delegate
			{
				return DiscoverServicesInternal(forceRefreshOfDiscoveredServices);
			});
		}

		/// <summary>
		/// Returns the big-endian UUIDs of all cached services. It throws when disconnected or
		/// waiting for pairing, returns an empty list when the programmer is closed, and returns
		/// the cache without GATT traffic after the first discovery unless a refresh is forced.
		/// </summary>
		private IReadOnlyCollection<Connection.Gatt.Uuid> DiscoverServicesInternal(bool forceRefreshOfDiscoveredServices = false)
		{
			LogString("DiscoverServices() called on device {0}...", Address);
			List<Connection.Gatt.Uuid> returnList = new List<Connection.Gatt.Uuid>();
			if (ConnectionState == ConnectionState.NONE || ConnectionState == ConnectionState.PAIR_WAIT)
			{
				throw new BLEDeviceNotConnectedException(LogString($"Device {Address} is not connected for DiscoverServices."));
			}
			if (!this._noahlinkWirelessProgrammerConnection.Programmer.IsOpen)
			{
				LogString($"Attempt to discover services on {Address} while programmer is not open");
				return returnList;
			}
			if (this._serviceDiscoveryPerformed && !forceRefreshOfDiscoveredServices)
			{
				return this._services.Keys.ToList();
			}
			// Makes the stack drop its own copy of the services, so the discovery below queries
			// the device again.
			if(forceRefreshOfDiscoveredServices)
            {
				BleDevice.ForgetServices();
            }
			ServiceCollection discoveredServices = BleDevice.DiscoverServices();
			// Set before the caches are filled, so from now on TryGetService answers from the
			// cache alone.
			this._serviceDiscoveryPerformed = true;
			UpdateCachedServicesAndCharacteristics(discoveredServices);
			// _services is never cleared here, so services seen in earlier discoveries stay listed
			// even if this discovery did not return them.
			return this._services
					.Select(cachedService => cachedService.Key)
					.AsReadOnlyCollection();
		}

		/// <summary>
		/// Rebuilds the characteristic cache from scratch, but only for the services listed below;
		/// services keep their existing entries and entries with the same UUID are replaced.
		/// </summary>
		private void UpdateCachedServicesAndCharacteristics(ServiceCollection serviceCollection)
        {
			this._characteristicCache.Clear();
			foreach (IService nlwService in serviceCollection)
			{
				Connection.Gatt.Uuid serviceUuid = ConvertNoahLinkWirelessUuidToBigEndianUuid(nlwService.Uuid);
				if (this._services.TryGetValue(serviceUuid, out _))
				{
					LogString("DiscoverServices - service {0} already exists for device {1}, replacing in cache.", serviceUuid, Address);
					// The current cached value is passed as the comparison value, so the update
					// only succeeds if no other thread replaced the entry in between.
					this._services.TryUpdate(serviceUuid, nlwService, _services[serviceUuid]);
				}
				else
				{
					this._services.TryAdd(serviceUuid, nlwService);
				}

				// Zenrovio's Millennium devices only have four services that we care about.
				// The SHIP service for all communication, the PPDI (scatternet) service for
				// Bluetooth classic pairing, the HA Device Discovery Service for the hearing
				// aid platform info, and the Piccolo service - which contains the advanced
				// ATT data exchange methods.
				if (serviceUuid == ZenrovioBleUuids.ShipServiceUuid ||
					serviceUuid == ZenrovioBleUuids.ScatternetServiceUuid ||
					serviceUuid == ZenrovioBleUuids.HearingDeviceDiscoveryService ||
					serviceUuid == ZenrovioBleUuids.PiccoloServiceUuid)
				{
					for (int i = 0; i < nlwService.Characteristics.Count; i++)
					{
						ICharacteristic characteristic = nlwService.Characteristics[i];
						// The key uses the big-endian forms of both UUIDs so that it matches the
						// lookups in TryGetCharacteristicOnService.
						this._characteristicCache.TryAdd((serviceUuid, ConvertNoahLinkWirelessUuidToBigEndianUuid(characteristic.Uuid)), characteristic);
					}
				}
			}
		}

		/// <summary>
		/// Returns false, without querying, when the programmer is closed or the device is
		/// disconnected; otherwise it relies on TryGetService and its cache rules.
		/// </summary>
		public override Task<bool> DiscoverServiceAsync(Connection.Gatt.Uuid uuidService)
		{
			if (uuidService == null)
			{
				throw new ArgumentNullException(nameof(uuidService));
			}
			if (this._noahlinkWirelessProgrammerConnection.Programmer.IsOpen)
			{
				if (BleDeviceConnected)
				{
					return Task.Run(delegate
					{
						return TryGetService(uuidService, out IService service);
					});
				}
			}
			else
			{
				LogString($"Attempt to discover service {uuidService} on {Address} while programmer is not open");
			}
			return Task.FromResult(false);
		}

		public override Task<bool> IsCharacteristicAvailableOnServiceAsync(Connection.Gatt.Uuid uuidOfCharacteristic, Connection.Gatt.Uuid uuidOfService)
		{
			// The connection check runs before the null checks, so null UUIDs on a disconnected
			// device return false instead of throwing.
			if (!BleDeviceConnected)
			{
				LogString("Attempt to find characteristic {0} while device {1} is disconnected.", uuidOfCharacteristic, Address);
				return Task.FromResult(false);
			}
			uuidOfCharacteristic.ThrowIfNull(nameof(uuidOfCharacteristic));
			uuidOfService.ThrowIfNull(nameof(uuidOfService));
			return Task.Run(delegate
			{
				if (TryGetService(uuidOfService, out IService outService))
				{
					Uuid nlwCharacteristicUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(uuidOfCharacteristic);
					// Searches the service object directly rather than the cache, and a match
					// found here is then added to the cache.
					ICharacteristic characteristic = outService.Characteristics.FirstOrDefault(i => i.Uuid == nlwCharacteristicUuid);
					if (characteristic != null)
					{
						this._characteristicCache.TryAdd((uuidOfService, uuidOfCharacteristic), characteristic);
						return true;
					}
				}
				return false;
			});
		}

		#endregion

		#region Characteristics

		public override event EventHandler<CharacteristicChangedEventArgs> CharacteristicChanged;

		/// <summary>
		/// A null payload throws, while an empty one returns without checking the connection or
		/// writing anything. writeWithResponse picks between a write request and a write command.
		/// </summary>
		public override async Task WriteToCharacteristicAsync(Connection.Gatt.Uuid serviceUuid, Connection.Gatt.Uuid characteristicUuid, byte[] data, bool writeWithResponse = false)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
			if ((data ?? throw new ArgumentNullException(nameof(data))).Length < 1)
			{
				return;
			}
			if (!BleDeviceConnected)
			{
				LogString("Attempt to write to characteristic {0} while device {1} is disconnected.", characteristicUuid, Address);
				throw new BLEDeviceNotConnectedException(LogString($"Device {Address} is not connected for WriteToCharacteristicAsync."));
			}
			await Task.Run(delegate
			{
				if (!TryGetCharacteristicOnService(characteristicUuid, serviceUuid, out ICharacteristic outCharacteristic))
				{
					LogString("Characteristic {0} is not supported by device {1}", characteristicUuid, Address);
					throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} on device {1}", characteristicUuid, Address));
				}
				try
				{
					if (!writeWithResponse)
					{
						outCharacteristic.WriteValueWithoutResponse(data);
					}
					else
					{
						outCharacteristic.WriteValue(data);
					}
					LogString("WriteCharacteristic {0} on device {1} sent data {2}", characteristicUuid, Address, ByteArrayToHexString(data));
				}
				catch (AttInsufficientEncryptionException ex)
				{
					LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Encryption", characteristicUuid, Address);
					throw new BleAttributeSecurityException(ex.ErrorCode, characteristicUuid, FormattableStringFactory.Create("Insufficient Encryption when attempting to write to {0} on {1}", characteristicUuid, Address).ToString(), ex);
				}
				catch (AttInsufficientAuthenticationException ex)
				{
					LogString("Exception when writing to characteristic with UUID {0} on {1}: Insufficient Authentication", characteristicUuid, Address);
					throw new BleAttributeSecurityException(ex.ErrorCode, characteristicUuid, FormattableStringFactory.Create("Insufficient Authentication when attempting to write to {0} on {1}", characteristicUuid, Address).ToString(), ex);
				}
				catch (Exception rootCauseException)
				{
					// The exception is passed as an extra argument, but the format string has no
					// placeholder for it, so it is kept in the thrown exception rather than in the
					// log line.
					LogString("Exception during WriteCharacteristic {0} on device {1}", outCharacteristic.Uuid, Address, rootCauseException);
					throw new BLEDeviceCommunicationException($"Exception during WriteCharacteristic {outCharacteristic.Uuid} on device {Address}", rootCauseException);
				}
			}).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Asks the availability check first, which also fills the cache, and then reads from the
		/// cache; either miss returns null rather than throwing.
		/// </summary>
		public override async Task<Connection.Gatt.CharacteristicProperties?> GetCharacteristicPropertiesAsync(Connection.Gatt.Uuid characteristicUuid, Connection.Gatt.Uuid serviceUuid)
		{
			LogString($"{Address}: {nameof(GetCharacteristicPropertiesAsync)} called for characteristic {characteristicUuid} on service {serviceUuid}");
			var isSupported = await this.IsCharacteristicAvailableOnServiceAsync(characteristicUuid, serviceUuid).ConfigureAwait(false);
			if (!isSupported)
			{
				LogString($"{Address}: characteristic {characteristicUuid} is not supported on service {serviceUuid}, or the service isn't supported.");
				return null;
			}
			// Can fail after a positive check when the cache was cleared in between, as the log
			// message explains.
			if (!this.TryGetCharacteristicOnService(characteristicUuid, serviceUuid, out ICharacteristic outCharacteristic))
			{
				LogString($"{Address}: characteristic {characteristicUuid} is supported on service {serviceUuid}, but the local GATT database cache has been recently cleared due to a disconnect.");
				return null;
			}
			var characteristicProperties = outCharacteristic.Properties;
			LogString($"{Address}: characteristic {characteristicUuid} on service {serviceUuid} has properties {characteristicProperties}.");
			return characteristicProperties;
		}

		public override async Task<byte[]> ReadFromCharacteristicAsync(Connection.Gatt.Uuid serviceUuid, Connection.Gatt.Uuid characteristicUuid)
		{
			serviceUuid.ThrowIfNull(nameof(serviceUuid));
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
			if (!BleDeviceConnected)
			{
				throw new BLEDeviceNotConnectedException(LogString($"Device {Address} is not connected for ReadCharacteristic."));
			}
			return await Task.Run(delegate
			{
				if (!TryGetCharacteristicOnService(characteristicUuid, serviceUuid, out ICharacteristic outCharacteristic))
				{
					LogString("Characteristic {0} is not supported by device {1}", characteristicUuid, Address);
					throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} on device {1}", characteristicUuid, Address));
				}
				// The empty array is only a default; every path below either returns the read data
				// or throws.
				byte[] returnValue = new byte[0];
				try
				{
					returnValue = outCharacteristic.ReadValue().Data.ToArray();
					LogString("ReadCharacteristic {0} on device {1} returned data {2}", characteristicUuid, Address, ByteArrayToHexString(returnValue));
					return returnValue;
				}
				catch (AttInsufficientEncryptionException ex)
				{
					LogString("Exception when reading from characteristic with UUID {0} on {1}: Insufficient Encryption", characteristicUuid, Address);
					throw new BleAttributeSecurityException(ex.ErrorCode, characteristicUuid, FormattableStringFactory.Create("Insufficient Encryption when attempting to read from {0} on {1}", characteristicUuid, Address).ToString(), ex);
				}
				catch (AttInsufficientAuthenticationException ex)
				{
					LogString("Exception when reading from characteristic with UUID {0} on {1}: Insufficient Authentication", characteristicUuid, Address);
					throw new BleAttributeSecurityException(ex.ErrorCode, characteristicUuid, FormattableStringFactory.Create("Insufficient Authentication when attempting to read from {0} on {1}", characteristicUuid, Address).ToString(), ex);
				}
				catch (Exception inner)
				{
					LogString("Exception during ReadCharacteristic {0} on device {1}", characteristicUuid, Address, inner);
					throw new BLEDeviceCommunicationException(FormattableStringFactory.Create("Caught exception {0} attempting to read from characteristic {1} on device {2}", inner.Message, characteristicUuid, Address).ToString(), inner);
				}
			}).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Chooses notifications or indications, then enables or disables them. A notification
		/// handler reports through GattNotificationCallback and an indication handler through
		/// GattIndicationCallback, both of which raise CharacteristicChanged.
		/// </summary>
		protected override async Task ModifyCharacteristicSubscriptionAsync(Connection.Gatt.Uuid serviceUuid, Connection.Gatt.Uuid characteristicUuid, bool isIndicationSubscription, bool subscribe)
		{
			characteristicUuid.ThrowIfNull(nameof(characteristicUuid));
			if (!BleDeviceConnected)
			{
				LogString("Attempt to subscribe to characteristic {0} while device {1} is disconnected.", characteristicUuid, Address);
				throw new BLEDeviceNotConnectedException(LogString($"Device {Address} is not connected for {nameof(ModifyCharacteristicSubscriptionAsync)}."));
			}
			await Task.Run(delegate
			{
				if (!TryGetCharacteristicOnService(characteristicUuid, serviceUuid, out ICharacteristic outCharacteristic))
				{
					LogString("Characteristic {0} is not supported by device {1}", characteristicUuid, Address);
					throw new BLEDeviceCommunicationException(LogString("Cannot find characteristic {0} on device {1}", characteristicUuid, Address));
				}
				// Notifications are used only when the characteristic can notify and indications
				// were not requested. For example, if notifications are requested on a
				// characteristic that can only indicate, the indication path below is taken
				// instead.
				var isNotificationSubscription = outCharacteristic.CanNotify && !isIndicationSubscription;
				// When indications are requested on a characteristic that cannot indicate, the
				// call only logs and returns without throwing.
				if (!isNotificationSubscription && !outCharacteristic.CanIndicate)
				{
					var logMessage = Log($"Characteristic {characteristicUuid} on service {serviceUuid} does not support notifications or indications, cannot (un)subscribe to it.", nameof(ModifyCharacteristicSubscriptionAsync));
					return;
				}
				var subscriptionType = isNotificationSubscription ? "notifications" : "indications";
				var subscriptionResultString = subscribe ? "subscribed" : "unsubscribed";
				try
				{
					if (subscribe && isNotificationSubscription)
					{
						outCharacteristic.EnableNotification(evArgs => GattNotificationCallback(characteristicUuid, evArgs));
					}
					else if (subscribe && !isNotificationSubscription)
					{
						outCharacteristic.EnableIndication(evArgs => GattIndicationCallback(characteristicUuid, evArgs));
					}
					else if (!subscribe && isNotificationSubscription)
					{
						outCharacteristic.DisableNotification();
					}
					else if (!subscribe && !isNotificationSubscription)
					{
						outCharacteristic.DisableIndication();
					}
					var logMessage = Log($"{subscriptionResultString} to {subscriptionType} on characteristic {characteristicUuid} on service {serviceUuid}.", nameof(ModifyCharacteristicSubscriptionAsync));
				}
				catch (AttInsufficientEncryptionException ex)
				{
					throw new BleAttributeSecurityException(ex.ErrorCode, characteristicUuid, Log(FormattableStringFactory.Create("Insufficient Encryption when attempting to {0} to {1}", subscriptionResultString, characteristicUuid).ToString(), nameof(ModifyCharacteristicSubscriptionAsync)), ex);
				}
				catch (AttInsufficientAuthenticationException ex)
				{
					throw new BleAttributeSecurityException(ex.ErrorCode, characteristicUuid, Log(FormattableStringFactory.Create("Insufficient Authentication when attempting to {0} to {1}", subscriptionResultString, characteristicUuid).ToString(), nameof(ModifyCharacteristicSubscriptionAsync)), ex);
				}
				catch (Exception rootCauseException)
				{
					throw new BLEDeviceCommunicationException(Log($"Exception when {subscriptionResultString} to {subscriptionType} on characteristic {characteristicUuid}: {rootCauseException}", nameof(ModifyCharacteristicSubscriptionAsync)));
				}
			}).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Passes on the UUID the caller subscribed with, rather than converting it back from the
		/// stack's form, so subscribers see exactly the UUID they used.
		/// </summary>
		private void GattNotificationCallback(Connection.Gatt.Uuid zenrovioUuid, Nibelung.CPD.Device.NotificationEventArgs notificationEventArgs)
		{
			byte[] array = notificationEventArgs.Value.ToArray();
			LogString("Notification device {0} UUID {1} data {2}", Address, ConvertNoahLinkWirelessUuidToBigEndianUuid(notificationEventArgs.Characteristic.Uuid), ByteArrayToHexString(array));
			// The final true marks a notification, while GattIndicationCallback passes false for
			// indications.
			CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(ConvertNoahLinkWirelessUuidToBigEndianUuid(notificationEventArgs.Characteristic.Service.Uuid), zenrovioUuid, array, true));
		}

		private void GattIndicationCallback(Connection.Gatt.Uuid zenrovioUuid, Nibelung.CPD.Device.IndicationEventArgs indicationEventArgs)
		{
			byte[] array = indicationEventArgs.Value.ToArray();
			LogString("Notification device {0} UUID {1} data {2}", Address, ConvertNoahLinkWirelessUuidToBigEndianUuid(indicationEventArgs.Characteristic.Uuid), ByteArrayToHexString(array));
			CharacteristicChanged?.Invoke(this, new CharacteristicChangedEventArgs(ConvertNoahLinkWirelessUuidToBigEndianUuid(indicationEventArgs.Characteristic.Service.Uuid), zenrovioUuid, array, false));
		}

		#endregion

		public override bool IsConnected()
		{
			return BleDevice?.IsConnected == true;
		}

		/// <summary>
		/// Like IsConnected, this reports false when there is no device object.
		/// </summary>
		private bool BleDeviceConnected => BleDevice?.IsConnected == true;

		/// <summary>
		/// Uses the live MTU of the device when there is one, and the last negotiated or default
		/// value otherwise.
		/// </summary>
		public override int MaximumTransmissionUnit => BleDevice?.MtuSize ?? this._mtuInBytes;

		// Due to the timing dealings with various MTU negotiation methods, there are now
		// three different connection attempt settings that can occur.
		// All of these options now call below here, so look for this function here
		// to find all cases to fix as necessary.
		private async Task ConnectImplementationAsync()
		{
			// Runs the whole connect on a thread-pool thread under the base class's connect lock.
			// If the device is already connected it only clears stale services. A disconnect
			// raised at any point during the attempt turns into BLEDeviceNotConnectedException,
			// which callers rely on to retry.
			await Task.Run(async () =>
			{
				if (!BleDeviceConnected)
				{
					IBleDeviceIdentity knownBondRecord = null;
					bool connectionDisconnected;
					try
					{
						// The lock is released before the disconnect check in the finally block
						// below, so that check never runs while holding it.
						using (await AcquireConnectLockForConnectionAttemptAsync().ConfigureAwait(false))
						{
							// Passed to the connect call, where it controls whether a failed
							// connect may be retried after clearing bond keys; the cases below
							// turn it off.
							bool allowRetryAfterClearingBondKeys = true;
							try
							{
								LogString("=== Connect attempt on {0} for {5} with settings Min={1} Max={2} Latency={3} SupervisionTimeout={4} ===", Address, this._connectionSettings.ConnectionInterval, this._connectionSettings.GetMaximumConnectionInterval(), this._connectionSettings.Latency, this._connectionSettings.SupervisionTimeout, GetBLELogConnectionTypeString());

								if (this.BleDevice is null)
								{
									// If this is a random address, try resolving the identity key.  This will
									// allow us to try connecting without bonding, if a bond record was previously
									// created.  If the bond record does not exist, this will just attempt the
									// connection which will fail, and we'll retry after clearing the
									// bond records first.
									var targetAddress = this.Address.ToDeviceAddress();
									AddressType targetAddressType = (_isPublicDeviceAddress) ? AddressType.PUBLIC : AddressType.RANDOM;
									var identity = await this._noahlinkWirelessProgrammerConnection.GetDeviceIdentityByAddressAsync(targetAddress, this._isPublicDeviceAddress)
											.ConfigureAwait(false);
									// A public address with no stored identity is connected
									// without the retry that clears bond keys.
									if (_isPublicDeviceAddress && identity is null)
                                    {
										allowRetryAfterClearingBondKeys = false;
                                    }
									else if (identity is not null)
									{
										LogString($"Found previously resolved identity for random address {targetAddress}");
										// For whatever reason, NBLE allows you to save resolved addresses that
										// are all zeroes, and without a record, nearly all bonds will fail
										// with signal jamming adaptive filter not done.  This if statement
										// guards against that possibility
										if (identity.IdentityResolvingKey.SequenceEqual(Enumerable.Repeat<byte>(0, 16)))
										{
											allowRetryAfterClearingBondKeys = false;
										}
									}
									// Subscribed here on each new device instance; any earlier
									// subscription is removed first so the handler is attached
									// only once, and Dispose removes it.
									this._noahlinkWirelessProgrammerConnection.Programmer.OnUSBDisconnect -= DeviceOnUSBDisconnect;
									// Removing the handler before adding it keeps it attached only
									// once when the connect is repeated.
									this._noahlinkWirelessProgrammerConnection.Programmer.OnUSBDisconnect += DeviceOnUSBDisconnect;
									var tryConnectingDevice = new Nibelung.Domain.Address(targetAddressType, targetAddress.GetAddressBytes());
									// The callback and the retry flag are handed to the connect
									// call, which also returns any stored bond record through
									// knownBondRecord.
									this.BleDevice = this._noahlinkWirelessProgrammerConnection.ConnectToBleDeviceByAddress(
											tryConnectingDevice,
											this._connectionSettings,
											(s, de) => DeviceOnDisconnect(s, de),
											allowRetryAfterClearingBondKeys,
											out knownBondRecord);
										this._createdNewIBleDeviceInstance = true;
								}
								else
								{
									// Reconnects the existing device object; when the programmer
									// hands back a different device object, the old one is
									// disposed and replaced.
									knownBondRecord = this._noahlinkWirelessProgrammerConnection.ConnectToBleDevice(this.BleDevice, this._connectionSettings, (s, de) => DeviceOnDisconnect(s, de), allowRetryAfterClearingBondKeys, out IBleDevice outConnectedBleDevice);
									if(outConnectedBleDevice != null)
                                    {
										this.BleDevice.Dispose();
										this.BleDevice = outConnectedBleDevice;
										this._createdNewIBleDeviceInstance = true;
                                    }
								}
							}
							catch (Exception rootCauseException) when (rootCauseException is ConnectException && rootCauseException.Message.Contains("Already connected to address"))
							{
								// An "already connected" error is not fatal, so the attempt goes
								// on to MTU negotiation with the current device.
								LogString("Tried to connect, but NLW framework says we're already connected to {0}", Address);
							}
							catch (Exception rootCauseException)
							{
								LogString("Exception when connecting to {0} for {2}: {1}", Address, rootCauseException, GetBLELogConnectionTypeString());
								throw;
							}
							try
							{
								// Due to the implementation being Noahlink, we may not be
								// able to inform the device of the limitations of over the
								// air packet sizes initially.  Try the default 23 byte MTU
								// first, then negotiate.  Due to this implementation the
								// first link layer packet will be constrained to 23 bytes.
								DateTimeOffset startTime = DateTimeOffset.UtcNow;
								LogString("Pre-negotiation MTU size for {0} is {1}", this.Address, this.BleDevice.MtuSize);
								// Negotiation runs before the state is set to CONNECTED, and its
								// result feeds GetLinkLayerDataLength below.
								this._mtuInBytes = this.BleDevice.NegotiateMTU();
								LogString("Post-negotiation MTU size for {0} is {1}", this.Address, this._mtuInBytes);
								// An MTU still at the minimum after more than 3 seconds is treated
								// as a failed negotiation; a quick result of the minimum is
								// accepted.
								if (this._mtuInBytes == AttConsts.MinMTUSize && (DateTimeOffset.UtcNow - startTime) > TimeSpan.FromSeconds(3))
								{
									LogString($"MTU negotiation timed out on {this.DeviceAddress}, disconnecting.");
									throw new BLEDeviceCommunicationException($"MTU negotiation timed out on {this.DeviceAddress}, disconnecting.");
								}

								// The state must be CONNECTED before the identity event and before
								// the link-layer probe, which performs GATT lookups.
								SetConnectionState(ConnectionState.CONNECTED);
								if (knownBondRecord is not null)
								{
									OnDeviceIdentified(new DeviceIdentifiedEventArgs(knownBondRecord));
								}

								// Determine the payload size per link layer packet supported by the device.
								this._maxLinkLayerPayloadByteCount = GetLinkLayerDataLength();
								LogString("BLE peripheral {0} ATT characteristic operations max payload per link layer packet is {1} bytes.", this.Address, this._maxLinkLayerPayloadByteCount);
							}
							catch (Exception rootCause)
							{
								LogString("Exception after connection to {0}: {1}", this.Address, rootCause);
								throw;
							}
							if (!BleDeviceConnected)
							{
								LogString("Aid {0} not connected after MTU negotiation.", this.Address);
								throw new BLEDeviceNotConnectedException($"Aid {this.DeviceAddress} not connected after MTU negotiation.");
							}
						}
					}
					finally
					{
						// Runs even when the connect threw, so a disconnect during the attempt is
						// always checked; if both happen, the exception thrown below replaces the
						// original one.
						connectionDisconnected = await this.WasDisconnectEventRaisedDuringConnectionAsync().ConfigureAwait(continueOnCapturedContext: false);
					}
					if(connectionDisconnected)
					{
						// Assume a peripheral is connected before we attempt to use the
						// communication interface: this method could change this in the
						// event that the device disconnects during the connection
						// attempt.  Throw an exception to be consistent with how we should
						// detect this event so the top-level handler can automatically
						// retry the connection attempts.
						throw new BLEDeviceNotConnectedException($"Aid {this.DeviceAddress} disconnected during or shortly after the connection attempt.");
					}
				}
				if (BleDeviceConnected)
				{
					try
					{
						// A CPDException from reading or forgetting services is ignored, so a
						// successful connect is not reported as failed because of it.
						if (BleDevice.Services.Count > 0)
						{
							LogString("Services existed on " + BleDevice.Address + " after connecting to it.");
							// Due to some internal behavior with this BLE stack, the last know list
							// of services seems to be kept around once values are read etc.
							// So empty this out first before returning the connection status.
							BleDevice.ForgetServices();
						}
					}
					catch (CPDException)
					{
					}
					LogString("Initial connection to {0} for {1} successful.", Address, GetBLELogConnectionTypeString());
				}
				else
				{
					throw new BLEDeviceNotConnectedException($"Aid {this.DeviceAddress} disconnected during or shortly after the connection attempt.");
				}
			}).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Always leaves the object with no device, state NONE and cleared caches, even if
		/// cancelling or disconnecting throws.
		/// </summary>
		private void DisconnectDueToErrorDuringConnect()
		{
			LogString("Attempting internal disconnect from {0} because of problems during connection for {1}", Address, GetBLELogConnectionTypeString());
			try
			{
				// The following line is IMPORTANT and used mostly to interrupt bonding procedures
				BleDevice?.CancelConnection();
				// CancelConnection runs before Disconnect so that a pending bond or connect is
				// stopped first.
				BleDevice?.Disconnect();
				return;
			}
			catch (Exception rootCauseException)
			{
				LogString("Exception during requested disconnect from {0} during connect for {2}: {1}", Address, rootCauseException, GetBLELogConnectionTypeString());
				return;
			}
			finally
			{
				// Handlers are cleared before the device is disposed, so the disconnect callback
				// cannot fire into a half-reset object.
				BleDevice?.ClearAllPublicHandlers();
				if (this._createdNewIBleDeviceInstance)
				{
					BleDevice?.Dispose();
				}
				BleDevice = null;
				SetConnectionState(ConnectionState.NONE);
				ClearCachedStateInformation();
			}
		}

		/// <summary>
		/// Restores the defaults of a fresh connection, 27-byte payload and 23-byte MTU, and
		/// forgets discovery, subscription and long-write state, so the next connect probes
		/// everything again.
		/// </summary>
		protected override void ClearCachedStateInformation()
		{
			this._maxLinkLayerPayloadByteCount = 27;
			this._ssiCharacteristicsSubscribed = false;
			this._deviceSupportsLongWrite = false;
			this._serviceDiscoveryPerformed = false;
			this._mtuInBytes = 23;
			this._services.Clear();
			this._characteristicCache.Clear();
		}

		/// <summary>
		/// Uses the reset-requested reason code for ordinary disconnects as well.
		/// </summary>
		private async Task DisconnectInternalAsync()
		{
			await PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ResetConnectionRequested).ConfigureAwait(continueOnCapturedContext: false);
		}

		/// <summary>
		/// Turns losing the USB programmer into a regular disconnect carrying the low-resources HCI
		/// reason, so both go through the same handling.
		/// </summary>
		private void DeviceOnUSBDisconnect(object sender, Nibelung.CPD.Device.USBDisconnectEventArgs e)
		{
			LogString($"BLE device received a USB disconnct event affecting the connection to {Address}");
			DeviceOnDisconnect(sender, new Nibelung.CPD.Device.DisconnectEventArgs((byte)HciErrorCode.RemoteDeviceLeftLowResources, "USB disconnect", DeviceAddress.ToString("")));
		}

		private void DeviceOnDisconnect(object sender, Nibelung.CPD.Device.DisconnectEventArgs e)
		{
			var result = LogString("ble device disconnect detected on {0} which was connected for {3}. HCI error code: {1} - {2}", Address, e.Reason, e.ReasonText, GetBLELogConnectionTypeString());
			ExtendCategorizedLogger.Info(PRINOZO.Common.Logging.Logger.Common().BindCategory("BLE"), result);
			// Blocks the stack's event thread until the base class has finished handling the
			// disconnect.
			HandleDeviceDisconnectAsync((BluetoothErrorCode)e.Reason).AwaitSynchronously();
		}

		/// <summary>
		/// Packets from Next are appended; a packet from Last is appended too and then completes
		/// the message. For example, Next packets of 20 and 20 bytes followed by a 3-byte Last
		/// packet give a 43-byte response.
		/// </summary>
		private void SsiResponseCallback(bool isLast, Nibelung.CPD.Device.NotificationEventArgs notificationEventArgs)
		{
			LogString("Aid {0} SSI Response packet received: {1}", this.Address, ByteArrayToHexString(notificationEventArgs.Value.ToArray()));
			this._responseBuffer.AddRange(notificationEventArgs.Value);
			if (isLast)
			{
				LogString("Aid {0} SSI Response complete.", this.Address);
				// Copied to an array before the buffer is cleared, so the waiting exchange call
				// gets a stable result.
				this._responseData = this._responseBuffer.ToArray();
				this._responseBuffer.Clear();
				// Set last, after _responseData is in place, so the waiting thread never reads a
				// partial response.
				this._communicationsSignal.Set();
			}
		}

		/// <summary>
		/// Returns false when disconnected, when the characteristic is missing, or on a general
		/// failure, and throws only for the two ATT security errors. The UUID comes in the stack's
		/// form and is converted for the cache lookup.
		/// </summary>
		private bool EnableSsiCharacteristicNotificates(Uuid targetUuid, Nibelung.CPD.Device.NotificationCallback invokeCallback)
		{
			if (BleDevice?.IsConnected != true)
			{
				LogString($"{Address} is in state {ConnectionState}, cannot subscribe to notifications.");
				return false;
			}
			Connection.Gatt.Uuid characteristicUuid = ConvertNoahLinkWirelessUuidToBigEndianUuid(targetUuid);
			if (!TryGetCharacteristicOnService(characteristicUuid, ZenrovioBleUuids.ShipServiceUuid, out ICharacteristic characteristic))
			{
				LogString("Characteristic {0} is not supported by device {1}", characteristicUuid, Address);
				return false;
			}
			try
			{
				characteristic.EnableNotification(invokeCallback ?? throw new ArgumentNullException(nameof(invokeCallback)));
			}
			catch (AttInsufficientEncryptionException ex)
			{
				var subscribeUuid = ConvertNoahLinkWirelessUuidToBigEndianUuid(targetUuid);
				LogString("Exception when subscribing to characteristic with UUID {0} on {1}: Insufficient Encryption", subscribeUuid, Address);
				throw new BleAttributeSecurityException(ex.ErrorCode, subscribeUuid, FormattableStringFactory.Create("Insufficient Encryption when attempting to subscribe to {0} on {1}", subscribeUuid, Address).ToString(), ex);
			}
			catch (AttInsufficientAuthenticationException ex)
			{
				var subscribeUuid = ConvertNoahLinkWirelessUuidToBigEndianUuid(targetUuid);
				LogString("Exception when subscribing to characteristic with UUID {0} on {1}: Insufficient Authentication", subscribeUuid, Address);
				throw new BleAttributeSecurityException(ex.ErrorCode, subscribeUuid, FormattableStringFactory.Create("Insufficient Authentication when attempting to subscribe to {0} on {1}", subscribeUuid, Address).ToString(), ex);
			}
			catch (Exception ex)
			{
				LogString($"{Address} caught {ex} attempting to subscribe to {targetUuid}");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Lookup order: the cache, then nothing if full discovery already ran, and otherwise a
		/// single-service discovery on the device. A service found this way is cached, and for the
		/// four services of interest so are its characteristics.
		/// </summary>
		private bool TryGetService(Connection.Gatt.Uuid uuid, out IService service)
		{
			service = null;
			if(!BleDeviceConnected)
            {
				LogString("Attempt to get service {0} while device {1} is disconnected.", uuid, Address);
				return false;
            }
			if (!this._services.ContainsKey(uuid))
			{
				if (this._serviceDiscoveryPerformed)
				{
					// No need to go through GATT stack again, we've already discovered our services
					return false;
				}

				// We need a BigEndian UUID for the external API, but the LE UUID for the
				// internal API.
				Uuid nlwUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(uuid);
				try
				{
					// A discovery error is only logged, so the method reports the service as not
					// found.
					service = BleDevice.DiscoverService(nlwUuid);
				}
				catch (Exception e)
				{
					LogString("Exception on device {0} during discovery of service {1}: {2}.", Address, uuid, e);
				}
				if (service is not null)
				{
					LogString("Service {0} found on device {1}.", uuid, Address);
					this._services.TryAdd(uuid, service);
					// Zenrovio's Millennium devices only have four services that we care about.
					// The SHIP service for all communication, the PPDI (scatternet) service for
					// Bluetooth classic pairing, the HA Device Discovery Service for the hearing
					// aid platform info, and the Piccolo service - which contains the advanced
					// ATT data exchange methods.
					if (uuid == ZenrovioBleUuids.ShipServiceUuid ||
						uuid == ZenrovioBleUuids.ScatternetServiceUuid ||
						uuid == ZenrovioBleUuids.HearingDeviceDiscoveryService ||
						uuid == ZenrovioBleUuids.PiccoloServiceUuid)
					{
						ICharacteristic characteristic = null;
						for (int i = 0; i < service.Characteristics.Count; i++)
						{
							characteristic = service.Characteristics[i];
							this._characteristicCache.TryAdd((uuid, ConvertNoahLinkWirelessUuidToBigEndianUuid(characteristic.Uuid)), characteristic);
						}
					}
					return true;
				}
				else
				{
					LogString("Service {0} was NOT found on device {1}", uuid, Address);
					return false;
				}
			}
			else
			{
				// Cached services are returned even if the device has since dropped them; only
				// ClearCachedStateInformation empties the cache.
				LogString("Service {0} on device {1} was cached previously. Returning cached version.", uuid, Address);
				service = this._services[uuid];
				return true;
			}
		}

		/// <summary>
		/// Formats bytes as lowercase hex pairs separated by spaces, so {0x01, 0xAB} becomes "01
		/// ab". It returns an empty string when logging is off or the data is null or empty, which
		/// skips the formatting cost.
		/// </summary>
		private static string ByteArrayToHexString(byte[] data)
		{
			if (!BLELogging.Enabled)
			{
				return string.Empty;
			}
			if (data is null || data.Length == 0)
			{
				return string.Empty;
			}

			StringBuilder sb = new StringBuilder();
			foreach (byte currentByte in data)
			{
				sb.Append(currentByte.ToString("x2", CultureInfo.InvariantCulture));
				sb.Append(" ");
			}
			// Drops the trailing space; this is reached only when at least one byte was written.
			sb.Remove(sb.Length - 1, 1);
			return sb.ToString();
		}

		private static string GetBLELogConnectionTypeString()
		{
			return "discovery";
		}

		#region IDisposable Support

		/// <summary>
		/// Makes Dispose run its cleanup only once; later calls do nothing.
		/// </summary>
		private bool _disposedValue;

		/// <summary>
		/// Only the disposing path does any work: a blocking disconnect, unhooking the USB handler,
		/// and disposing the signal, before the base class disposes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this._disposedValue)
			{
				if (disposing)
				{
					this.PerformDisconnectWorkAndCleanConnectionStateAsync(BluetoothErrorCode.ResetConnectionRequested).AwaitSynchronously();
                    // Ensure future disconnects do not cause strange behavior
                    if (this._noahlinkWirelessProgrammerConnection is not null)
                    {
						this._noahlinkWirelessProgrammerConnection.Programmer.OnUSBDisconnect -= DeviceOnUSBDisconnect;
					}
					this._communicationsSignal?.Dispose();
					this._disposedValue = true;
					base.Dispose(disposing: true);
				}
			}
		}

		#endregion

		/// <summary>
		/// The message is formatted even when logging is off, because callers use the returned text
		/// as exception messages.
		/// </summary>
		private static string LogString(string format, params object[] parameters)
		{
			var messageToLog = string.Format(CultureInfo.InvariantCulture, format, parameters);
			if (BLELogging.Enabled)
			{
				BLELogging.LogString(LogHeader + messageToLog, flush: true);
			}
			return messageToLog;
		}

		/// <summary>
		/// Checks the characteristic cache first and falls back to the service's own characteristic
		/// list; a match found there is cached under the big-endian key pair.
		/// </summary>
		private bool TryGetCharacteristicOnService(Connection.Gatt.Uuid characteristicUuid, Connection.Gatt.Uuid serviceUuid, out ICharacteristic characteristic)
		{
			characteristic = null;
			IService service = null;
			if (this._characteristicCache.TryGetValue((serviceUuid, characteristicUuid), out characteristic))
			{
				return true;
			}
			if (!TryGetService(serviceUuid, out service))
			{
				return false;
			}
			Uuid nlwCharacteristicUuid = ConvertBigEndianUuidToNoahLinkWirelesssUuid(characteristicUuid);
			foreach (ICharacteristic c in service.Characteristics)
			{
				if (c.Uuid == nlwCharacteristicUuid)
				{
					this._characteristicCache.TryAdd((serviceUuid, characteristicUuid), characteristic = c);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// 128-bit UUIDs keep their byte order, while 16- and 32-bit ones are reversed, so bytes
		/// {0x12, 0x34} become {0x34, 0x12}. Any size that is not 128 or 32 bits is built as a
		/// 16-bit UUID.
		/// </summary>
		private static Uuid ConvertBigEndianUuidToNoahLinkWirelesssUuid(Connection.Gatt.Uuid bigEndianUuid)
		{
			if (bigEndianUuid.BitCount == 128)
			{
				return new Uuid128(bigEndianUuid.ToByteArray());
			}

			byte[] bytes = bigEndianUuid.ToByteArray();
			Array.Reverse(bytes);
			if (bigEndianUuid.BitCount == 32)
			{
				return new Uuid32(bytes);
			}
			return new Uuid16(bytes);
		}

		/// <summary>
		/// The inverse of ConvertBigEndianUuidToNoahLinkWirelesssUuid: it reverses every UUID that
		/// is not 128-bit, and the resulting size follows from the array length.
		/// </summary>
		private static Connection.Gatt.Uuid ConvertNoahLinkWirelessUuidToBigEndianUuid(Uuid noahlinkWirelessUuid)
		{
			if (noahlinkWirelessUuid.Is128Bit)
			{
				return new Connection.Gatt.Uuid(noahlinkWirelessUuid.ToByteArray());
			}
			byte[] array = noahlinkWirelessUuid.ToByteArray();
			Array.Reverse(array);
			return new Connection.Gatt.Uuid(array);
		}

		/// <summary>
		/// Reads the live parameters from a connected device; otherwise it returns the saved
		/// settings, first filling them from the programmer defaults if none are stored.
		/// </summary>
		public override IBleConnectionParameters GetCurrentConnectionParameters()
		{
			if (this.BleDeviceConnected)
			{
				var connectionParameters = this.BleDevice.GetConnectionParameters();
				return new BleConnectionParameters(connectionParameters.Interval, connectionParameters.SupervisionTimeout, connectionParameters.Latency);
			}
			else
			{
				if( this._connectionSettings is null)
				{
					this._connectionSettings = this._bleProgrammerConnection.DefaultBleConnectionParameters.GetNoahlinkWirelessFriendlyConnectionSettings() ;
				}
				return this._connectionSettings;
			}
		}

		/// <summary>
		/// Only asks the device to disconnect; state and cache cleanup happen elsewhere.
		/// </summary>
		protected override Task DisconnectBleDeviceAsync()
		{
			BleDevice?.Disconnect();
			return Task.CompletedTask;
		}

		protected override void SetConnectionState(ConnectionState newState)
		{
			ProtectedConnectionState = newState;
		}
	}
}
