using System;
using System.Threading.Tasks;

namespace PRINOZO.Common.Extensions.System
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Blocks until the task completes and rethrows its first exception unwrapped, unlike
        /// Task.Wait, which wraps it in an AggregateException.
        /// </summary>
        public static void AwaitSynchronously(this Task task)
        {
            task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public static T AwaitSynchronously<T>(this Task<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public static void AwaitSynchronously(this ValueTask task)
        {
            task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public static T AwaitSynchronously<T>(this ValueTask<T> task)
        {
            return task.ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Completes like the task, or fails with a <see cref="TimeoutException"/> once the timeout
        /// has passed; the task itself keeps running.
        /// </summary>
        public static Task WithTimeout(this Task task, TimeSpan timeout)
        {
            return task.WaitAsync(timeout);
        }

        public static Task<T> WithTimeout<T>(this Task<T> task, TimeSpan timeout)
        {
            return task.WaitAsync(timeout);
        }

        /// <summary>
        /// As <see cref="WithTimeout{T}(Task{T}, TimeSpan)"/>, also ending when the token is cancelled.
        /// </summary>
        public static Task<T> WithTimeout<T>(this Task<T> task, global::System.Threading.CancellationToken cancellationToken, TimeSpan timeout)
        {
            return task.WaitAsync(timeout, cancellationToken);
        }

        /// <summary>
        /// As <see cref="WithTimeout(Task, TimeSpan)"/>, also ending when the token is cancelled (the form the
        /// communications tasks of 111 call).
        /// </summary>
        public static Task WithTimeout(this Task task, global::System.Threading.CancellationToken cancellationToken, TimeSpan timeout)
        {
            return task.WaitAsync(timeout, cancellationToken);
        }
    }
}
