using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A <see cref="IWriteAndVerifyDataCommand"/> that wraps another command, calling it's
    /// write method once or several times in the event of a <see cref="ChecksumException"/>.
    /// </summary>
    public class RetryOnChecksumExceptionWriteCommand : IWriteAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead, IRetryMaximumAttemptCountSetter
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="RetryOnChecksumExceptionWriteCommand"/> class.
        /// </summary>
        /// <param name="cmd">The command to wrap.</param>
        /// <param name="maximumAttempts">The maximum number of attempts to write the data, in the event of a <see cref="ChecksumException"/>.</param>
        public RetryOnChecksumExceptionWriteCommand(IWriteAndVerifyDataCommand cmd, int maximumAttempts = 3)
        {
            // Unlike the read wrapper, neither argument is checked here, so a null command or a
            // limit below one is accepted as given.
            _cmd = cmd;
            _maximumAttempts = maximumAttempts;
        }

        #region IWriteAndVerifyDataCommand

        /// <inheritdoc />
        public void Write(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset) => WriteWithRetryAsync(buffer, memoryBank, targetWordOffset, 1).AwaitSynchronously();

        /// <inheritdoc />
        public Task WriteAsync(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset) => WriteWithRetryAsync(buffer, memoryBank, targetWordOffset, 1);

        #endregion

        #region private fields / methods

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [SubMembersNeedDependencies]
        private readonly IWriteAndVerifyDataCommand _cmd;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        private int _maximumAttempts;

        private Task WriteWithRetryAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset, int callCount)
        {
            // Each attempt is queued again, so other device work may run between attempts.
            return _deviceQueue.RunTaskAsync(() =>
            {
                try
                {
                    // Only a ChecksumException leads to a retry; other exceptions from the wrapped
                    // write reach the caller at once.
                    _cmd.Write(buffer, memory, targetWordOffset);
                }
                catch (ChecksumException ce)
                {
                    // callCount starts at 1, so a limit of 3 allows the write three times before
                    // the last checksum error is rethrown.
                    if (callCount >= _maximumAttempts)
                    {
                        throw;
                    }

                    _logger.Debug(ce.Message);
                    // The whole buffer is written again at the same word offset on every retry,
                    // not just the part that failed.
                    WriteWithRetryAsync(buffer, memory, targetWordOffset, callCount + 1).AwaitSynchronously();
                }
            });
        }
        #endregion

        /// <inheritdoc />
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
            => _cmd.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);

        /// <inheritdoc />
        public void SetMaximumAttempts(int attempts)
        {
            // The limit is validated here but not in the constructor.
            attempts.ThrowIfLessThan(nameof(attempts), 1);
            _maximumAttempts = attempts;
        }
    }
}
