using System;
using System.Threading.Tasks;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// Repeats an attempt until it succeeds, the attempts run out or the timeout passes. An
    /// exception thrown by an attempt counts as a failed attempt.
    /// </summary>
    public interface IRetryService
    {
        /// <summary>
        /// Repeats until the attempt returns <paramref name="success"/>, waiting between attempts;
        /// throws a <see cref="TimeoutException"/> when every attempt failed.
        /// </summary>
        RetryResult Attempt(Func<bool> attempt, uint maximumAttempts, TimeSpan timeBetweenAttempts, bool success = true);

        Task<RetryResult> AttemptAsync(Func<Task<bool>> attempt, uint maximumAttempts, TimeSpan? timeout, TimeSpan timeBetweenAttempts = default, bool throwExceptionIfUnsuccessful = true);

        /// <summary>
        /// The attempt receives the number of the attempt, starting at 1, and the time elapsed since
        /// the first one.
        /// </summary>
        Task<RetryResult> AttemptAsync(Func<uint, TimeSpan, Task<bool>> attempt, uint maximumAttempts, TimeSpan? timeout, TimeSpan timeBetweenAttempts = default, bool throwExceptionIfUnsuccessful = true);
    }
}
