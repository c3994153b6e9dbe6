/*
 * Reads memory and, for non-volatile banks, reads the same range a second time and compares the
 * two results byte for byte. A mismatch throws ChecksumException. Both reads run inside one task
 * submitted to the injected device queue. The overhead estimate is twice the reader's own estimate
 * to allow for the second read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    /// <exclude />
    public class ReadDataWithReadVerifyCommand : IReadAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue = null;

        [NeedsDependency]
        private readonly IReadDataCommand _readDataCommand = null;

        /// <exclude />
        public byte[] Read(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            return this.ReadAsync(memoryBank, sourceOffsetWords, lengthBytes).AwaitSynchronously();
        }

        /// <exclude />
        public Task<byte[]> ReadAsync(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            return this._deviceQueue.RunTaskAsync(() =>
                {
                    byte[] readBytes = this._readDataCommand.Read(memoryBank, sourceOffsetWords, lengthBytes);
                    // Volatile memory is returned after a single read, because its content may
                    // change between two reads and a comparison could then fail.
                    if (memoryBank.IsVolatile)
                    {
                        return readBytes;
                    }

                    byte[] verificationBytes = this._readDataCommand.Read(memoryBank, sourceOffsetWords, lengthBytes);

                    // For example, if four bytes come back as 01 02 03 04 and then as 01 02 03 05,
                    // ChecksumException is thrown. When the two reads match, the first array is
                    // returned.
                    if (!readBytes.SequenceEqual(verificationBytes))
                    {
                        throw new ChecksumException("Checksum exception occurred when reading " + memoryBank.Name + "(" + sourceOffsetWords + ") - " + lengthBytes);
                    }

                    return readBytes;
                });
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            double overhead = ((ICanEstimateCommandExecutionOverhead)this._readDataCommand).GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
            // The estimate is doubled for every memory, including volatile banks that are read
            // only once.
            return overhead + overhead;
        }
    }
}
