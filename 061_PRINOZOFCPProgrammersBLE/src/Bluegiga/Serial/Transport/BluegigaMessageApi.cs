#nullable enable

using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol.EventIds;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Programmers.BLE.Bluegiga.Protocol;

using Nito.AsyncEx;

namespace PRINOZO.FCP.Programmers.BLE.Bluegiga.Serial.Transport
{
    /// <summary>
    ///     Exchanges Bluegiga BGAPI request, response and event messages with a target device over a virtual COM port.
    /// </summary>
    public class BluegigaMessageApi : IBluegigaMessageApi, IBluegigaEventReceivedHandler, IAsyncDisposable
    {
        /// <summary>
        ///     The maximum number of attempts, including the initial attempt and all retries.
        ///     This ensures attempting any serial port activity can never spin into an indefinite loop.
        /// </summary>
        private const int MaximumRecoveryTaskAttempts = 5;

        /// <summary>
        ///     The duration of time between reattempting reader task recovery attempts.
        /// </summary>
        private readonly TimeSpan _initialRecoveryRetryDuration;

        /// <summary>
        ///     The event raised when a Bluegiga event message is received from the target device.
        /// </summary>
        public event EventHandler<BluegigaMessage>? EventReceived;

        /// <summary>
        ///     The virtual serial port that the API uses to exchange messages with the target Bluegiga device.
        /// </summary>
        private readonly IVirtualComPort _virtualComPort;

        /// <summary>
        ///     The logging interface to use.
        /// </summary>
        private readonly ICategorizedLogger _logger;

        /// <summary>
        ///     The task that is currently consuming serial-port input from the virtual COM port.
        /// </summary>
        private Task? _portReaderTask;

        /// <summary>
        ///     A value tracking the current number of retry attempts for the backing port reader task.
        /// </summary>
        private int _currentRecoveryRetryCount;

        /// <summary>
        ///     The task completion source set when the port reader task errors out.
        /// </summary>
        private TaskCompletionSource<BluegigaMessage> _readerTaskExceptionSource =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>
        ///     The token source the port reader and dispatcher tasks monitor in order to know when to quit.
        ///     Cancelled by <see cref="DisposeAsync" />
        /// </summary>
        private readonly CancellationTokenSource _disposalTokenSource = new();

        /// <summary>
        ///     The number of attempts to open the serial port before giving up.
        /// </summary>
        private const int OpenRetryLimit = 5;

        /// <summary>
        ///     The array of bytes used to read from the COM port device.
        /// </summary>
        private readonly byte[] _readBuffer = new byte[2052];

        /// <summary>
        ///     The command class and ID of the command sent for the currently-pending request.
        /// </summary>
        private CommandClassId _requestClassId;

        /// <summary>
        ///     The command class and ID of the command sent for the currently-pending request.
        /// </summary>
        private byte _requestCommandId;

        /// <summary>
        ///     The task completion source used to return the response from the Bluegiga device to the outstanding serial BGAPI
        ///     request.
        /// </summary>
        private TaskCompletionSource<BluegigaMessage>? _responseMessageTaskSource;

        /// <summary>
        ///     A value indicating whether a request is pending and at least one response is expected.
        /// </summary>
        private bool _pendingResponse;

        /// <summary>
        ///     The queue used to post event ahead of delivery. This isolates the event consuming context.
        /// </summary>
        private readonly AsyncProducerConsumerQueue<BluegigaMessage> _eventDispatcherQueue = new();

        /// <summary>
        ///     The async transaction lock used to ensure only one transaction is ongoing at a given time.
        /// </summary>
        private readonly AsyncLock _requestResponseTransactionLock = new();

        /// <summary>
        ///     The async transaction lock used in the external API to ensure that we can't disposed while sending a
        ///     request/response exchange.
        /// </summary>
        private readonly AsyncLock _apiLock = new();

        /// <summary>
        ///     The event used to communicate from the creator thread that the communication task has been spun up.
        /// </summary>
        private readonly AsyncAutoResetEvent _communicationTaskSpunUp = new();

        /// <summary>
        ///     The cancellation token source used to cancel the task that reads bytes from the serial port when we want
        ///     to have single ownership over the serial port.
        /// </summary>
        private CancellationTokenSource _responseDrainerTokenSource = new();

