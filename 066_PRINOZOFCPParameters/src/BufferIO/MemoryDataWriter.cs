/*
 * Picks one write transaction for a fixed memory bank and commits the dirty ranges through it.
 * Each supported strategy is asked to build a transaction from the known segments, the dirty
 * ranges and the verify flag. Strategies that cannot do so return null and are skipped, and the
 * first of the rest, under the transactions' own ordering, is committed. The synchronous call
 * blocks on the asynchronous one, so both take the same path.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Strategies;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Parameters.BufferIO
{
    /// <summary>
    /// Writes data to a buffer.
    /// </summary>
    public class MemoryDataWriter : ICanWriteMemoryData
    {
        #region Implementation of ICanWriteMemoryData

        private readonly ICategorizedLogger _logger;
        private readonly MemoryIdentifier _targetMemory;
        private readonly ISupportedWriteStrategiesCollection _supportedWriteStrategies;


        public MemoryDataWriter(MemoryIdentifier targetMemory, ISupportedWriteStrategiesCollection supportedWriteStrategies, ICategorizedLogger logger)
        {
            _logger = logger.ThrowIfNull("logger");
            _targetMemory = targetMemory.ThrowIfNull("targetMemory");
            _supportedWriteStrategies = supportedWriteStrategies.ThrowIfNull("supportedWriteStrategies");
        }

        /// <summary>
        /// Blocks until WriteDataAsync completes and returns its resulting segments; any exception
        /// it raises surfaces here as well.
        /// </summary>
        public BufferSegmentCollection WriteData(BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify = true)
        {
            return WriteDataAsync(knownSegments, dirtyRanges, verify).AwaitSynchronously();
        }
        public Task<BufferSegmentCollection> WriteDataAsync(BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify = true)
        {
            var commitTransactionStrategy = _supportedWriteStrategies.SupportedWriteStrategies
                .Select(s => s.CreateWriteTransactionIfValid(_targetMemory, knownSegments, dirtyRanges, verify))
                .Where(t => t != null)
                .OrderBy(t => t)
                .FirstOrDefault();

            // Reached when every strategy declined or the collection is empty; nothing is written
            // in that case.
            if (commitTransactionStrategy == null)
            {
                throw new InvalidOperationException("No valid write strategy was found.");
            }

            _logger.LogMessage(LogLevel.Debug, "Writing data in ranges {0} using a {1}.".FormatInvariant(dirtyRanges, commitTransactionStrategy.GetType().Name));

            return commitTransactionStrategy.CommitAsync();
        }

        #endregion
    }
}
