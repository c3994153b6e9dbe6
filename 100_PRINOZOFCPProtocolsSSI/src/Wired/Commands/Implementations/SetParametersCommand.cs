/*
 * Sends parameter data for one memory bank as slave commands, with the formatting strategy
 * building the command bytes. When the formatted buffer is longer than the connection's slave
 * buffer or the configured maximum allows, the segments' combined address span is cut in half by
 * byte position. Each half is sent through this same method, which recurses until every piece
 * fits. SetParameters blocks on the async path.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A <see cref="ISetParametersCommand"/> implementation that can be run on a Wireless DORMEREX.
    /// </summary>
    public class SetParametersCommand : ISetParametersCommand, ICanEstimateCommandExecutionOverhead, ICapabilityDependentCommand
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SetParametersCommand"/> class.
        /// </summary>
        /// <param name="formattingStrategy">The strategy used to format this command.</param>
        /// <param name="maxCommandSizeInBytes">The maximum number of bytes allowed in a single command.</param>
        public SetParametersCommand(ISetParametersCommandFormattingStrategy formattingStrategy, int maxCommandSizeInBytes = Int32.MaxValue)
        {
            _maxCommandSizeInBytes = maxCommandSizeInBytes;
            _formattingStrategy = formattingStrategy.ThrowIfNull(nameof(formattingStrategy));
        }
        #endregion

        #region ISetParametersCommand

        /// <inheritdoc />
        public void SetParameters(MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments)
            => SetParametersAsync(targetMemory, bufferSegments).AwaitSynchronously();

        /// <inheritdoc />
        public async Task SetParametersAsync(MemoryIdentifier targetMemory, BufferSegmentCollection bufferSegments)
        {
            if (bufferSegments == null || bufferSegments.Any() == false)
            {
                throw new ArgumentNullException(nameof(bufferSegments), "SetParameters protocol command: Memory segment data cannot be null or empty.");
            }

            var commandBuffer = _formattingStrategy.GetCommandBuffer(targetMemory, bufferSegments);

            // Both limits apply; with the default maximum of Int32.MaxValue, only the connection's
            // slave buffer length constrains the size.
            if (commandBuffer.Length <= Math.Min(_connection.SlaveCommandBufferLength, _maxCommandSizeInBytes))
            {
                await _connection.ExecuteSlaveCommandAsync(commandBuffer, true).ConfigureAwait(false);
            }
            else
            {
                // Combine merges the segment ranges, so the split point is the middle of the
                // overall span: a span starting at byte 100 with 40 bytes is split at byte 120.
                var addressRanges = bufferSegments.ToAddressRangeCollection().Combine();
                var groupedAddressRanges = addressRanges.SplitAt((addressRanges.ByteIndex + (addressRanges.ByteCount / 2)), AddressUnit.Byte);

                foreach (var addressRange in groupedAddressRanges)
                {
                    // Each half keeps only the segment bytes that fall inside it, and the halves
                    // are sent one after another in the order SplitAt returns them.
                    await SetParametersAsync(targetMemory, bufferSegments.Intersection(new[] { addressRange })).ConfigureAwait(false);
                }
            }
        }

        /// <inheritdoc />
        public bool IsSupportedFor(MemoryIdentifier targetMemory)
            => _formattingStrategy.SupportedMemories.Contains(targetMemory);
        #endregion

        #region private fields / methods

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _connection;
        [SubMembersNeedDependencies]
        private readonly ISetParametersCommandFormattingStrategy _formattingStrategy;
        /// <summary>
        /// Upper bound on the byte length of one command, applied together with the connection's
        /// own buffer length.
        /// </summary>
        private readonly int _maxCommandSizeInBytes;

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.SetParameters);
        #endregion

        /// <inheritdoc />
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }

            // No ranges means nothing to send, so the overhead is zero.
            if (addressRanges.Any() == false)
            {
                return 0;
            }

            // A single range is given the largest possible cost.
            if (addressRanges.Count == 1)
            {
                return Double.MaxValue;
            }

            var headerLength = _formattingStrategy.SlaveCommandHeaderByteLength;

            // The cost is four times the data bytes plus the header: ranges of 2 and 3 bytes with
            // a 6-byte header give 5 * 4 + 6 = 26.
            return (addressRanges.Select(r => r.ByteCount).Sum() * 4) + headerLength;
        }
    }
}
