using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A utility class that helps with asynchronously publishing items from a queue to one or more subscribers.
    /// </summary>
    /// <typeparam name="T">The type of item to publish.</typeparam>
    public sealed class AsyncQueuedPublication<T> : IAsyncQueuedPublication<T>
    {
        /// <summary>
        /// Exactly one of _asyncCallback and _callback is set, depending on which constructor ran.
        /// The worker uses that to choose the call.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        private readonly AsyncProducerConsumerQueue<T> _publicationQueue = new AsyncProducerConsumerQueue<T>();

        private readonly CancellationTokenSource _callbackTaskTokenSource = new CancellationTokenSource();
        private readonly Task _workerTask;
        private readonly Func<T, CancellationToken, Task> _asyncCallback;
        private readonly Action<T> _callback;

        private int _disposedFlag;

        /// <summary>
        /// Constructs an instance of <see cref="AsyncQueuedPublication{T}"/>.
        /// </summary>
        /// <param name="asyncCallback">The asynchronous callback to invoke </param>
        /// <param name="logger">The logger.</param>
        public AsyncQueuedPublication(Func<T, CancellationToken, Task> asyncCallback, ICategorizedLogger logger)
        {
            _asyncCallback = asyncCallback.ThrowIfNull(nameof(asyncCallback));
            _logger = logger.ThrowIfNull(nameof(logger));
            // The worker starts in the constructor, so the callback may run before the constructor
            // returns once an item is queued. Every field it reads has to be assigned above this
            // line.
            _workerTask = ProcessQueueAsync();
        }

        /// <summary>
        /// Constructs an instance of <see cref="AsyncQueuedPublication{T}"/>.
        /// </summary>
        /// <param name="callback">The callback to invoke </param>
        /// <param name="logger">The logger.</param>
        public AsyncQueuedPublication(Action<T> callback, ICategorizedLogger logger)
        {
            _callback = callback.ThrowIfNull(nameof(callback));
            _logger = logger.ThrowIfNull(nameof(logger));
            _workerTask = ProcessQueueAsync();
        }

        private async Task ProcessQueueAsync()
        {
            // Items are delivered one at a time in queue order. A slow callback delays every later
            // item.
            while (!_callbackTaskTokenSource.IsCancellationRequested)
            {
                try
                {
                    T ea = await _publicationQueue.DequeueAsync(_callbackTaskTokenSource.Token)
                                                  .ConfigureAwait(false);

                    if (_asyncCallback != null)
                    {
                        await _asyncCallback(ea, _callbackTaskTokenSource.Token)
                            .ConfigureAwait(false);
                    }
                    else
                    {
                        _callback(ea);
                    }
                }
                catch (OperationCanceledException) when (_callbackTaskTokenSource.IsCancellationRequested)
                {
                    break;
                }
                catch (OperationCanceledException oce)
                {
                    _logger.Warn($"Caught {oce.Message} from callback in AsyncQueuedPublication", oce);
                }
                catch (Exception e)
                {
                    _logger.Error($"Caught {e.Message} from callback in AsyncQueuedPublication", e);
                }
            }
        }

        /// <summary>
        /// Publishes an item to all listening subscribers.
        /// </summary>
        /// <param name="item">The item to publish.</param>
        public void PublishItem(T item)
        {
            // The queue has no bound, so this enqueue does not wait for the consumer.
            _publicationQueue.Enqueue(item);
        }

        /// <summary>
        /// Publishes an item to all listening subscribers.
        /// </summary>
        /// <param name="item">The item to publish.</param>
        /// <param name="cancellationToken">The cancellation token to cancel publishing.</param>
        public Task PublishItemAsync(T item, CancellationToken cancellationToken = default)
        {
            return _publicationQueue.EnqueueAsync(item, cancellationToken);
        }

        /// <summary>
        /// Stops processing items from the queue.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // Allow only one active disposal.
            if (Interlocked.CompareExchange(ref _disposedFlag, 1, 0) == 0)
            {
                // Cancelling both stops DequeueAsync and is passed to an async callback that is
                // running.
                _callbackTaskTokenSource.Cancel();

                try
                {
                    // Await worker task cancellation to allow safe disposal of data it relies on. 
                    await _workerTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Swallow OperationCanceledException caused by cancellation of the worker task. 
                    // Eventual other exceptions will be propagated.
                }

                // Disposed only after the worker has finished, because the worker reads this token
                // until it exits.
                _callbackTaskTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Blocks the calling thread until the worker stops. Calling this from inside the
            // callback waits on the worker's own task.
            DisposeAsync().AwaitSynchronously();
        }
    }
}
