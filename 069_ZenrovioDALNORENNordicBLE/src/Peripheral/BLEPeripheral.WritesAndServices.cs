/*
 * Sends per-connection commands to the Nordic dongle and runs GATT service discovery for one
 * peripheral. The public operations take _cmdLock before touching the shared _cmdBuf or
 * _writeBuffer, so only one command is built and sent at a time. Command payloads are serialised
 * from offset 4, and the length handed to the dongle counts those four leading bytes plus the
 * payload. Writes go from WriteCharacteristic through WriteCharacteristicInternal, either to
 * chunked simple writes or to a single GATT write command. Service lookups start a dongle
 * transaction, collect results through a local response callback, wait on a TaskCompletionSource
 * registered in _transactionEventMap, and then cache the services in _services and
 * _serviceUUIDToHandle under _knownServicesByUUIDLock.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.HCI;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral {
    public partial class BLEPeripheral : IBLEPeripheral {
        /// <summary>
        /// Builds data length parameters for the current ConnHandle, serialises them into _cmdBuf
        /// at offset 4 and sends them. The lock is held across the send, so no other command can
        /// overwrite _cmdBuf meanwhile; a closed peripheral throws NordicBLEException before
        /// anything is sent.
        /// </summary>
        public async Task SetConnDataLength(ushort octets, ushort time, CancellationToken token, TimeSpan? maxWait = null) {
            Log.LogDebug($"{MACAddress} setting rx data length {octets} octects and time {time}.");
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                if (!IsOpen) { throw new NordicBLEException($"Peripheral {MACAddress} is not open."); }
                IDataLenParams txData = new DataLenParams() {
                    ConnHandle = ConnHandle,
                    TxOctects = octets,
                    TxTime = time
                };
                
                    INordicVCPCmdHeader cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_set_conn_datalen_params, (ushort)txData.WireSizeInBytes);
                    txData.FillToBuffer(_cmdBuf.AsMemory(4, txData.WireSizeInBytes));
                    // The sent length is the four leading bytes plus the payload, so a payload of
                    // N bytes sends N + 4 bytes of _cmdBuf.
                    await _dongle.SendCommandAsync(cmdHdr.Cmd, _cmdBuf, (4 + txData.WireSizeInBytes), token, maxWait).ConfigureAwait(false);
                
            }
        }

        /// <summary>
        /// Convenience overload that cannot be cancelled; it passes CancellationToken.None to the
        /// overload below.
        /// </summary>
        public Task SetPreferredPHYAndOptions(BLEGAPPHYMask txMask, BLEGAPPHYMask rxMask, BLEGAPLEPHYOptions phyOpts, TimeSpan? maxWait = null) {
            return SetPreferredPHYAndOptions(txMask, rxMask, phyOpts, CancellationToken.None, maxWait);
        }

        /// <summary>
        /// Sends the preferred transmit and receive PHY masks and options for the current
        /// connection, following the same lock, open check and offset-4 layout as the data length
        /// command.
        /// </summary>
        public async Task SetPreferredPHYAndOptions(BLEGAPPHYMask txMask, BLEGAPPHYMask rxMask, BLEGAPLEPHYOptions phyOpts, CancellationToken token, TimeSpan? maxWait = null) {
            using(await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                if (!IsOpen) { throw new NordicBLEException($"Peripheral {MACAddress} is not open."); }
                IGAPPHYParams phyParams = new GAPPHYParams() {
                    ConnHandle = ConnHandle,
                    TxPHYMask = txMask,
                    RxPHYMask = rxMask,
                    PHYOpts = phyOpts
                };

                Log.LogDebug($"{MACAddress} setting PHY options {phyOpts}.");

                INordicVCPCmdHeader cmdHdr = new NordicVCPCmdHeader(NordicCommand.cmd_set_prefered_phy, (ushort)phyParams.WireSizeInBytes);
                phyParams.FillToBuffer(_cmdBuf, 4);
                // PayloadLength was set from WireSizeInBytes when the header was built, so this
                // sends the payload plus the four leading bytes.
                await _dongle.SendCommandAsync(cmdHdr.Cmd, _cmdBuf, (cmdHdr.PayloadLength + 4), token, maxWait).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Convenience overload that cannot be cancelled.
        /// </summary>
        public Task WriteCharacteristic(bool respRequired, IGATTCharacteristic characteristicHandle, ReadOnlyMemory<byte> buf) {
            return WriteCharacteristic(respRequired, characteristicHandle, buf, CancellationToken.None);
        }

        /// <summary>
        /// The lock is held for the whole write, including every chunk of a simple write, because
        /// both write paths reuse shared buffers. A null characteristic throws
        /// ArgumentNullException only after the lock has been acquired.
        /// </summary>
        public async Task WriteCharacteristic(bool respRequired, IGATTCharacteristic characteristicHandle, ReadOnlyMemory<byte> buf, CancellationToken token) {
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                await WriteCharacteristicInternal(respRequired, characteristicHandle?.ValueHandle ?? throw new ArgumentNullException(nameof(characteristicHandle)), buf, token).ConfigureAwait(false);
            }
        }

        public Task WriteAttributesEx(bool respRequired, Memory<IATTAttribute> attrs, CancellationToken token) {
            throw new NotImplementedException("Restore this functionality later.");
        }

        /// <summary>
        /// Chooses between a chunked response-free write and a single GATT write command. The
        /// caller must hold _cmdLock, because _writeBuffer is shared between calls.
        /// </summary>
        private async Task WriteCharacteristicInternal(bool respRequired, ushort characteristicHandle, ReadOnlyMemory<byte> buf, CancellationToken token) {
            byte[] writeData = _writeBuffer;
            // ATT spends three bytes of each packet on opcode and handle, so with an MTU of 23 a
            // 20-byte value is a short write and a 21-byte value is a long write.
            bool isLongWrite = buf.Length > (MTU - 3);
            // A long write needs responses, so asking for a long write without a response is
            // rejected before anything is sent.
            if (isLongWrite && !respRequired) {
                throw new InvalidOperationException($"Can only perform either a long write or a response-free write, not both at the same time. {nameof(respRequired)} : {respRequired}, {nameof(isLongWrite)} : {isLongWrite}");
            }

            if (Log.IsTraceEnabled()) { Log.LogTrace($"{MACAddress} writing {buf.Length} bytes to characteristic handle {characteristicHandle}, long write: {isLongWrite}, response required: {respRequired}"); }

            // Only short writes without a response use the simple write command; every other
            // combination goes out as one GATT write.
            if (!respRequired && !isLongWrite) {
                await SimpleShortWrite(characteristicHandle, buf, token).ConfigureAwait(false);
            } else {
                IATTAttribute attr = new ATTAttribute(characteristicHandle, offset: 0, buf);
                // Offset 0 means the value is written from its start. Reaching this branch implies
                // respRequired is true, so the third argument is always false here.
                IGATTAttrWriteParamSingle needResp = new GATTAttrWriteParamSingle(ConnHandle, isLongWrite, !respRequired, attr);
                // The serialised request plus its four leading bytes must fit in _writeBuffer;
                // otherwise the write fails without sending anything.
                if ((needResp.WireSizeInBytes + 4) > writeData.Length) {
                    Log.LogError($"Requested GATT characteristic writes with a total payload length of {needResp.WireSizeInBytes} and {4} byte header exceeded our write buffer length of {writeData.Length}.");
                    throw new ArgumentOutOfRangeException(nameof(buf));
                }
                INordicVCPCmdHeader hdr = new NordicVCPCmdHeader(NordicCommand.cmd_gatt_write, (ushort)needResp.WireSizeInBytes);
                Memory<byte> writeBufSlice = writeData.AsMemory(4);
                var payloadLen = needResp.FillToBuffer(writeBufSlice);
                // The header length is replaced with the byte count FillToBuffer actually wrote,
                // so the sent length matches the serialised data.
                hdr.PayloadLength = (ushort)payloadLen;
                try {
                    await _dongle.SendCommandAsync(hdr.Cmd, writeData, hdr.PayloadLength + 4, token).ConfigureAwait(false);
                } catch (TimeoutException) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds a four-byte prefix of connection handle and attribute handle in front of the
        /// value, then sends it in chunks through ShortWriteState. Each chunk is retried while the
        /// dongle reports BLE_HS_EAGAIN.
        /// </summary>
        private async Task SimpleShortWrite(ushort characteristicHandle, ReadOnlyMemory<byte> buf, CancellationToken token) {
            int wireMtu = MTU - 3;
            // Layout: bytes 0–1 hold ConnHandle, bytes 2–3 hold the attribute handle, and the
            // value follows. A 5-byte value therefore gives a 9-byte fixupBuf.
            byte[] fixupBuf = new byte[buf.Length + 4];
            // BitConverter writes in the host's byte order, which matches the assumption in the
            // loop comment below.
            BitConverter.GetBytes(ConnHandle).CopyTo(fixupBuf.AsSpan());
            Memory<byte> fixSlice = fixupBuf.AsMemory(2);
            BitConverter.GetBytes(characteristicHandle).CopyTo(fixSlice.Span);
            fixSlice = fixSlice.Slice(2);
            buf.CopyTo(fixSlice);
            // This path only runs for values of at most MTU - 3 bytes, so fixupBuf is never longer
            // than wireMtu + 4 bytes, the size of this buffer.
            byte[] intermedBuf = new byte[wireMtu + 4];
            // Chunks are written after the first four bytes of intermedBuf and are limited to
            // wireMtu bytes.
            ShortWriteState curState = new ShortWriteState((ushort)fixupBuf.Length, intermedBuf.AsMemory(4), wireMtu);
            int actualDataWritten = 0;
            // Rewinds fixSlice to the start of fixupBuf, so chunking begins with the handle prefix
            // rather than the value slice used for the copy.
            fixSlice = fixupBuf;
            while (actualDataWritten < fixupBuf.Length) {
                //Assume first two bytes are the conn handle in host order, last two are the handle
                //we are writing to, then whatever data is left over.
                curState.FillAndAdvance(ref fixSlice);
                INordicVCPCmdHeader hdr = new NordicVCPCmdHeader(NordicCommand.cmd_gatt_write_simple, curState.LastWriteByteLen);
                // Up to ten send attempts are made for each chunk.
                int retries = 10;
                bool success = false;
                while (!success && retries > 0) {
                    try {
                        await _dongle.SendCommandAsync(hdr.Cmd, intermedBuf, hdr.PayloadLength + 4, token).ConfigureAwait(false);
                        success = true;
                    } catch (NordicBLEException e) when (e.Error == BLEErrorCodes.BLE_HS_EAGAIN) {
                        retries--;
                        if (retries > 0) {
                            continue;
                        } else {
                            throw;
                        }
                    }
                }
                // Progress counts each chunk's length minus four bytes.
                actualDataWritten += (curState.LastWriteByteLen - 4);
            }
        }

        /// <summary>
        /// Replaces the stored connection parameters and, when connected, pushes them to the
        /// dongle. Passing null restores s_defaultParams.
        /// </summary>
        public async Task UpdateConnectionParameters(IGAPConnectionParameters newParams, CancellationToken token = default(CancellationToken)) {
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                if (newParams == null) {
                    ConnParams = s_defaultParams;
                } else {
                    // If Validate throws, the assignment below is skipped and ConnParams keeps its
                    // previous value.
                    newParams.Validate();
                    ConnParams = newParams;
                }
                // When not connected, the parameters are only stored for later, and no command is
                // sent.
                if (!IsOpen) {
                    Log.LogDebug($"Stored new connection parameters {ConnParams} to use next connection attempt with {MACAddress}");
                    return;
                }

                Log.LogDebug($"Setting new connection parameters {ConnParams} to use with {MACAddress}");
                // Request layout: the connection handle at offsets 4–5, then the parameters from
                // offset 6.
                BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan(4));
                ConnParams.FillToBuffer(_cmdBuf, 6);
                // newParams ?? s_defaultParams is the same object just stored in ConnParams, so
                // the length matches the bytes filled above.
                await _dongle.SendCommandAsync(NordicCommand.cmd_update_connection_settings, _cmdBuf, 6 + (newParams ?? s_defaultParams).WireSizeInBytes, token, DefaultCommandTimeout).ConfigureAwait(false);
                Log.LogInformation($"Updated connection parameters with peer {_host}");
            }
        }
        /// <summary>
        /// Enumerates primary services on the connected peer and merges them into the service
        /// caches. Repeat calls return the cache unless forgetExistingServices is set.
        /// </summary>
        public async Task<IReadOnlyList<IGATTService>> DiscoverPrimaryServicesAsync(bool forgetExistingServices = false, CancellationToken token = default) {
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                if (!IsOpen) {
                    throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
                }

                // Returns a new list built from KnownServices without contacting the device.
                if (_primaryServicesDiscovered && !forgetExistingServices) {
                    return KnownServices.Values.ToList();
                }

                // All three lookup structures are cleared together under one lock, so readers
                // never see one of them cleared and another still filled.
                if (forgetExistingServices) {
                    Log.LogDebug($"{MACAddress} forgetting discovered services.");
                    lock (_knownServicesByUUIDLock) {
                        _services.Clear();
                        _serviceUUIDToHandle.Clear();
                        _knownServicesByUUID.Clear();
                    }
                }

                Log.LogInformation($"{MACAddress} attempting to find primary services.");
                var foundServiceResult = new List<IGATTService>();
                // RunContinuationsAsynchronously keeps the awaiting code from running inline on
                // the thread that calls TrySetResult from the response callback.
                var transactionDoneEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                ushort transactionFinalStatus = 0;

                // Invoked for each response of the transaction: a status of 0 carries one service,
                // and any other status ends the procedure and completes the wait with that status.
                void ProcessServicesResponse(INordicVCPCommand serviceResponse) {
                    DiscoveryPrimaryServicesResult servResult = new DiscoveryPrimaryServicesResult();
                    servResult.FillFromBuffer(serviceResponse.Store);
                    if (servResult.Status.Status == 0) { foundServiceResult.Add(servResult.Service); } else {
                        transactionFinalStatus = servResult.Status.Status;
                        transactionDoneEvent.TrySetResult((int)transactionFinalStatus);
                    }
                }

                // The request payload is only the two-byte connection handle, so six bytes are
                // sent.
                BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan(4, 2));
                using (var txHandle = await _dongle.StartTransactionAndProcessResponsesAsync(NordicCommand.cmd_enumerate_services, _cmdBuf, 6, ProcessServicesResponse, token,
                    false, DefaultCommandTimeout).ConfigureAwait(false)) {
                    // Links the caller's token with _asyncTransactionTokenSource, so the wait also
                    // ends when that source is cancelled.
                    using (var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(token, _asyncTransactionTokenSource.Token)) {
                        // The completion source is registered under the transaction key only while
                        // this call waits; the finally block removes it.
                        lock (_transactionMapLock) {
                            _transactionEventMap.Add(txHandle.TransactionKey, transactionDoneEvent);
                        }
                        try {
                            if (!IsOpen) { throw new NordicBLEException($"Disconnected while waiting to discover primary services on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN, default(int?)); }
                            // Task.Delay with -1 never finishes on its own, so it completes only
                            // through cancellation of the linked token. WhenAny therefore races
                            // cancellation against completion of the procedure.
                            var finishedTask = await Task.WhenAny(Task.Delay(-1, linkedToken.Token), transactionDoneEvent.Task).ConfigureAwait(false);
                            // Cancelling after WhenAny returns ends the pending delay, so it does
                            // not outlive this call.
                            linkedToken.Cancel();
                            if (finishedTask != transactionDoneEvent.Task) {
                                // Awaiting the cancelled delay throws an
                                // OperationCanceledException, which is handled below.
                                await finishedTask.ConfigureAwait(false);
                            } else {
                                // This is a glorified await; happens synchronously
                                int result = await transactionDoneEvent.Task.ConfigureAwait(false);
                                transactionFinalStatus = (ushort)result;
                            }
                        } catch (OperationCanceledException) {
                            // Cancellation by the caller is rethrown as is; cancellation coming
                            // only from the transaction source is reported as a disconnect with
                            // BLE_HS_ENOTCONN.
                            if (token.IsCancellationRequested) { throw; }
                            throw new NordicBLEException($"Disconnected while waiting to discover primary services on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN, default(int?));
                        } finally {
                            lock (_transactionMapLock) {
                                _transactionEventMap.Remove(txHandle.TransactionKey);
                            }
                        }

                        // The connection is checked again, because a disconnect may have happened
                        // while the procedure was pending.
                        if (!IsOpen) { throw new NordicBLEException($"Disconnected while waiting to discover primary services on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN, default(int?)); }
                        // Only a final status of 0xe accepts the results; any other status is
                        // thrown, with its low byte cast to BLEErrorCodes (for example 0x0105
                        // becomes 0x05).
                        if (transactionFinalStatus != 0xe) {
                            throw new NordicBLEException($"Received ATT status code {transactionFinalStatus} in response to find service by uuid procedure request on {MACAddress}", (BLEErrorCodes)(byte)transactionFinalStatus, default(int?));
                        }

                        //Update records before we enumerate characteristics
                        lock (_knownServicesByUUIDLock) {
                            foreach (var service in foundServiceResult) {
                                // A service node is replaced only when its start handle is new or
                                // its handle range changed, so an unchanged service keeps its
                                // existing node.
                                if (!_services.TryGetValue(service.StartHandle, out ServiceNode existing) || existing.StartHandle != service.StartHandle || existing.EndHandle != service.EndHandle) {
                                    _services[service.StartHandle] = new ServiceNode(service);
                                    _serviceUUIDToHandle[service.Uuid] = service.StartHandle;
                                }
                            }
                            // The discovered flag is set only when at least one service came back,
                            // so an empty result lets a later call query the device again.
                            if (foundServiceResult.Count > 0) { _primaryServicesDiscovered = true; }
                        }

                        // Returns only the services found by this call, not the whole cache.
                        return foundServiceResult;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up one primary service by UUID, answering from the cache when possible and
        /// otherwise running a find-by-UUID transaction. Returns null when the procedure completes
        /// without a match.
        /// </summary>
        public async Task<IGATTService> FindServiceByUuidAsync(IUUID serviceUUID, CancellationToken token = default(CancellationToken)) {
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                if (!IsOpen) { throw new NordicBLEException($"Peripheral {MACAddress} is not open."); }
                if (serviceUUID is null) { throw new ArgumentNullException(nameof(serviceUUID)); }
                // 32-bit UUIDs are rejected up front; only 16-bit and 128-bit UUIDs are sent.
                if (serviceUUID.ValType == UUIDType.BLE_UUID_TYPE_32) {
                    throw new ArgumentOutOfRangeException(nameof(serviceUUID), "Can only find a service by UUID for 16 bit or 128 bit UUIDs");
                }
                lock (_knownServicesByUUIDLock) {
                    // A cache hit relies on _serviceUUIDToHandle and _services being kept
                    // consistent, because the handle is used as an indexer key.
                    if (_serviceUUIDToHandle.TryGetValue(serviceUUID, out ushort handle)) {
                        return _services[handle].Value;
                    }
                }
                
                Log.LogInformation($"{MACAddress} attempting to find service by UUID {serviceUUID}.");

                // Assemble needed buffer for request
                INordicVCPCmdHeader hdr = new NordicVCPCmdHeader(NordicCommand.cmd_find_service_by_uuid, (ushort)(4 + ((byte)serviceUUID.ValType >> 3)));
                // The connection handle goes at offsets 4–5 and the UUID from offset 6. The header
                // length above is 4 plus the UUID type's numeric value shifted right by three, so
                // a type value of 16 gives 6.
                BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan(4, 2));
                serviceUUID.FillToBuffer(_cmdBuf.AsMemory(6));
                IGATTService foundServiceResult = null;
                var transactionDoneEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                ushort transactionFinalStatus = 0;

                void ProcessServicesResponse(INordicVCPCommand serviceResponse) {
                    FindServiceByUuidResult servResult = new FindServiceByUuidResult();
                    servResult.FillFromBuffer(serviceResponse.Store);
                    if (servResult.Status.Status == 0) {
                        // Each status-0 response replaces the previous result, so the last match
                        // reported wins. The service records the requested UUID rather than a
                        // decoded one.
                        foundServiceResult = new GATTService(servResult.StartHandle, servResult.EndHandle, serviceUUID, null);
                    } else {
                        transactionFinalStatus = servResult.Status.Status;
                        transactionDoneEvent.TrySetResult((int)transactionFinalStatus);
                    }
                }

                using (var txHandle = await _dongle.StartTransactionAndProcessResponsesAsync(hdr.Cmd, _cmdBuf, (hdr.PayloadLength + 4), ProcessServicesResponse, token, false, DefaultCommandTimeout).ConfigureAwait(false)) {
                    using (var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(token, _asyncTransactionTokenSource.Token)) {
                        lock (_transactionMapLock) {
                            _transactionEventMap.Add(txHandle.TransactionKey , transactionDoneEvent);
                        }
                        try {
                            if (!IsOpen) { throw new NordicBLEException($"Disconnected while waiting to discover service {serviceUUID} on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN, default(int?)); }
                            var finishedTask = await Task.WhenAny(Task.Delay(-1, linkedToken.Token), transactionDoneEvent.Task).ConfigureAwait(false);
                            linkedToken.Cancel();
                            if (finishedTask != transactionDoneEvent.Task) {
                                await finishedTask.ConfigureAwait(false);
                            } else {
                                // This is a glorified await; happens synchronously
                                int result = await transactionDoneEvent.Task.ConfigureAwait(false);
                                transactionFinalStatus = (ushort)result;
                            }
                        } catch (OperationCanceledException) {
                            if (token.IsCancellationRequested) { throw; }
                            throw new NordicBLEException($"Disconnected while waiting to discover service {serviceUUID} on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN, default(int?));
                        } finally {
                            lock (_transactionMapLock) {
                                _transactionEventMap.Remove(txHandle.TransactionKey);
                            }
                        }

                        if (!IsOpen) { throw new NordicBLEException($"Disconnected while waiting to discover service {serviceUUID} on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN, default(int?)); }
                        // As in primary discovery, only a final status of 0xe counts as a
                        // completed procedure.
                        if (transactionFinalStatus != 0xe) {
                            throw new NordicBLEException($"Received ATT status code {transactionFinalStatus} in response to find service by uuid procedure request on {MACAddress}", (BLEErrorCodes)(byte)transactionFinalStatus, default(int?));
                        }
                        // A null result leaves the caches unchanged and is returned to the caller
                        // as null.
                        if (foundServiceResult != null) {
                            lock (_knownServicesByUUIDLock) {
                                _services[foundServiceResult.StartHandle] = new ServiceNode(foundServiceResult);
                                _serviceUUIDToHandle[serviceUUID] = foundServiceResult.StartHandle;
                            }
                        }

                        return foundServiceResult;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the service's handle range before taking the lock, then delegates characteristic
        /// discovery for that range while holding _cmdLock.
        /// </summary>
        public async Task<IReadOnlyList<IGATTCharacteristic>> DiscoverAllCharacteristicsOfServiceAsync(IGATTService service, CancellationToken token = default) {
            if (service is null) { throw new ArgumentNullException(nameof(service)); }
            // A start handle equal to the end handle is accepted; only a reversed range is
            // rejected.
            if (service.EndHandle < service.StartHandle) { throw new ArgumentOutOfRangeException(nameof(service.EndHandle), $"Service had invalid start and and end handle ranges, start: {service.StartHandle}, end: {service.EndHandle}, uuid: {service.Uuid} on address {MACAddress}"); }
            Log.LogInformation($"{MACAddress} attempting to find all characteristics of service UUID: {service.Uuid}.");

            using (await _cmdLock.LockAsync(token).ConfigureAwait(false)) {
                return await DiscoverCharacteristicsOfServiceByRangeAsync(service.StartHandle, service.EndHandle, token).ConfigureAwait(false);
            }
        }
    }
}
