#pragma warning disable CS4014, CS1998

using Nito.AsyncEx;
using Nito.AsyncEx.Interop;
using Zenrovio.DALNOREN.NordicBLE.BLE;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GATT;
using Zenrovio.DALNOREN.NordicBLE.Communication;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenrovio.DALNOREN.NordicBLE.Logging;

namespace Zenrovio.DALNOREN.NordicBLE.Peripheral
{
    /// <summary>
    /// Connectable peripheral class, configures a connection via 
    /// nrf5x_ipc connection reporter and manages the associations
    /// between the peripheral and its services, characteristics and descriptors
    /// </summary>
    public partial class BLEPeripheral : IBLEPeripheral, IBLEDeviceInformation, IGATTClientDiscovery, IConnectable, IAsyncDisposable, ILogConsumer
    {
        public async Task OpenConnection(TimeSpan maxWait, CancellationToken token) {
            Log.LogInformation($"Connect called for peripheral {MACAddress}, addresses (id known), Identity: {IdentityAddress}, advertising address: {LastKnownAdvertisingAddress}, on dongle {_dongleSerial}");

            // Held for the whole attempt so connects and other commands on this peripheral do not
            // interleave in the shared command buffer.
            using (await _cmdLock.LockAsync(token).ConfigureAwait(false))
            {
                // Calling Connect on an open peripheral returns without sending anything.
                if (IsOpen) return;

                // ensure the gate is open
                if (!((IConnectable)_dongle).IsOpen) 
                    throw new InvalidOperationException("The connection to the dongle is closed.");
                // Waits for the gate before any command is built, so only admitted peripherals
                // reach the dongle.
                await _connectionGate.CheckIsGateOpenAndWaitForAccess(token).ConfigureAwait(false);

                // session parameters are sent alongside an IBLEAddr
                if (ConnParams == null) ConnParams = s_defaultParams;
                // Payload is the connection parameters plus 6 address bytes plus 5 more bytes; the
                // buffer is filled starting after the 4-byte header.
                var header = new NordicVCPCmdHeader
                {
                    Cmd = NordicCommand.cmd_open_peripheral,
                    PayloadLength = (ushort)(ConnParams.WireSizeInBytes + 6 + 5)
                };
                ((IWireStructure)ConnParams).FillToBuffer(_cmdBuf, 4);

                // the dongle MW has some arbitrary 150ms for scanning, wait at least 1 second
                int timeout = Math.Max((int)maxWait.TotalMilliseconds, 1000);
                // With the 1000 ms floor the timeout is always above 500, so 150 ms is always
                // taken off for the dongle's scan window, e.g. maxWait of 2 s gives 1850 ms.
                if (timeout > 500)
                {
                    timeout -= 150;
                }

                // First try to connect to the identity address if we have it,
                IBLEAddr address = IdentityAddress;
                // second to a public address if we have it
                if (address is null && (MACAddress.AddrType == AddressType.Public ||
                    MACAddress.AddrType == AddressType.PublicId))
                    address = MACAddress;
                // third to the last known advertising address. Could be public or random-static
                if (address is null && LastKnownAdvertisingAddress != null)
                    address = LastKnownAdvertisingAddress;
                // fourth, the identified command address, which is factory random-static
                if (address is null)
                    address = MACAddress;
                // Address and timeout are written right after the connection parameters, which
                // start at offset 4.
                FillPeriphConnectionParams(_cmdBuf,
                                           address, timeout,
                                           ConnParams.WireSizeInBytes + 4);
                Log.LogInformation($"{MACAddress} attempting to connect via address {address}, connection params: {ConnParams}, timeout: {timeout}.");

                // clear service cache
                lock (_knownServicesByUUIDLock)
                {
                    // Cached services from an earlier link are dropped under the lock so discovery
                    // on the new link starts empty.
                    _services.Clear();
                    _serviceUUIDToHandle.Clear();
                    _knownServicesByUUID.Clear();
                }
                
                // Before we send the connection command we register a one-shot callback for disconnect reporting
                // This allows us flexibility to respond to spontaneous disconnect while we're attempting to connect
                SynchronizationContextSwitcher.NoContext(() => {
                    // Registered before the open command is sent so a disconnect during the
                    // attempt is still reported; the final true marks it as one-shot.
                    _dongle.PeripheralDisconnectReporter.RegisterIProgress(MACAddress.ToUnsignedLong(),
                                                                           new Progress<IDisconnectEvent>(t =>
                                                                           {
                                                                               FirstChanceDisconnectHandler(t);
                                                                           }), true);
                });

                try
                {
                    // send the connect command and await a response
                    var reply = await _dongle.SendCommandAsync(header.Cmd,
                                                               _cmdBuf,
                                                               header.PayloadLength + 4,
                                                               token,
                                                               maxWait).ConfigureAwait(false);
                    // read and parse the open_p response and process it
                    // open_p responses are just acknowledgements, no further data expected
                    IConnectionAttemptResult statusResult = new ConnectionAttemptResult();
                    
                    ((IWireStructure)statusResult).FillFromBuffer(reply.Store, 0);
                    if (statusResult.Status != 0)
                    {
                        Log.LogWarning($"Received non-zero status result {statusResult.Status} from connection attempt of peripheral {MACAddress}");
                        throw new NordicBLEException($"Received non-zero status result {statusResult.Status} from connection attempt of peripheral {MACAddress}");
                    }

                    // The dongle's handle is kept for the disconnect command below and for keying
                    // notification callbacks.
                    ConnHandle = statusResult.Connhandle;
                    LastKnownGAPState = GAPStates.Initiated;
                    IsOpen = true;
                    
                    // If our connection attempt was a success but then the peripheral disconnected immediately, we will
                    // have handled the "first chance" disconnect event above in FirstChanceDisconnectHandler.
                    // In that case, we need to handle it again here because we don't know how that
                    // "first chance" disconnect event handled this lock.
                    var needsDisconnectHandled = false;
                    try
                    {
                        // The status check happens after IsOpen is set, so a disconnect that
                        // arrived during the open is caught here rather than left as a stale open
                        // state.
                        var result = await GetConnectionHandleAndStateInternalAsync(CancellationToken.None).ConfigureAwait(false);
                        if (result.ConnStatus != 0) needsDisconnectHandled = true;
                    }
                    catch (Exception e)
                    {
                        Log.LogError($"Received exception in response to connection status check on {MACAddress}, {e.Message}");
                        needsDisconnectHandled = true;
                    }
                    
                    // Can't proceed with disconnected peripheral: hand the connection handle to the dongle, clean up and fail
                    if (needsDisconnectHandled)
                    {
                        // The payload is the 2-byte connection handle written just after the
                        // 4-byte header, matching PayloadLength 2.
                        header = new NordicVCPCmdHeader(NordicCommand.cmd_close_peripheral, 2);
                        BitConverter.GetBytes(ConnHandle).CopyTo(_cmdBuf.AsSpan().Slice(4, 2));

                        try
                        {
                            var resp = await _dongle.SendCommandAsync(header.Cmd, _cmdBuf,
                                4 + header.PayloadLength,
                                token,
                                maxWait).ConfigureAwait(false);
                        }
                        catch (NordicBLEException e) when (e.Error is BLEErrorCodes.BLE_HS_ENOENT or BLEErrorCodes.BLE_HS_ENOTCONN)
                        {
                            Log.LogDebug($"Connection status changed, connection was closed by {MACAddress}");
                        }
                        finally
                        {
                            // perform a cleanup in case of failure to reset cfg
                            await PerformStateCleanupOnDisconnectOrCloseAsync(removeDisconnectEventWiring: true).ConfigureAwait(false);
                        }

                        // Thrown after cleanup so callers see a not-connected error even though
                        // the open command itself reported success.
                        throw new NordicBLEException($"Disconnected on peripheral {MACAddress}",
                            BLEErrorCodes.BLE_HS_ENOTCONN);
                    }

                    LastKnownGAPState = GAPStates.Connected;
                    // The notification key is remembered so the same handle can be used to
                    // unregister later.
                    _dongle?.GATTNotificationReporter.RegisterCallback(
                        _notifyRegisteredKey = ConnHandle,
                        NotificationIndicationHandler, false);
                    await _connectionGate.AddLiveConnection(this).ConfigureAwait(false);
                    lock (_transactionMapLock)
                    {
                        // The previous source is disposed and replaced under the transaction lock
                        // so old transactions are not tied to the new link.
                        _asyncTransactionTokenSource?.Dispose();
                        _asyncTransactionTokenSource = new CancellationTokenSource();
                    }
                    if (!_openEvent.IsSet) _openEvent.Set();

                    Log.LogInformation($"{MACAddress} successfully connected.");
                    // The worker queue is created once and reused across reconnects.
                    if (_notificationWorkerQueue == null) {
                        _notificationWorkerQueue = new KeyedProducerQueue<ICharacteristicNotification, ushort>();
                        await _notificationWorkerQueue.StartWorkAndWaitForSpinup(CancellationToken.None).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    Log.LogWarning($"{MACAddress} failed to connect, exception: {e.Message}.");
                    // The one-shot disconnect registration is removed on any failure so a later
                    // attempt can register again for the same address.
                    _dongle?.PeripheralDisconnectReporter?.RemoveIProgress(MACAddress.ToUnsignedLong());
                    throw;
                }
            }
        }
    }
}
