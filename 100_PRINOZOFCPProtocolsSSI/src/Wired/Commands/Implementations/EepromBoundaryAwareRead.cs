/*
 * Wraps another reader so that an Eeprom read starting before offset 0x10000 and reaching past it
 * becomes two wrapped reads. One read runs up to the boundary, the other starts from it, and their
 * results are concatenated in order. Other reads pass through unchanged. Both paths run as tasks
 * on the device queue, with the two split reads inside one task. The overhead estimate applies the
 * same split to Eeprom address ranges, using the boundary scaled to bytes by the bank's word size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class EepromBoundaryAwareRead : IReadDataCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// Split point on the offset scale ReadAsync compares against; the estimate multiplies it
        /// by the word size to compare with byte indexes.
        /// </summary>
        private const int BoundaryOffsetInWords = 0x10000;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [SubMembersNeedDependencies]
        private readonly IReadDataCommand _wrappedReader;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _bankInfo;

        /// <summary>
        /// A null implementation is rejected through ThrowIfNull.
        /// </summary>
        public EepromBoundaryAwareRead(IReadDataCommand implementation)
        {
            _wrappedReader = implementation.ThrowIfNull("implementation");
        }

        public byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return ReadAsync(memory, sourceOffsetWords, lengthBytes).AwaitSynchronously();
        }

        public Task<byte[]> ReadAsync(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            // Example: offset 0xFFF8 with length 0x10 reaches 0x10008, so the first read takes 8
            // from 0xFFF8 and the second the remaining 8 from 0x10000. A read ending exactly at
            // 0x10000 is not split.
            if (memory == MemoryIdentifier.Eeprom && sourceOffsetWords < BoundaryOffsetInWords && sourceOffsetWords + lengthBytes > BoundaryOffsetInWords)
            {
                return _deviceQueue.RunTaskAsync(() =>
                {
                    var firstSector = _wrappedReader.Read(memory, sourceOffsetWords, BoundaryOffsetInWords - sourceOffsetWords);
                    var secondSector = _wrappedReader.Read(memory, BoundaryOffsetInWords, lengthBytes - (BoundaryOffsetInWords - sourceOffsetWords));
                    // Bytes from below the boundary come first in the returned array.
                    return firstSector.Concat(secondSector);
                });
            }

            return _deviceQueue.RunTaskAsync(() =>
                {
                    return _wrappedReader.Read(memory, sourceOffsetWords, lengthBytes);
                });
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            var capable = _wrappedReader as ICapabilityDependentCommand;
            // Available when the wrapped reader has no capability requirement or declares the capability.
            return (capable == null) || capable.IsCommandAvailableForCapabilities(capabilities);
        }

        /// <summary>
        /// A null bank or range collection throws. With 2-byte words the byte boundary is 0x20000.
        /// An Eeprom range starting below it and ending above it goes to
        /// GetBoundaryAwareEstimatedCommandExecutionOverhead; every other range goes to the wrapped
        /// reader.
        /// </summary>
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (targetMemory == null)
            {
                throw new System.ArgumentNullException(nameof(targetMemory));
            }

            if (addressRanges == null)
            {
                throw new System.ArgumentNullException(nameof(addressRanges));
            }

            System.UInt16 wordSizeInBytes = _bankInfo.MemoryBankProperties[targetMemory].WordSizeInBytes;
            double estimatedExecutionTime = 0.0;
            foreach (var range in addressRanges)
            {
                if (targetMemory == MemoryIdentifier.Eeprom && (range.ByteIndex < BoundaryOffsetInWords * wordSizeInBytes) && (range.EndByte > BoundaryOffsetInWords * wordSizeInBytes))
                {
                    estimatedExecutionTime += this.GetBoundaryAwareEstimatedCommandExecutionOverhead(targetMemory, range, BoundaryOffsetInWords * wordSizeInBytes);
                }
                else
                {
                    estimatedExecutionTime += _wrappedReader.GetEstimatedCommandExecutionOverhead(targetMemory, range);
                }
            }
            return estimatedExecutionTime;
        }
    }
}
