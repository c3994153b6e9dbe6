using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
	public partial class BLEPeripheral : IBLEPeripheral
	{
		/// <summary>
		/// Clears the bond keys of this peripheral and returns the most recent random address, if one is known.
		/// </summary>
		public async Task<IBLEAddr> ClearBondKeysAndGetMostRecentRandomAddressIfAvailableAsync()
		{
			// Requires the peripheral closed but the dongle open; both checks run under the
			// command lock so no other command interleaves.
			using(await _cmdLock.LockAsync().ConfigureAwait(continueOnCapturedContext: false))
			{
				if(IsOpen)
				{
					throw new InvalidOperationException("The connection to the peripheral must be closed to forget the identity address.");
				}

				if(!_dongle.IsOpen)
				{
					throw new InvalidOperationException("The connection to the dongle is closed.");
				}

				var addr = IdentityAddress;
				if (addr == null)
				{
					addr = LastKnownAdvertisingAddress ?? this.MACAddress;
				}

				if (addr == null)
				{
					throw new InvalidOperationException("No MAC address known, can't clear keys by address.");
				}

                // A PublicId address is rewritten as Public with the same bytes, since only the
                // Public type is accepted below; a Random or RandomId address is rejected.
                if (addr.AddrType == AddressType.PublicId)
                {
                    addr = new BLEAddr() { PhysicalAddress = addr.PhysicalAddress, AddrType = AddressType.Public };
                }
				if (addr.AddrType != AddressType.Public)
				{
					throw new InvalidOperationException(
						$"Must provide a public address type to read the peer OTA private address, {addr}");
				}
				// 11-byte command buffer with the address written from offset 4; the same layout
				// is used for the key read and key delete commands.
				var cmd = new byte[11];

				addr.FillToBuffer(cmd, 4);

				bool receivedRandomAddressFromResolvingList = false;
				try
				{
					var res = await _dongle.SendCommandAsync(NordicCommand.cmd_get_peer_ota_address_if_in_resolving_list,
					cmd,
					cmd.Length,
					TimeSpan.FromSeconds(10)).ConfigureAwait(false);
					// Only an exact 6-byte payload is taken as an address; any other length is
					// treated the same as "no random address in the resolving list".
					if(res.Store.Length == 6)
					{
						// for identity addresses, the stored random address is byte reversed.
						var randomAddress =
							new BLEAddr
							{
								AddrType = AddressType.Random,
								PhysicalAddress =
								new PhysicalAddress(res.Store.Slice(0, 6).ToArray().Reverse().ToArray())
							};

						LastKnownAdvertisingAddress = randomAddress;
						receivedRandomAddressFromResolvingList = true;
					}
				}
				catch (NordicBLEException ex)
				{
					// Error code 514 from the read is the one tolerated failure: it leaves
					// receivedRandomAddressFromResolvingList false so keys are still cleared; any
					// other dongle error aborts before anything is deleted.
					if (!(ex.RawErrorCode.HasValue && (ex.RawErrorCode.Value == 514)))
					{
						// If we get any other error, we failed to get the address for some other reason.
						throw;
					}
				}

				if (!receivedRandomAddressFromResolvingList)
				{
					Log.LogDebug($"The identity address {IdentityAddress} did not have any random addresses associated with it in the resolving list.");
				}
				else
				{
					Log.LogDebug($"Identity address {IdentityAddress} had random address {LastKnownAdvertisingAddress} associated with it in the resolving list.");
				}

				var randomAddressWasProvidedOrKnown = LastKnownAdvertisingAddress != null && (LastKnownAdvertisingAddress.AddrType == AddressType.Random || LastKnownAdvertisingAddress.AddrType == AddressType.RandomId);
				bool forgetIdentityAddress = randomAddressWasProvidedOrKnown;
				// Keys are fetched first so the IRK check below has data; this also sets
				// _bondKeys, which ClearBondKeysAsync then resets to null.
				if (!randomAddressWasProvidedOrKnown && _bondKeys == null)
				{
					await GetPeripheralKeysIfPresentInternalAsync().ConfigureAwait(false);
				}

				// When no random address is known, the IRK decides whether the identity address is
				// dropped: an IRK with at least one non-zero byte means the identity was bonded,
				// while an absent, empty or all-zero IRK keeps IdentityAddress.
				if (_bondKeys != null && !randomAddressWasProvidedOrKnown)
				{
					// we assume the identity address IFF an IRK was bonded.
					// if it wasn't, then we were connected with the random address.
					// if it was, but the random address was resolved, then we didn't connect with the identity address.
					forgetIdentityAddress = _bondKeys.IRK?.Length > 0 && _bondKeys.IRK.Any(x => x != 0);
				}

				// Keys are cleared before IdentityAddress is nulled, because ClearBondKeysAsync
				// picks its target address from IdentityAddress first.
				await ClearBondKeysAsync().ConfigureAwait(false);

				if (forgetIdentityAddress)
				{
					IdentityAddress = null;
					if (LastKnownAdvertisingAddress == null)
					{
						Log.LogWarning("The caller constructed this instance from a public identity address and a random address could not be retrieved. Since the bond keys are being cleared, the caller will need to dispose this instance and manually perform discovery.");
					}
				}

				return LastKnownAdvertisingAddress;
			}

			
		}

		/// <inheritdoc/>
		public Task<int> ExchangeMTUWithPeripheral(TimeSpan? maxWait = null)
		{
			return ExchangeMTUWithPeripheral(CancellationToken.None, maxWait);
		}

	    /// <inheritdoc/>
		public async Task<int> ExchangeMTUWithPeripheral(CancellationToken token, TimeSpan? maxWait = null)
		{
			using (await _cmdLock.LockAsync(token).ConfigureAwait(continueOnCapturedContext: false))
			{

				Log.LogInformation($"Exchange MTU called for {MACAddress}");
				if (!IsOpen)
				{
					throw new NordicBLEException($"Peripheral {this.MACAddress} is not open.");
				}
				var hdr = new NordicVCPCmdHeader()
				{
					Cmd = NordicCommand.cmd_exchange_mtu,
					PayloadLength = sizeof(ushort)
				};
				// Payload is the 2-byte connection handle placed right after the header in the
				// shared _cmdBuf, which the command lock keeps from being overwritten by another
				// command.
				BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan(hdr.WireSizeInBytes, hdr.PayloadLength));

				INordicVCPCommand resp = null;
				IMTUExchangeResult res = new MTUExchangeResult();
				try
				{
					resp = await _dongle.SendCommandAsync(
					   hdr.Cmd,
					   _cmdBuf,
					   hdr.WireSizeInBytes + hdr.PayloadLength,
					   token,
					   maxWait).ConfigureAwait(false);
				}
				catch (NordicBLEException ex) when (ex.Error == BLEErrorCodes.BLE_HS_EALREADY)
				{
					Log.LogWarning($"Peripheral {this.MACAddress} already has a pending MTU exchange request.");
					// not all devices will always send the response, so fetch the exchanged MTU
					hdr.Cmd = NordicCommand.cmd_get_exchanged_mtu;
					hdr.PayloadLength = sizeof(ushort);

					resp = await _dongle.SendCommandAsync(hdr.Cmd,
						_cmdBuf,
						hdr.WireSizeInBytes + hdr.PayloadLength,
						token,
						maxWait).ConfigureAwait(false);

					// we will assume success since it was requested here before. If it wasn't successful, then this should throw. Within, the handle and MTU are the same.
					res.FillFromBuffer(resp.Store);
					// The fallback reply reuses the handle field: it is taken as success only when
					// AttHandle equals MTU; otherwise the original EALREADY exception is rethrown.
					if (res.AttHandle == res.MTU)
					{
						Log.LogDebug($"{MACAddress} already exchanged MTU, MTU {res.MTU}");

						MTU = res.MTU;
						return MTU;
					}
					throw;
				}

				res.FillFromBuffer(resp.Store);
				if (res.Status != 0)
				{
					if (res.Status == (int)BLEErrorCodes.BLE_HS_ENOTCONN)
					{
						// The peripheral closed the connection without closing the connection host side.
						// Go ahead and do that cleanup now.
						Log.LogInformation($"Cannot exchange MTU: No longer connected to peripheral {this.MACAddress}");
						// ENOTCONN means the link is already gone, so local state is cleaned up
						// here before throwing, rather than leaving IsOpen true.
						await PerformStateCleanupOnDisconnectOrCloseAsync().ConfigureAwait(false);
						throw new NordicBLEException($"Peripheral {this.MACAddress} MTU exchange failed because the connection was closed by the peripheral.");
					}
					if (res.Status == (int)BLEErrorCodes.BLE_HS_EALREADY)
					{
						// our dongle believes there is an outstanding MTU exchange request.
						Log.LogDebug($"Already requested MTU exchange with {MACAddress}");
					}
					Log.LogWarning($"Received status {res.Status} in response to MTU exchange request.");
					throw new NordicBLEException($"Peripheral {this.MACAddress} MTU exchange failed with reason {res.Status}.");
				}

				Log.LogInformation($"{MACAddress} exchanged MTU, central MTU {res.MTU}.");
				this.MTU = res.MTU;
				return this.MTU;
			}
		}

		/// <inheritdoc/>
		public Task<int> GetRSSI()
		{
			return GetRSSI(CancellationToken.None);
		}

		/// <inheritdoc/>
		public async Task<int> GetRSSI(CancellationToken token)
		{
			using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
			{
				Log.LogDebug($"Reading RSSI for {MACAddress}");
				if (!IsOpen)
				{
					throw new NordicBLEException((MACAddress?.ToString() ?? Label) + " is not open", BLEErrorCodes.BLE_HS_ENOTCONN, null);
				}

				var req = new NordicVCPCmdHeader(NordicCommand.cmd_get_conn_rssi, sizeof(ushort));
				BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan().Slice(req.WireSizeInBytes, req.PayloadLength));

				try
				{
					var resp = await _dongle.SendCommandAsync(req.Cmd,
						_cmdBuf,
						req.WireSizeInBytes + req.PayloadLength,
						token,
						null).ConfigureAwait(false);
					// The reply must carry at least 4 bytes, which are read as a 32-bit RSSI;
					// shorter payloads throw instead of reading past the data.
					if (resp.Header.PayloadLength < 4)
					{
						Log.LogError($"Received invalid response to get rrsi for {ConnHandle}, payload length {resp.Header.PayloadLength} below required");
						throw new ArgumentOutOfRangeException(nameof(resp.Header.PayloadLength));
					}

					var rssi = BitConverter.ToInt32(resp.Store.Slice(0, 4).ToArray(), 0);
					RSSI = rssi;
					return rssi;
				}
				catch (NordicBLEException ex)
				{
					// Any error with all BLE_HS_EDONE bits set is reported as ENOTCONN; a missing
					// error code is treated as BLE_HS_EUNKNOWN for this test.
					if ((ex.Error.GetValueOrDefault(BLEErrorCodes.BLE_HS_EUNKNOWN) & BLEErrorCodes.BLE_HS_EDONE) == BLEErrorCodes.BLE_HS_EDONE)
					{
						Log.LogWarning($"ConnHandle {ConnHandle} is no longer connected, cannot get RSSI.");
						throw new NordicBLEException($"ConnHandle {ConnHandle}, MAC {MACAddress} is no longer connected, cannot get RSSI.", BLEErrorCodes.BLE_HS_ENOTCONN, null);
					}
					throw;
				}
			}
		}

		/// <inheritdoc/>
		public Task OpenConnection(TimeSpan maxWait)
		{
			return OpenConnection(maxWait, CancellationToken.None);
		}

		/// <inheritdoc/>
		public async Task<IConnectionStatus> GetConnectionHandleAndStateAsync(CancellationToken token = default(CancellationToken))
		{
			using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
			{
				return await GetConnectionHandleAndStateInternalAsync(token).ConfigureAwait(false);
			}

		}

		/// <summary>
		/// Gets the peripheral keys if present. These can be used to identify the same peripheral again.
		/// </summary>
		/// <returns>The peripheral keys if present.</returns>
		/// <param name="token">Token.</param>
		public async Task<IPeripheralSecretStore> GetPeripheralKeysIfPresentAsync(CancellationToken token = default(CancellationToken))
		{
			using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
			{
				return await GetPeripheralKeysIfPresentInternalAsync(token).ConfigureAwait(false);
			}
		}

		private async Task<IPeripheralSecretStore> GetPeripheralKeysIfPresentInternalAsync(CancellationToken token = default(CancellationToken))
		{
			// Identity address wins over the advertising address; the Id address types are
			// converted to their plain Public or Random form before being sent.
			var addr = IdentityAddress ?? LastKnownAdvertisingAddress ?? this.MACAddress;

			if (addr.AddrType == AddressType.PublicId)
			{
                addr = new BLEAddr() { AddrType = AddressType.Public, PhysicalAddress = addr.PhysicalAddress };
			}
            else if (addr.AddrType == AddressType.RandomId)
            {
                addr = new BLEAddr() { AddrType = AddressType.Random, PhysicalAddress = addr.PhysicalAddress };
			}
            var cmd = new byte[11];
            addr.FillToBuffer(cmd, 4);

            var res = await _dongle.SendCommandAsync(NordicCommand.cmd_get_ltk_ediv_rand_csrk_irk_rpa_by_address,
                cmd,
                cmd.Length, 
				TimeSpan.FromSeconds(10)).ConfigureAwait(false);
            // An empty reply means no stored keys and returns null without touching _bondKeys or
            // SecurityState.
            if (res.Store.Length > 0)
			{
				IPeripheralSecretStore keys = new PeripheralSecretStore();
				keys.FillFromBuffer(res.Store);
				// Bonded is only added, never removed here; a store without an LTK is still cached
				// in _bondKeys.
				if(keys.LTK?.Any() == true)
				{
					SecurityState |= SecurityFlags.Bonded;
                }
				_bondKeys = keys;
				return keys;
			}
			return null;
		}

		/// <summary>
		/// Disconnects the and clear bond keys by peripheral address if present.
		/// </summary>
		/// <returns>The and clear bond keys by peripheral address if present.</returns>
		public async Task DisconnectAndClearBondKeysByPeripheralAddressIfPresentAsync()
		{
			try
			{
				// The finally block makes sure keys are cleared even when closing the connection
				// throws.
				await CloseConnection().ConfigureAwait(false);

			}
			finally
			{
				await ClearBondKeysAsync().ConfigureAwait(false);
			}
		}
		async Task ClearBondKeysAsync()
		{
			var addr = IdentityAddress;
			if(addr == null)
			{
				addr = LastKnownAdvertisingAddress ?? this.MACAddress;
			}

			// With no address known there is nothing to target, so clearing silently does nothing
			// and _bondKeys stays as it was.
			if(addr == null)
			{
				return;
			}
            var cmd = new byte[11];
            addr.FillToBuffer(cmd, 4);

            await _dongle.SendCommandAsync(NordicCommand.cmd_delete_peer_secret_by_address,
                cmd,
                cmd.Length,
                TimeSpan.FromSeconds(10)).ConfigureAwait(false);
                // _bondKeys is reset only after the delete command returns; if the send throws,
                // the cached keys remain.
                _bondKeys = null;
		}
		async Task<IConnectionStatus> GetConnectionHandleAndStateInternalAsync(CancellationToken token)
		{
			if (!_dongle.IsOpen)
			{
				throw new InvalidOperationException("The connection to the dongle is closed.");
			}
			if (!IsOpen)
			{
				throw new NordicBLEException($"Peripheral {this.MACAddress} is not open.");
			}

			INordicVCPCommand resp = null;
			var req = new NordicVCPCmdHeader(NordicCommand.cmd_get_conn_status, sizeof(ushort));

			BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan(req.WireSizeInBytes, req.PayloadLength));

			resp = await _dongle.SendCommandAsync(req.Cmd,
				_cmdBuf,
				req.WireSizeInBytes + req.PayloadLength,
				token,
				TimeSpan.FromSeconds(5)).ConfigureAwait(false);
			var connStatus = new ConnectionStatus();
			if (resp.Header.PayloadLength < connStatus.WireSizeInBytes)
			{
				Log.LogError($"Received invalid response to connection status check, payload length {resp.Header.PayloadLength} below required");
				throw new NordicBLEException($"Received invalid response to connection status check on {this.MACAddress}, payload length {resp.Header.PayloadLength} below required");
			}

			connStatus.FillFromBuffer(resp.Store);

			
			// Security flags are only added when the dongle reports status 0 for this same handle,
			// so a reply about another handle cannot mark this link encrypted or bonded.
			if (connStatus.ConnStatus == 0 && connStatus.ConnHandle == this.ConnHandle)
			{
				if (connStatus.SecurityState.IsEncrypted)
				{
					SecurityState |= SecurityFlags.Encrypted;
				}
				if (connStatus.SecurityState.IsBonded)
				{
					SecurityState |= SecurityFlags.Bonded;
				}
			}

			if (connStatus.ConnStatus == 0 && connStatus.AdvertisingAddress?.GetIsEmptyAddress() == false)
			{
				// if the connection to link layer is OK, then we should have the peer address.
				LastKnownAdvertisingAddress = connStatus.AdvertisingAddress;
			}
			else if (LastKnownAdvertisingAddress == null && connStatus.AdvertisingAddress?.GetIsEmptyAddress() == false)
			{
				// LastKnownAdvertisingAddress might be null in a name subscribe hydration scenario, so save it if not empty.
				// in any other scenario, LKAA won't be null and will contain the address used to initiate the connection,
				// and this will do nothing.
				LastKnownAdvertisingAddress = connStatus.AdvertisingAddress;
			}

			// similarly, we need to know our resolved identity address if available.
			if (IdentityAddress == null && connStatus.IdentityAddress?.GetIsEmptyAddress() == false)
			{
				// Only Public or PublicId identity addresses are stored; random identity addresses
				// are ignored, and an already known IdentityAddress is never replaced.
				if (connStatus.IdentityAddress.AddrType == AddressType.PublicId ||
					connStatus.IdentityAddress.AddrType == AddressType.Public)
				{
					IdentityAddress = connStatus.IdentityAddress;
				}
			}

			return connStatus;
		}

		private async Task PerformStateCleanupOnDisconnectOrCloseAsync(bool removeDisconnectEventWiring = true)
		{


			// save them in case callback or invalidated operations need them.
			var handleToReport = this.ConnHandle;
			var mac = this.MACAddress;

			this.IsOpen = false;
			this.LastKnownGAPState = GAPStates.Standby;
			this.ConnHandle = 0;
			// 23 is the default ATT MTU that applies until a new exchange.
			this.MTU = 23;
			this.SecurityState = SecurityFlags.None;
			_openEvent.Reset();
			if (removeDisconnectEventWiring)
			{
				// Requires MACAddress to be non-null here when removeDisconnectEventWiring is
				// true.
				this._dongle?.PeripheralDisconnectReporter?.RemoveIProgress(this.MACAddress.ToUnsignedLong());
			}

			if (_notifyRegisteredKey > 0)
			{
				this._dongle?.GATTNotificationReporter.RemoveCallback(_notifyRegisteredKey);
				_notifyRegisteredKey = 0;
			}

			// since we unsubscribed from anything the peripheral would know about, forget we were subscribed.
			// the characteristic values would need to be read again after re-establishing connections.
			_attrSubscriptions.Clear();
			_attributeSubscriptionUUIDCache.Clear();
			if (_notificationWorkerQueue != null)
			{
				_notificationWorkerQueue.Dispose();
				_notificationWorkerQueue = null;
			}

			// The connection gate is told before pending transactions are failed, so waiters see
			// the closed state.
			await _connectionGate.ReportConnectionClosedAsync(this).ConfigureAwait(false);

			// write any operation in a transaction to the tcs timeout event and cancel.
			// they will likely fail, since the connection is closed, but at least we avoided
			// a trait of making a code request on a closed transaction timeout (which ruins
			// the downstream code request for another peripheral).
			lock (this._transactionMapLock)
			{
				// Cancelling the token and failing every entry under the lock ensures no
				// transaction stays waiting on a closed handle; the map is emptied so later
				// cleanups find nothing to fail.
				this._asyncTransactionTokenSource.Cancel();
				foreach (var kvp in this._transactionEventMap)
				{
					kvp.Value.TrySetException(new InvalidOperationException($"Connection handle {handleToReport} to MAC {mac} was closed."));
				}
				this._transactionEventMap.Clear();
			}

			// all cached attr/service maps are invalidated.
			lock(_knownServicesByUUIDLock)
			{
				_services.Clear();
				_serviceUUIDToHandle.Clear();
                _knownServicesByUUID.Clear();
				_primaryServicesDiscovered = false;
			}
		}
		private async void FirstChanceDisconnectHandler(IDisconnectEvent disc)
		{
			try
			{
                // A null event or connection yields null, which never equals the handle, so such
                // events are dropped unless CommLayersDownReport is set.
                bool eventConnHandleIsMyHandle = ((disc?.Conn?.ConnHandle ?? null) == this.ConnHandle);
                if (disc.CommLayersDownReport)
                {
                    // the event CommLayersDownReport indicates that the dongle sent a non-zero connstatus event, explicitly stating the handle is not valid.
                    Log.LogInformation($"Received disconnect event for {MACAddress} caused by lower level layers being closed.");
                }
                else if (!eventConnHandleIsMyHandle)
                {
                    Log.LogWarning("Received a null disconnect event.");
                    return;
                }

				Log.LogInformation($"{MACAddress} disconnected, reason: {disc.Reason}.");

				// if the peripheral is no longer connected, and we haven't cleaned up yet,
				// do so now; if the event was previously signaled, this action is a no-op.
				using (await _cmdLock.LockAsync().ConfigureAwait(false))
				{
					await this.PerformStateCleanupOnDisconnectOrCloseAsync().ConfigureAwait(false);
				}

				_disconCb?.Report(disc);

				// don't block this thread.
				// the event caller may be invalidated after the call handler completes.
				_ = Task.Run(() =>
				{
					((IDisposable)this).Dispose();
				});
			}
			catch(Exception ex)
			{
				Log.LogError($"{MACAddress} caught exception {ex.Message} in disconnect callback handler.");
			}
		}
		private void NotificationIndicationHandler(IAttributeNotification rep)
		{
			if (rep == null) return;

			var payloadLength = 0;


			payloadLength = rep.Payload.Length;

			Log.LogTrace($"{MACAddress} received notification from handle {rep.AttrHandle} of {payloadLength} bytes.");

			try
			{

				// Notifications for handles with no subscription are dropped; a missing UUID cache
				// entry passes the default value on.
				if (_attrSubscriptions.TryGetValue(rep.AttrHandle, out GATTNotificationConfig v))
				{
					// pass it to the processing queue to be dispatched later.
					_attributeSubscriptionUUIDCache.TryGetValue(rep.AttrHandle, out var subUUID);
					
					// This throws if the queue was disposed and set to null by cleanup; the catch
					// turns that into a warning.
					_notificationWorkerQueue.PostItem(
							new CharacteristicNotification(
								subUUID, rep), rep.AttrHandle);
				}
			}
			catch(Exception ex)
			{
				Log.LogWarning($"Caught {ex.Message} in notification/indication callback handler for {MACAddress}");
			}
		}
		private void FillPeriphConnectionParams(Memory<byte> buf, IBLEAddr addr, int duration, int offset = 0)
		{
			var s = buf.Slice(offset);
			// Fill in the fields specifying the peripheral address to which to connect.
			addr.FillToBuffer(s);

			// FillToBuffer advances the buffer to the netx address to fill, so reflect that.
			// Unfortunately span/memory doesn't allow return of advanced { slice}
			s = s.Slice(addr.WireSizeInBytes);
			// Fill in the fields specifying the connection duration for the peripheral.
			BitConverter.GetBytes(duration).CopyTo(s);
		}

		/// <inheritdoc/>
		public async Task SetConnDataLength(ushort octets, ushort time, TimeSpan? maxWait = null)
		{
			await SetConnDataLength(octets, time, CancellationToken.None, maxWait).ConfigureAwait(false);
		}
	}
}
