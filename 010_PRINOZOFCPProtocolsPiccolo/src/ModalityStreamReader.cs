using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Programmers.Connection;
using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// This class encapsulates the operations necessary to start and stop a multimodal data stream for a single type of modality (e.g., pulse
    /// oximetry, actigraphy, histogram, event marker, etc.), while also passing along notifications from firmware to its owner.
    /// </summary>
    public sealed class ModalityStreamReader : IModalityStreamReader
    {
        private readonly IBleDeviceConnection _bleDeviceConnection;
        private readonly IMmStartRecordsRequestV2Command _startRecordsRequestCommand;
        private readonly IMmStopRecordsRequestV2Command _stopRecordsRequestCommand;
        private readonly IPiccoloMultimodalServiceNotifier _notifier;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Guards _streamsInProgress and the sending of start and stop commands.
        /// </summary>
        private readonly AsyncLock _streamInProgressLock = new AsyncLock();
        /// <summary>
        /// If a record stream is active, this field dictates how many active streams there are.
        /// </summary>
        private int _streamsInProgress;
        /// <summary>
        /// Guards reading and replacing _activeStreamCancellationTokenSource.
        /// </summary>
        private readonly AsyncLock _connectedStateLock = new AsyncLock();
        private CancellationTokenSource _activeStreamCancellationTokenSource = new CancellationTokenSource();
        private readonly object _disposeLock = new object();
        /// <summary>
        /// Flag that indicates if this instance has been disposed.
        /// </summary>
        private bool _isDisposed;

        public ModalityStreamReader(
            OperableModalityIdentifiers modality,
            IBleDeviceConnection bleDeviceConnection,
            IPiccoloMultimodalServiceNotifier piccoloMultimodalServiceNotifier,
            IMmStartRecordsRequestV2Command startRecordsRequestCommand,
            IMmStopRecordsRequestV2Command stopRecordsRequestCommand,
            ICategorizedLogger categorizedLogger)
        {
            Modality = modality;
            _bleDeviceConnection = bleDeviceConnection.ThrowIfNull(nameof(bleDeviceConnection));
            _notifier = piccoloMultimodalServiceNotifier;
            _startRecordsRequestCommand = startRecordsRequestCommand.ThrowIfNull(nameof(startRecordsRequestCommand));
            _stopRecordsRequestCommand = stopRecordsRequestCommand.ThrowIfNull(nameof(stopRecordsRequestCommand));
            _logger = categorizedLogger.ThrowIfNull(nameof(categorizedLogger));

            _bleDeviceConnection.Connected += OnConnected;
            _bleDeviceConnection.Disconnected += OnDisconnected;
        }

        /// <summary>
        /// The Modality that this reader was constructed to start and stop a record stream for.
        /// </summary>
        public OperableModalityIdentifiers Modality { get; }

        /// <summary>
        /// Instructs the firmware to start providing multimodal records for the <see cref="Modality"/> and returns an IAsyncEnumerable<typeparamref name="IMultimodalNotification"/>
        /// view of the firmware notifications.
        /// </summary>
        /// <param name="startingSequenceNumber">
        /// Optional, this is the sequence number of the first record to be sent by the firmware at the start of
        /// the notification stream. If not provided, the firmware will start notifications after the most recently queued record.
        /// </param>
        /// <param name="cancellationToken">Optional CancellationToken that can cancel an active multimodal data stream.</param>
        /// <returns>
        /// This <see cref="IAsyncEnumerable{T}"/> instance executes a while loop that will yield each new notification sent by firmware as a return value of
        /// type <typeparamref name="IMultimodalNotification"/>. The while loop will exit and return false after a stop notification is received from firmware,
        /// there is a request cancellation, or this <see cref="ModalityStreamReader"/> is disposed.
        /// </returns>
        public IAsyncEnumerable<IMultimodalNotification> RequestRecordsContinuousAsync(uint? startingSequenceNumber, CancellationToken cancellationToken = default)
        {
            return RequestRecordsAsync(isContinuous: true, startingSequenceNumber, numberOfRecordsToRead: null, cancellationToken);
        }

        /// <summary>
        /// Instructs the firmware to provide the specified number of multimodal records for the Modality and returns an IAsyncEnumerable<typeparamref name="IMultimodalNotification"/>
        /// view of the firmware notifications.
        /// </summary>
        /// <param name="startingSequenceNumber">
        /// Optional, this is the sequence number of the first record to be sent by the firmware at the start of
        /// the notification stream. If not provided, the firmware will start notifications after the most recently queued record.
        /// </param>
        /// <param name="numberOfRecordsToRead">(required) Number of multimodal records to be written to the specified modality</param>
        /// <param name="cancellationToken">Optional CancellationToken that can cancel an active multimodal data stream.</param>
        /// <returns>
        /// This <see cref="IAsyncEnumerable{T}"/> instance executes a while loop that will yield each new notification sent by firmware as a return value of
        /// type <typeparamref name="IMultimodalNotification"/>. The while loop will exit and return false after a stop notification is received from firmware,
        /// there is a request cancellation, or this <see cref="ModalityStreamReader"/> is disposed.
        /// </returns>
        public IAsyncEnumerable<IMultimodalNotification> RequestRecordsNonContinuousAsync(uint? startingSequenceNumber, int? numberOfRecordsToRead, CancellationToken cancellationToken = default)
        {
            if (numberOfRecordsToRead.HasValue)
            {
                // Limits the count to 1 through 65535, matching the 16-bit field used by the start
                // command.
                numberOfRecordsToRead.Value.ThrowIfOutOfBounds(nameof(numberOfRecordsToRead), 1, 65535);
            }
            return RequestRecordsAsync(isContinuous: false, startingSequenceNumber, numberOfRecordsToRead, cancellationToken);
        }

        private async IAsyncEnumerable<IMultimodalNotification> RequestRecordsAsync(
            bool isContinuous,
            uint? startingSequenceNumber,
            int? numberOfRecordsToRead,
            [System.Runtime.CompilerServices.EnumeratorCancellation]
            CancellationToken cancellationToken)
        {
            var notificationQueue = new AsyncProducerConsumerQueue<IMultimodalNotification>();
            // Runs on the notifier's thread; only records of this reader's modality are queued,
            // one queue per call.
            void HandleNotificationReceivedEvent(object sender, IMultimodalNotification e)
            {
                if (e.ModalityIdentifier == Modality)
                {
                    notificationQueue.Enqueue(e);
                }
            }

            // Records whether the stream ended on its own; the finally block uses this to skip a
            // redundant stop command.
            var mostRecentRecordWasReceived = false;
            // Stays -1 if the start command never returned, which is what the finally block then
            // logs.
            var requestId = -1;
            // Set only once this call has incremented the stream count, so the finally block
            // decrements only what this call added.
            var streamCounted = false;
            try
            {
                CancellationToken activeStreamCancellationToken;
                // The token is read under the lock so a concurrent OnConnected cannot swap the
                // source between the check and the read.
                using (await _connectedStateLock.LockAsync().ConfigureAwait(false))
                {
                    // A source canceled by a disconnect or Dispose stays canceled until
                    // OnConnected replaces it, so no stream starts while disconnected.
                    if (_activeStreamCancellationTokenSource.IsCancellationRequested)
                    {
                        _logger.Info($"{nameof(RequestRecordsAsync)} (modality {Modality}): The BLE device is disconnected or this instance is disposed, returning an empty collection.");
                        yield break;
                    }
                    activeStreamCancellationToken = _activeStreamCancellationTokenSource.Token;
                }

                lock (_disposeLock)
                {
                    if (_isDisposed)
                    {
                        _logger.Info($"{nameof(RequestRecordsAsync)} (modality {Modality}): The reader instance is disposed, returning an empty collection.");
                        yield break;
                    }
                }

                // Links the reader's shared token with the caller's, so a disconnect, Dispose or
                // the caller can each end the stream.
                using (var linkedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(activeStreamCancellationToken, cancellationToken))
                {
                    cancellationToken = linkedCancellationTokenSource.Token;

                    // Subscribed before the start command is sent, so notifications that arrive
                    // right after the start are queued and not lost.
                    _notifier.MultimodalNotificationReceived += HandleNotificationReceivedEvent;

                    // Serializes start commands and the stream count, so two callers on this
                    // reader never start concurrently and each sees a consistent count.
                    using (await _streamInProgressLock.LockAsync(cancellationToken).ConfigureAwait(false))
                    {
                        // The cast assumes the count fits in 16 bits, which the non-continuous
                        // entry point checks as 1 to 65535; the continuous path passes null.
                        requestId = await _startRecordsRequestCommand.StartRecordsRequestAsync(Modality, isContinuous, startingSequenceNumber, (ushort?)numberOfRecordsToRead, cancellationToken).ConfigureAwait(false);
                        ++_streamsInProgress;
                        streamCounted = true;
                        _logger.Debug($"Started multimodal stream of type {Modality}. Request ID: {requestId}. Streams in progress: {_streamsInProgress}");
                    }

                    var totalNotificationsReceived = 0;
                    while (!cancellationToken.IsCancellationRequested && !mostRecentRecordWasReceived)
                    {
                        var multimodalNotification = await notificationQueue.DequeueAsync(cancellationToken).ConfigureAwait(false);
                        // Ends the stream when firmware cancels this request or a newer request
                        // for the same modality appears; the check still falls through, so a
                        // cancel notice for this request also ends the loop below.
                        if ((multimodalNotification.RequestId == requestId && multimodalNotification.IsCanceled) || multimodalNotification.IsNewerThan(requestId))
                        {
                            // Cancelling the linked source stops the loop and makes the final
                            // check throw, so the caller sees an OperationCanceledException
                            // instead of a silent end.
                            linkedCancellationTokenSource.Cancel();
                            if (multimodalNotification.IsCanceled)
                            {
                                _logger.Warn($"{Modality} multimodal stream (Request ID {requestId}) has been canceled by a stop request. Streams in progress: {_streamsInProgress}");
                            }
                            else
                            {
                                _logger.Warn($"{Modality} multimodal stream (Request ID {requestId}) has been replaced by another stream of the same modality (Request ID {multimodalNotification.RequestId}). Streams in progress: {_streamsInProgress}");
                            }
                        }

                        // Notifications for older or other requests share the queue through the
                        // modality filter and are dropped here.
                        if (multimodalNotification.RequestId != requestId)
                        {
                            _logger.Debug($"Skipping multimodal notification of type {Modality}. Expected Request ID: {requestId}. Notification Request ID: {multimodalNotification.RequestId}. Streams in progress: {_streamsInProgress}");
                            continue;
                        }

                        if (multimodalNotification.Record != null && multimodalNotification.RequestId == requestId)
                        {
                            totalNotificationsReceived++;
                            yield return multimodalNotification;
                        }

                        // This stream will be concluded if firmware sends a request cancellation or canceled the stream, or if this modality stream received all of the records requested for a non-continuous stream.
                        mostRecentRecordWasReceived = multimodalNotification.IsCanceled || (!isContinuous && multimodalNotification.HasMostRecentRecordBeenProvided) || totalNotificationsReceived == numberOfRecordsToRead;
                    }

                    _logger.Debug($"No more notifications available for multimodal stream of type {Modality}. Request ID: {requestId}. Streams in progress: {_streamsInProgress}. Cancellation requested: {cancellationToken.IsCancellationRequested}");
                    // Turns an ended-by-cancellation stream into an exception, while a stream
                    // ended by a final record ends the enumeration normally.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            finally
            {
                _notifier.MultimodalNotificationReceived -= HandleNotificationReceivedEvent;

                // Taken without the caller's token, since that token is usually already canceled
                // here and the count must still be decremented.
                using (await _streamInProgressLock.LockAsync().ConfigureAwait(false))
                {
                    // Clamped at zero because OnDisconnected and Dispose can reset the count to
                    // zero while this stream is still running; without the clamp the later
                    // decrement would go negative and block the stop command for every future
                    // stream.
                    if (streamCounted)
                    {
                        _streamsInProgress = Math.Max(_streamsInProgress - 1, 0);
                    }
                    _logger.Debug($"{nameof(ModalityStreamReader)} of type {Modality}: decremented {nameof(_streamsInProgress)} to {_streamsInProgress} at the conclusion of stream for Request ID {requestId}.");

                    var isConnected = await _bleDeviceConnection.IsConnectedAsync().ConfigureAwait(false);
                    // A stop command is sent only by the last stream to end, only if it ended
                    // early (not by a final or canceled record), and only while connected and not
                    // disposed; otherwise one caller ending would stop a stream another caller
                    // still reads.
                    if (_streamsInProgress == 0 && !mostRecentRecordWasReceived && !_isDisposed && isConnected)
                    {
                        _logger.Info($"{nameof(ModalityStreamReader)}.{nameof(RequestRecordsAsync)}: stopping a multimodal stream of type {Modality}.");
                        try
                        {
                            await _stopRecordsRequestCommand.StopRecordsRequestAsync(Modality).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Exception while sending stop records request command for modality {Modality}, {ex.Message}", ex);
                        }
                    }
                }
            }
        }

        private void OnDisconnected(object sender, BluetoothDeviceDisconnectedEventArgs e)
        {
            using (_connectedStateLock.Lock())
            {
                _logger.Debug($"Executing {nameof(ModalityStreamReader)}.{nameof(OnDisconnected)} for type {Modality}.");
                // Ends every active stream of this reader and blocks new ones until the next
                // connection.
                _activeStreamCancellationTokenSource.Cancel();
            }

            // If a stream was in the middle of executing when the connection (but not perhaps the Piccolo executable firmware) were reset, the value of this._streamsInProgress is no longer reliable.
            // This function is only called after a disconnection, and we will perform the reset here instead of the ending of the while loop where it would occur during normal operation.
            using (_streamInProgressLock.Lock())
            {
                // The streams that were running will still decrement in their finally blocks,
                // which the clamp there absorbs.
                _streamsInProgress = 0;
            }
        }

        private void OnConnected(object sender, EventArgs e)
        {
            using (_connectedStateLock.Lock())
            {
                _logger.Debug($"Executing {nameof(ModalityStreamReader)}.{nameof(OnConnected)}.");
                // The source is replaced only after a cancellation, so streams started while
                // connected keep their token.
                if (_activeStreamCancellationTokenSource.IsCancellationRequested)
                {
                    _activeStreamCancellationTokenSource = new CancellationTokenSource();
                }
            }
        }

        public void Dispose()
        {
            lock (_disposeLock)
            {
                if (_isDisposed)
                {
                    return;
                }

                // Unsubscribed first so a reconnect during disposal cannot create a new,
                // uncanceled source.
                _bleDeviceConnection.Disconnected -= OnDisconnected;
                _bleDeviceConnection.Connected -= OnConnected;

                using (_connectedStateLock.Lock())
                {
                    _activeStreamCancellationTokenSource.Cancel();
                }
                // If a multimodal stream is currently active (meaning that _requestRecordsAsync is active) this will allow that stream to gracefully end by issueing a stop request command.
                // this._streamsInProgress may be (and will likely be) nonzero at the time of Dispose if a multimodal stream is in the middle of executing.
                using (_streamInProgressLock.Lock())
                {
                    // A stop is sent only if streams are running; the streams' own finally blocks
                    // skip the stop once disposed.
                    if (_streamsInProgress > 0)
                    {
                        try
                        {
                            if (_bleDeviceConnection.IsConnected()) // If we're still connected (e.g. the reason for the disposal is not due to a connection loss), issue this stop command.
                            {
                                _logger.Info($"{nameof(ModalityStreamReader)} disposal: stopping a multimodal stream of type {Modality}.");
                                // Blocks until the stop command completes, since Dispose is
                                // synchronous and the lock must be held while it runs.
                                _stopRecordsRequestCommand.StopRecordsRequestAsync(Modality).AwaitSynchronously();
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.Warn($"Exception while disposing {nameof(ModalityStreamReader)}.", ex);
                        }
                    }
                    _streamsInProgress = 0;

                    // Set under the count lock, so a stream's finally block that reads it under
                    // the same lock sees a settled value.
                    _isDisposed = true;
                }
            }
        }
    }
}
