/*
 * Issues GATT discovery and read commands to a connected peripheral through the dongle, building
 * each payload in the shared _cmdBuf from byte 4 and sending PayloadLength + 4 bytes. Single reads
 * hold _cmdLock and await one response from SendCommandAsync. Discovery instead streams responses
 * into a local callback until a non-success ATT status completes a TaskCompletionSource. That
 * source is registered in _transactionEventMap for the length of the wait, and cancellation of
 * _asyncTransactionTokenSource is reported as a disconnection. Two nested helpers pack chunk
 * headers and handles into write buffers, and disposal closes the connection and drops the
 * disconnect registration keyed by the MAC address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using static Vanara.PInvoke.SetupAPI;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;
using System.Buffers.Binary;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
	public partial class BLEPeripheral : IBLEPeripheral
	{
		/// <summary>
		/// Tracks one chunked transfer: Offset is how many data bytes have been packed so far,
		/// TotalLen is the full length, and BreakSize is one chunk's size including its 4-byte
		/// header.
		/// </summary>
		class ShortWriteState
		{
			public ShortWriteState(ushort totalLen, Memory<byte> buf, int breakSize)
			{
				Offset = 0;
				TotalLen = totalLen;
				BreakSize = breakSize;
				Buf = buf;
			}

			public ushort Offset { get; set; }
			public ushort TotalLen { get; set; }

			public int BreakSize { get; set; }
			public ushort CurPosition { get; set; }
			public ushort LastWriteByteLen { get; set; }

			public Memory<byte> Buf { get; set; }

			/// <summary>
			/// Packs one chunk at the start of Buf: Offset and TotalLen as 2 bytes each in
			/// BitConverter's machine byte order, then up to BreakSize - 4 bytes of data. It then
			/// moves data past what was copied, so repeated calls walk the source. Offset is
			/// written before it advances, so each header carries its own chunk's position.
			/// Example: BreakSize 20 with 50 bytes left writes header offset 0 and 16 data bytes,
			/// sets Offset to 16 and LastWriteByteLen to 20, and leaves 34 bytes in data.
			/// </summary>
			public void FillAndAdvance(ref Memory<byte> data)
			{
				Memory<byte> writeLoc = Buf.Slice(0);
				BitConverter.GetBytes(Offset).CopyTo(writeLoc);
				writeLoc = writeLoc.Slice(2);
				CurPosition += 2;
				BitConverter.GetBytes(TotalLen).CopyTo(writeLoc);
				writeLoc = writeLoc.Slice(2);
				CurPosition += 2;

				// Once data is empty, writeSize is 0 and only the header is written. A BreakSize
				// below 4 makes writeSize negative, and Buf shorter than 4 + writeSize bytes makes
				// the slice throw.
				int writeSize = Math.Min(BreakSize - 4, data.Length);
				Offset += (ushort)writeSize;
				var subData = data.Slice(0, writeSize);
				subData.CopyTo(writeLoc.Slice(0, writeSize));
				CurPosition += (ushort)writeSize;
				LastWriteByteLen = (ushort)(writeSize + 4);

				data = data.Slice(writeSize);
			}
		}

		/// <summary>
		/// Holds the connection and characteristic handles that can prefix a write payload.
		/// </summary>
		class ShortWriteArgs
		{
			public ushort ConnHandle { get; set; }
			public ushort CharHandle { get; set; }

			/// <summary>
			/// Returns the number of data bytes copied, never counting the 4 handle bytes. With
			/// writeConnAndChar set, the handles go first at dest[offset] and data is limited to
			/// maxWriteLen - 4. Without it, maxWriteLen is ignored and the rest of dest is the
			/// limit. Example: maxWriteLen 20 with 30 data bytes copies 16 and returns 16.
			/// </summary>
			public int FillAndReturnOffset(ReadOnlySpan<byte> data, Memory<byte> dest, int offset, int maxWriteLen, bool writeConnAndChar = false)
			{
				var writeLoc = dest.Slice(offset);
				if (writeConnAndChar)
				{
					BitConverter.GetBytes(ConnHandle).CopyTo(writeLoc);
					writeLoc = writeLoc.Slice(2);
					BitConverter.GetBytes(CharHandle).CopyTo(writeLoc);
					// A limit of exactly 4 leaves no room for data, so only the handles are
					// written and 0 is returned; a limit below 4 makes the next slice throw.
					if (maxWriteLen == 4)
					{
						return 0;
					}
					//if we are writing the headers, and reserving room for data, consider only that piece available for data
					writeLoc = writeLoc.Slice(2, maxWriteLen - 4);
				}
				var slicedData = data.Slice(0);
				// Oversized data is truncated to the space left rather than throwing, so the
				// caller has to use the return value to know how much remains.
				if (slicedData.Length > writeLoc.Length)
				{
					slicedData = slicedData.Slice(0, writeLoc.Length);
				}
				slicedData.CopyTo(writeLoc.Span);
				return slicedData.Length;
			}
		}

        #region Attribute based discovery

        #region ByGATTHandles
        /// <summary>
        /// Not async, so a null service or a reversed range throws synchronously instead of
        /// faulting the task. A range of a single handle returns a completed null task and sends
        /// nothing.
        /// </summary>
        public Task<IGATTCharacteristic> DiscoverCharacteristicOfServiceByUuidAsync(IGATTService service, IUUID characteristicUuid, CancellationToken token = default)
        {
            if (service == null)
            {
                throw new ArgumentNullException(nameof(service));
            }

            if (service.EndHandle < service.StartHandle)
            {
                throw new ArgumentOutOfRangeException(nameof(service.EndHandle), $"Service had invalid start and and end handle ranges, start: " +
                    $"{service.StartHandle}, end: {service.EndHandle}, uuid: {service.Uuid} on address {MACAddress}");
            } else if (service.EndHandle == service.StartHandle)
            {
                Log.LogDebug($"Address {MACAddress} service {service.Uuid} cannot have any characteristics because its handle range is zero.");
                return Task.FromResult<IGATTCharacteristic>(null);
            }
            return DiscoverCharacteristicOfServiceByUuidAsync(service.StartHandle, service.EndHandle, characteristicUuid, token);
        }

		/// <summary>
		/// Sends one discover-by-UUID command and collects characteristics as the dongle streams
		/// them to foundCharacteristic, returning the first one or null. The stream ends on a
		/// non-success ATT status; only 14 counts as a normal end, and any other status throws with
		/// that code.
		/// </summary>
		private async Task<IGATTCharacteristic> DiscoverCharacteristicOfServiceByUuidAsync(ushort startHandle, ushort endHandle, IUUID characteristicUuid, CancellationToken token = default)
		{
			// The subtraction is done in int, so a reversed range is negative and also returns
			// null rather than wrapping.
			if (endHandle - startHandle < 1)
			{
				Log.LogDebug($"Address {MACAddress} - must provide a nonzero range of handles to search for service by UUID.");
				return null;
			}
			if (!IsOpen)
				throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
			//service handle range
			Log.LogDebug($"{MACAddress} attempting to discover service {characteristicUuid} in handle range start: {startHandle}, end: {endHandle}.");
			// Payload is the connection handle, start handle and end handle (6 bytes) plus the
			// UUID, whose byte size is ValType's value shifted right by 3.
			var cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_discover_characteristic_by_uuid, (ushort)(4 + 2 + ((byte)characteristicUuid.ValType >> 3)));
			BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan().Slice(4, 2));
			BitConverter.GetBytes(startHandle).CopyTo(_cmdBuf.AsSpan().Slice(6, 2));
			BitConverter.GetBytes(endHandle).CopyTo(_cmdBuf.AsSpan().Slice(8, 2));

			// A UUID whose written length disagrees with the size derived from ValType would make
			// the header announce the wrong payload, so it throws before anything is sent.
			int lenSoFar = characteristicUuid.FillToBuffer(_cmdBuf, 10);
			if (lenSoFar != cmdHdr.PayloadLength - 6)
			{
				Log.LogWarning($"Mismatch in expected payload length for uuid read... actual: {lenSoFar + 6}, header: {cmdHdr.PayloadLength}");
				throw new InvalidOperationException($"Mismatch in expected payload length for uuid read... actual: {lenSoFar + 6}, header: {cmdHdr.PayloadLength}");
			}
			var results = new List<IGATTCharacteristic>();
			// RunContinuationsAsynchronously keeps the awaiting code from running inline on the
			// thread that invokes the callback when the terminal status arrives.
			var transactionDoneEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
			ushort transactionFinalStatus = 0;
			// Runs once per response: success rows are appended, and a non-success status ends the
			// wait. A later terminal response overwrites transactionFinalStatus, but the value is
			// re-read from the task after the wait, so the first terminal status wins.
			void foundCharacteristic(INordicVCPCommand serviceResponse)
			{
				var handlesResult = new DiscoverCharacteristicResult();
				handlesResult.FillFromBuffer(serviceResponse.Store, 0);

				if (handlesResult.Status.Status == (byte)BluetoothAttributeProtocolErrorCode.Success)
				{
					results.Add(handlesResult.Characteristic);
				}
				else
				{
					transactionFinalStatus = handlesResult.Status.Status;
					transactionDoneEvent.TrySetResult(transactionFinalStatus);
				}
			}
			// The transaction handle is disposed when the block exits, including on throw. The
			// linked token fires when either the caller's token or _asyncTransactionTokenSource is
			// cancelled.
			using (var txHandle = await _dongle.StartTransactionAndProcessResponsesAsync(cmdHdr.Cmd,
				_cmdBuf, cmdHdr.PayloadLength + 4, foundCharacteristic, token, false, DefaultCommandTimeout).ConfigureAwait(false))
			using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, _asyncTransactionTokenSource.Token))
			{
				//async transaction
				lock (_transactionMapLock)
				{
					// Add throws if the key is already present; the finally block removes the
					// entry, so it lives exactly as long as this wait.
					_transactionEventMap.Add(txHandle.TransactionKey, transactionDoneEvent);
				}
				try
				{
					// Checked after the command is out, so a connection lost during setup fails at
					// once as ENOTCONN.
					if (!IsOpen)
					{
						throw new NordicBLEException($"Disconnected while waiting to discover service {characteristicUuid} in range {startHandle}, {endHandle} on {MACAddress}",
							BLEErrorCodes.BLE_HS_ENOTCONN);
					}
					// The infinite delay serves as a cancellation-only task, so WhenAny finishes
					// on the terminal status or on either token; this wait has no timeout of its
					// own.
					var donePlzTask = await Task.WhenAny(Task.Delay(Timeout.Infinite, linkedCts.Token), transactionDoneEvent.Task).ConfigureAwait(false);
					// Stops the delay when the status won the race, so the delay task does not
					// linger.
					linkedCts.Cancel();
					if (donePlzTask != transactionDoneEvent.Task)
					{
						await donePlzTask.ConfigureAwait(false); //await the task to rethrow any potential exceptions from the delay, this should always throw a task canceled exception
					}
					else
					{
						//We really shouldn't fail here, but we need to await the task anyway to get the announced result.
						transactionFinalStatus = (ushort)await transactionDoneEvent.Task.ConfigureAwait(false);
					}
				}
				catch (OperationCanceledException)
				{
					// Cancellation without the caller's token set can only have come from
					// _asyncTransactionTokenSource and is reported as a disconnection. Caller
					// cancellation propagates unchanged.
					if (!token.IsCancellationRequested)
					{
						throw new NordicBLEException($"Disconnected while waiting to discover service {characteristicUuid} in range {startHandle}, {endHandle} on {MACAddress}",
							BLEErrorCodes.BLE_HS_ENOTCONN);
					}
					else throw;
				}
				finally
				{
					lock (_transactionMapLock)
					{
						_transactionEventMap.Remove(txHandle.TransactionKey);
					}
				}
				// A lost connection takes precedence over the status check.
				if (!IsOpen)
				{
					throw new NordicBLEException($"Disconnected while waiting to discover characteristics {characteristicUuid} in range {startHandle}, {endHandle} on {MACAddress}",
						BLEErrorCodes.BLE_HS_ENOTCONN);
				}
				else if (transactionFinalStatus != 14)
				{
					throw new NordicBLEException($"Received ATT status code {transactionFinalStatus} in response to find service by uuid procedure request on {MACAddress}",
						(BLEErrorCodes)transactionFinalStatus);
				}
				// Only the first match is returned, even if several characteristics in the range
				// carry the UUID.
				return results.Count == 0 ? null : results[0];
			}
		}

		/// <summary>
		/// Uses the same streaming pattern as the UUID discovery, but the payload is only the
		/// connection handle and the range, and every descriptor collected is returned. A zero or
		/// reversed range logs a warning, returns an empty list and sends nothing.
		/// </summary>
		async Task<IReadOnlyList<IGATTDescriptor>> DiscoverAllDescriptorsOfCharacteristicAsync(ushort startHandle, ushort endHandle, CancellationToken token = default)
		{
			if (endHandle - startHandle < 1)
			{
				Log.LogWarning($"Address {MACAddress} - must provide a nonzero range of handles to search for characteristic descriptors.");
				return new List<IGATTDescriptor>();
			}
			if (!IsOpen)
				throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
			//service handle range
			Log.LogDebug($"{MACAddress} attempting to find all descriptors in handle range start: {startHandle}, end: {endHandle}.");
			var cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_discover_all_characteristic_descriptors, 6);
			BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan().Slice(4, 2));
			BitConverter.GetBytes(startHandle).CopyTo(_cmdBuf.AsSpan().Slice(6, 2));
			BitConverter.GetBytes(endHandle).CopyTo(_cmdBuf.AsSpan().Slice(8, 2));

			// Presizes the list for about one descriptor per two handles; for example, start 10
			// and end 20 reserves 6 slots. This affects only capacity.
			var results = new List<IGATTDescriptor>((endHandle - startHandle)/2 + 1);
			var transactionDoneEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
			ushort transactionFinalStatus = 0;
			void foundDescriptor(INordicVCPCommand serviceResponse)
			{
				var handlesResult = new DiscoverDescriptorResult();
				handlesResult.FillFromBuffer(serviceResponse.Store, 0);
				if (handlesResult.Status.Status == (byte)BluetoothAttributeProtocolErrorCode.Success)
				{
					results.Add(handlesResult.Descriptor);
				}
				else
				{
					transactionFinalStatus = handlesResult.Status.Status;
					transactionDoneEvent.TrySetResult(transactionFinalStatus);
				}
			}
			using (var txHandle = await _dongle.StartTransactionAndProcessResponsesAsync(cmdHdr.Cmd,
				_cmdBuf, cmdHdr.PayloadLength + 4, foundDescriptor, token, false, DefaultCommandTimeout).ConfigureAwait(false))
			using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(token, _asyncTransactionTokenSource.Token))
			{
				//async transaction
				lock (_transactionMapLock)
				{
					_transactionEventMap.Add(txHandle.TransactionKey, transactionDoneEvent);
				}
				try
				{
					if (!IsOpen)
					{
						throw new NordicBLEException($"Disconnected while waiting to discover descriptors in range {startHandle}, {endHandle} on {MACAddress}",
							BLEErrorCodes.BLE_HS_ENOTCONN);
					}
					var donePlzTask = await Task.WhenAny(Task.Delay(Timeout.Infinite, linkedCts.Token), transactionDoneEvent.Task).ConfigureAwait(false);
					linkedCts.Cancel();
					if (donePlzTask != transactionDoneEvent.Task)
					{
						await donePlzTask.ConfigureAwait(false); //await the task to rethrow any potential exceptions from the delay, this should always throw a task canceled exception
					}
					else
					{
						//We really shouldn't fail here, but we need to await the task anyway to get the announced result.
						transactionFinalStatus = (ushort)await transactionDoneEvent.Task.ConfigureAwait(false);
					}
				}
				catch (OperationCanceledException)
				{
					if (!token.IsCancellationRequested)
					{
						throw new NordicBLEException($"Disconnected while waiting to discover descriptors in range {startHandle}, {endHandle} on {MACAddress}",
							BLEErrorCodes.BLE_HS_ENOTCONN);
					}
					else throw;
				}
				finally
				{
					lock (_transactionMapLock)
					{
						_transactionEventMap.Remove(txHandle.TransactionKey);
					}
				}
				if (!IsOpen)
				{
					throw new NordicBLEException($"Disconnected while waiting to discover descriptors in range {startHandle}, {endHandle} on {MACAddress}",
						BLEErrorCodes.BLE_HS_ENOTCONN);
				} else if (transactionFinalStatus != 14)
				{
					throw new NordicBLEException($"Received ATT status code {transactionFinalStatus} in response to find service by uuid procedure request on {MACAddress}",
						(BLEErrorCodes)transactionFinalStatus);
				}
				// Can be empty when the first response already carries the terminal status.
				return results;
			}
		}
		#endregion

		#endregion

		/// <summary>
		/// The token cancels only this wait, not the connection.
		/// </summary>
		public Task WaitForOpen(CancellationToken token)
		{
			return _openEvent.WaitAsync(token);
		}

		public Task<Memory<byte>> ReadCharacteristic(IGATTCharacteristic attrHandle)
		{
			return ReadCharacteristic(attrHandle, CancellationToken.None);
		}

		public async Task<Memory<byte>> ReadCharacteristic(IGATTCharacteristic attrHandle, CancellationToken token)
		{
			// The lock covers the whole round trip because the payload is built in the shared
			// _cmdBuf.
			using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
			{
				Log.LogInformation($"{MACAddress} attempting to read characteristic with attribute handle {attrHandle}.");
				if (!IsOpen)
					throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
				var cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_gatt_read, 4);
				var writeBuf = _cmdBuf.AsMemory().Slice(4, (int)cmdHdr.PayloadLength);

				BitConverter.GetBytes(ConnHandle).CopyTo(writeBuf);
				writeBuf = writeBuf.Slice(2);
				// A null attrHandle throws only after the lock is taken and the connection handle
				// is already written.
				BitConverter.GetBytes((attrHandle ?? throw new ArgumentNullException(nameof(attrHandle))).ValueHandle).CopyTo(writeBuf);

				try
				{
					// Uses a fixed 10-second timeout rather than DefaultCommandTimeout.
					var retVal = await _dongle.SendCommandAsync(cmdHdr.Cmd, _cmdBuf, cmdHdr.PayloadLength + 4,
						token, TimeSpan.FromSeconds(10)).ConfigureAwait(false);
					return retVal.Store;
				}
				catch (AttProtocolException e)
				{
					Log.LogWarning($"{MACAddress} returned ATT protocol error code {e.AttErrorCode} attempting to read from handle {attrHandle}.");
					throw;
				}
			}
		}

		//Read Long Characteristic Values (by handle)

		public Task<Memory<byte>> ReadLongCharacteristicValue(IGATTCharacteristic attrHandle, ushort offset)
		{
			return ReadLongCharacteristicValue(attrHandle, offset, CancellationToken.None);
		}

		/// <summary>
		/// The layout is the same as ReadCharacteristic plus a 2-byte offset that selects where in
		/// the value the read starts. It uses DefaultCommandTimeout, and ATT errors propagate
		/// without being logged here.
		/// </summary>
		public async Task<Memory<byte>> ReadLongCharacteristicValue(IGATTCharacteristic attrHandle, ushort offset, CancellationToken token)
		{
			using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
			{
				if (!IsOpen)
					throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
				Log.LogInformation($"{MACAddress} attempting to read blob from characteristic with attribute handle {attrHandle}, offset {offset}.");

				var cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_gatt_read_long, 6);
				var writeBuf = _cmdBuf.AsMemory().Slice(4, (int)cmdHdr.PayloadLength);

				BitConverter.GetBytes(ConnHandle).CopyTo(writeBuf);
				writeBuf = writeBuf.Slice(2);
				BitConverter.GetBytes((attrHandle ?? throw new ArgumentNullException(nameof(attrHandle))).ValueHandle).CopyTo(writeBuf);
				writeBuf = writeBuf.Slice(2);
				BitConverter.GetBytes(offset).CopyTo(writeBuf);
				var response = await _dongle.SendCommandAsync(cmdHdr.Cmd, _cmdBuf, cmdHdr.PayloadLength + 4, token, DefaultCommandTimeout)
					.ConfigureAwait(false);
				return response.Store;
			}
		}

		public Task<Memory<byte>> ReadCharacteristicUUID(ushort startHandle, ushort endHandle, IUUID uuid)
		{
			return ReadCharacteristicUUID(startHandle, endHandle, uuid, CancellationToken.None);
		}

		public async Task<Memory<byte>> ReadCharacteristicUUID(ushort startHandle, ushort endHandle, IUUID uuid, CancellationToken token)
		{
			using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
			{
				if (!IsOpen)
					throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
				Log.LogInformation($"{MACAddress} attempting to read characteristic with UUID {uuid} searching from handle {startHandle} to {endHandle}.");

				// The length counts the three handles (6 bytes), the UUID size from ValType, and 2
				// more bytes. writeBuf is sliced to exactly this length, and the UUID is written
				// after the handles.
				ushort responseLen = 6;
				responseLen += (ushort)((byte)uuid.ValType >> 3);
				responseLen += 2; //2 bytes length length
				var cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_gatt_read_uuid, responseLen);

				var writeBuf = _cmdBuf.AsMemory().Slice(4, (int)cmdHdr.PayloadLength);

				BitConverter.GetBytes(ConnHandle).CopyTo(writeBuf);
				writeBuf = writeBuf.Slice(2);
				BitConverter.GetBytes(startHandle).CopyTo(writeBuf);
				writeBuf = writeBuf.Slice(2);
				BitConverter.GetBytes(endHandle).CopyTo(writeBuf);
				writeBuf = writeBuf.Slice(2);
				int responseLenSoFar = uuid.FillToBuffer(writeBuf, 0);
				// Throws before sending unless FillToBuffer's returned count plus the 6 handle
				// bytes equals the header's payload length.
				if (responseLenSoFar + 6 != cmdHdr.PayloadLength)
				{
					Log.LogWarning($"Mismatch in expected payload length for uuid read... actual: {responseLenSoFar + 6}, header: {cmdHdr.PayloadLength}");
					throw new InvalidOperationException($"Mismatch in expected payload length for uuid read... actual: {responseLenSoFar + 6}, header: {cmdHdr.PayloadLength}");
				}
				var response = await _dongle.SendCommandAsync(cmdHdr.Cmd, _cmdBuf, cmdHdr.PayloadLength + 4, token, DefaultCommandTimeout)
					.ConfigureAwait(false);
				return response.Store;
			}
		}
		/// <summary>
		/// Static, so every BLEPeripheral shares this single parameter object; itvl_min and
		/// itvl_max are equal, which pins the interval to one value.
		/// </summary>
		static IGAPConnectionParameters s_defaultParams = new GAPConnectionParams()
		{
			itvl_max = 6,
			itvl_min = 6,
			latency = 0,
			max_ce_len = 0x300,
			min_ce_len = 0x10,
			scan_itvl = 0x20,
			scan_window = 0x10,
			supervision_timeout = 0x12C
		};

		/// <summary>
		/// Swallows any failure from CloseConnection so the disconnect registration is removed
		/// regardless.
		/// </summary>
		public async ValueTask DisposeAsync()
		{
			try
			{
				await CloseConnection().ConfigureAwait(false);
			}
			catch { }
			// Uses the same MAC-derived key as RegisterForFirstChanceDisconnect. The
			// null-conditionals let this run when _dongle or its reporter is null.
			_dongle?.PeripheralDisconnectReporter?.RemoveIProgress(MACAddress.ToUnsignedLong());
		}

		private void RegisterForFirstChanceDisconnect()
		{
            // System.Progress posts each event to the synchronization context captured here, or to
            // the thread pool if there is none, before FirstChanceDisconnectHandler runs.
            this._dongle.PeripheralDisconnectReporter.RegisterIProgress(MACAddress.ToUnsignedLong(), new System.Progress<IDisconnectEvent>(t => FirstChanceDisconnectHandler(t)), true);
		}

	}
}
