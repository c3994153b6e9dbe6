/*
 * Reads bytes from a device memory bank with a read slave command run on the device queue. A read
 * larger than one command's payload (buffer length minus header length) goes to the SegmentedRead
 * extension. A smaller read is padded up to whole words, retried up to five times until enough
 * bytes arrive, and trimmed back to the requested length. The estimate sums per-range costs,
 * counting one unit per byte for ranges that fit in a single command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonReadCommand : IReadDataCommand, ICanEstimateCommandExecutionOverhead, ICapabilityDependentCommand
    {
        public const byte ReadSlaveCommandCode = 0x01;
        private const int RetryCount = 5;

        private readonly ISlaveCommandFormattingStrategy _slaveCommandFormattingStrategy;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _connection;

        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryInfo;

        /// <summary>
        /// The formatting strategy goes through ThrowIfNull, while the connection argument is
        /// optional and stored as given.
        /// </summary>
        public CommonReadCommand(ISlaveCommandFormattingStrategy slaveCommandFormattingStrategy, ICanProcessSlaveCommand connection = null)
        {
            _connection = connection;
            _slaveCommandFormattingStrategy = slaveCommandFormattingStrategy.ThrowIfNull(nameof(slaveCommandFormattingStrategy));
        }

        public byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return ReadAsync(memory, sourceOffsetWords, lengthBytes).AwaitSynchronously();
        }

        public Task<byte[]> ReadAsync(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            // The word offset must fit in 24 bits, from 0 to 0xFFFFFF; any other value throws
            // before logging or queuing.
            if (sourceOffsetWords < 0 || sourceOffsetWords > 0xFF_FFFF)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceOffsetWords));
            }

            _logger.Debug(() => FormattableString.Invariant($"{memory}({sourceOffsetWords}) - {lengthBytes}"));

            // With, for example, a 64-byte buffer and a 4-byte header, requests above 60 bytes are
            // segmented into reads of at most 60 bytes.
            if (lengthBytes > _connection.SlaveCommandBufferLength - _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength)
            {
                return _deviceQueue.RunTaskAsync(() => this.SegmentedRead(memory, sourceOffsetWords, lengthBytes, _connection.SlaveCommandBufferLength - _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength, _memoryInfo.MemoryBankProperties[memory].WordSizeInBytes, _deviceQueue));
            }

            var wordSize = _memoryInfo.MemoryBankProperties[memory].WordSizeInBytes;
            // Rounds the length up to whole words: 5 bytes with 2-byte words gives leftovers 1 and
            // shortLength 6.
            ushort leftovers = (ushort)(((Math.Ceiling((double)lengthBytes / wordSize) * wordSize)) - lengthBytes);
            ushort shortLength = (ushort)(lengthBytes + leftovers);

            byte[] slaveCommandBuffer = _slaveCommandFormattingStrategy.CreateSlaveCommandBuffer(ReadSlaveCommandCode, _memoryInfo.MemoryBankProperties[memory].ID, shortLength, sourceOffsetWords, 0);

            return _deviceQueue.RunTaskAsync(() =>
            {
                var tries = 0;

                byte[] results = null;
                // Retries while the reply is null or shorter than shortLength, for at most
                // RetryCount tries; after the last try the reply is used as it is.
                while (tries < RetryCount && (results == null || results.Length < shortLength))
                {
                    tries++;
                    results = _connection.ProcessSlaveCommand(slaveCommandBuffer, shortLength);
                }

                _logger.Debug(() => FormattableString.Invariant($"Read {lengthBytes} bytes from {memory.Name}, word addr {sourceOffsetWords} -> {results.ToHexString(" ")}"));

                // Drops the padding added for word alignment, so exactly lengthBytes are returned
                // when leftovers is non-zero.
                return (leftovers == 0) ? results : results.Take(lengthBytes).ToArray();
            });
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.Read);
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }

            // A null collection throws, and an empty one gives 0.
            return addressRanges.Select(range => GetEstimatedReadWriteOverhead(targetMemory, range)).Sum();
        }

        private double GetEstimatedReadWriteOverhead(MemoryIdentifier targetMemory, AddressRange addressRange)
        {
            double estimatedTime = 0;
            var segmentationSize = _connection.SlaveCommandBufferLength - _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength;
            // Ranges above one command's payload are costed by the segmented estimator with the
            // same segment size that ReadAsync uses.
            if (addressRange.ByteCount > segmentationSize)
            {
                estimatedTime += this.GetSegmentedEstimatedCommandExecutionOverhead(targetMemory, addressRange, segmentationSize);
            }
            else
            {
                estimatedTime += addressRange.ByteCount;
            }

            return estimatedTime;
        }
    }
}
