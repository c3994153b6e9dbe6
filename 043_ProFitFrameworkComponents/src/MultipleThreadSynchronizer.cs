using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace ProFit.Framework.Components
{
    /// <summary>
    /// A <see cref="MultipleThreadSynchronizer"/> allows multiple threads to wait for each other until the thread count is reached.
    /// Once the thread count is reached, all threads are allowed to continue execution.
    /// This class is thread safe.
    /// </summary>
    public class MultipleThreadSynchronizer : IDisposable
    {
        private readonly int _threadCount;
        private readonly object _lockObject = new();
        private readonly bool _resultOnCancellation;

        private AsyncCountdownEvent _synchronizationCountdownEvent;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _countReached;

        /// <summary>
        /// Creates a new instance of the <see cref="MultipleThreadSynchronizer"/> class.
        /// This object will only reset on disposal.
        /// </summary>
        /// <param name="threads">The number of threads we should wait for.</param>
        /// <param name="resultOnCancellation">The result from <see cref="WaitForThreadCountAsync"/> if the method is prematurely canceled due to a call to <see cref="Reset"/> while waiting.</param>
        public MultipleThreadSynchronizer(int threads, bool resultOnCancellation = false)
        {
            // Zero or negative counts are rejected, because the countdown event needs at least one
            // signal.
            if (threads <= 0)
                throw new ArgumentOutOfRangeException(nameof(threads), "Thread count must be greater than zero.");
                
            _synchronizationCountdownEvent = new AsyncCountdownEvent(threads);
            _cancellationTokenSource = new CancellationTokenSource();
            _threadCount = threads;
            _resultOnCancellation = resultOnCancellation;
        }

        /// <summary>
        /// Waits for the specified number of threads to call this functions before continuing on. All calling threads will be immediately allowed to continue once thread count is reached.
        /// This call will immediately return <see langword="true"/> if the countdown has been completed prior to calling this method. Once the thread coutn is completed, all calls to this function will immediately return <see langword="true"/> until this object is reset.
        /// </summary>
        /// <param name="cancellationToken">A cancellation token for cancelling the wait for the thread count.</param>
        /// <returns><see langword="true"/> if the thread count reached; otherwise, <see langword="false"/>.</returns>
        public async Task<bool> WaitForThreadCountAsync(CancellationToken? cancellationToken = default)
        {
            lock (_lockObject)
            {
                // If we are canceled by any means return the thread cancellation value.
                if (_cancellationTokenSource.IsCancellationRequested || (cancellationToken?.IsCancellationRequested ?? false))
                    return _resultOnCancellation;

                // Return immediately if we already reached the thread count.
                if (_countReached)
                    return true;

                // If this thread is the last one to call into this method it should continue on and release all of the other threads.
                if (_synchronizationCountdownEvent.CurrentCount == 0)
                {
                    _countReached = true; // The countdown already completed, so there is nothing left to signal or wait for.
                    return true;
                }
                _synchronizationCountdownEvent.Signal(); // If this is the last waiting thread the count wont change so we need to move the countdown.
            }

            // Link cancellation tokens allowing us to cancel this task from two different sources.
            var cancelToken = cancellationToken ?? CancellationToken.None;
            // Either the caller's token or Reset/Dispose ends the wait; the linked source is
            // disposed when the method leaves.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancelToken, _cancellationTokenSource.Token);
            try
            {
                // Wait for the countdown event to be completed.
                Task waitTask;
                lock (_lockObject)
                {
                    // The wait task is taken under the lock so it targets the same event instance
                    // that Reset may swap out.
                    waitTask = _synchronizationCountdownEvent.WaitAsync(linkedCts.Token);
                }
                await waitTask.ConfigureAwait(false);

                lock (_lockObject)
                {
                    // Once set, later calls return true immediately until Reset clears it.
                    _countReached = true;
                }
                return true;
            }
            catch (OperationCanceledException)
            {
                // A wait ended by either token returns the configured cancellation result rather
                // than throwing.
                return _resultOnCancellation;
            }
        }

        /// <summary>
        /// Disposes of the internal reset event and clean up internal objects. 
        /// </summary>
        public void Dispose()
        {
            lock (_lockObject)
            {
                // Cancels pending waits before the source is disposed; the countdown event is left
                // untouched.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// Resets the <see cref="MultipleThreadSynchronizer"/> while canceling any ongoing waits for thread counts and resetting the thread synchronization event.
        /// </summary>
        public void Reset()
        {
            lock (_lockObject)
            {
                // Cancel comes before the swap so current waiters are released from the old source
                // and event.
                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = new CancellationTokenSource();

                _synchronizationCountdownEvent = new AsyncCountdownEvent(_threadCount);
                _countReached = false;
            }
        }
    }
}
