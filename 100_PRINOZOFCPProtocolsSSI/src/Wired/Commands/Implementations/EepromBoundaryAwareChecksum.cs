/*
 * Wraps another checksum command so that an Eeprom checksum request never spans word addresses
 * 0xFFFF and 0x10000 in one call. A request crossing that point becomes two wrapped requests, one
 * ending at 0xFFFF and one starting at 0x10000. The two results are merged with
 * ChecksumGenerator.Common.Combine; any other request goes to the wrapped command unchanged. The
 * overhead estimate applies the same split per address range, and availability follows the wrapped
 * command's own capability check.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class EepromBoundaryAwareChecksum : ICalculateChecksumCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// Last word address of the first partition; word 0x10000 starts the second.
        /// </summary>
        private const int MaxEepromWordAddress = 0xFFFF;

        [SubMembersNeedDependencies]
        private readonly ICalculateChecksumCommand _wrappedChecksumCommand;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryInfo;

        public EepromBoundaryAwareChecksum(ICalculateChecksumCommand wrappedChecksumCommand)
        {
            _wrappedChecksumCommand = wrappedChecksumCommand;
        }

        public int CalculateChecksum(MemoryIdentifier memoryBank, int wordAddress, int byteCount)
        {
            if (memoryBank == MemoryIdentifier.Eeprom)
            {
                int bytesPerWord = _memoryInfo.MemoryBankProperties[MemoryIdentifier.Eeprom].WordSizeInBytes;
                // Rounds up to whole words: 5 bytes with 2-byte words count as 3 words.
                int wordsRequested = (int) Math.Ceiling(((double) byteCount)/bytesPerWord);
                var maxWordAddress = wordAddress + wordsRequested - 1;

                // Example with 2-byte words: word 0xFFFE and 8 bytes give 4 words ending at
                // 0x10001. The first call covers 4 bytes from 0xFFFE and the second 4 bytes from
                // 0x10000. Requests starting above 0xFFFF or ending at or below it are not split.
                if (wordAddress <= MaxEepromWordAddress && maxWordAddress > MaxEepromWordAddress)
                {
                    var checksumFirstPartition = _wrappedChecksumCommand.CalculateChecksum(
                        memoryBank,
                        wordAddress,
                        (MaxEepromWordAddress - wordAddress + 1) * bytesPerWord);

                    var checksumSecondPartition = _wrappedChecksumCommand.CalculateChecksum(
                        memoryBank,
                        MaxEepromWordAddress + 1,
                        (maxWordAddress - MaxEepromWordAddress) * bytesPerWord);

                    // The first partition's checksum goes first, and the length passed is the
                    // second partition's byte count, matching the order of the bytes in memory.
                    return ChecksumGenerator.Common.Combine(
                        checksumFirstPartition,
                        checksumSecondPartition,
                        (maxWordAddress - MaxEepromWordAddress) * bytesPerWord);
                }
            }

            return _wrappedChecksumCommand.CalculateChecksum(
                memoryBank,
                wordAddress,
                byteCount);
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            // Available when the wrapped command has no capability requirement or declares the
            // capability.
            var capable = _wrappedChecksumCommand as ICapabilityDependentCommand;
            return (capable == null) || capable.IsCommandAvailableForCapabilities(capabilities);

        }

        /// <summary>
        /// A null bank or range collection throws. The boundary here is in bytes, (0xFFFF + 1)
        /// times the word size, for example 0x20000 with 2-byte words. An Eeprom range starting
        /// below it and ending above it is priced by
        /// GetBoundaryAwareEstimatedCommandExecutionOverhead at that byte boundary; every other
        /// range is priced by the wrapped command.
        /// </summary>
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (targetMemory == null)
            {
                throw new ArgumentNullException(nameof(targetMemory));
            }

            if (addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }

            ushort wordSizeInBytes = _memoryInfo.MemoryBankProperties[targetMemory].WordSizeInBytes;
            double estimatedExecutionTime = 0.0;
            foreach (var range in addressRanges)
            {
                if (targetMemory == MemoryIdentifier.Eeprom && (range.ByteIndex < (MaxEepromWordAddress + 1) * wordSizeInBytes) && (range.EndByte > (MaxEepromWordAddress + 1) * wordSizeInBytes))
                {
                    estimatedExecutionTime += this.GetBoundaryAwareEstimatedCommandExecutionOverhead(targetMemory, range, (MaxEepromWordAddress + 1) * wordSizeInBytes);
                }
                else
                {
                    estimatedExecutionTime += _wrappedChecksumCommand.GetEstimatedCommandExecutionOverhead(targetMemory, range);
                }
            }
            return estimatedExecutionTime;
        }
    }
}
