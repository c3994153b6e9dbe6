/*
 * Wraps another writer so that an Eeprom write starting below offset 0x10000 and extending past it
 * is cut into two buffers. The wrapped writer writes them in order, below the boundary and then
 * from it. Other writes pass through unchanged. The boundary test and every wrapped write happen
 * inside one task queued on the device queue. The overhead estimate scales the boundary to bytes
 * by the bank's word size and prices crossing Eeprom ranges with the boundary-aware helper.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class EepromBoundaryAwareWrite : IWriteDataCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// Split offset, and also the target offset of the second write.
        /// </summary>
        private const int BoundaryOffsetInWords = 0x10000;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [SubMembersNeedDependencies]
        private readonly IWriteDataCommand _wrappedWriter;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _bankInfo;

        /// <summary>
        /// A null implementation is rejected through ThrowIfNull.
        /// </summary>
        public EepromBoundaryAwareWrite(IWriteDataCommand implementation)
        {
            _wrappedWriter = implementation.ThrowIfNull("implementation");
        }

        public void Write(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            WriteAsync(buffer, memory, targetWordOffset).AwaitSynchronously();
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            return _deviceQueue.RunTaskAsync(() =>
            {
                if (memory == MemoryIdentifier.Eeprom)
                {
                    // Example: offset 0xFFFE with a 6-byte buffer gives upperBound 0x10004, so 2
                    // bytes go to 0xFFFE and the remaining 4 to 0x10000. A write ending exactly at
                    // 0x10000 stays whole.
                    var upperBound = targetWordOffset + buffer.Length;
                    if (targetWordOffset < BoundaryOffsetInWords && upperBound > BoundaryOffsetInWords)
                    {
                        var firstSector = new byte[BoundaryOffsetInWords - targetWordOffset];
                        System.Array.Copy(buffer, 0, firstSector, 0, firstSector.Length);
                        var secondSector = new byte[upperBound - BoundaryOffsetInWords];
                        System.Array.Copy(buffer, firstSector.Length, secondSector, 0, secondSector.Length);

                        // The lower part is written first; if that write throws, the upper part is
                        // never written.
                        _wrappedWriter.Write(firstSector, memory, targetWordOffset);
                        _wrappedWriter.Write(secondSector, memory, BoundaryOffsetInWords);
                        // Returning here keeps the fall-through write below from sending the whole
                        // buffer again.
                        return;
                    }
                }
                _wrappedWriter.Write(buffer, memory, targetWordOffset);
            });
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            var capable = _wrappedWriter as ICapabilityDependentCommand;
            // Available when the wrapped writer has no capability requirement or declares the capability.
            return (capable == null) || capable.IsCommandAvailableForCapabilities(capabilities);
        }

        /// <summary>
        /// A null bank or range collection throws. Each Eeprom range straddling the byte boundary
        /// (0x20000 with 2-byte words) uses the boundary-aware estimate; every other range uses the
        /// wrapped writer's.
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
                    estimatedExecutionTime += _wrappedWriter.GetEstimatedCommandExecutionOverhead(targetMemory, range);
                }
            }
            return estimatedExecutionTime;
        }
    }
}
