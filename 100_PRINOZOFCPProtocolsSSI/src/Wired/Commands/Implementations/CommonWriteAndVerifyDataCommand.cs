/*
 * Writes a buffer to a memory bank and, for non-volatile banks on devices without SSI checksum
 * support, checks the write. It does this by comparing a locally generated checksum with the one
 * the device's checksum command computes over the same region. The write and the check run inside
 * a single task submitted to the device queue. A mismatch raises a ChecksumException that lists
 * the expected bytes and the bytes read back. The overhead estimate adds the checksum command's
 * cost to the write's under the matching support condition.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonWriteAndVerifyDataCommand : IWriteAndVerifyDataCommand
    {
        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [NeedsDependency]
        private readonly PRINOZO.FCP.Protocols.Commands.ISupportSsiChecksum _ssiChecksumSupport;
        [NeedsDependency]
        private readonly IWriteDataCommand _writeDataCommand;
        [NeedsDependency]
        private readonly IReadDataCommand _readDataCommand;
        [NeedsDependency]
        private readonly ICalculateChecksumCommand _calculateChecksumCommand;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryInfo;

        /// <summary>
        /// Synchronous form of WriteAsync: it waits on the queued write-and-check task through
        /// AwaitSynchronously.
        /// </summary>
        public void Write(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            WriteAsync(buffer, memoryBank, targetWordOffset).AwaitSynchronously();
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            return _deviceQueue.RunTaskAsync(() =>
            {
                _writeDataCommand.Write(buffer, memoryBank, targetWordOffset);
                // Verification needs both a non-volatile bank and no device-side SSI checksum
                // support, so volatile banks and checksum-capable devices get the plain write
                // only.
                if (!memoryBank.IsVolatile && !_ssiChecksumSupport.IsSsiChecksumSupported)
                {
                    ValidateData(buffer, memoryBank, targetWordOffset);
                }
            });
        }

        /// <summary>
        /// Generates the expected checksum from expectedBytes with ChecksumGenerator.Common and
        /// asks the device for its checksum over the same word offset and byte count. It returns
        /// quietly when the two are equal and throws ChecksumException otherwise.
        /// </summary>
        private void ValidateData(byte[] expectedBytes, MemoryIdentifier memoryBank, int targetWordOffset)
        {
            var expectedChecksum = ChecksumGenerator.Common.GenerateChecksum(expectedBytes);
            var deviceCrc = _calculateChecksumCommand.CalculateChecksum(memoryBank, targetWordOffset, expectedBytes.Length);

            if (deviceCrc != expectedChecksum)
            {
                string deviceBytesDisplayString;
                // The read-back only enriches the error message, so any exception from it is
                // swallowed and replaced by placeholder text; the checksum failure stays the error
                // that is reported.
                try
                {
                    var deviceBytes = _readDataCommand.Read(memoryBank, targetWordOffset, expectedBytes.Length);
                    deviceBytesDisplayString = String.Join(" ", deviceBytes);
                }
                catch (Exception)
                {
                    deviceBytesDisplayString = "Could not read from device.";
                }

                // Converts the word offset to the byte span shown in the message: offset 10 with
                // 2-byte words and 6 bytes gives bytes 20-25.
                var startIndex = targetWordOffset * _memoryInfo.MemoryBankProperties[memoryBank].WordSizeInBytes;
                var endIndex = startIndex + expectedBytes.Length - 1;

                throw new ChecksumException(string.Format(CultureInfo.InvariantCulture,
                    "Checksum mismatch while writing {1} bytes to {2} memory bank.{0}Expected CRC {3}, but received {4}{0}Bytes {5}-{6}{0}Expected bytes:{0}{7}{0}Bytes on device:{0}{8}",
                    Environment.NewLine,
                    expectedBytes.Length,
                    memoryBank.Name,
                    expectedChecksum,
                    deviceCrc,
                    startIndex,
                    endIndex,
                    String.Join(" ", expectedBytes),
                    deviceBytesDisplayString));
            }
        }

        /// <summary>
        /// Adds the checksum overhead whenever the device lacks SSI checksum support; the bank's
        /// volatility is not considered here.
        /// </summary>
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            double estimatedExecutionTime = _writeDataCommand.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
            if (!_ssiChecksumSupport.IsSsiChecksumSupported)
            {
                estimatedExecutionTime += _calculateChecksumCommand.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
            }

            return estimatedExecutionTime;
        }
    }
}
