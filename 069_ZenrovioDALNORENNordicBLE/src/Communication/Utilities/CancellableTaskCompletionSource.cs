/*
 * Wraps a TaskCompletionSource so that one side supplies a result, an exception or a cancellation
 * once while another side waits with a token and a timeout. The set methods use the Try variants,
 * so only the first completion takes effect and later calls return false. Continuations are queued
 * asynchronously, so a producer calling SetCompletion does not run the waiter's code inline.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Zenrovio.DALNOREN.NordicBLE.Communication.Utilities
{
    public class CancellableTaskCompletionSource<T>
    {
        protected readonly TaskCompletionSource<T> _completion;
        protected int _inUse;
        /// <summary>
        /// Appears only in the timeout message.
        /// </summary>
        private readonly int _loggingId;

        public CancellableTaskCompletionSource(int loggingId)
        {
            _loggingId = loggingId;
            _completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public bool SetCompletion(T retVal)
        {
            return _completion.TrySetResult(retVal);
        }

        public bool SetCompletionException(Exception ex)
        {
            return _completion.TrySetException(ex);
        }

        public bool SetCompletionCanceled()
        {
            return _completion.TrySetCanceled();
        }

        public async Task<T> WaitOnCompletion(CancellationToken token, TimeSpan to)
        {
            // If the result already exists, it is returned (or its exception rethrown) without
            // starting a timer.
            if (_completion.Task.IsCompleted)
            {
                return await _completion.Task.ConfigureAwait(false);
            }
            using (var _waiterTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                // The delay is linked to the caller's token, so cancelling the token ends the
                // delay early and WhenAny then picks the delay task.
                var timeoutTask = Task.Delay(to, _waiterTokenSource.Token);
                var completed = await Task.WhenAny(_completion.Task, timeoutTask).ConfigureAwait(false);
                if (completed != timeoutTask)
                {
                    //Complete the task to avoid an out of scope exception
                    _waiterTokenSource.Cancel();
                    return await _completion.Task.ConfigureAwait(false);
                }
                else
                {
                    // Reached on timeout or caller cancellation. Cancellation raises
                    // OperationCanceledException; otherwise the error is a TimeoutException, such
                    // as "... after 500 ms" when to is 500 ms.
                    token.ThrowIfCancellationRequested();
                    throw new TimeoutException($"Writing command {_loggingId} did not succeed after {to.TotalMilliseconds} ms.");
                }
            }
        }
    }
}
