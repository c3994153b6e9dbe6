using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Logging;
using Nito.AsyncEx;
using OpenTok;
using PRINOZO.Common.Extensions.System;

namespace ProFit.RemoteProgramming
{
    /// <summary>
    /// Class ThreadPoolOpenTokDispatcher.
    /// </summary>
    public sealed class ThreadPoolOpenTokDispatcher : IDispatcher
    {
        private bool _disposed;

        /// <summary>
        /// Used to by the dispatcher to end the dispatcherTask indefinitely and is called back on dispose
        /// </summary>
        private readonly CancellationTokenSource _endDispatcherTaskTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Contains all the actions to be dispatched
        /// </summary>
        private readonly AsyncProducerConsumerQueue<Action> _dispatcherQueue = new AsyncProducerConsumerQueue<Action>();

        /// <summary>
        /// The optional synchronization context to post the event dispatches to.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;

        /// <summary>
        /// Sends the work asynchronously if asynchronous to the work being queued
        /// </summary>
        private readonly bool _sendWorkToOptionalContextAsynchronously;

        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadPoolOpenTokDispatcher" /> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="optionalSynchronizationContext">The synchronization context back to which is posted the
        /// event dispatches.  Need not be a UI thread. Can be null.</param>
        /// <param name="sendWorkToOptionalContextAsynchronously">by default, the context will wait until the work has completed before moving on to the next item in the queue. You can specify to handle the work asynchronously</param>
        public ThreadPoolOpenTokDispatcher(ICategorizedLogger logger, SynchronizationContext optionalSynchronizationContext = null,
            bool sendWorkToOptionalContextAsynchronously = false)
        {
            _logger = logger.ThrowIfNull(nameof(logger));
            _synchronizationContext = optionalSynchronizationContext;
            _sendWorkToOptionalContextAsynchronously = sendWorkToOptionalContextAsynchronously;

            // Start our action adding and executing thread. Put it on the thread pool explicitly.
            Task.Run(async () =>
            {
                try
                {
                    // A single consumer loop drains the queue, so queued work runs strictly in
                    // enqueue order, one item at a time.
                    while (await _dispatcherQueue.OutputAvailableAsync(_endDispatcherTaskTokenSource.Token).ConfigureAwait(false))
                    {
                        Action dispatchedWork = null;
                        try
                        {
                            // Dequeue can still fail after output was reported available if the
                            // queue was completed in between.
                            dispatchedWork = await _dispatcherQueue.DequeueAsync(_endDispatcherTaskTokenSource.Token).ConfigureAwait(false);
                        }
                        catch (InvalidOperationException)
                        {
                            // Queue has been marked as completed, so dequeue could not return items.
                            return;
                        }

                        try
                        {
                            if (_synchronizationContext != null)
                            {
                                if (_sendWorkToOptionalContextAsynchronously)
                                {
                                    // Post our event to the passed-in synchronization context without waiting
                                    // for it to complete.
                                    _synchronizationContext.Post(x => { dispatchedWork(); }, null);
                                }
                                else
                                {
                                    // Send our event on the passed-in synchronization context (presumably the UI 
                                    // thread), and wait until it completes. Don't just "Post," because dispatches
                                    // must happen in order.
                                    _synchronizationContext.Send(dispatchedWork);
                                }
                            }
                            else
                            {
                                // Execute the event handler on the thread pool.
                                dispatchedWork();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Handler exceptions are logged and swallowed so one failing handler
                            // does not stop later dispatches.
                            _logger.Warn("OpenTok dispatcher caught unhandled exception " + ex.Message, ex);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    //thrown by _dispatcherQueue.OutputAvailableAsync(_endDispatcherTaskTokenSource.Token);
                }
            });
        }

        /// <inheritdoc />
        public void DispatchEvent(object sender, EventHandler handler)
        {
            // After Dispose, or for a null handler, the event is dropped silently instead of being
            // queued.
            if (_endDispatcherTaskTokenSource.IsCancellationRequested || handler == null)
            {
                return;
            }

            try
            {
                // The sender and EventArgs.Empty are captured now, so the handler sees them even
                // though it runs later on another thread.
                _dispatcherQueue.Enqueue(() => handler(sender, EventArgs.Empty));
            }
            catch (InvalidOperationException)
            {
                //queue has been marked completed, don't try and dispatch
                return;
            }
        }

        /// <inheritdoc />
        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            if (_endDispatcherTaskTokenSource.IsCancellationRequested || handler == null)
            {
                return;
            }

            try
            {
                _dispatcherQueue.Enqueue(() => handler(sender, args));
            }
            catch (InvalidOperationException)
            {
                //queue has been marked completed, don't try and dispatch
                return;
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            if (!_disposed)
            {
                // Cancelling first ends the consumer loop immediately, so queued but not yet run
                // work is discarded rather than drained.
                _endDispatcherTaskTokenSource.Cancel();
                _dispatcherQueue.CompleteAdding();
                _disposed = true;
            }
        }
    }
}