        /// <summary>
        ///     The timeout duration in milliseconds to wait for any given response to a request to be received.
        /// </summary>
        private const int ResponseTimeoutDurationMilliseconds = 6000;

        /// <summary>
        ///     Initializes an instance of the <see cref="BluegigaMessageApi"/> class.
        /// </summary>
        /// <param name="comPort">The virtual serial COM port to use as the request/response transport mechanism.</param>
        /// <param name="logger">The class to use to log to.</param>
        /// <param name="durationBetweenRecoveryAttempts">The duration to wait after the first attempt fails before the <c>n-1</c>'th retry.</param>
        public BluegigaMessageApi(IVirtualComPort comPort, ICategorizedLogger logger,
            TimeSpan? durationBetweenRecoveryAttempts = default)
        {
            // Constructor arguments are checked first so a missing port or logger fails here
            // rather than inside the background tasks.
            _virtualComPort = comPort.ThrowIfNull(nameof(comPort));
            _logger = logger.ThrowIfNull(nameof(logger));
            // A null recovery duration falls back to one second. The same value is the pause
            // between recovery attempts and how long a restarted reader must run without failing
            // to count as recovered.
            _initialRecoveryRetryDuration = durationBetweenRecoveryAttempts ?? TimeSpan.FromSeconds(1.0);

            // The event dispatcher starts at construction and runs until disposal, even before the
            // port is opened. It runs on its own task so that listener code never runs on the port
            // reader.
            _ = Task.Run(DispatchBluegigaEventsAsync, _disposalTokenSource.Token);
        }

