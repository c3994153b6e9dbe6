/*
 * Looks up one GATT characteristic by UUID within a service's handle range, answering from the
 * per-service cache when that service's characteristics are already complete, and otherwise
 * running a discover-by-UUID command through the dongle. The whole exchange runs under the command
 * lock, because the shared command buffer is filled in place and handed to the dongle. Each
 * response frame is decoded by ProcessReadByUUIDResponse, which collects characteristics into a
 * shared list and completes a TaskCompletionSource with the first non-success status. The method
 * waits for that completion or for cancellation, maps the outcome to an exception or a result, and
 * writes any found characteristics back into the service caches.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Nito.AsyncEx;
using Serilog;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    public partial class BLEPeripheral : IBLEPeripheral, IBLEDeviceInformation, IGATTClientDiscovery, IConnectable, IAsyncDisposable, ILogConsumer
    {
        #region Public Methods

        // For a specific characteristic UUID within a specific range of handles, attempt to find the handle
        public async Task<IGATTCharacteristic> DiscoverCharacteristicByHandlesAndUUIDAsync(IUUID characteristicUuid, ushort startHandle, ushort endHandle, CancellationToken token)
        {
            // Synchronization on Serial I/O high level protocol
            //
            using ( await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                // Checked before any work, so a closed peripheral fails without touching the cache
                // or the dongle.
                if (!IsOpen)
                {
                    throw new NordicBLEException(string.Format("Peripheral {0} is not open.", MACAddress));
                }

                // The handles form an inclusive range, so a reversed range is rejected outright.
                if (startHandle > endHandle)
                {
                    throw new ArgumentOutOfRangeException(nameof(startHandle), "Start handle is greater than end handle");
                }

                // A range of zero width cannot hold a characteristic, so it is logged and also
                // rejected rather than sent to the device.
                if (startHandle == endHandle)
                {
                    Log.LogWarning(string.Format("Address {0} service starting with handle {1} cannot have any characteristics because its handle range is zero.", MACAddress, startHandle));
                    throw new ArgumentOutOfRangeException(nameof(startHandle), "Start handle is equal to end handle");
                }

                Log.LogDebug(string.Format("{0} attempting to find characteristic UUID {1} of service with handle start: {2}, end: {3}.", MACAddress, characteristicUuid, startHandle, endHandle));

                // Answer from the cache when the service's characteristics are already known
                if (_services.TryGetValue(startHandle, out var cachedService) && cachedService.AllCharacteristicsFound)
                {
                    // The cache is keyed by the service's start handle, so the lookup only hits
                    // when startHandle is exactly that service's first handle; if the service is
                    // complete but no node matches the UUID, control falls through to querying the
                    // device.
                    List<CharacteristicNode> matchingNodes = cachedService.Characteristics?.Values?.Where(node => node.Uuid.Equals(characteristicUuid))?.ToList();
                    if (matchingNodes != null && (matchingNodes?.Count ?? 0) > 0)
                    {
                        var cachedCharacteristics = new List<IGATTCharacteristic>(matchingNodes.Count);
                        foreach (var node in matchingNodes)
                        {
                            cachedCharacteristics.Add(node.Value);
                        }
                        // Several characteristics can share a UUID; only the first matching node's
                        // characteristic is returned.
                        return cachedCharacteristics.FirstOrDefault();
                    }
                }

                // Create a command
                var header = new NordicVCPCmdHeader(NordicCommand.cmd_discover_characteristic_by_uuid, (ushort)(8 + ((byte)characteristicUuid.ValType >> 3)));
                // Command layout after the leading four bytes: connection handle at offsets 4-5,
                // start handle at 6-7, end handle at 8-9, then the UUID from offset 10, each
                // number in the machine's byte order as produced by BitConverter.
                BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan().Slice(4, 2));
                BitConverter.GetBytes(startHandle).CopyTo(_cmdBuf.AsSpan().Slice(6, 2));
                BitConverter.GetBytes(endHandle).CopyTo(_cmdBuf.AsSpan().Slice(8, 2));
                ((IWireStructure)characteristicUuid).FillToBuffer(_cmdBuf.AsMemory().Slice(10), 0);

                // Capacity is a size guess from the range width, assuming about two handles per
                // characteristic; for start 10 and end 20 it is (20 - 10) / 2 + 1 = 6.
                var results = new List<IGATTCharacteristic>((endHandle - startHandle) / 2 + 1);
                // RunContinuationsAsynchronously keeps the awaiting code below from running inline
                // inside the response callback that completes this source.
                var transactionDoneEvent = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
                ushort transactionFinalStatus = 0;

                // The sent length is the payload length plus the four bytes that precede the
                // connection handle; the payload length grows with the UUID's ValType shifted
                // right by three.
                using ( var transaction = await _dongle.StartTransactionAndProcessResponsesAsync( header.Cmd, _cmdBuf, header.PayloadLength + 4, // Serial I/O framing params...
                                                                                                  (response) => {

                                                                                                      // Decode the response and stash the results
                                                                                                      ProcessReadByUUIDResponse(response, results, transactionDoneEvent);

                                                                                                  },  // callback
                                                                                                  token,
                                                                                                  false,
                                                                                                  DefaultCommandTimeout).ConfigureAwait(false))
                using ( var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _asyncTransactionTokenSource.Token))
                {
                    // The completion source is registered under the transaction key only for the
                    // duration of the wait and is removed in the finally block whatever the
                    // outcome.
                    lock (_transactionMapLock)
                    {
                        _transactionEventMap.Add(transaction.TransactionKey, transactionDoneEvent);
                    }

                    try
                    {
                        try
                        {
                            // Re-checked after the transaction has started and been registered, so
                            // a closure that happened meanwhile fails at once instead of entering
                            // the wait.
                            if (!IsOpen)
                            {
                                throw new NordicBLEException(string.Format("Disconnected while waiting to discover characteristics in range {0}, {1} on {2}", startHandle, endHandle, MACAddress), BLEErrorCodes.BLE_HS_ENOTCONN, null);
                            }

                            // Need to wait and block for completion of the transaction
                            var completedTask = await Task.WhenAny(Task.Delay(-1, linkedTokenSource.Token), transactionDoneEvent.Task).ConfigureAwait(false);
                            // Cancelling the linked source ends the never-finishing delay task
                            // once the completion source has won the race.
                            linkedTokenSource.Cancel();

                            if (completedTask == transactionDoneEvent.Task)
                            {
                                transactionFinalStatus = (ushort)await transactionDoneEvent.Task.ConfigureAwait(false);
                            }
                            else
                            {
                                // Only the cancelled delay can reach here, so awaiting it rethrows
                                // OperationCanceledException into the handler below.
                                await completedTask.ConfigureAwait(false);
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // If the caller's token is not cancelled, the cancellation came from
                            // _asyncTransactionTokenSource and is reported as a disconnection; a
                            // caller cancellation propagates unchanged.
                            if (!token.IsCancellationRequested)
                            {
                                throw new NordicBLEException(string.Format("Disconnected while waiting to discover characteristics in range {0}, {1} on {2}", startHandle, endHandle, MACAddress), BLEErrorCodes.BLE_HS_ENOTCONN, null);
                            }
                            throw;
                        }
                    }
                    finally
                    {
                        lock (_transactionMapLock)
                        {
                            _transactionEventMap.Remove(transaction.TransactionKey);
                        }
                    }

                    // Checked again after the wait, because the link can drop while frames are
                    // still arriving.
                    if (!IsOpen)
                    {
                        throw new NordicBLEException(string.Format("Disconnected while waiting to discover characteristics in range {0}, {1} on {2}", startHandle, endHandle, MACAddress), BLEErrorCodes.BLE_HS_ENOTCONN, null);
                    }

                    // Any final status other than 14 is thrown; the error code takes only the low
                    // byte of the status, so for example 0x010A would be reported as 0x0A.
                    if (transactionFinalStatus != 14)
                    {
                        throw new NordicBLEException(string.Format("Received ATT status code {0} in response to find service by uuid procedure request on {1}", transactionFinalStatus, MACAddress), (BLEErrorCodes)(byte)transactionFinalStatus, null);
                    }

                    // Found characteristics are merged into the cached service only when that
                    // service is already known under its start handle, and the by-UUID map is
                    // refreshed to point at the same service value.
                    if (results.Count > 0 && _services.TryGetValue(startHandle, out var updatedService))
                    {
                        updatedService.UpdateCharacteristicsIfNeeded(results, false, false);
                        lock (_knownServicesByUUIDLock)
                        {
                            _knownServicesByUUID[updatedService.Uuid] = updatedService.Value;
                        }
                    }

                    // Returns null when the device reported no matching characteristic; results
                    // keeps the order of the frames, so the first one reported is returned.
                    return results.FirstOrDefault();
                }
            }
        }
        #endregion Public Methods

        /// <summary>
        /// Each success frame carries one characteristic; the first frame with another status ends
        /// the transaction with that status.
        /// </summary>
        void ProcessReadByUUIDResponse(INordicVCPCommand response, List<IGATTCharacteristic> results, TaskCompletionSource<int> transactionDone)
        {
            var result = new DiscoverCharacteristicResult();
            // Every frame is decoded from offset 0 of its store into a status and, on success, a
            // characteristic.
            result.FillFromBuffer(response.Store, 0);
            if (result.Status.Status == (byte)BluetoothAttributeProtocolErrorCode.Success)
            {
                // The list is the one the caller created for this transaction, so additions here
                // are what the caller returns and caches.
                results.Add(result.Characteristic);
            }
            else
            {
                // TrySetResult ignores later calls once the source has completed, so only the
                // first non-success status becomes the transaction's final status.
                transactionDone.TrySetResult(result.Status.Status);
            }
        }
    }
}
