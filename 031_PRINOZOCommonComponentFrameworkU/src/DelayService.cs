using System;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// A class that provides an alternative to the usual <code>Thread.Sleep</code> call.
    /// </summary>
    public class DelayService : IDelayService
    {
        private static DelayService _common;

        /// <summary>
        /// The currently active implementation of <see cref="IDelayService"/>.
        /// </summary>
        public static IDelayService Common => ThreadSafe.LazyInit(ref _common, () => new DelayService());

        /// <summary>
        /// The constructor is private, so the shared Common instance is the only way to get a
        /// DelayService.
        /// </summary>
        private DelayService()
        {
        }

        /// <summary>
        /// Delays the execution of <see cref="Thread.Sleep(TimeSpan)"/> with the specified interval.
        /// </summary>
        public void Delay(TimeSpan timeout)
        {
            // Blocks the calling thread. Use DelayAsync in async code.
            Thread.Sleep(timeout);
        }

        /// <summary>
        /// Asynchronously delays the current execution for the provided delay.
        /// </summary>
        /// <param name="delay">The amount of time to delay before executing the next statement.</param>
        /// <returns>A <see cref="Task"/> that can be awaited.</returns>
        public async Task DelayAsync(TimeSpan delay)
        {
            // Task.Delay throws ArgumentOutOfRangeException for negative delays other than -1 ms,
            // which means infinite.
            await Task.Delay(delay).ConfigureAwait(false);
        }

        /// <summary>
        /// Asynchronously delays the current execution for the provided delay.
        /// </summary>
        /// <param name="delay">The amount of time to delay before executing the next statement.</param>
        /// <param name="cancellationToken">The cancellation token that can be used to cancel the delay.</param>
        /// <returns>A <see cref="Task"/> that can be awaited.</returns>
        public async Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken)
        {
            // When the token is cancelled, the returned task is cancelled and awaiting it throws
            // TaskCanceledException.
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
        }
    }
}
