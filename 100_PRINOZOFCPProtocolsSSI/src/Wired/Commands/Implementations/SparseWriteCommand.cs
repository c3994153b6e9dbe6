/*
 * Writes single bytes at scattered addresses of one memory bank with one slave command. The sorted
 * addresses are encoded as a bitmask relative to a word-aligned start, followed by the values in
 * address order. The slave header, built by the formatting strategy, carries the bank ID and the
 * start offset in words. When the mask or payload is too large, the pairs are split in half by
 * count and each half is written through the same method. The overhead estimate models the same
 * layout.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.Logging;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <summary>
    /// A <see cref="ISparseWriteCommand"/> implementation that can be run on a Wireless DORMEREX.
    /// </summary>
    /// <remarks>
    /// Please note, that the <see cref="ISparseWriteCommand"/> implementation of IDD2671
    /// is different for Xram by the addition of a CommandCode so this class HAS to be ignored
    /// and the other class (IDD2671.SparseWriteCommand) be used for such HIAs.
    /// </remarks>
    public class SparseWriteCommand : ISparseWriteCommand, ICanEstimateCommandExecutionOverhead, ICapabilityDependentCommand
    {
        /// <summary>
        /// The command code of the parent slave command.
        /// </summary>
        public const byte SparseWriteCommandCode = 0x1F;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SparseWriteCommand"/> class.
        /// </summary>
        /// <param name="formattingStrategy">The strategy for formatting this command.</param>
        public SparseWriteCommand(ISlaveCommandFormattingStrategy formattingStrategy)
        {
            _formattingStrategy = formattingStrategy.ThrowIfNull(nameof(formattingStrategy));
        }
        #endregion

        #region ISparseWriteCommand

        /// <inheritdoc />
        public void SparseWrite(MemoryIdentifier targetMemory, IEnumerable<AddressBytePair> addressValuePairs)
        {
            // Null or empty input is rejected here, and each recursive half passes through the
            // same check.
            addressValuePairs.ThrowIfNullOrEmpty(nameof(addressValuePairs));
            if (!IsSupportedFor(targetMemory))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(targetMemory),
                    targetMemory.Name,
                    FormattableString.Invariant($"Only Ezairo memories ({MemoryIdentifier.Xram}, {MemoryIdentifier.Yram}, {MemoryIdentifier.Pram}, and {MemoryIdentifier.Eeprom}) are supported for this operation"));
            }

            // Space left for the payload after the strategy's header.
            int commandBufferSize = _executor.SlaveCommandBufferLength - _formattingStrategy.SlaveCommandHeaderByteLength;
            var orderedAddressValuePairs = addressValuePairs.OrderBy(s => s.ByteAddress).ToArray();

            var wordSizeInBytes = _bankPropertyProvider.MemoryBankProperties[targetMemory].WordSizeInBytes;
            // Starting at the lower word boundary lets the header give a whole-word offset; the
            // first pair's bit may then sit a few bits into the mask.
            int targetByteAddress = AlignToWordBoundary(orderedAddressValuePairs[0].ByteAddress, wordSizeInBytes);

            var data = new byte[AddressRange.GetByteCount(orderedAddressValuePairs[orderedAddressValuePairs.Length - 1].ByteAddress - targetByteAddress + 1)];
            foreach (var addressValuePair in orderedAddressValuePairs)
            {
                // Example with word size 4: addresses 13, 15 and 22 give start 12 and offsets 1, 3
                // and 10. Mask byte 0 becomes 0x0A (bits 1 and 3) and mask byte 1 becomes 0x04
                // (bit 2).
                int dataIndex = addressValuePair.ByteAddress - targetByteAddress;
                int offsetBytes = dataIndex / 8;
                int offsetBit = dataIndex % 8;
                data[offsetBytes] |= (byte)(1 << offsetBit);
            }

            // The mask length is sent in one byte, so the mask is capped at 255 bytes. The payload
            // needs one value byte per pair, the mask, and that length byte.
            if (data.Length <= 0xFF && (orderedAddressValuePairs.Length + data.Length + 1) <= commandBufferSize)
            {
                byte memoryId = _bankPropertyProvider.MemoryBankProperties[targetMemory].ID;
                // Payload layout: mask length, mask, then the values in the same ascending address
                // order as the mask bits.
                var subCommand = new byte[] { (byte)data.Length }.Concat(data).Concat(orderedAddressValuePairs.SelectToList(s => s.Value));

                var slaveCommand = _formattingStrategy.CreateSlaveCommandBuffer(
                    commandCode: SparseWriteCommandCode,
                    subCommandCode: memoryId,
                    subCommandDataLength: (uint)subCommand.Length,
                    targetOffsetInWords: targetByteAddress / wordSizeInBytes,
                    readDelayInMicroSeconds: 0);

                if (subCommand.Length <= commandBufferSize)
                {
                    _executor.ExecuteSlaveCommand(slaveCommand.Concat(subCommand), true);
                    _logger.Debug(() => string.Format(CultureInfo.InvariantCulture, "Sparse Write to {0} starting at address={1}", targetMemory.Name, targetByteAddress));
                    return;
                }
            }

            // Splits by pair count, not by address span: five pairs are written as the first two,
            // then the last three.
            var midPoint = orderedAddressValuePairs.Length / 2;
            SparseWrite(targetMemory, orderedAddressValuePairs.Take(midPoint));
            SparseWrite(targetMemory, orderedAddressValuePairs.Skip(midPoint));
        }

        /// <inheritdoc />
        public bool IsSupportedFor(MemoryIdentifier targetMemory)
            => ValidMemories.Contains(targetMemory);
        #endregion

        #region private fields / methods

        [NeedsDependency]
        private readonly ICanExecuteSlaveCommand _executor;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _bankPropertyProvider;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        private readonly ISlaveCommandFormattingStrategy _formattingStrategy;

        private static readonly MemoryIdentifier[] ValidMemories = new[]
        {
            MemoryIdentifier.Xram,
            MemoryIdentifier.Yram,
            MemoryIdentifier.Pram,
            MemoryIdentifier.Eeprom
        };

        /// <summary>
        /// Rounds down to a multiple of the word size: address 13 with word size 4 becomes 13 - 1 =
        /// 12.
        /// </summary>
        private static int AlignToWordBoundary(int address, ushort wordSizeInBytes) => address - (address % wordSizeInBytes);

        /// <inheritdoc />
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities) => capabilities.Contains(Capability.SparseWrite);
        #endregion

        /// <inheritdoc />
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }

            if (addressRanges.Any() == false)
            {
                return 0;
            }

            if (addressRanges.Count == 1)
            {
                // A single contiguous range gets the largest possible cost.
                return Double.MaxValue;
            }

            // Mirrors the payload: the data bytes, the mask rounded up to whole bytes, and one
            // length byte.
            var totalNumberOfBytes = addressRanges.Select(r => r.ByteCount).Sum();
            var numberOfBytesInBitMask = addressRanges.Count == 1
                ? addressRanges.First().ByteCount
                : addressRanges.Last().EndByte - addressRanges.First().ByteIndex;
            var extraByte = numberOfBytesInBitMask % 8 == 0 ? 0 : 1;
            // Example: ranges at byte 0 with 4 bytes and at byte 10 with 2 bytes, the last with
            // EndByte 11, give a span of 11. That is 11 / 8 = 1 plus 1 for the remainder, so 2
            // mask bytes and a cost of 6 + 2 + 1 = 9.
            var numberOfBytesForBitMask = (numberOfBytesInBitMask / 8) + extraByte;

            return totalNumberOfBytes + numberOfBytesForBitMask + 1;
        }
    }
}
