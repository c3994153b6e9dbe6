/*
 * Drives a serial-attached Nordic device over a framed byte protocol in which every frame starts
 * with a 4-byte header: command byte, flags byte and a little-endian payload length. Outbound
 * commands take the header filled in place in the caller's buffer, queue a completion waiter on
 * the ResponseReader keyed by command byte, write the bytes to the port and await the matching
 * response, turning error-flagged replies into exceptions. Unsolicited frames flagged as async
 * results reach AsyncInboundMessageHandler through a Progress registered on the reader. They are
 * dispatched by command to discovery listeners, keyed disconnect listeners or a keyed producer
 * queue whose keys are 0xffff plus the command byte. Opening must register that router, open and
 * flush the port, start the reader and get a reply to a get-serial probe before the producer queue
 * is started; closing and disposal broadcast a comms-down disconnect and stop the workers.
 */
using System;
using System.Buffers;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using Nito.AsyncEx;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using System.Threading;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.BLE.SMP;
using Zenrovio.DALNOREN.NordicBLE.BLE.GAP;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Zenrovio.DALNOREN.NordicBLE.BLE.Discovery;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    public class NordicByteLayerComms : INordicByteLayerComms, IConnectable, IAsyncDisposable, ILogConsumer
    {
        /// <summary>
        /// Serializes SendCommandAsync calls so only one waiter per command byte is queued through
        /// that path at a time.
        /// </summary>
        private readonly AsyncLock _cmdLock = new AsyncLock();
        /// <summary>
        /// Owns reading from the port: it completes queued waiters by command byte, feeds the async
        /// inbound router and supplies the GATT notification reporter.
        /// </summary>
        private readonly ResponseReader _responseDrainer;
        private readonly KeyedSimpleReporter<ulong, IDisconnectEvent> _periphDisconnReporter = new KeyedSimpleReporter<ulong, IDisconnectEvent>();
        private readonly SimpleReporter<IPeriphDiscoveryScan> _periphDiscoveryReporter = new SimpleReporter<IPeriphDiscoveryScan>();
        private bool _progressRegistered = false;
        private IProgress<INordicVCPCommand>? _inboundMsgRouter = null;
        /// <summary>
        /// Keys are 0xffff plus the command byte, the same expression used by the transaction
        /// methods and the event dispatcher, so events and consumers meet on equal keys.
        /// </summary>
        private readonly KeyedProducerQueue<INordicVCPCommand, int> _asyncResponseProducer = new KeyedProducerQueue<INordicVCPCommand, int>();
        /// <summary>
        /// Set to null at the end of DisposeAsync, after which IsOpen reports false.
        /// </summary>
        protected IInterfaceToProgrammer? AssociatedPort { get; private set; }

        public ILogger Log { get; protected set; }

        public IReporterKeyed<ulong, IDisconnectEvent> PeripheralDisconnectReporter => _periphDisconnReporter;

        public IOrderedReporterKeyed<UInt16, IAttributeNotification>? GATTNotificationReporter => _responseDrainer?.GATTNotificationReporter;

        public IReporter<IPeriphDiscoveryScan> PeriphDiscoveryReporter => _periphDiscoveryReporter;

        public IKeyedProducerQueue<INordicVCPCommand, int>? AsyncResponseProducer => _asyncResponseProducer;

        public bool IsOpen => AssociatedPort?.IsOpen == true;

        /// <summary>
        /// Kept apart from _cmdLock so a caller can hold it across several commands without
        /// blocking single commands.
        /// </summary>
        private AsyncLock _singleEncryptionAttemptLock = new AsyncLock();

        public NordicByteLayerComms(IInterfaceToProgrammer portForUse)
        {
            AssociatedPort = portForUse;
            _responseDrainer = new ResponseReader(AssociatedPort);
            // Resolves the logger factory from the global service provider at construction, with
            // the category "NordicVCP".
            Log = NordicBLEInstanceProvider.CurrentServiceProvider.GetService<ILoggerFactory>().CreateLogger("NordicVCP");
        }

        /// <summary>
        /// Entry point for every frame the reader routes as inbound; exceptions are logged and
        /// swallowed so a bad frame cannot break the router.
        /// </summary>
        protected void AsyncInboundMessageHandler(INordicVCPCommand? cmd)
        {
            try
            {
                // Only frames flagged as async result or notification pass; anything else is
                // logged and dropped.
                if (cmd == null || (!cmd.Header.CheckHeaderFlagsFor(HeaderFlags.flag_async_result) && !cmd.Header.CheckHeaderFlagsFor(HeaderFlags.flag_notification)))
                {
                    Log?.LogWarning($"Received null command or header flags were not applicable in async inbound message handler.");
                    return;
                }
                var hdr = cmd.Header;
                // Error-flagged inbound frames are dropped without a log entry.
                if (hdr.CheckHeaderFlagsFor(HeaderFlags.flag_error))
                {
                    return;
                }
                // Notification-only frames pass the filter above but are not acted on here.
                if (hdr.CheckHeaderFlagsFor(HeaderFlags.flag_async_result))
                {
                    HandleAsyncResultReporting(cmd);
                }
            }
            catch (Exception ex)
            {
                Log?.LogWarning($"Caught {ex} in inbound message router");
            }
        }

        /// <summary>
        /// Maps each async-result command to its destination; every branch catches its own
        /// exceptions so one bad payload does not stop later events.
        /// </summary>
        private void HandleAsyncResultReporting(INordicVCPCommand cmd)
        {
            var hdr = cmd.Header;
            if (hdr.CheckHeaderFlagsFor(HeaderFlags.flag_async_result))
            {
                switch (hdr.Cmd)
                {
                    case NordicCommand.cmd_peripheral_scan_async:
                    case NordicCommand.cmd_peripheral_scan_ext_async:
                        {
                            try
                            {
                                // Parsing is skipped entirely when nobody listens, so scan traffic
                                // costs nothing without subscribers.
                                if (_periphDiscoveryReporter?.AnyListenersRegistered() != true)
                                {
                                    Log?.LogDebug($"Received peripheral discovery update but no registered progress handlers.");
                                    break;
                                }
                                IPeriphDiscoveryScan adReport;
                                // The extended-scan command is parsed as an extended report, the
                                // plain one as a legacy advertisement report.
                                if (hdr.Cmd == NordicCommand.cmd_peripheral_scan_ext_async)
                                {
                                    adReport = new ExtendedAdvertisementReport(cmd);
                                }
                                else
                                {
                                    adReport = new AdvertisementReport(cmd);
                                }
                                _periphDiscoveryReporter?.ReportToRegisteredListeners(adReport);
                            }
                            catch (Exception ex)
                            {
                                Log?.LogWarning($"Caught exception {ex} attempting to parse discovery update {cmd.Header}");
                            }
                        }
                        break;
                    case NordicCommand.cmd_peripheral_scan_complete_async:
                        {
                            try
                            {
                                // Posts under 0xffff plus the command byte, for example byte 0x20
                                // gives 65567, so it reaches the consumer that
                                // StartTransactionAndProcessResponsesAsync registered for that
                                // command; failures here are silently ignored.
                                _asyncResponseProducer?.PostItem(cmd, (0xffff + (byte)cmd.Header.Cmd));
                            }
                            catch { };
                        }
                        break;
                    case NordicCommand.cmd_gap_disconnect_event_async:
                        {
                            try
                            {
                                var disconnectEvent = new DisconnectEvent(cmd);
                                Log?.LogDebug($"Received disconnect gap event report for handle {disconnectEvent.Conn?.ConnHandle}, reason {disconnectEvent.Reason} ...");
                                // Listeners are keyed, so the event is broadcast and the reporter
                                // decides which keys receive it.
                                _periphDisconnReporter?.BroadcastToListeners(disconnectEvent);
                            }
                            catch (Exception ex)
                            {
                                Log?.LogWarning($"Failed to parse disconnect event payload from {cmd} with exception {ex}");
                            }
                        }
                        break;
                    case NordicCommand.cmd_phy_update_procedure_complete_event_async:
                    case NordicCommand.cmd_dle_complete_event_async:
                    case NordicCommand.cmd_service_changed_write_complete_event_async:
                    case NordicCommand.cmd_connection_param_update_complete_event_async:
                    case NordicCommand.cmd_gap_adv_delete_event_async:
                    case NordicCommand.cmd_gap_adv_end_event_async:
                        {
                            try
                            {
                                // These completion events all go to the keyed consumer registered
                                // for their own command byte, if any.
                                AsyncResponseProducer?.PostItem(cmd, (0xffff + (byte)cmd.Header.Cmd));
                            }
                            catch (Exception ex)
                            {
                                Log?.LogWarning($"Caught exception {ex} attempting to post async response update {cmd.Header}");
                            }
                        }
                        break;
                    case NordicCommand.cmd_notify_enc_change:
                        {
                            try
                            {
                                // Encryption-change notices use BroadcastItem instead of a keyed
                                // post, so they are not tied to a single command key.
                                AsyncResponseProducer?.BroadcastItem(cmd);
                            }
                            catch (Exception ex)
                            {
                                Log?.LogWarning($"Caught exception {ex} attempting to post async response update {cmd.Header}");
                            }
                        }
                        break;
                    default:
                        {
                            Log?.LogDebug($"Received invalid async result flag for command {hdr.Cmd}");
                        }
                        break;
                }
            }
        }

        public Task CloseConnection()
        {
            return CloseConnection(CancellationToken.None);
        }

        /// <summary>
        /// Order matters: listeners hear a comms-down disconnect first, then the reader stops, then
        /// the producer queue stops only if it is still running; the port is closed in finally even
        /// when an earlier step throws, and cancellation is swallowed.
        /// </summary>
        public async Task CloseConnection(CancellationToken token)
        {
            try
            {
                if (AssociatedPort == null)
                {
                    throw new InvalidOperationException($"Underlying COM port is null.");
                }
                _periphDisconnReporter?.BroadcastToListeners(new DisconnectEvent() { CommLayersDownReport = true });
                await _responseDrainer.EndWorkAndConsumeCompletion().ConfigureAwait(false);
                if (_asyncResponseProducer.Completion?.IsCompleted == false)
                {
                    await _asyncResponseProducer.EndWorkAndConsumeCompletion().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {

            }
            finally
            {
                await AssociatedPort.CloseConnection(token).ConfigureAwait(false);
            }
        }


        public Task OpenConnection(TimeSpan maxWait)
        {
            return OpenConnection(maxWait, CancellationToken.None);
        }

        /// <summary>
        /// A lighter open that only opens the port, flushes both buffers and starts the reader; it
        /// registers no inbound router, sends no probe and does not start the producer queue.
        /// </summary>
        public async Task OpenForEnumerationAsync(TimeSpan maxWait, CancellationToken token)
        {
            await AssociatedPort.OpenConnection(maxWait, token).ConfigureAwait(false);
            await AssociatedPort.FlushBuffers(token, FlushBufferTarget.ReadBuffer, FlushBufferTarget.WriteBuffer).ConfigureAwait(false);
            await _responseDrainer.StartWorkAndWaitForSpinup(token).ConfigureAwait(false);
        }

        public async Task OpenConnection(TimeSpan maxWait, CancellationToken token)
        {
            // The flag makes router registration happen once even across repeated open/close
            // cycles on the same instance.
            if (_progressRegistered == false)
            {
                // Progress<T> captures the current SynchronizationContext when created; building
                // it with no context makes inbound callbacks run on the thread pool rather than on
                // a caller's UI or request context.
                SynchronizationContextSwitcher.NoContext(() =>
                {
                    _inboundMsgRouter = new Progress<INordicVCPCommand>(
                                                                        (cmd) =>
                                                                        {
                                                                            AsyncInboundMessageHandler(cmd);
                                                                        });
                    _responseDrainer.AsyncInboundMessageRouter.RegisterIProgress(_inboundMsgRouter);
                });
                _progressRegistered = true;
            }
            await AssociatedPort.OpenConnection(maxWait, token).ConfigureAwait(false);
            
            // Both buffers are flushed before the reader starts so stale bytes are not parsed as
            // responses to the probe below.
            await AssociatedPort.FlushBuffers(token, FlushBufferTarget.ReadBuffer, FlushBufferTarget.WriteBuffer).ConfigureAwait(false);
            await _responseDrainer.StartWorkAndWaitForSpinup(token).ConfigureAwait(false);

            byte[] openCmdBuf = new byte[64];
            NordicVCPCmdHeader hdr = new NordicVCPCmdHeader() { Cmd = NordicCommand.cmd_get_serial };
            int retryCount = 0;
            bool gotResp = false;
            var debugWaitSpan = TimeSpan.FromMilliseconds(2000);
            INordicVCPCommand? resp = null;
            // Probes with a header-only get-serial command (length 4, payload 0) and a 2 second
            // wait; argument and timeout failures retry, and the fourth failure rethrows, so at
            // most four attempts are made.
            do
            {
                try
                {
                    resp = await SendCommandAsync(NordicCommand.cmd_get_serial, openCmdBuf, 4, token, debugWaitSpan).ConfigureAwait(false);
                    gotResp = true;
                }
                catch (ArgumentException)
                {
                    if (++retryCount > 3)
                    {
                        throw;
                    }
                }
                catch (TimeoutException)
                {
                    if (++retryCount > 3)
                    {
                        throw;
                    }
                }
            }
            while (!gotResp);
            if (resp == null)
            {
                throw new NordicBLEException($"Failed to open {AssociatedPort.Name}");
            }
            try
            {
                // The producer queue is started only when it has never run (null completion) or
                // has completed; failures to start are swallowed.
                if (_asyncResponseProducer.Completion?.IsCompleted ?? true)
                {
                    await _asyncResponseProducer.StartWorkAndWaitForSpinup(token).ConfigureAwait(false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Registers a keyed consumer before the command is sent so events that follow the response
        /// reach responseCallback, then returns a handle carrying the same key; on any failure
        /// after the header is built the consumer is removed and the exception rethrown.
        /// </summary>
        public async Task<INordicTransactionHandle> StartTransactionAndProcessResponsesAsync(NordicCommand command, byte[] writeBuffer, int commandLen, Action<INordicVCPCommand>? responseCallback, CancellationToken token, bool acceptAsyncBroadcasts, TimeSpan? respTimeout = null)
        {
            if (AssociatedPort?.IsOpen != true)
            {
                throw new InvalidOperationException($"Port is not open");
            }
            // The buffer must hold at least commandLen bytes, since the header is written into it
            // and commandLen bytes are sent.
            if ((writeBuffer?.Length ?? 0) < commandLen)
            {
                throw new ArgumentException("writeBuffer");
            }
            INordicVCPCmdHeader? hdr = null;
            try
            {
                hdr = FillHeaderAndComputeCRC(command, writeBuffer, commandLen);
                // A second registration for a command byte that already has a consumer is refused
                // rather than replacing the first one.
                if (!_asyncResponseProducer.RegisterConsumer(0xffff + (byte)hdr.Cmd, responseCallback, acceptAsyncBroadcasts))
                {
                    throw new InvalidOperationException($"The transaction ID of requested command {hdr.Cmd} was already registered.");
                }
                // Unlike SendCommandAsync this path does not take _cmdLock, and the response wait
                // defaults to 1 second when no timeout is given.
                var retVal = await SendCommandInternal(hdr, writeBuffer, token, respTimeout ?? TimeSpan.FromSeconds(1)).ConfigureAwait(false);
                return new NordicTransactionHandle(0xffff + (byte)hdr.Cmd, _asyncResponseProducer);
            }
            catch (Exception)
            {
                if (hdr != null)
                {
                    _asyncResponseProducer.RemoveConsumer(0xffff + (byte)hdr.Cmd);
                }
                throw;
            }
        }

        public Task<INordicVCPCommand> SendCommandAsync(NordicCommand command, byte[] writeBuffer, int commandLen, TimeSpan? respTimeout = null)
        {
            return SendCommandAsync(command, writeBuffer, commandLen, CancellationToken.None, respTimeout);
        }

        /// <summary>
        /// Checks the port and buffer, holds _cmdLock for the whole write-and-wait, fills the
        /// header in place and returns the response or throws on an error reply.
        /// </summary>
        public async Task<INordicVCPCommand> SendCommandAsync(NordicCommand command, byte[] writeBuffer, int commandLen, CancellationToken token, TimeSpan? respTimeout = null)
        {
            if (AssociatedPort?.IsOpen != true)
            {
                throw new InvalidOperationException($"Port is not open");
            }
            if ((writeBuffer?.Length ?? 0) < commandLen)
            {
                throw new ArgumentException("writeBuffer");
            }
            using var lck0 = await _cmdLock.LockAsync(token).ConfigureAwait(false);
            Log?.LogTrace($"{AssociatedPort.Name} Sending command {command}");
            var hdr = FillHeaderAndComputeCRC(command, writeBuffer, commandLen);
            return await SendCommandInternal(hdr, writeBuffer, token, respTimeout).ConfigureAwait(false);
        }

        /// <summary>
        /// The caller must dispose the returned handle to release the lock.
        /// </summary>
        public Task<IDisposable?> GetLockHandleForExclusiveTransactionProcessingAsync()
        {
            return _singleEncryptionAttemptLock.LockAsync().AsTask();
        }

        /// <summary>
        /// Writes and waits in a loop until a non-null response arrives; the waiter for the command
        /// byte is removed after each attempt, even when the wait throws.
        /// </summary>
        private async Task<INordicVCPCommand?> SendCommandInternal(INordicVCPCmdHeader header, byte[] writeBuffer, CancellationToken token, TimeSpan? respTimeout = null)
        {
            INordicVCPCommand? resp = null;
            do
            {
                try
                {
                    // The length written is payload length plus the 4 header bytes, which equals
                    // the commandLen the header was built from.
                    var waiter = await WriteCommandToPort(header,
                                                          writeBuffer,
                                                          header.PayloadLength + 4,
                                                          token).ConfigureAwait(false);

                    if (waiter == null)
                    {
                        // A null waiter means the command expects no reply, and null is returned
                        // to the caller.
                        return null;
                    }
                    // Waits 3 seconds when no timeout is given; a null result sends the same
                    // buffer again.
                    resp = await waiter.WaitOnCompletion(token, respTimeout ?? TimeSpan.FromSeconds(3)).ConfigureAwait(false);
                }
                finally
                {
                    _responseDrainer.RemoveCompletion((byte)header.Cmd);
                }
            }
            while (resp == null);
            Log?.LogTrace($"{AssociatedPort.Name} Got completion for {header.Cmd}");
            if (resp.Header.CheckHeaderFlagsFor(HeaderFlags.flag_error))
            {
                IErrorReport? errReport = null;
                // An error payload is decoded only when the reply carries one; otherwise a bare
                // NordicBLEException is thrown.
                if (resp.Header.PayloadLength > 0)
                {
                    errReport = new ErrorReport();
                    errReport.FillFromBuffer(resp.Store, 0);
                }
                string errStr = $"Error flag set in command response to {resp.Header.Cmd} error code {errReport?.error_code} at {DateTime.UtcNow}";
                Log?.LogWarning(errStr);
                if (errReport != null)
                {
                    // The high byte selects the error module; for example error_code 0x0105 gives
                    // module 1 and low byte 0x05, which is thrown as an AttProtocolException with
                    // ATT code 5, while any other module throws NordicBLEException with the full
                    // 16-bit code.
                    UInt16 moduleErr = (UInt16)((errReport.error_code & (UInt16)0xFF00) >> 8);
                    if (moduleErr == 1)     // It was an Nordic API error code, not ours...
                    {
                        int nordicErrMask = errReport.error_code & 0x00FF;
                        errStr = $"Error flag set in command response to {resp.Header.Cmd} error code {(BluetoothAttributeProtocolErrorCode)nordicErrMask} at {DateTime.UtcNow}";
                        throw new AttProtocolException(errStr, (BluetoothAttributeProtocolErrorCode)nordicErrMask);
                    }
                    else
                    {
                        throw new NordicBLEException(errStr, (BLEErrorCodes)errReport.error_code, errReport.error_code);
                    }
                }
                else
                {
                    throw new NordicBLEException(errStr);
                }
            }
            return resp;
        }

        /// <summary>
        /// Used when a waiter cannot be queued: closes the port, tells disconnect listeners the
        /// comms layers are down and stops the reader, ignoring cancellation.
        /// </summary>
        private async Task ResetResponseDrainerState()
        {
            if (AssociatedPort != null)
            {
                await AssociatedPort.CloseConnection().ConfigureAwait(false);
            }
            _periphDisconnReporter?.BroadcastToListeners(new DisconnectEvent() { CommLayersDownReport = true });
            try
            {
                if (_responseDrainer != null)
                {
                    await _responseDrainer.EndWorkAndConsumeCompletion().ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {

            }
        }

        /// <summary>
        /// Returns the queued waiter, or null for the reset command that expects no reply; the
        /// waiter is queued before the bytes are written so a reply arriving as soon as the write
        /// completes already has a waiter.
        /// </summary>
        private async Task<CancellableTaskCompletionSource<INordicVCPCommand>?> WriteCommandToPort(INordicVCPCmdHeader hdr, byte[] writeBuffer, int commandLen, CancellationToken token)
        {
            CancellableTaskCompletionSource<INordicVCPCommand>? waiter = null;
            // The hex dump is built only when trace logging is on, avoiding the formatting cost
            // otherwise.
            if (Log?.IsTraceEnabled() == true)
            {
                Log?.LogTrace($"Writing {commandLen} bytes, {writeBuffer.Take(commandLen).ToHexString(" ")}");
            }
            try
            {
                if (hdr.Cmd == NordicCommand.cmd_reset_immediately_without_ack)
                {
                    // no response is expected for this command
                }
                else if ((waiter = _responseDrainer.QueueCompletionWaiter((byte)hdr.Cmd)) == null)
                {
                    Log?.LogWarning($"Failed to add a waiter {hdr.Cmd}");
                    // A refused waiter tears down the port and reader before throwing, so the
                    // caller must reopen before sending again.
                    await ResetResponseDrainerState().ConfigureAwait(false);
                    throw new InvalidOperationException($"Failed to add a waiter with txid {hdr.Cmd}");
                }
                await AssociatedPort.WriteToBuffer(writeBuffer, commandLen, token).ConfigureAwait(false);
            }
            catch
            {
                Log?.LogWarning($"Caught writing TXID {hdr.Cmd}");
                // On any failure the waiter queued above is removed so the command byte can be
                // used again, and the exception is rethrown.
                if (waiter != null)
                {
                    _responseDrainer.RemoveCompletion((byte)hdr.Cmd);
                }
                throw;
            }
            return waiter;
        }

        /// <summary>
        /// Writes the 4-byte header at offset 0 of the buffer with payload length cmdLen minus 4,
        /// so cmdLen 20 gives payload 16 and cmdLen 4 gives 0; the simple GATT write also sets flag
        /// bit value 8.
        /// </summary>
        private INordicVCPCmdHeader FillHeaderAndComputeCRC(NordicCommand cmd, Memory<byte> writeBuf, int cmdLen)
        {
            var hdr = new NordicVCPCmdHeader() { Cmd = cmd };
            hdr.PayloadLength = (ushort)(cmdLen - 4);
            if (cmd == NordicCommand.cmd_gatt_write_simple)
            {
                hdr.Flags |= 8;
            }
            hdr.FillToBuffer(writeBuf, 0);

            return hdr;
        }

        /// <summary>
        /// Delegates to the port and throws when it has been released.
        /// </summary>
        public Task WaitForOpen(CancellationToken token)
        {
            var retval = AssociatedPort?.WaitForOpen(token);
            if (retval == null)
                throw new InvalidOperationException("AssociatedPort is null.");
            return retval;
        }

        /// <summary>
        /// Teardown order: stop the reader (errors ignored), unregister the inbound router, close
        /// the port, broadcast comms-down, dispose the producer queue, dispose the port (errors
        /// ignored) and finally drop the port reference.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            try
            {
                await (_responseDrainer?.EndWorkAndConsumeCompletion() ?? Task.CompletedTask).ConfigureAwait(false);
            }
            catch
            {

            }
            if (_inboundMsgRouter != null)
            {
                _responseDrainer?.AsyncInboundMessageRouter.RemoveIProgress(_inboundMsgRouter);
            }
            if (AssociatedPort != null)
            {
                await AssociatedPort.CloseConnection().ConfigureAwait(false);
            }
            _periphDisconnReporter?.BroadcastToListeners(new DisconnectEvent() { CommLayersDownReport = true });
            _asyncResponseProducer?.Dispose();
            try
            {
                await AssociatedPort.DisposeAsync().ConfigureAwait(false);
            }
            catch
            {

            }
            AssociatedPort = null;
        }

        /// <summary>
        /// Does nothing once the port has been released.
        /// </summary>
        public async Task FlushReadBuffer()
        {
            if (AssociatedPort != null)
            {
                await AssociatedPort.FlushBuffers(FlushBufferTarget.ReadBuffer).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Does nothing once the port has been released.
        /// </summary>
        public async Task FlushWriteBuffer()
        {
            if (AssociatedPort != null)
            {
                await AssociatedPort.FlushBuffers(FlushBufferTarget.WriteBuffer).ConfigureAwait(false);
            }
        }
    }

    #region Header/VarLen Payload Stuff
    /// <summary>
    /// Pairs a parsed or built header with the payload bytes that follow it.
    /// </summary>
    public class NordicVCPCommand : INordicVCPCommand
    {
        /// <summary>
        /// Size of the fixed frame header, matching NordicVCPCmdHeader.WireSizeInBytes.
        /// </summary>
        public const int HeaderLen = 4;
        public INordicVCPCmdHeader Header { get; set; }
        public Memory<byte> Store { get; set; }

        public NordicVCPCommand()
            : this(new NordicVCPCmdHeader())
        {

        }
        /// <summary>
        /// Passing null converts to an empty Memory, so Store is empty rather than null.
        /// </summary>
        public NordicVCPCommand(INordicVCPCmdHeader header)
            : this(header, null)
        {

        }
        public NordicVCPCommand(INordicVCPCmdHeader header, Memory<byte> buf)
        {
            Header = header;
            Store = buf;
        }
    }

    /// <summary>
    /// Wire layout: byte 0 command, byte 1 flags, bytes 2 to 3 payload length.
    /// </summary>
    public class NordicVCPCmdHeader : AbstractWireTranslator, INordicVCPCmdHeader
    {
        const int s_cmdOffset = 0;
        const int s_flagOffset = 1;
        const int s_lengthOffset = 2;

        public NordicCommand Cmd { get; set; }
        public byte Flags { get; set; }
        public UInt16 PayloadLength { get; set; }

        /// <summary>
        /// Every constructor creates an empty large-payload descriptor, so the property starts out
        /// non-null.
        /// </summary>
        public INordicLargePayload? PartialPayload { get; set; }

        public override int WireSizeInBytes => 4;

        public NordicVCPCmdHeader()
        {
            PartialPayload = new NordicLargePayload();
        }

        public NordicVCPCmdHeader(NordicCommand cmd, ushort payloadLen = 0)
        {
            Cmd = cmd;
            PayloadLength = payloadLen;
            PartialPayload = new NordicLargePayload();
        }

        /// <summary>
        /// Reads exactly 4 bytes from offset, rejecting command bytes that are not defined
        /// NordicCommand values and lengths above 2048; for example bytes 0x10 0x08 give 0x0810,
        /// which is 2064 and throws.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var inputBuf = buf.Slice(offset, WireSizeInBytes);
            if (!Enum.IsDefined(typeof(NordicCommand), inputBuf[0]))
            {
                throw new ArgumentException(nameof(buf));
            }
            Cmd = (NordicCommand)inputBuf[0];
            Flags = inputBuf[1];
            // Low byte first: bytes 0x05 0x01 give 0x0105, which is 261.
            PayloadLength = (UInt16)(inputBuf[2] + (inputBuf[3] << 8));
            if (PayloadLength > 2048)
            {
                throw new ArgumentOutOfRangeException(nameof(PayloadLength));
            }
        }

        /// <summary>
        /// Writes command and flags directly and the length through BitConverter, which uses host
        /// byte order; the reader assembles the length low byte first, so the two agree on
        /// little-endian hosts.
        /// </summary>
        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            var hdrSpan = buf.Span.Slice(offset);
            hdrSpan[0] = (byte)Cmd;
            hdrSpan[1] = Flags;
            var payloadSpan = hdrSpan.Slice(2);
            BitConverter.GetBytes(PayloadLength).CopyTo(payloadSpan);
            return WireSizeInBytes;
        }

        /// <summary>
        /// Checks whether all bits of the given flag are set in Flags.
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public bool CheckHeaderFlagsFor(HeaderFlags flag)
        {
            return ((Flags & (byte)flag) == (byte)flag);
        }
    }

    /// <summary>
    /// Holds the offset and total length prefix carried by segmented payloads; it is only ever read
    /// from the wire.
    /// </summary>
    public class NordicLargePayload : AbstractWireTranslator, INordicLargePayload
    {
        public static readonly int HeaderLen = 4;
        public override int WireSizeInBytes => HeaderLen;
        public UInt16 Offset { get; set; }
        public UInt16 TotalLen { get; set; }

        public NordicLargePayload()
        {

        }

        public NordicLargePayload(Memory<byte> buf)
        {
            FillFromBuffer(buf, 0);
        }

        /// <summary>
        /// Reads Offset from the first two bytes and TotalLen from the next two, both through
        /// BitConverter in host byte order.
        /// </summary>
        protected override void FillFromBufferImpl(ReadOnlySpan<byte> buf, int offset = 0)
        {
            var bufSpan = buf.Slice(offset);
            Offset = BitConverter.ToUInt16(bufSpan.Slice(0, 2).ToArray(), 0);
            bufSpan = bufSpan.Slice(sizeof(UInt16));
            TotalLen = BitConverter.ToUInt16(bufSpan.Slice(0, 2).ToArray(), 0);
        }

        protected override int FillToBufferImpl(Memory<byte> buf, int offset = 0)
        {
            throw new NotImplementedException("Don't need to serialize INordicLargePayload");
        }
    }
    #endregion

    public static class StringExtensions
    {

        /// <summary>
        /// Formats each byte as two uppercase hex digits with the invariant culture, so bytes 0x0A
        /// and 0xFF give "0A FF" with the default separator.
        /// </summary>
        public static string ToHexString(this IEnumerable<Byte> inputBytes, string separator = " ")
        {
            return string.Join(separator, inputBytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }
    }


}
