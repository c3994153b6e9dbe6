using System;

namespace PRINOZO.Common.ComponentFramework.Utils
{
    /// <summary>
    /// How a retried operation ended: whether an attempt succeeded, how many were made, and the
    /// exception of the last failed attempt, if it threw.
    /// </summary>
    public class RetryResult
    {
        public RetryResult(bool success, uint attempts, Exception exception = null)
        {
            Success = success;
            Attempts = attempts;
            Exception = exception;
        }

        public bool Success { get; }

        public uint Attempts { get; }

        public Exception Exception { get; }
    }
}
