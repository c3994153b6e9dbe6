/*
 * Closes a BLE peripheral connection and discovers the characteristics of a GATT service by
 * sending commands to a Nordic dongle. Both methods write a command into the shared _cmdBuf, with
 * the payload starting at offset 4. Each registers a TaskCompletionSource in _transactionEventMap
 * under _transactionMapLock, waits for it to finish or for cancellation, and removes the entry in
 * a finally block. CloseConnection holds _cmdLock for the whole sequence and drains the
 * notification queue before sending the close command. Discovery first tries cached
 * characteristics in _services, then collects one characteristic per success frame and updates the
 * cached service.
 */
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    public partial class BLEPeripheral : IBLEPeripheral, IBLEDeviceInformation, IGATTClientDiscovery, IConnectable, IAsyncDisposable, ILogConsumer
    {
        /// <summary>
        /// The whole close runs under _cmdLock, so it is serialized with other holders of that
        /// lock. If the peripheral is not open, the only work done is tearing down the notification
        /// queue.
        /// </summary>
        public async Task CloseConnection(CancellationToken token)
        {
            Log.LogInformation($"CloseConnection called for peripheral {MACAddress}, advertising address (if known): {LastKnownAdvertisingAddress}, on dongle {_dongleSerial}");
            using (var l = await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                // The queue's work is ended and its completion awaited before the close command
                // goes out. It is then disposed and set to null, so a later call skips this block.
                if (_notificationWorkerQueue != null)
                {
                    await _notificationWorkerQueue.EndWorkAndConsumeCompletion().ConfigureAwait(false);
                    _notificationWorkerQueue.Dispose();
                    _notificationWorkerQueue = null;
                }
                if (IsOpen)
                {
                    Log.LogDebug($"Closing peripheral connection {MACAddress}");
                    // The payload is just the two-byte connection handle written at offset 4, so
                    // the command sends 4 + 2 = 6 bytes.
                    var h = new NordicVCPCmdHeader(NordicCommand.cmd_close_peripheral, 0x02);
                    BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf, 4);
                    // We are not guaranteed to get a response to this command, even if it's successful, because we expect the peripheral to send a disconnect.
                    // We could also get a response with a nonzero status that's not a fatal error.
                    try
                    {
                        try
                        {
                            var te = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                            // Keys are reserved downward from int.MaxValue until a free one is
                            // found. For example, if int.MaxValue and int.MaxValue - 1 are both in
                            // the map, tok becomes int.MaxValue - 2. The timeout warning below
                            // names a GAP disconnect event, and completion of te is what the wait
                            // treats as that event arriving.
                            int tok = int.MaxValue;
                            lock (_transactionMapLock)
                            {
                                while (_transactionEventMap.TryGetValue(tok, out var _))
                                {
                                    tok--;
                                }
                                _transactionEventMap.Add(tok, te);
                            }
                            // CancellationToken.None means the caller's token cannot abort the
                            // send itself; only DefaultCommandTimeout bounds it.
                            await _dongle.SendCommandAsync(h.Cmd, _cmdBuf, 4 + h.PayloadLength, CancellationToken.None, DefaultCommandTimeout).ConfigureAwait(false);
                            using var lToken = CancellationTokenSource.CreateLinkedTokenSource(token);
                            try
                            {
                                // The wait is supervision_timeout times 12.5 ms. For example, a
                                // supervision_timeout of 400 gives a wait of 5000 ms.
                                var tDone = await Task.WhenAny(Task.Delay(TimeSpan.FromMilliseconds(ConnParams.supervision_timeout * 12.5), lToken.Token), te.Task).ConfigureAwait(false);
                                // Cancelling the linked source stops the pending delay when te
                                // finished first, so the timer is not left running.
                                lToken.Cancel();
                                if (tDone == te.Task)
                                {
                                    try
                                    {
                                        // Any fault or cancellation of te is swallowed here, so
                                        // the close goes on to cleanup either way.
                                        _ = await te.Task.ConfigureAwait(false);
                                    }
                                    catch { }
                                }
                                else
                                {
                                    // Wait for the task to be completed and observe any exceptions
                                    await tDone.ConfigureAwait(false);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                                // When the caller's own token caused the cancellation, the
                                // exception is absorbed with no warning and cleanup still runs.
                                if (!token.IsCancellationRequested)
                                {
                                    Log.LogWarning($"Failed to receive a GAP disconnect event after {ConnParams.supervision_timeout * 12.5} ms on address {MACAddress}");
                                }
                            }
                            finally
                            {
                                lock (_transactionMapLock)
                                {
                                    // The reserved key is freed on every exit path, including when
                                    // the send throws.
                                    _transactionEventMap.Remove(tok);
                                }
                            }
                        }
                        catch (NordicBLEException e)
                        {
                            // ENOENT or ENOTCONN means the connection was already gone, so the
                            // exception is not rethrown. Any other NordicBLEException is logged
                            // and rethrown, but only after the outer finally has run.
                            if (e.Error.HasValue && (e.Error.Value == BLEErrorCodes.BLE_HS_ENOENT || e.Error.Value == BLEErrorCodes.BLE_HS_ENOTCONN))
                            {
                                Log.LogDebug($"Connection {ConnHandle} already closed.");
                            }
                            else
                            {
                                Log.LogWarning($"Caught {e.Message} attempting to close {MACAddress}");
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        // This cleanup runs whether the close succeeded, timed out or threw, so
                        // local connection state is reset even when an error propagates.
                        await PerformStateCleanupOnDisconnectOrCloseAsync(true).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// The method throws if the peripheral is not open or if startHandle is greater than
        /// endHandle. Equal handles are accepted.
        /// </summary>
        public async Task<IReadOnlyList<IGATTCharacteristic>> DiscoverCharacteristicsOfServiceByRangeAsync(ushort startHandle, ushort endHandle, CancellationToken token = default(CancellationToken))
        {
            if (!IsOpen)
            {
                throw new NordicBLEException($"Peripheral {MACAddress} is not open.");
            }
            if (startHandle > endHandle)
            {
                throw new ArgumentOutOfRangeException("startHandle", "Start handle is greater than end handle");
            }
            ServiceNode? svc = null;
            lock (_knownServicesByUUIDLock)
            {
                //Let's see if we've got this service and characteristics already
                svc = _services?.Values?.FirstOrDefault(d => d.StartHandle == startHandle && d.EndHandle == endHandle);
                if (svc?.AllCharacteristicsFound == true)
                {
                    // Only characteristics whose descriptors are all found are returned from the
                    // cache. If none qualify, the code falls through to querying the dongle, and
                    // svc is kept for the cache update later.
                    var charNodes = (svc.Characteristics?.Values)?.Where(d => d.AllDescriptorsFound).ToList();
                    if (charNodes != null && charNodes?.Count > 0)
                    {
                        var chars = new List<IGATTCharacteristic>(charNodes.Count);
                        foreach (var c in charNodes)
                        {
                            chars.Add(c.Value);
                        }
                        return chars;
                    }
                }
            }
            Log.LogDebug($"{MACAddress} attempting to find all characteristics of service with handle start: {startHandle}, end: {endHandle}.");
            // The 6-byte payload holds the connection handle at bytes 4–5, startHandle at 6–7 and
            // endHandle at 8–9, each in BitConverter's machine byte order.
            var h = new NordicVCPCmdHeader(NordicCommand.cmd_discover_all_characteristics_of_service, 0x06);
            BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan().Slice(4, 2));
            BitConverter.GetBytes(startHandle).CopyTo(_cmdBuf.AsSpan().Slice(6, 2));
            BitConverter.GetBytes(endHandle).CopyTo(_cmdBuf.AsSpan().Slice(8, 2));

            // The initial capacity is half the handle span plus one. For example, handles 0x0010
            // to 0x0020 give 16 / 2 + 1 = 9.
            var l = new List<IGATTCharacteristic>((endHandle - startHandle) / 2 + 1);
            TaskCompletionSource<int> transactionDoneEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            ushort transactionFinalStatus = 0;
            // Each success frame carries one characteristic; the first frame with another status
            // ends the transaction with that status.
            void onResponse(INordicVCPCommand r)
            {
                var res = new DiscoverCharacteristicResult();
                res.FillFromBuffer(r.Store, 0);
                if (res.Status.Status == (byte)BluetoothAttributeProtocolErrorCode.Success)
                {
                    l.Add(res.Characteristic);
                }
                else
                {
                    transactionDoneEvent.TrySetResult(res.Status.Status);
                }
            }
            // onResponse is invoked for each response frame of the transaction. The transaction
            // object is disposed when this block exits.
            using (var t = await _dongle.StartTransactionAndProcessResponsesAsync(h.Cmd, _cmdBuf, h.PayloadLength + 4, onResponse, token, false, DefaultCommandTimeout).ConfigureAwait(false))
            {
                using (var lToken = CancellationTokenSource.CreateLinkedTokenSource(token, _asyncTransactionTokenSource.Token))
                {
                    lock (_transactionMapLock)
                    {
                        // The completion source is registered under the key the dongle assigned to
                        // this transaction.
                        _transactionEventMap.Add(t.TransactionKey, transactionDoneEvent);
                    }
                    try
                    {
                        if (!IsOpen)
                        {
                            throw new NordicBLEException($"Disconnected while waiting to discover characteristics in range {startHandle}, {endHandle} on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN);
                        }
                        // Delay(-1) never elapses on its own. The wait ends only when a
                        // non-success frame completes transactionDoneEvent, or when the caller's
                        // token or _asyncTransactionTokenSource is cancelled.
                        var tDone = await Task.WhenAny(Task.Delay(-1, lToken.Token), transactionDoneEvent.Task).ConfigureAwait(false);
                        lToken.Cancel();
                        if (tDone == transactionDoneEvent.Task)
                        {
                            transactionFinalStatus = (ushort)await transactionDoneEvent.Task.ConfigureAwait(false);
                        }
                        else
                        {
                            // Wait for the task to be completed and observe any exceptions
                            await tDone.ConfigureAwait(false);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // A cancellation that did not come from the caller is reported as a
                        // disconnect with ENOTCONN. A caller cancellation is swallowed and reaches
                        // the checks below with transactionFinalStatus still 0.
                        if (!token.IsCancellationRequested)
                        {
                            throw new NordicBLEException($"Disconnected while waiting to discover characteristics in range {startHandle}, {endHandle} on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN);
                        }
                    }
                    finally
                    {
                        lock (_transactionMapLock)
                        {
                            _transactionEventMap.Remove(t.TransactionKey);
                        }
                    }
                    if (!IsOpen)
                    {
                        throw new NordicBLEException($"Disconnected while waiting to discover characteristics in range {startHandle}, {endHandle} on {MACAddress}", BLEErrorCodes.BLE_HS_ENOTCONN);
                    }
                    // The terminating status must equal BLE_HS_EDONE. Any other value is thrown
                    // with its low byte cast to BLEErrorCodes.
                    if (transactionFinalStatus != (ushort)BLEErrorCodes.BLE_HS_EDONE)
                    {
                        throw new NordicBLEException($"Received ATT status code {transactionFinalStatus} in response to find service by uuid procedure request on {MACAddress}", (BLEErrorCodes)(byte)transactionFinalStatus);
                    }
                    if (svc != null && l.Count > 0)
                    {
                        // svc was matched on these same handles, so isFullService is true unless
                        // the service's range changed in the meantime.
                        bool isFullService = startHandle == svc.StartHandle && endHandle == svc.EndHandle;
                        svc.UpdateCharacteristicsIfNeeded(l, isFullService, isFullService);
                        lock (_knownServicesByUUIDLock)
                        {
                            // The refreshed service value is stored in _knownServicesByUUID under
                            // its UUID while holding the same lock used for the cache lookup.
                            _knownServicesByUUID[svc.Uuid] = svc.Value;
                        }
                    }
                    // The freshly discovered list is returned even when no cached service matched,
                    // in which case nothing is cached.
                    return l;
                }
            }
        }
    }
}