        /// <summary>
        ///     Opens the underlying virtual COM port.
        /// </summary>
        public Task OpenAsync()
        {
            // Open failures are counted only for exceptions other than NullReferenceException,
            // which is rethrown at once without retrying. The loop ends as soon as the port
            // reports open.
            var openAttempts = 0;

            while (!_virtualComPort.IsOpen && openAttempts < OpenRetryLimit)
            {
                try
                {
                    _virtualComPort.Open();
                }
                catch (NullReferenceException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    // After OpenRetryLimit failed attempts, which is 5, the last exception is
                    // logged and rethrown.
                    if (++openAttempts >= OpenRetryLimit)
                    {
                        _logger.Error($"Caught {ex.Message} attempting to open port {_virtualComPort.PortLabel}, retry limit {OpenRetryLimit} exceeded.");
                        throw;
                    }
                }
            }

            // A reader is started only when none exists or the previous one has finished or
            // faulted. This keeps two readers from competing for the same stream.
            if ((_portReaderTask?.IsFaulted ?? true) || (_portReaderTask?.IsCompleted ?? true))
            {
                // A fresh exception source is needed because a faulted one cannot be reset.
                // Without it, every send would see the old fault and try to recover.
                _readerTaskExceptionSource = new TaskCompletionSource<BluegigaMessage>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                // A drainer token cancelled by PauseResponseConsumerTaskAsync would stop the new
                // reader at once, so it is replaced first.
                if (_responseDrainerTokenSource.IsCancellationRequested)
                {
                    _responseDrainerTokenSource.Dispose();
                    _responseDrainerTokenSource = new CancellationTokenSource();
                }

                _portReaderTask = Task.Run(ReadBluegigaResponsesAsync, _disposalTokenSource.Token);

                // The returned task completes once the reader task has actually begun running, not
                // when it has read anything.
                return _communicationTaskSpunUp.WaitAsync();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        ///     Sends a Bluegiga message and awaits the response from the server.
        /// </summary>
        /// <param name="requestMessage">The request message to send.</param>
        /// <param name="expectResponse">
        ///     A value indicating whether to queue the response to be read by this method.
        ///     Use this if you need only issue a request without caring about the response, but if you do need to
        ///     discard a response deliberately then we must continue reading.
        /// </param>
        /// <param name="durationToWaitForResponse">The duration of time to wait before timing out the operation.</param>
        /// <param name="cancellationToken">The token used to cancel an API operation before it completes.</param>
        /// <returns>The response message, or the empty message if <paramref name="expectResponse" /> is <see langword="false" />.</returns>
        /// <exception cref="ObjectDisposedException"></exception>
        /// <exception cref="BluegigaOperationCanceledException">The request was cancelled.</exception>
        /// <exception cref="BluegigaProtocolException">The message did not complete successfully on the target device.</exception>
        /// <exception cref="TimeoutException">The target device did not respond in <paramref name="durationToWaitForResponse" />..</exception>
        public async Task<BluegigaMessage> SendMessageAndGetResponseAsync(BluegigaMessage requestMessage,
            bool expectResponse = true, TimeSpan? durationToWaitForResponse = default,
            CancellationToken cancellationToken = default)
        {
            // Sending after disposal is reported as ObjectDisposedException rather than as
            // cancellation.
            if (_disposalTokenSource.IsCancellationRequested)
            {
                throw new ObjectDisposedException(
                    "BluegigaMessageApi instance is disposed, cannot send a new request.");
            }

            cancellationToken.ThrowIfCancellationRequested();

            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                _disposalTokenSource.Token);

            // The API lock is held for the whole exchange, including the wait for the reply.
            // DisposeAsync and PauseResponseConsumerTaskAsync therefore wait until the exchange
            // ends.
            using var apiLockHandle = await _apiLock.LockAsync(cancellationToken).ConfigureAwait(false);
            var linkedToken = linkedCts.Token;
            TaskCompletionSource<BluegigaMessage>? responseTaskSource = null;

            // The transaction lock guards the pending-request fields that the reader task also
            // reads and writes.
            using var fieldLockHandle = await _requestResponseTransactionLock.LockAsync(linkedToken)
                .ConfigureAwait(false);

            // Recovery is only attempted lazily, on the next send after the reader has failed. It
            // runs while the transaction lock is held.
            if (_readerTaskExceptionSource.Task?.IsFaulted ?? false)
            {
                _logger.Warn($"The COM port reader task for {_virtualComPort.PortLabel} errored out, checking if it is eligible to be recovered.");
                await AttemptRecoveryOfReaderTaskAsync(cancellationToken).ConfigureAwait(false);
            }

            if (expectResponse)
            {
                // The local copy keeps this call waiting on its own completion source even if the
                // field is replaced later.
                responseTaskSource = _responseMessageTaskSource = new TaskCompletionSource<BluegigaMessage>(
                    TaskCreationOptions.RunContinuationsAsynchronously);

                // The class and command code are saved so the reader can reject a reply that
                // belongs to a different command.
                _requestClassId = requestMessage.Header.CommandClass;
                _requestCommandId = requestMessage.Header.CommandCode;
            }
            else
            {
                // Without a reply to wait for, the transaction lock is released before writing, so
                // the reader is never blocked by this call.
                fieldLockHandle.Dispose();
            }

            try
            {
                // Exactly the 4-byte header plus DataLength bytes are written. For example, a
                // header with DataLength 3 sends 7 bytes.
                await _virtualComPort.PortStream.WriteAsync(
                                    requestMessage.HeaderAndMessageBytes.ToArray(),
                                    offset: 0,
                                    count: 4 + requestMessage.Header.DataLength,
                                    linkedToken
                                )
                                .ConfigureAwait(false);

                // _pendingResponse is set only after the write succeeds. It is set while the lock
                // is still held, so the reader cannot match a reply before the request fields are
                // complete.
                if (expectResponse)
                {
                    // Set this value to true to ensure we accept a response until timing out or
                    // receiving a response.
                    _pendingResponse = true;
                    fieldLockHandle.Dispose();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error($"Caught exception {ex.Message} attempting to write to COM port {_virtualComPort.PortLabel}", ex);
                throw;
            }

            if (!expectResponse)
            {
                return BluegigaMessage.EmptyMessage;
            }

            // With no duration given, the reply wait is 6000 ms.
            var timeoutDurationMs = (int)(durationToWaitForResponse?.TotalMilliseconds ??
                                          ResponseTimeoutDurationMilliseconds);

            using var disposalLinkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_disposalTokenSource.Token);
            var token = disposalLinkedTokenSource.Token;

            // The reply wait ends on a reply, on timeout, or on disposal through the linked token.
            var responseTask = responseTaskSource!
                .Task.WithTimeout(token,
                    TimeSpan.FromMilliseconds(timeoutDurationMs));

            // Listen to a response completing the request. In the event the reader task errors out
            // this future will error out eventually and we don't want to hang forever with no response.
            var tasksToWaitOn = await Task.WhenAny(responseTask, _readerTaskExceptionSource.Task).ConfigureAwait(false);

            // Cancelling after the wait ends releases the timeout registration, so a completed
            // exchange leaves no pending timer.
            disposalLinkedTokenSource.Cancel();

            try
            {
                // If the reader failed first, this rethrows the reader's exception instead of
                // waiting for the timeout.
                return await tasksToWaitOn.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Converting from the private token source to this...
                _logger.Debug("BluegigaMessageApi was disposed while waiting for a response.");
                // Cancellation while waiting can only come from the disposal token, so it is
                // reported as disposal.
                throw new ObjectDisposedException(
                    $"The Bluegiga messaging API instance was disposed while waiting for a response on {_virtualComPort.PortLabel}.");
            }
        }

        /// <summary>
        ///     Continually reads responses from the Bluegiga unit, decodes the responses, and routes them to the correct task
        ///     completion source based on the request message/response message transaction currently being executed.
        /// </summary>
        private async Task ReadBluegigaResponsesAsync()
        {
            // Set before the first read so that OpenAsync returns without waiting for any input.
            _communicationTaskSpunUp.Set();
            // The reader stops either on disposal or when paused through the drainer token.
            using var linkedTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(_disposalTokenSource.Token,
                    _responseDrainerTokenSource.Token);

            while (!linkedTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Read in the high-level response bytes. 
                    var headerBytesReadCount = await _virtualComPort.PortStream.ReadAsync(
                        _readBuffer,
                        offset: 0,
                        count: 4,
                        linkedTokenSource.Token
                    ).ConfigureAwait(false);

                    // A serial read can return fewer bytes than asked for, so the loop repeats
                    // until all 4 header bytes have arrived.
                    while (headerBytesReadCount < 4)
                    {
                        headerBytesReadCount += await _virtualComPort.PortStream.ReadAsync(
                            _readBuffer,
                            headerBytesReadCount,
                            4 - headerBytesReadCount,
                            linkedTokenSource.Token
                        ).ConfigureAwait(false);
                    }

                    // The header is parsed from the first 4 bytes of the shared buffer. The
                    // payload is then read in directly after it.
                    var fourByteHeader = new BluegigaHeader(_readBuffer);
                    var remainingBytesToRead = fourByteHeader.DataLength;

                    while (remainingBytesToRead > 0)
                    {
                        // The offset moves forward by the bytes already read. For example, with
                        // DataLength 10 and 6 bytes still to read, the next read goes to offset 4
                        // + 4 = 8.
                        remainingBytesToRead -= await _virtualComPort.PortStream.ReadAsync(
                            _readBuffer,
                            offset: 4 + (fourByteHeader.DataLength - remainingBytesToRead),
                            remainingBytesToRead,
                            linkedTokenSource.Token
                        ).ConfigureAwait(false);
                    }

                    var responseMemory = _readBuffer.AsMemory(0, 4 + fourByteHeader.DataLength);

                    // The message is copied out of _readBuffer because the next read overwrites
                    // that buffer.
                    responseMemory = responseMemory.ToArray();

                    var message = new BluegigaMessage(in fourByteHeader, in responseMemory);
                    var isProtocolError = false;

                    // Responses and System ProtocolError events both complete the pending request.
                    // A protocol error is reported as the reply to whatever command is
                    // outstanding.
                    if (!fourByteHeader.IsEvent || (isProtocolError =
                            fourByteHeader.CommandClass == CommandClassId.System &&
                            fourByteHeader.CommandCode == (byte)SystemEvent.ProtocolErrorDetected))
                    {
                        // This response was from a request, so attach it to the outstanding task completion source.
                        using var _ = await _requestResponseTransactionLock.LockAsync(linkedTokenSource.Token)
                            .ConfigureAwait(false);

                        if (_pendingResponse)
                        {
                            // A reply whose class or command code differs from the request fails
                            // the request instead of being returned. The pending state is still
                            // cleared after this.
                            if (!isProtocolError && (_requestClassId != message.Header.CommandClass ||
                                                     _requestCommandId != message.Header.CommandCode))
                            {
                                _logger.Warn($"Received an unexpected response {message}.");

                                _responseMessageTaskSource?.TrySetException(new BluegigaProtocolException(
                                    ProtocolErrorId.UnexpectedResponse,
                                    $"The request was for class {_requestClassId} and id " +
                                    $"{_requestClassId.GetCommandIdAsEnumeration(_requestCommandId)} but the response was for class " +
                                    $"{message.Header.CommandClass} and id {message.Header.CommandClass.GetCommandIdAsEnumeration(message.Header.CommandCode)}"));
                            }
                            else if (isProtocolError &&
                                     message.TryGenerateExceptionForProtocolErrorEventIfRequired(_logger,
                                         out var genericProtocolException))
                            {
                                // A protocol error event fails the request only when it produces
                                // an exception. Otherwise the event is returned as the result.
                                _responseMessageTaskSource?.TrySetException(genericProtocolException);
                            }
                            else
                            {
                                _responseMessageTaskSource?.TrySetResult(message);
                            }

                            // Only the first matching message is taken. Later replies with no
                            // pending request are logged and dropped.
                            _pendingResponse = false;
                        }
                        else
                        {
                            _logger.Warn(
                                $"Received an unexpected response {message} with no outstanding requests.");
                        }

                        // Responses and protocol errors are not dispatched as events.
                        continue;
                    }

                    // This response was an event from the target device, post it to the response dispatcher task.
                    if (fourByteHeader.IsEvent)
                    {
                        // Enqueueing hands the event to the dispatcher task, so a slow listener
                        // does not hold up the port.
                        await _eventDispatcherQueue.EnqueueAsync(
                            message, linkedTokenSource.Token).ConfigureAwait(false);
                    }
                }
                catch (InvalidOperationException ioe)
                {
                    // An InvalidOperationException after cancellation is treated as a normal stop.
                    if (linkedTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    // If the stream is closed, the caller might want us to attempt to re-open it.
                    await HandleUnderlyingSerialStreamFailedAsync(ioe).ConfigureAwait(false);

                    // The exception has already been recorded in _readerTaskExceptionSource for
                    // the next send. It is rethrown so that the reader task ends faulted.
                    throw;
                }
                catch (IOException ioe)
                {
                    // End-of-stream on disposal doesn't necessarily match a cancelled token...
                    if (linkedTokenSource.IsCancellationRequested && !_virtualComPort.IsOpen)
                    {
                        return;
                    }

                    await HandleUnderlyingSerialStreamFailedAsync(ioe).ConfigureAwait(false);

                    throw;
                }
                catch (OperationCanceledException)
                {
                    // Cancellation through the drainer or disposal token ends the loop without
                    // marking a fault.
                    break;
                }
                catch (Exception ex)
                {
                    await HandleUnderlyingSerialStreamFailedAsync(ex)
                        .ConfigureAwait(false);

                    throw;
                }
            }
        }

        /// <summary>
        ///     Attempts to recover the serial port from an errored-out state after the first attempt encounters an exception.
        /// </summary>
        /// <param name="cancellationToken">The token used to cancel recovery operations.</param>
        private async Task AttemptRecoveryOfReaderTaskAsync(CancellationToken cancellationToken)
        {
            // The cancellation token covers only the pauses between attempts. Each attempt itself
            // is bounded by _initialRecoveryRetryDuration.
            using var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                _disposalTokenSource.Token);

            var token = linkedToken.Token;
            var recovered = false;

            // To decide to recover or not, this call must be made while locked on _requestResponseTransactionLock
            // to ensure only one call to this can be active at a given time.
            try
            {
                do
                {
                    // The count is never reset, so at most MaximumRecoveryTaskAttempts attempts,
                    // which is 5, are made over the lifetime of this instance. Only the first
                    // attempt passes false, which waits on the existing reader instead of
                    // restarting it.
                    recovered = await AttemptRecoveryOfReaderTaskAsync(_currentRecoveryRetryCount++ > 0)
                        .ConfigureAwait(false);

                    if (!recovered)
                    {
                        await Task.Delay(_initialRecoveryRetryDuration, token)
                            .ConfigureAwait(false);
                    }
                } while (!recovered && _currentRecoveryRetryCount < MaximumRecoveryTaskAttempts);

                if (!recovered)
                {
                    // If the method returns early when the retry limit is exceeded, rethrow the exception
                    // that has caused the underlying reader task to terminate.
                    await _readerTaskExceptionSource.Task.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation and disposal errors caused by disposal are swallowed here. The send
                // then goes on and reports disposal itself.
                if (_disposalTokenSource.IsCancellationRequested)
                {
                    return;
                }

                throw;
            }
            catch (ObjectDisposedException)
            {
                if (_disposalTokenSource.IsCancellationRequested)
                {
                    return;
                }

                throw;
            }
        }

        /// <summary>
        ///     Continually dispatches events received to listeners asynchronously, to avoid bogging down or potentially
        ///     deadlocking the actual BGAPI port-reading code due to running code on top of the reading thread.
        /// </summary>
        private async Task DispatchBluegigaEventsAsync()
        {
            while (true)
            {
                try
                {
                    BluegigaMessage eventMessage;

                    try
                    {
                        // Wait for the next Bluegiga event to be raised.
                        eventMessage = await _eventDispatcherQueue
                            .DequeueAsync(_disposalTokenSource.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }

                    // Dispatch the event to the subscriber(s).
                    EventReceived?.Invoke(this, eventMessage);
                }
                catch (Exception ex)
                {
                    // A listener that throws is logged, and dispatching continues for later
                    // events.
                    _logger.Warn(
                        $"Caught unhandled exception {ex.Message} invoking Bluegiga event message handler.",
                        ex
                    );
                }
            }
        }

        /// <summary>
        ///     Disposes of the port reader task, disposes of the underlying COM port, and cancels the event dispatcher task.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (_disposalTokenSource.IsCancellationRequested)
            {
                return;
            }

            // The token is cancelled before taking the API lock so that a send waiting on a reply
            // wakes up and releases the lock.
            _disposalTokenSource.Cancel();
            using var apiLockHandle = await _apiLock.LockAsync().ConfigureAwait(false);

            _eventDispatcherQueue.CompleteAdding();

            try
            {
                // Disposing the port ends any blocked read, so the reader task can finish before
                // it is awaited below.
                _virtualComPort?.Dispose();
            }
            catch
            {
                // no-op. Handle being disposed, or throw.
            }

            if (_portReaderTask != null)
            {
                try
                {
                    await _portReaderTask.ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    _logger.Warn($"Caught {ex.Message} waiting for the Bluegiga port reader task to spin down.", ex);
                }
            }
        }

        /// <summary>
        /// Stops the reader so that other code can take over the serial stream. It does nothing if
        /// the reader is not running, is already paused, or the instance is disposed.
        /// </summary>
        public async Task PauseResponseConsumerTaskAsync()
        {
            using var apiLockHandle = await _apiLock.LockAsync().ConfigureAwait(false);

            if (_portReaderTask is null ||
                _virtualComPort?.IsOpen != true ||
                _disposalTokenSource.IsCancellationRequested ||
                _responseDrainerTokenSource.IsCancellationRequested ||
                _portReaderTask.IsFaulted || _portReaderTask.IsCompleted)
            {
                return;
            }

            // The reader is cancelled first, so that it does not treat the reply to the request
            // below as a response.
            _responseDrainerTokenSource.Cancel();

            var eventDisableRequest = new byte[] { byte.MinValue, byte.MinValue, byte.MinValue, 1 };

            await _virtualComPort.PortStream.WriteAsync(eventDisableRequest, 0, eventDisableRequest.Length).ConfigureAwait(false);

            // The reader has finished once this completes. OpenAsync will then start a new reader
            // with a new drainer token.
            await _portReaderTask.ConfigureAwait(false);
        }

        #region Reader Task Exception Handling

        /// <summary>
        ///     Handles the serial stream failing to read or write, recovering the serial port as appropriate.
        /// </summary>
        /// <param name="ex">The exception that was caught.</param>
        /// <returns>A dispatch task.</returns>
        private async Task HandleUnderlyingSerialStreamFailedAsync(Exception ex)
        {
            _logger.Debug($"Caught {ex.Message} in the Bluegiga serial port reader task routine.", ex);

            // The fault is recorded before taking the transaction lock, so a recovery attempt that
            // holds the lock can still see it. The pending reply is failed under the lock so it
            // cannot interleave with a send that is setting up its pending reply.
            _readerTaskExceptionSource.TrySetException(ex);
            using var _ = await _requestResponseTransactionLock.LockAsync().ConfigureAwait(false);
            // A send that is waiting on a reply fails at once with the reader's exception instead
            // of waiting for its timeout.
            _responseMessageTaskSource?.TrySetException(ex);
        }

        /// <summary>
        ///     Attempts to restart the port reader task, reopening the serial port as appropriate.
        /// </summary>
        /// <param name="resetTask">
        ///     A value indicating whether to reset the port reader task.
        ///     This is only used if we know the task has completed.
        /// </param>
        /// <returns>A value indicating whether the COM port reader was successfully recovered.</returns>
        private async Task<bool> AttemptRecoveryOfReaderTaskAsync(bool resetTask)
        {
            if (resetTask)
            {
                _logger.Info($"Beginning COM port reader task recovery attempt {_currentRecoveryRetryCount} of {MaximumRecoveryTaskAttempts}, the lifetime retry count has not been exceeded.");

                // The COM port device might have gotten closed..
                try
                {
                    // A failure to reopen marks this attempt as failed. The caller then waits and
                    // retries.
                    if (!_virtualComPort.IsOpen)
                    {
                        _virtualComPort.Open();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error($"Caught exception attempting to open COM port {_virtualComPort.PortLabel} in the reader task recovery routine.", ex);
                    _readerTaskExceptionSource.TrySetException(ex);

                    return false;
                }
            }

            var throwDisposedExceptionIfNeeded = false;

            try
            {
                if (resetTask)
                {
                    _readerTaskExceptionSource = new TaskCompletionSource<BluegigaMessage>(
                        TaskCreationOptions.RunContinuationsAsynchronously);

                    if (_responseDrainerTokenSource.IsCancellationRequested)
                    {
                        _responseDrainerTokenSource.Dispose();
                        _responseDrainerTokenSource = new CancellationTokenSource();
                    }

                    // A restarted reader that is still running after _initialRecoveryRetryDuration
                    // counts as recovered.
                    _portReaderTask = Task.Run(ReadBluegigaResponsesAsync, _disposalTokenSource.Token);
                }

                // Without a reset, this waits on the existing reader until it ends, with no time
                // limit.
                await (resetTask ? Task.WhenAny(_portReaderTask!, _readerTaskExceptionSource.Task) : _portReaderTask!)
                    .WithTimeout(resetTask ? _initialRecoveryRetryDuration : Timeout.InfiniteTimeSpan)
                    .ConfigureAwait(false);

                // This branch here can only occur if resetTask is false, since it will throw for cancellation
                // when the disposal token source is expended, and true otherwise.
            }
            catch (TimeoutException)
            {
                // The timeout means the reader is still running, which is the success condition.
                if (resetTask)
                {
                    _logger.Info($"The COM port reader task on {_virtualComPort.PortLabel} has recovered sufficiently to read from the COM port without error.");
                    return true;
                }
            }
            catch (OperationCanceledException)
            {
                throwDisposedExceptionIfNeeded = true;
            }
            catch (InvalidOperationException)
            {
                throwDisposedExceptionIfNeeded = true;
            }
            catch (Exception)
            {
                // no-op
            }

            // Cancellation or invalid-operation errors are turned into disposal only when the
            // instance really is being disposed.
            if (throwDisposedExceptionIfNeeded && _disposalTokenSource.IsCancellationRequested)
            {
                // Converting from the private token source to this...
                throw new ObjectDisposedException(
                    "BluegigaMessageApi instance is disposed, cannot send a new request.");
            }

            // If we still haven't succeeded, try to reset the underlying exception again. We do this to ensure that the check
            // in the API will encounter a fault.
            if (_readerTaskExceptionSource.TrySetException(new InvalidOperationException(
                    "The recovery attempt failed but the reader task exception source was not set.")))
            {
                _logger.Debug("A sanity check to set the class field storing the reader task exception was hit, investigate why.");
            }

            return false;
        }

        #endregion
    }
}
