/*
 * Turns the raw byte stream from a serial programmer interface into framed command messages and
 * sends each one where it belongs. StartWork starts two tasks that share one BufferBlock: a
 * producer that waits for the port to open and posts each chunk it reads, and a drainer that
 * rebuilds 4-byte headers and their payloads from those chunks, carrying leftover bytes from one
 * message to the next. The header flags decide where a decoded message goes: notifications go to a
 * reporter keyed by connection handle, async results go to registered listeners, and other
 * responses complete the waiter registered for their command id through QueueCompletionWaiter.
 * Large enumerate-services responses arrive in partial pieces, which are joined into one buffer
 * before the waiter is woken. EndWork cancels both tasks, and StartWork must run again before
 * reading resumes.
 */
using Nito.AsyncEx;
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Zenrovio.DALNOREN.NordicBLE.BLE.ATT;
using Zenrovio.DALNOREN.NordicBLE.Communication.Serial.Config;
using Zenrovio.DALNOREN.NordicBLE.Communication.Utilities;
using Zenrovio.DALNOREN.NordicBLE.IoC;
using Zenrovio.DALNOREN.NordicBLE.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace Zenrovio.DALNOREN.NordicBLE.Communication.Serial.NordicByteProtocol
{
    /// <summary>
    /// Read portion consolidated from SerialDrainer to allow for independent write threads
    /// </summary>
    internal class ResponseReader : ILogConsumer, IAsyncWorker
    {
        /// <summary>
        /// Reset at the start of each message in ReadMessages, so no running value carries over
        /// from one frame to the next.
        /// </summary>
        private Crc16Ccitt _checkSummer = new Crc16Ccitt(InitialCrcValue.NonZero1);
        /// <summary>
        /// Count of bytes already copied into the output of the current
        /// ReadAndAccountForExcessAsync call. It is reset to zero at the start of every such call
        /// and shared with WaitForHeader, so only the single drainer task should use it.
        /// </summary>
        protected int _readResponseOffset;
        /// <summary>
        /// Non-null byte array when a large response is active.
        /// </summary>
        protected byte[] _partialPayloadSpace = null;
        /// <summary>
        /// Command id of the large response being assembled. A partial piece with a different id
        /// while _partialInProgress is true is treated as junk, and ReadMessages throws.
        /// </summary>
        protected NordicCommand _partialPayloadTxID;
        /// <summary>
        /// True from the first partial piece of a large response until the piece that fills
        /// _partialPayloadSpace. Any non-partial message, and any failed read in the drainer,
        /// clears it, so an interrupted large response is dropped.
        /// </summary>
        protected bool _partialInProgress = false;
        /// <summary>
        /// Set by the producer and the drainer once the port is open; StartWorkAndWaitForSpinup
        /// waits on it. StartWork resets it, so each new session has to signal again.
        /// </summary>
        private readonly AsyncManualResetEvent _readStartedEvent = new AsyncManualResetEvent(false);
        /// <summary>
        /// Guards _isReading and _linkedCts, so start and stop calls from different threads cannot
        /// interleave.
        /// </summary>
        private object _isReadingLock = new object();
        private bool _isReading = false;
        /// <summary>
        /// Linked to the token given to StartWork; cancelling it stops both the producer and the
        /// drainer of the current session.
        /// </summary>
        private CancellationTokenSource _linkedCts = null;
        /// <summary>
        /// Receives every message whose header has the async-result flag and passes it to whoever
        /// has registered.
        /// </summary>
        private SimpleReporter<INordicVCPCommand> _asyncInboundMessageRouter = 
            new SimpleReporter<INordicVCPCommand>();
        /// <summary>
        /// Notifications are reported under their connection handle. Subscriptions are cleared
        /// whenever work is ended.
        /// </summary>
        private readonly OrderedReporterKeyed<UInt16, IAttributeNotification> _gATTNotificationReporter =
            new OrderedReporterKeyed<UInt16, IAttributeNotification>();

        public IOrderedReporterKeyed<UInt16, IAttributeNotification> GATTNotificationReporter => _gATTNotificationReporter;
        public IReporter<INordicVCPCommand> AsyncInboundMessageRouter => _asyncInboundMessageRouter; 
        public ILogger Log { get; protected set; }
        protected IInterfaceToProgrammer AssociatedPort { get; set; }

        private Task _responseDrainer;
        /// <summary>
        /// Task which represents the outcome of the interface drainer task.
        /// Use this nullable for synchronization with the ResponseDrainer if required.
        /// </summary>
        public Task Completion => _responseDrainer;

        /// <summary>
        /// Pending request completions keyed by the header's command id cast to int. The drainer
        /// completes entries but does not remove them, so callers must call RemoveCompletion before
        /// the same id can be queued again.
        /// </summary>
        private readonly ConcurrentDictionary<int, CancellableTaskCompletionSource<INordicVCPCommand>>
            _responseWaiters = new ConcurrentDictionary<int, CancellableTaskCompletionSource<INordicVCPCommand>>();

        /// <summary>
        /// Replaced with a fresh block on every StartWork, and the old one is completed. Each
        /// producer and drainer pair captures its own block reference, so a late task from an
        /// earlier session cannot feed the new one.
        /// </summary>
        private BufferBlock<byte[]> _portQueue = new BufferBlock<byte[]>();
        private readonly object _portQueueLock = new object();
        private Task _enqueueReadBytesTask;
        private readonly AsyncManualResetEvent _asyncMRE = new AsyncManualResetEvent();
        /// <summary>
        /// Reused for every port read, which caps each chunk at 4096 bytes; BeginStreamRead posts a
        /// copy because the next read overwrites this array.
        /// </summary>
        private readonly byte[] _streamBuf = new byte[4096];

        public ResponseReader(IInterfaceToProgrammer port)
        {
            this.AssociatedPort = port;
            // Needs an ILoggerFactory to be resolvable from the current service provider when the
            // reader is constructed.
            Log = NordicBLEInstanceProvider.CurrentServiceProvider.GetService<ILoggerFactory>()
                .CreateLogger("ResponseDrainer");
        }

        /// <summary>
        /// Non-blocking, stop work immediately.
        /// </summary>
        public Task EndWorkAndConsumeCompletion()
        {
            // Same stop as EndWork, but it hands back the drainer task so the caller can await its
            // end, or a completed task if nothing was running.
            lock (_isReadingLock)
            {
                if (_isReading)
                {
                    _linkedCts.Cancel();
                    _isReading = false;
                    // Dropping notification subscribers here means listeners must register again
                    // after the next StartWork.
                    _gATTNotificationReporter.Clear();
                    return _responseDrainer;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops the current session without waiting; the drainer may still be finishing when this
        /// returns.
        /// </summary>
        public void EndWork()
        {
            lock (_isReadingLock)
            {
                if (_isReading)
                {
                    _linkedCts.Cancel();
                    _gATTNotificationReporter.Clear();
                    _isReading = false;
                }
            }
        }

        public void StartWork(CancellationToken token)
        {
            lock (_isReadingLock)
            {
                // A second StartWork while reading is a no-op, so the existing tasks and block are
                // kept.
                if (!_isReading)
                {
                    _linkedCts =
                        CancellationTokenSource.CreateLinkedTokenSource(token);
                    // reset any waiters held over from a prior disconnect state
                    if (!_responseWaiters.IsEmpty)
                    {
                        // Waiters left from a prior session can never receive their response,
                        // because the new block starts empty, so they are failed with a
                        // port-not-open error and the dictionary is emptied.
                        foreach (var kvp in _responseWaiters)
                        {
                            kvp.Value.SetCompletionException(new InvalidOperationException($"Port {AssociatedPort?.Name} is not open."));
                        }

                        _responseWaiters.Clear();
                    }
                    
                    _readStartedEvent.Reset();
                    BufferBlock<byte[]> bufferBlock;
                    // The block is swapped under its own lock so that a producer from the old
                    // session posting into the completed block cannot mix into the new one.
                    lock (_portQueueLock)
                    {
                        _portQueue?.Complete();
                        _portQueue = new BufferBlock<byte[]>();
                        bufferBlock = _portQueue;
                    }

                    // Capturing the source in a local keeps this producer tied to this session
                    // even after _linkedCts is replaced by a later StartWork.
                    var producerCts = _linkedCts;
                    _enqueueReadBytesTask = Task.Run(async () =>
                    {
                        // Loops one port read per pass until cancelled. Any error other than
                        // cancellation is swallowed and the next pass retries at once, including
                        // waiting for the port to reopen.
                        while (!producerCts.IsCancellationRequested)
                        {
                            try
                            {
                                if (!AssociatedPort.IsOpen)
                                {
                                    await AssociatedPort.WaitForOpen(producerCts.Token).ConfigureAwait(false);
                                    if (!_readStartedEvent.IsSet)
                                    {
                                        _readStartedEvent.Set();
                                    }
                                }
                                else
                                {
                                    if (!_readStartedEvent.IsSet)
                                    {
                                        _readStartedEvent.Set();
                                    }
                                }
                                await BeginStreamRead(producerCts.Token, bufferBlock).ConfigureAwait(false);
                            }
                            catch (OperationCanceledException) when (producerCts.IsCancellationRequested)
                            {
                                // Only a cancellation caused by this session's token ends the
                                // producer; a cancellation from anywhere else is swallowed like
                                // other errors.
                                throw;
                            }
                            catch (Exception)
                            {
                            }
                        }
                    });
                    
                    // The drainer checks that the port is open when it starts and faults if it is
                    // not, even though the producer above waits for it to open.
                    _responseDrainer = Task.Run(async () => await ResponseDrainerTaskRoutine(bufferBlock, producerCts));
                    _isReading = true;
                }
            }
        }

        /// <summary>
        /// Starts reading if needed and waits up to 3 seconds for the port to report open. The
        /// reader's lifetime follows the caller's token, because StartWork is given that token and
        /// not the local linked one.
        /// </summary>
        public async Task StartWorkAndWaitForSpinup(CancellationToken token)
        {
            Task<Task> response = null;
            Task amreWait = null;
            using (var linkedCts =
                   CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                bool begunWork = false;
                lock (_isReadingLock)
                {
                    if (_isReading)
                    {
                        begunWork = true;
                        amreWait = _readStartedEvent.WaitAsync(linkedCts.Token);
                        // Whichever finishes first decides the outcome: the 3-second delay means a
                        // timeout, and the event wait means spin-up succeeded.
                        response = Task.WhenAny(Task.Delay(TimeSpan.FromSeconds(3), linkedCts.Token), amreWait);
                    }
                }

                // The lock is released before StartWork, which takes the same lock itself; if
                // another caller has started work in between, StartWork does nothing and this call
                // simply waits on the event.
                if (!begunWork)
                {
                    StartWork(token);
                    amreWait = _readStartedEvent.WaitAsync(linkedCts.Token);
                    response = Task.WhenAny(Task.Delay(TimeSpan.FromSeconds(3), linkedCts.Token), amreWait);
                }
                Task completedTask = await response.ConfigureAwait(false);
                // If the delay won, the linked cancel also abandons the event wait; awaiting the
                // finished delay rethrows a cancellation if the caller's token fired, and
                // otherwise the timeout is thrown.
                if (completedTask != amreWait)
                {
                    linkedCts.Cancel();
                    await completedTask.ConfigureAwait(false);
                    throw new TimeoutException($"Timed out after 3 seconds waiting to start reading from the USB device.");
                }

                // Rethrows a cancellation if the event wait ended because the token was cancelled,
                // rather than because the event was set.
                await completedTask.ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Registers a completion for the given command id. Returns null if one is already
        /// registered for that id, and the newly built source is discarded.
        /// </summary>
        public CancellableTaskCompletionSource<INordicVCPCommand> QueueCompletionWaiter(int txid)
        {
            CancellableTaskCompletionSource<INordicVCPCommand> retval = null;
            if (_responseWaiters.TryAdd(txid, retval = new CancellableTaskCompletionSource<INordicVCPCommand>(txid)))
            {
                return retval;
            }
            return null;
        }

        public bool RemoveCompletion(int txid)
        {
            // Callers use this to unregister after their waiter completes or is abandoned, because
            // the drainer leaves completed entries in place.
            return this._responseWaiters.TryRemove(txid, out _);
        }

        /// <summary>
        /// Consumer loop: reads one framed message at a time from the block, carrying leftover
        /// bytes forward, and routes it by flags. Cancellation ends the task. Other errors fail all
        /// waiters and, while the port stays open and can be flushed, restart the loop.
        /// </summary>
        private async Task ResponseDrainerTaskRoutine(BufferBlock<byte[]> bufferBlock, CancellationTokenSource linkedCts)
        {
            var iip = AssociatedPort?.Name;

            if (iip == null)
            {
                throw new InvalidOperationException($"Interface to programmer was null.");
            }

            var ipn = iip;
            var port = AssociatedPort;

            if (port?.IsOpen ?? false)
            {
                Log.LogDebug($"Starting reading from port {ipn} at {DateTime.UtcNow.ToShortTimeString()}");
            }
            else
            {
                throw new InvalidOperationException(
                    $"Port {AssociatedPort?.Name ?? "null"} not open.");
            }

            // Becomes false only when the port is closed or cannot be flushed after an error; the
            // next rethrow then ends the task as faulted.
            bool attemptRecoveryOnExceptions = true;
            // payloadSpace buffered first block read in
            Memory<byte> excessBytes = default;

            // keep port on loop until told to stop
            while (attemptRecoveryOnExceptions)
            {
                try
                {
                    try
                    {
                        var token = linkedCts.Token;
                        token.ThrowIfCancellationRequested();
                        while (!linkedCts.IsCancellationRequested)
                        {
                            
                            // the crux of the matter: we loop constantly on the stream read command.
                            INordicVCPCommand response; // this object is what gets reported to the global instance.
                            try
                            {
                                if (!AssociatedPort.IsOpen)
                                {
                                    // Waiting for the port to open is repeated on every message,
                                    // so a reconnect pauses parsing instead of failing it.
                                    await AssociatedPort.WaitForOpen(linkedCts.Token)
                                        .ConfigureAwait(false);
                                    if (!_readStartedEvent.IsSet)
                                    {
                                        _readStartedEvent.Set();
                                    }
                                }
                                else
                                {
                                    if (!_readStartedEvent.IsSet)
                                    {
                                        _readStartedEvent.Set();
                                    }
                                }

                                // excessBytes holds the tail of the last chunk past the end of the
                                // previous message, so back-to-back frames in one chunk are not
                                // lost.
                                try
                                {
                                    (response, excessBytes) = await ReadMessages(bufferBlock, excessBytes, linkedCts.Token)
                                        .ConfigureAwait(false);
                                }
                                catch (ArgumentException ane)
                                {
                                    // ArgumentException, including the out-of-range errors, marks
                                    // a bad header or a bad partial piece; waiters are failed here
                                    // as well as in the outer recovery, and the partial buffer
                                    // state is abandoned.
                                    _partialInProgress = false;
                                    if (!this._responseWaiters.IsEmpty)
                                    {
                                        // inform waiters of the exception
                                        try
                                        {
                                            foreach (var kvp in this._responseWaiters)
                                            {
                                                kvp.Value?.SetCompletionException(ane);
                                            }
                                        }
                                        catch { }
                                    }

                                    throw;
                                }
                                catch (Exception)
                                {
                                    _partialInProgress = false;
                                    throw;
                                }
                            }
                            catch (TimeoutException)
                            {
                                // Restarts the loop with excessBytes as it was before the failed
                                // read.
                                continue;
                            }
                            // this is sometimes the exception thrown for communications disconnect, at other times we
                            // just end up with transaction timeouts
                            catch (IOException) when (linkedCts.IsCancellationRequested)
                            {
                                // An IOException raised while cancellation is under way is turned
                                // into a cancellation, so shutdown takes the cancellation path
                                // instead of recovery.
                                throw new OperationCanceledException(linkedCts.Token);
                            }

                            // Each flag is tested as a bit in the header's flag byte, so one
                            // message can carry several flags at once.
                            bool isError = (response.Header.Flags & (byte)HeaderFlags.flag_error) > 0;
                            bool isNotification = (response.Header.Flags &
                                                         (byte)HeaderFlags.flag_notification) > 0;
                            bool isAsync = (response.Header.Flags & (byte)HeaderFlags.flag_async_result) > 0;
                            bool isPartial = (response.Header.Flags & (byte)HeaderFlags.flag_partial_payload) > 0;
                            // Complete the commands of registered requesters. We should only see non-notification responses for now.

                            if (isError)
                            {
                                // An error response is only logged; it still falls through to the
                                // routing below, so a non-notification error still completes the
                                // matching waiter with the error payload.
                                Log.LogWarning($"Received TXID {response.Header.Cmd} and error flag set.");
                                IErrorReport errReport = new ErrorReport();
                                errReport.FillFromBuffer(response.Store, 0);
                                Log.LogError($"Error response: {errReport}, code: {errReport.error_code}");
                            }
                            // this is a notification or is not part of a stream (eg above error or quiet message) - handle via 
                            if (isNotification)
                            {
                                IAttributeNotification noti = new AttributeNotification(response);
                                if (Log.IsTraceEnabled())
                                {
                                    Log.LogTrace(
                                        $"Received notification on {noti.AttrHandle}, {noti.ConnHandle}, of length {noti.Payload.Length}{Environment.NewLine}\t{noti.Payload.ToArray().ToHexString(" ")}");
                                }

                                // Notifications never wake a request waiter, even when their
                                // command id matches one.
                                _gATTNotificationReporter?.Report(noti.ConnHandle, noti);
                            }
                            else if (isAsync)
                            {
                                // this is an unsolicited message from the ripley chip, anything requested to
                                // listen can take it
                                _asyncInboundMessageRouter?.ReportToRegisteredListeners(response);
                                // Async results also skip waiter completion; this continue makes
                                // that explicit.
                                continue;
                            }
                            else if (!isPartial || response.Header.PayloadLength >= (int)response.Header.PartialPayload.TotalLen)
                            { // if is partial requires the second WirePartialPayload as well - this'll only happen
                                // if all the pieces were available, otherwise ReadMessages will throw
                                Log.LogTrace($"Waking waiter with TXID {response.Header.Cmd}");
                                // A partial piece reaches this point only when it completed the
                                // large response: ReadMessages then sets PayloadLength to the
                                // total length, so the length test passes. Example: a total of 300
                                // sent as 200 and 100 bytes wakes the waiter once, on the second
                                // piece.
                                if (_responseWaiters.TryGetValue((int)response.Header.Cmd, out CancellableTaskCompletionSource<INordicVCPCommand> waiter))
                                {
                                    waiter.SetCompletion(response);
                                }
                                else
                                {
                                    // A response with no registered waiter is dropped after this
                                    // trace.
                                    Log.LogTrace($"No waiter found with TXID {response.Header.Cmd}");
                                }
                            }
                        }   // end-loop while task is not-cancelled
                    }   // end try drainer
                    catch (OperationCanceledException)
                    {
                        throw; // forward cancellation
                    }
                    catch (Exception ex)
                    {
                        // Reads the port property again, so recovery works on whatever port is
                        // attached now, which may differ from the one at the start.
                        port = AssociatedPort; // check to make sure its the same now as before the exception happened, in order to
                        // permit things like a port change happening while waiting for response
                        excessBytes = default;
                        Log.LogWarning(
                            $"Caught exception {ex} reading from port {AssociatedPort?.Name} at {DateTime.UtcNow.ToShortTimeString()}");

                        // A closed port cannot be recovered from here, so the loop will rethrow
                        // below.
                        if (port?.IsOpen != true)
                        {
                            attemptRecoveryOnExceptions = false;
                            Log.LogError(
                                $"Cannot attempt to recover reading from serial port without external intervention.");
                        }

                        if (port?.IsOpen ?? false)
                        {
                            try
                            {
                                // Clearing both hardware buffers gives parsing the best chance of
                                // resuming on a frame boundary.
                                await port.FlushBuffers(linkedCts.Token, FlushBufferTarget.ReadBuffer,
                                        FlushBufferTarget.WriteBuffer)
                                    .ConfigureAwait(false);
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch (Exception ex2)
                            {
                                Log.LogError($"Caught {ex2} attempting to flush buffers during serial port drainer recovery.");
                                // If even flushing fails, the connection is closed and the drainer
                                // gives up.
                                await port.CloseConnection().ConfigureAwait(false);
                                attemptRecoveryOnExceptions = false;
                            }
                        }

                        // Every pending waiter gets the exception, whatever its command id,
                        // because the failed frame cannot be matched to one request.
                        foreach (var kvp in this._responseWaiters)
                        {
                            kvp.Value?.SetCompletionException(ex);
                        }

                        if (!attemptRecoveryOnExceptions)
                        {
                            throw;
                        }
                    }
                }
                finally
                {
                    Log.LogDebug($"Response drainer ended reading from port {this.AssociatedPort?.Name} at {DateTime.UtcNow.ToShortTimeString()}");
                }
            } // end-outer loop while attempt-recovery is true
        }

        /// <summary>
        /// Decides whether a partial-payload flag is honoured. Only enumerate-services headers long
        /// enough to hold the large-payload header qualify; any other header with that flag is read
        /// as an ordinary payload of PayloadLength bytes.
        /// </summary>
        protected bool CheckIfValidPartialPayloadHeader(INordicVCPCmdHeader hdr)
        {
            if (hdr == null)
            {
                return false;
            }
            if (!Enum.IsDefined(typeof(NordicCommand), hdr.Cmd))
            {
                return false;
            }
            if (hdr.Cmd != NordicCommand.cmd_enumerate_services)
            {
                return false;
            }
            // sanity check on length - if shorter than the partial payload header + the other
            // stuff then its invalid for our purposes
            if (hdr.PayloadLength < NordicLargePayload.HeaderLen )
            {
                return false;
            }

            return true;
        }

        // is passing the port object instead preferable to having the object backreference here?
        // will need to have another async method which waits for the stream to begin beyond the
        // reading of bytes to make the logic simpler.
        private async Task BeginStreamRead(CancellationToken token, BufferBlock<byte[]> bufferBlock)
        {
            // Producer step: one port read of up to 4096 bytes, posted to the block as its own
            // array.
            token.ThrowIfCancellationRequested();
            if (bufferBlock.Count == 0)
            {
                // Reset only when the block has no queued chunks.
                _asyncMRE.Reset();
            }
            // A read of zero bytes still posts an empty array, which ReadAndAccountForExcessAsync
            // skips.
            int read = await AssociatedPort.ReadAsync(_streamBuf, 0, _streamBuf.Length, token)
                .ConfigureAwait(false);
            if (Log.IsTraceEnabled())
            {
                Log.LogTrace(
                    $"Read {read} bytes {Environment.NewLine}\t " +
                    $"{_streamBuf.Take(read).ToHexString(" ")}");
            }

            var m = _streamBuf.AsMemory(0, read);
            // ToArray copies the bytes read, so the shared _streamBuf can be reused on the next
            // read without corrupting data already queued.
            DataflowBlock.Post(bufferBlock, m.ToArray());
        }
        // HOW IT SHOULD WORK:
        // read header first, but we need another method to read things to support partial payloads
        //   if cmd id matches we can assume its part of a partial payload.
        protected async Task<(INordicVCPCommand, Memory<byte>)> ReadMessages(BufferBlock<byte[]> bufferBlock,
            Memory<byte> extraBytes,
            CancellationToken token, TimeSpan? readTimeout = default)
        {
            // Parses one message: a 4-byte header, then either a plain payload or one piece of a
            // large partial response. Returns the message together with whatever bytes of the last
            // chunk were left over past it.
            var (hdr, _extraBytes) = await WaitForHeader(bufferBlock, extraBytes, token, readTimeout)
                .ConfigureAwait(false);

            extraBytes = _extraBytes;
            if (Log.IsTraceEnabled())
            {
                Log.LogTrace($"Got header {hdr.Cmd}, flags {hdr.Flags}, len {hdr.PayloadLength}");
            }

            // An unknown command id usually means the stream is out of step;
            // ArgumentOutOfRangeException is an ArgumentException, so the drainer fails waiters
            // and starts recovery.
            if (!Enum.IsDefined(typeof(NordicCommand), hdr.Cmd))
            {
                Log.LogWarning($"Invalid header received with unknown command {hdr.Cmd}");
                throw new ArgumentOutOfRangeException(nameof(INordicVCPCmdHeader.Cmd));
            }

            _checkSummer.Reset();

            byte[] headerBuf = new byte[4];
            hdr.FillToBuffer(headerBuf, 0);
            bool isFinalPartialMsg = false;
            byte[] respMem = null;
            // The partial path needs both the flag and a qualifying header; otherwise the payload
            // is read as one plain block.
            if (hdr.CheckHeaderFlagsFor(HeaderFlags.flag_partial_payload) && CheckIfValidPartialPayloadHeader(hdr))
            {
                // is a large payload partial payload message, read
                // is another partial payload response message following the same txid? If not crash out?
                if ((_partialPayloadTxID == hdr.Cmd && _partialInProgress) ||
                    !_partialInProgress)
                {
                    // The large-payload header follows the main header and takes up part of
                    // PayloadLength.
                    var (partialHeader, _excessBytesPartialPayload) =
                        await ReadAndAccountForExcessAsync(bufferBlock, extraBytes,
                                NordicLargePayload.HeaderLen, token, readTimeout)
                            .ConfigureAwait(false);

                    extraBytes = _excessBytesPartialPayload;

                    hdr.PartialPayload.FillFromBuffer(partialHeader, 0);


                    // sanity checks before copying
                    if ((int)hdr.PartialPayload.Offset >= (int)hdr.PartialPayload.TotalLen)
                    {
                        throw new ArgumentException(
                            $"Partial payload header failed sanity check, offset: {hdr.PartialPayload.Offset}, total: {hdr.PartialPayload.TotalLen}");
                    }

                    // allocate larger transfer space
                    // fill it normally for last message, just fill the necessary chunk for full
                    // if this is the first partial response no txid is set
                    if (!_partialInProgress) // is not, start a new block of bytes
                    {
                        // The first piece sizes the whole buffer from its TotalLen; later pieces
                        // write into it at their own offsets.
                        _partialInProgress = true;
                        _partialPayloadSpace = new byte[hdr.PartialPayload.TotalLen];
                        _partialPayloadTxID = hdr.Cmd;
                    }

                    // Payload bytes in this piece after the large-payload header. Example: a
                    // PayloadLength of 210 with a 10-byte header leaves 200 data bytes.
                    int remainingDataInMsg = hdr.PayloadLength - hdr.PartialPayload.WireSizeInBytes;

                    if (remainingDataInMsg < 0)
                    {
                        Log.LogError($"Invalid header length in partial payload read: payload len {hdr.PayloadLength}");
                    }
                    else if ((int) hdr.PartialPayload.Offset + remainingDataInMsg > _partialPayloadSpace.Length)
                    {
                        throw new ArgumentOutOfRangeException(
                            $"Invalid partial payload offset: {hdr.PartialPayload.Offset}, remaining: {remainingDataInMsg}");
                    }

                    var curPartialBuf = _partialPayloadSpace.AsMemory().Slice((int)hdr.PartialPayload.Offset,
                        remainingDataInMsg);

                    // read _remaining_ contents of this partial payload message.
                    byte[] partialPayloadBuf;
                    (partialPayloadBuf, extraBytes) = await
                        ReadAndAccountForExcessAsync(bufferBlock, extraBytes, remainingDataInMsg, token, waitTime: readTimeout).ConfigureAwait(false);
                    int prevProcessed = remainingDataInMsg;
                    partialPayloadBuf.AsSpan().CopyTo(curPartialBuf.Span);

                    // big picture: no idea how many partial response payloads we're supposed to get, if any, or
                    // if there's other headers barfed up in them, check lengths against what we know
                    if (prevProcessed + hdr.PartialPayload.Offset == hdr.PartialPayload.TotalLen)
                    {
                        Log.LogTrace($"Tentatively completed partial payload message...");
                        isFinalPartialMsg = true;
                    }
                }
                else
                {
                    Log.LogWarning(
                        $"Possible junk on port, partial payload flag set but txid mismatch. txid: {hdr.Cmd}, expected: {_partialPayloadTxID}");
                    throw new ArgumentException(
                        $"Possible junk on port, partial payload flag set but txid mismatch. txid: {hdr.Cmd}, expected: {_partialPayloadTxID}");
                }
            }
            else // not part of a large message
            {
                // A plain message ends any large response in progress, so its partly filled buffer
                // is abandoned.
                _partialInProgress = false;
                (respMem, extraBytes) = await ReadAndAccountForExcessAsync(bufferBlock, extraBytes, hdr.PayloadLength, token, waitTime: readTimeout)
                    .ConfigureAwait(false);
            }

            // A piece that is not the last returns a message with a null payload and its own
            // PayloadLength, which the drainer's length check then ignores.
            if (isFinalPartialMsg)
            {
                // Copies the assembled bytes so that the returned message does not share the
                // buffer a later large response will use.
                respMem = new byte[_partialPayloadSpace.Length];
                _partialPayloadSpace.CopyTo(respMem.AsMemory());
                _partialInProgress = false;
                // Setting the length to the full total is what lets the drainer's length test
                // accept the finished response.
                hdr.PayloadLength = (ushort) respMem.Length;
            }

            return (new NordicVCPCommand(hdr, respMem), extraBytes);
        }

        /// <summary>
        /// Fills exactly lengthToRead bytes, first from the leftover bytes and then from chunks
        /// received from the block. Returns the filled array and the unused tail of the last
        /// source. Example: needing 4 with 2 leftover copies those 2, then takes 2 from a 10-byte
        /// chunk and returns the other 8 as leftover.
        /// </summary>
        private async Task<(byte[], Memory<byte>)> ReadAndAccountForExcessAsync(BufferBlock<byte[]> bufferBlock, Memory<byte> extraBytes, int lengthToRead, CancellationToken token, TimeSpan? waitTime = null )
        {
            // A zero-length payload reads nothing and returns the leftover bytes untouched.
            if (lengthToRead == 0)
            {
                return (new byte[0], extraBytes);
            }
            _readResponseOffset = 0;
            int count = lengthToRead;
            byte[] outBuf = new byte[count];
            byte[] buf = null;

            int copied = 0;
            if (extraBytes.Length > 0)
            {
                // Takes at most what is still needed, so leftover bytes longer than the request
                // are split, not consumed whole.
                copied = Math.Min(extraBytes.Length, count - _readResponseOffset);
                var copiedExcessBytes = extraBytes.Slice(0, copied);
                copiedExcessBytes.CopyTo(outBuf);
                extraBytes = extraBytes.Slice(copied);
                _readResponseOffset += copied;

                // The leftover bytes alone were enough; their unread remainder goes back as the
                // new leftover.
                if (copied >= count)
                {
                    return (outBuf, extraBytes);
                }
            }
            while (_readResponseOffset < count)
            {
                token.ThrowIfCancellationRequested();
                // With no timeout given, as in the drainer, this waits for a chunk until
                // cancelled. With a timeout, the wait can end in a TimeoutException.
                buf = await bufferBlock.ReceiveAsync(waitTime ?? Timeout.InfiniteTimeSpan, token)
                    .ConfigureAwait(false);

                // Empty chunks from zero-byte port reads are skipped.
                if (buf != null && buf.Length > 0)
                {
                    copied = Math.Min(buf.Length, count - _readResponseOffset);
                    Array.Copy(buf, 0, outBuf, _readResponseOffset, copied);
                    _readResponseOffset += copied;
                }
            }
            // The tail past the copied count of the final chunk becomes the leftover. This relies
            // on the loop having run, which it does whenever the leftover bytes alone did not
            // cover the request.
            return (outBuf, buf.AsMemory().Slice(copied));
        }
        /// <summary>
        /// Reads the fixed 4-byte header, using leftover bytes first, and decodes it. The returned
        /// leftover holds any payload bytes that arrived in the same chunk.
        /// </summary>
        private async Task<(INordicVCPCmdHeader header, Memory<byte> excessBytes)> WaitForHeader(BufferBlock<byte[]> bufferBlock, Memory<byte> extraBytes, CancellationToken token, TimeSpan? waitTime = null)
        {
            _readResponseOffset = 0;
            var (respMem, extraBytesFull) =
                await ReadAndAccountForExcessAsync(bufferBlock, extraBytes, 4, token, waitTime)
                    .ConfigureAwait(false);
            NordicVCPCmdHeader hdr = new NordicVCPCmdHeader();
            hdr.FillFromBuffer(respMem, 0);
            Log.LogTrace($"Received header with command {hdr.Cmd}");
            return (hdr, extraBytesFull);
        }

    }
}
