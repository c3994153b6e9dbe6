using System;
using System.Threading;
using System.Threading.Tasks;

namespace Telriria.Programmer.Core
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// Waits, polling every frequency ms, until the condition holds; throws TimeoutException
        /// after timeout ms, TaskCanceledException when the token is cancelled.
        /// </summary>
        public static Task WaitWhile(Func<bool> condition, int frequency, int timeout, CancellationToken cancellationToken = default)
            => WaitWhile(condition, null, frequency, timeout, cancellationToken);

        /// <summary>As above, running onPoll before each check.</summary>
        public static async Task WaitWhile(Func<bool> condition, Action onPoll, int frequency, int timeout, CancellationToken cancellationToken = default)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeout);
            while (true)
            {
                onPoll?.Invoke();
                if (condition())
                {
                    return;
                }

                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException($"The condition was not met within {timeout} ms.");
                }

                await Task.Delay(frequency, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
