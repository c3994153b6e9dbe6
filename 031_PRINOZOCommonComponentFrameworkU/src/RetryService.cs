/*
 * Repeats a caller's attempt until it succeeds or a limit is reached, waiting between attempts
 * through the injected delay service. Attempt is bounded by a count and always throws a
 * TimeoutException when it runs out. AttemptAsync can also be bounded by a timeout and can return
 * an unsuccessful RetryResult instead of throwing. Only the last attempt's exception is kept, as
 * the inner exception.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// The default <see cref="IRetryService"/>; waiting goes through the <see cref="IDelayService"/>.
    /// </summary>
    public class RetryService : IRetryService
    {
        private static RetryService _common;

        /// <summary>
        /// Created through ThreadSafe.LazyInit on first read, and backed by DelayService.Common.
        /// </summary>
        public static IRetryService Common => ThreadSafe.LazyInit(ref _common, () => new RetryService(DelayService.Common));

        private readonly IDelayService _delayService;

        public RetryService(IDelayService delayService)
        {
            _delayService = delayService.ThrowIfNull(nameof(delayService));
        }

        public RetryResult Attempt(Func<bool> attempt, uint maximumAttempts, TimeSpan timeBetweenAttempts, bool success = true)
        {
            attempt.ThrowIfNull(nameof(attempt));
            Exception lastException = null;
            // The attempts != 0 test ends the loop when the counter wraps: with maximumAttempts
            // equal to uint.MaxValue, the counter overflows to zero after the last attempt. With
            // maximumAttempts 0 no attempt runs at all.
            for (uint attempts = 1; attempts <= maximumAttempts && attempts != 0; attempts++)
            {
                try
                {
                    // Success means returning the value of success, so passing false retries until
                    // the attempt returns false.
                    if (attempt() == success)
                    {
                        return new RetryResult(true, attempts);
                    }

                    // Cleared so that a failure by value drops an earlier exception: if attempt 1
                    // throws and attempt 2 returns the wrong value, the final exception has no
                    // inner exception.
                    lastException = null;
                }
                catch (Exception e)
                {
                    lastException = e;
                }

                // No wait follows the last attempt, so three attempts wait twice.
                if (attempts < maximumAttempts)
                {
                    _delayService.Delay(timeBetweenAttempts);
                }
            }

            throw CreateUnsuccessfulException(maximumAttempts, lastException);
        }

        public Task<RetryResult> AttemptAsync(Func<Task<bool>> attempt, uint maximumAttempts, TimeSpan? timeout, TimeSpan timeBetweenAttempts = default, bool throwExceptionIfUnsuccessful = true)
        {
            attempt.ThrowIfNull(nameof(attempt));
            return AttemptAsync((attempts, elapsed) => attempt(), maximumAttempts, timeout, timeBetweenAttempts, throwExceptionIfUnsuccessful);
        }

        public async Task<RetryResult> AttemptAsync(Func<uint, TimeSpan, Task<bool>> attempt, uint maximumAttempts, TimeSpan? timeout, TimeSpan timeBetweenAttempts = default, bool throwExceptionIfUnsuccessful = true)
        {
            attempt.ThrowIfNull(nameof(attempt));
            var stopwatch = Stopwatch.StartNew();
            Exception lastException = null;
            // Example: maximumAttempts 5, a timeout of 1 s, attempts of 400 ms each and no delay.
            // Attempts start at about 0, 0.4 and 0.8 s; at 1.2 s the timeout has passed, so the
            // loop stops after 3.
            uint attempts = 0;
            // At least one attempt is made, even with a zero timeout; no further one starts once
            // the timeout has passed.
            while (attempts < maximumAttempts && (attempts == 0 || timeout == null || stopwatch.Elapsed < timeout.Value))
            {
                attempts++;
                try
                {
                    if (await attempt(attempts, stopwatch.Elapsed).ConfigureAwait(false))
                    {
                        return new RetryResult(true, attempts);
                    }

                    lastException = null;
                }
                catch (Exception e)
                {
                    lastException = e;
                }

                // Skipped for the default zero interval and for negative intervals.
                if (attempts < maximumAttempts && timeBetweenAttempts > TimeSpan.Zero)
                {
                    await _delayService.DelayAsync(timeBetweenAttempts).ConfigureAwait(false);
                }
            }

            // The count reported is the number of attempts actually made, which is below
            // maximumAttempts when the timeout ended the loop.
            if (throwExceptionIfUnsuccessful)
            {
                throw CreateUnsuccessfulException(attempts, lastException);
            }

            return new RetryResult(false, attempts, lastException);
        }

        private static TimeoutException CreateUnsuccessfulException(uint attempts, Exception lastException)
        {
            return new TimeoutException(string.Format(CultureInfo.InvariantCulture, "The operation did not succeed in {0} attempt(s).", attempts), lastException);
        }
    }
}
