/*
 * Wraps an IReadDataCommand so that reads of non-volatile memory are checked against a checksum
 * computed by the device whenever the SSI layer does not handle checksums itself. Each read runs
 * as one task on the device queue. Bytes are read, a local checksum is computed and compared with
 * the one the device calculates over the same word offset and byte length, and a mismatch throws
 * ChecksumException carrying the byte range and a hex dump. The overhead estimate adds the
 * checksum command's cost under the same checksum-support condition.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonReadAndVerifyDataCommand : IReadAndVerifyDataCommand, ICanEstimateCommandExecutionOverhead
    {
        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly IReadDataCommand _readDataCommand;

        [NeedsDependency]
        private readonly ISupportSsiChecksum _ssiChecksumSupport;

        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryInfo;

        [NeedsDependency]
        private readonly ICalculateChecksumCommand _calculateChecksumCommand;

        public byte[] Read(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            // Blocks the caller until the queued read and any verification have finished.
            return ReadAsync(memoryBank, sourceOffsetWords, lengthBytes).AwaitSynchronously();
        }

        public Task<byte[]> ReadAsync(MemoryIdentifier memoryBank, int sourceOffsetWords, int lengthBytes)
        {
            return _deviceQueue.RunTaskAsync(() =>
            {
                var bytes = _readDataCommand.Read(memoryBank, sourceOffsetWords, lengthBytes);

                // No second round trip is made when the memory is volatile or the SSI layer
                // already handles checksums, so the raw bytes are returned as read.
                if (memoryBank.IsVolatile || _ssiChecksumSupport.IsSsiChecksumSupported)
                {
                    return bytes;
                }

                var checkSum = ChecksumGenerator.Common.GenerateChecksum(bytes);
                var calculatedChecksum = _calculateChecksumCommand.CalculateChecksum(memoryBank, sourceOffsetWords, lengthBytes);
                if (checkSum != calculatedChecksum)
                {
                    // Converts the word offset to a byte offset for the message only; for example,
                    // offset 16 with 2-byte words and 8 bytes read gives bytes 32-39.
                    var startByte = sourceOffsetWords * _memoryInfo.MemoryBankProperties[memoryBank].WordSizeInBytes;
                    var endByte = startByte + lengthBytes - 1;

                    throw new ChecksumException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "Checksum mismatch while reading {1} bytes from {2} memory bank.{0}Expected CRC {3}, but received {4}{0}Bytes {5}-{6}{0}Bytes read from device:{0}{7}",
                            Environment.NewLine,
                            lengthBytes,
                            memoryBank.Name,
                            checkSum,
                            calculatedChecksum,
                            startByte,
                            endByte,
                            bytes.ToHexString(" ")));
                }

                return bytes;
            });
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            // The injected read command must also implement ICanEstimateCommandExecutionOverhead,
            // otherwise this cast throws InvalidCastException.
            double estimatedTime = ((ICanEstimateCommandExecutionOverhead)_readDataCommand).GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);

            if (!_ssiChecksumSupport.IsSsiChecksumSupported)
            {
                estimatedTime += _calculateChecksumCommand.GetEstimatedCommandExecutionOverhead(targetMemory, addressRanges);
            }

            return estimatedTime;
        }
    }
}
