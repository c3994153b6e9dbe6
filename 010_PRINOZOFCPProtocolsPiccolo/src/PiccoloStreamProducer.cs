using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;

using Nito.AsyncEx;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     A class for which all devices producing data stream responses on a Piccolo port will implement to push stream data.
    /// </summary>
    public class PiccoloStreamProducer : IPiccoloStreamProducer
    {
        /// <summary>
        ///     A <see cref="object"/> to provide thread-safety for structures using this class.
        /// </summary>
        private readonly object _pendingConsumerTasksHashSetLock = new object();

        /// <summary>
        /// Each waiting consumer puts one completion source here, and a dispatch completes all of
        /// them and clears the set, so every payload reaches each waiting consumer only once.
        /// </summary>
        private readonly HashSet<TaskCompletionSource<IReadOnlyList<byte>>> _consumerTasksHashset = new HashSet<TaskCompletionSource<IReadOnlyList<byte>>>();
        private readonly CancellationTokenSource _streamDisposedTokenSource = new CancellationTokenSource();
        private readonly AsyncManualResetEvent _streamClosedEvent = new AsyncManualResetEvent(false);
        private bool _disposed;

        /// <summary>
        ///     Called whenever a stream response is received from the port for this service type.
        /// </summary>
        /// <param name="responsePayload">The payload associated with a data response back from the device for the subscribed service.</param>
        public void DispatchStreamingResponse(IReadOnlyList<byte> responsePayload)
        {
            responsePayload.ThrowIfNull(nameof(responsePayload));

            // This check happens outside the lock; a dispatch racing with Dispose may still
            // complete sources that Dispose would otherwise fail.
            if (_disposed)
            {
                throw new ObjectDisposedException("PiccoloStreamProducer is disposed");
            }

            lock (_pendingConsumerTasksHashSetLock)
            {
                foreach (var responsePayloadTaskCompletionSource in _consumerTasksHashset)
                {
                    // The sources run their continuations asynchronously, so completing them under
                    // the lock does not run consumer code inline.
                    responsePayloadTaskCompletionSource.TrySetResult(responsePayload);
                }

                // Consumers that were not waiting at dispatch time miss this payload; nothing is
                // buffered.
                _consumerTasksHashset.Clear();
            }
        }

        /// <summary>
        ///     Gets an <see cref="IAsyncEnumerable{IReadOnlyList{Byte}}"/> to enumerate stream responses.
        /// </summary>
        /// <param name="cancellationToken">
        ///     An optional cancellation token which may be used to cancel waiting for a new response on the stream.
        /// </param>
        /// <returns>An <see cref="IAsyncEnumerable{IReadOnlyList{Byte}}"/> to enumerate stream responses.</returns>
        public async IAsyncEnumerable<IReadOnlyList<byte>> GetStreamAsync([EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            // This is checked only when enumeration starts; a close that happens later is caught
            // by the wait below.
            if (_streamClosedEvent.IsSet)
            {
                throw new InvalidOperationException("The stream is not open.");
            }

            while (true)
            {
                TaskCompletionSource<IReadOnlyList<byte>> responsePayloadTaskCompletionSource = null;
                try
                {
                    // The source is registered before waiting, so a payload dispatched during the
                    // wait is not lost.
                    responsePayloadTaskCompletionSource = new TaskCompletionSource<IReadOnlyList<byte>>(TaskCreationOptions.RunContinuationsAsynchronously);

                    lock(_pendingConsumerTasksHashSetLock)
                    {
                        _consumerTasksHashset.Add(responsePayloadTaskCompletionSource);
                    }

                    IReadOnlyList<byte> response;
                    try
                    {
                        using (var linkedWaitCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _streamDisposedTokenSource.Token))
                        {
                            // Generic Wait Async call to 'wait any' task of whichever Wait Task completes
                            // Need to reference the wait tasks and cancel the linked token to clean up the wait task that did not complete
                            var waitAsyncTask = _streamClosedEvent.WaitAsync(linkedWaitCancellationTokenSource.Token);
                            var waitTask = responsePayloadTaskCompletionSource.Task.WaitAsync(linkedWaitCancellationTokenSource.Token);
                            var task = await Task.WhenAny(waitAsyncTask, waitTask).ConfigureAwait(false);
                            // Cancelling the linked token releases whichever wait lost the race
                            // and keeps it from lingering.
                            linkedWaitCancellationTokenSource.Cancel();
                            if (task == waitTask)
                            {
                                response = await waitTask.ConfigureAwait(false);
                            }
                            else
                            {
                                // Awaiting the finished close-wait task rethrows a cancellation,
                                // if that is what ended it, before the stream-closed error is
                                // raised.
                                await task.ConfigureAwait(false);
                                throw new InvalidOperationException("The stream was closed while waiting for a response.");
                            }
                        }
                    }
                    catch(OperationCanceledException)
                    {
                        // The cancellationToken can be cancelled by the implementer to free the stream loop before the stream closed event was set.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            responsePayloadTaskCompletionSource.TrySetCanceled();
                            yield break;
                        }

                        // A cancellation that did not come from the caller's token must have come
                        // from disposal.
                        throw new ObjectDisposedException("PiccoloStreamProducer is disposed");
                    }

                    yield return response;
                }
                finally
                {
                    // Always remove this task from the stream
                    lock(_pendingConsumerTasksHashSetLock)
                    {
                        // This runs on every exit, including a break or dispose by the consumer,
                        // so abandoned sources do not build up in the set.
                        _consumerTasksHashset.Remove(responsePayloadTaskCompletionSource);
                    }
                }
            }
        }

        /// <summary>
        ///     Sets whether the stream is open or closed. If <see langword="true"/>, data should flow. If <see langword="false"/> calls to
        ///     <see cref="GetStreamAsync(CancellationToken)"/> will throw an exception and the stream will stop.
        /// </summary>
        /// <param name="setStreamOpen">Whether or not the stream should be open.</param>
        public void SetStreamOpen(bool setStreamOpen)
        {
            // Each branch changes the event only on a real transition, so repeated calls with the
            // same value do nothing.
            if (_streamClosedEvent.IsSet && setStreamOpen)
            {
                _streamClosedEvent.Reset();
            }
            else if (!_streamClosedEvent.IsSet && !setStreamOpen)
            {
                _streamClosedEvent.Set();
            }
        }

        /// <summary>
        ///     Disposes managed and optionally managed resources of this class.
        /// </summary>
        /// <param name="disposing">
        ///     True to indicate that this instance is disposing via Dispose being called.
        ///     False to indicate that the instance is disposing via garbage collection.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _disposed = true;

                    // Cancelling first wakes waiting consumers, which then report the producer as
                    // disposed.
                    _streamDisposedTokenSource.Cancel();

                    lock (_pendingConsumerTasksHashSetLock)
                    {
                        foreach (var response in _consumerTasksHashset)
                        {
                            // Set exception on looping stream tasks
                            response.TrySetException(new ObjectDisposedException("PiccoloStreamProducer is disposed"));
                        }
                    }

                    // Consumers may still be inside a linked-token creation that uses this token
                    // source after it has been disposed.
                    _streamDisposedTokenSource.Dispose();
                }
            }
        }

        /// <summary>
        ///     Disposes managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
