/*
 * Writes data to device memory and, for non-volatile memory, reads the same range back and
 * compares it with what was written. The write and the read both run inside one delegate handed to
 * the device task queue. The overhead estimate adds the write and read estimates together.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Programmers;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers.Connection;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class WriteDataWithReadVerifyCommand : IWriteAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [NeedsDependency]
        private readonly IWriteDataCommand _writeDataCommand;
        [NeedsDependency]
        private readonly IReadDataCommand _readDataCommand;

        public virtual void Write(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            WriteAsync(buffer, memoryBank, targetWordOffset).AwaitSynchronously();
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            // The write, the read-back and the comparison all happen in one queued delegate, so
            // they form a single piece of queue work, and a mismatch faults the returned task.
            return _deviceQueue.RunTaskAsync(() =>
            {
                _writeDataCommand.Write(buffer, memoryBank, targetWordOffset);

                // For volatile memory the method returns right after the write, with no read-back.
                if (memoryBank.IsVolatile)
                {
                    return;
                }

                // Reads buffer.Length from the same bank and word offset that were just written.
                var readData = _readDataCommand.Read(memoryBank, targetWordOffset, buffer.Length);

                // SequenceEqual compares byte by byte, so any difference in content or length
                // raises ChecksumException.
                if (!buffer.SequenceEqual(readData))
                {
                    throw new ChecksumException("Checksum exception occurred when writing " +
                        memoryBank.Name + " " + targetWordOffset + "[" + buffer + "]");
                }
            });
        }

        /// <summary>
        /// Both injected commands must implement ICanEstimateCommandExecutionOverhead, or the casts
        /// throw. With a write estimate of 2.0 and a read estimate of 1.5, this returns 3.5.
        /// </summary>
        public virtual double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            var writeOverhead = ((ICanEstimateCommandExecutionOverhead) _writeDataCommand)
                .GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);

            var readOverhead = ((ICanEstimateCommandExecutionOverhead) _readDataCommand)
                .GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);

            return (writeOverhead + readOverhead);
        }
    }
}
