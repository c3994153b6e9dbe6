/*
 * Reads through a wrapped read command on the device task queue, repeating the read when it fails
 * with a ChecksumException until the attempt limit is reached. Read and ReadAsync both start
 * ReadWithRetry at attempt 1, and Read blocks on the resulting task. Each retry is a new queued
 * call that carries an incremented attempt counter. SetMaximumAttempts can change the limit
 * between reads.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Programmers;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A <see cref="IReadAndVerifyDataCommand"/> that wraps another command, calling it's
    /// read method once or several times in the event of a <see cref="ChecksumException"/>.
    /// </summary>
    public class RetryOnChecksumExceptionReadCommand : IReadAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead, IRetryMaximumAttemptCountSetter
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="RetryOnChecksumExceptionReadCommand"/> class.
        /// </summary>
        /// <param name="cmd">The command to wrap.</param>
        /// <param name="maximumAttempts">The maximum number of attempts to read the data, in the event of a <see cref="ChecksumException"/>.</param>
        public RetryOnChecksumExceptionReadCommand(IReadAndVerifyDataCommand cmd, int maximumAttempts = 3)
        {
            _command = cmd.ThrowIfNull(nameof(cmd));
            // The limit must be at least 1; with the default of 3, a read is attempted up to three
            // times before the failure reaches the caller.
            _maximumAttempts = maximumAttempts.ThrowIfLessThan(nameof(maximumAttempts), 1);
        }

        #region IReadAndVerifyDataCommand

        /// <inheritdoc />
        public byte[] Read(Common.Parameters.MemoryModel.MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
            => ReadWithRetry(memoryBank, sourceOffsetWords, lengthBytes, 1).AwaitSynchronously();

        /// <inheritdoc />
        public Task<byte[]> ReadAsync(Common.Parameters.MemoryModel.MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
            => ReadWithRetry(memoryBank, sourceOffsetWords, lengthBytes, 1);

        #endregion

        #region private fields / methods

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [SubMembersNeedDependencies]
        private readonly IReadAndVerifyDataCommand _command;
        /// <summary>
        /// Not readonly, so SetMaximumAttempts can replace it after construction; it is read each
        /// time a checksum failure is caught, so the current value decides whether to retry.
        /// </summary>
        private int _maximumAttempts;

        /// <summary>
        /// callCount is the 1-based number of the attempt being made. Only a ChecksumException
        /// leads to a retry; any other exception from the wrapped read passes straight through on
        /// the first attempt.
        /// </summary>
        private Task<byte[]> ReadWithRetry(Common.Parameters.MemoryModel.MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes, int callCount)
        {
            return _deviceQueue.RunTaskAsync(() =>
            {
                try
                {
                    return _command.Read(memoryBank, sourceOffsetWords, lengthBytes);
                }
                catch (ChecksumException ce)
                {
                    // With a limit of 3, failures on attempts 1 and 2 retry, and a failure on
                    // attempt 3 rethrows the original exception.
                    if (callCount >= _maximumAttempts)
                    {
                        throw;
                    }

                    _logger.Debug(ce.Message);
                    // The retry blocks inside the current queued task until the nested attempt
                    // finishes, and its bytes become this attempt's result.
                    return ReadWithRetry(memoryBank, sourceOffsetWords, lengthBytes, callCount + 1).AwaitSynchronously();
                }
            });
        }
        #endregion

        /// <inheritdoc />
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
            => _command.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);

        /// <inheritdoc />
        public void SetMaximumAttempts(int attempts)
        {
            // Values below 1 are rejected before storing, the same rule the constructor enforces.
            attempts.ThrowIfLessThan(nameof(attempts), 1);
            _maximumAttempts = attempts;
        }
    }
}
