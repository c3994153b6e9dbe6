/*
 * Sends a write slave command (code 0x02) that carries a data buffer to a memory bank over the
 * connection. It first checks that the word offset fits in 24 bits and that the buffer holds whole
 * words. When header plus data exceed the connection's slave command buffer, the work goes to
 * SegmentedWrite with the payload capacity left after the header. Otherwise the formatting
 * strategy builds one header, the data is appended, and the command is executed and logged. Both
 * paths run as tasks on the device queue, and the overhead estimate follows the same
 * single-or-segmented split per address range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Programmers;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonWriteCommand : IWriteDataCommand, ICapabilityDependentCommand
    {
        /// <summary>
        /// Command code that the formatting strategy puts into the slave command header to select a
        /// write.
        /// </summary>
        public static readonly byte WriteSlaveCommandCode = 0x02;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;
        [NeedsDependency]
        private readonly PRINOZO.FCP.Protocols.Commands.ICanExecuteSlaveCommand _connection;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _bankInfo;
        [NeedsDependency]
        private readonly ICategorizedLogger _logger;
        /// <summary>
        /// Builds slave command headers; the constructor rejects null. Its
        /// SlaveCommandHeaderByteLength decides how much of the connection buffer is left for data.
        /// </summary>
        private readonly ISlaveCommandFormattingStrategy _slaveCommandFormattingStrategy;

        /// <summary>
        /// The connection argument is optional here; the field also carries NeedsDependency.
        /// </summary>
        public CommonWriteCommand(ISlaveCommandFormattingStrategy slaveCommandFormattingStrategy, PRINOZO.FCP.Protocols.Commands.ICanExecuteSlaveCommand connection = null)
        {
            _connection = connection;
            _slaveCommandFormattingStrategy = slaveCommandFormattingStrategy.ThrowIfNull("slaveCommandFormattingStrategy");
        }

        public void Write(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            WriteAsync(buffer, memory, targetWordOffset).AwaitSynchronously();
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            // These argument checks run before any task is queued, so they throw straight from
            // WriteAsync; offsets must lie in 0 to 0xFFFFFF.
            if (targetWordOffset > 0xffffff || targetWordOffset < 0)
            {
                throw new ArgumentOutOfRangeException("targetWordOffset");
            }

            // With 2-byte words a 5-byte buffer throws, since 5 % 2 is 1.
            if (buffer.Length % _bankInfo.MemoryBankProperties[memory].WordSizeInBytes != 0)
            {
                throw new InvalidOperationException("Write must specify complete words worth of data.");
            }

            // if the command and data are too much to fit into one working buffer we have to segment them
            bool tooLongCommand = buffer.Length + _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength > _connection.SlaveCommandBufferLength;

            // Example: an 8-byte header and a 64-byte connection buffer leave 56 data bytes. A
            // 60-byte write needs 68 and goes to SegmentedWrite with capacity 56, while a 56-byte
            // write fits exactly and is sent as one command.
            if (tooLongCommand)
            {
                return _deviceQueue.RunTaskAsync(
                    () =>
                    {
                        this.SegmentedWrite(
                            buffer,
                            memory,
                            targetWordOffset,
                            _connection.SlaveCommandBufferLength - _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength,
                            _bankInfo.MemoryBankProperties[memory].WordSizeInBytes,
                            _deviceQueue);
                    });
            }

            // Single-command path: the header carries code 0x02, the bank's ID, the data length
            // cast to ushort and the word offset, with 0 as the last argument.
            return _deviceQueue.RunTaskAsync(
                () =>
                {
                    // normal operation

                    var slaveCommand = _slaveCommandFormattingStrategy.CreateSlaveCommandBuffer(
                        WriteSlaveCommandCode,
                        _bankInfo.MemoryBankProperties[memory].ID,
                        (ushort)buffer.Length,
                        targetWordOffset,
                        0);

                    // Header and data go out as one concatenated buffer, and the call asks for a
                    // response.
                    _connection.ExecuteSlaveCommand(slaveCommand.Concat(buffer), expectResponse: true);
                    // The log entry is made only after ExecuteSlaveCommand returns, so a write
                    // that throws is not logged.
                    _logger.Debug(() => FormattableString.Invariant($"Write to {memory.Name} at word address {targetWordOffset} -> {buffer.ToHexString(" ")}"));
                });
        }

        /// <summary>
        /// Available only when the device capabilities include Write.
        /// </summary>
        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.Write);
        }

        /// <summary>
        /// Sums the per-range estimate over every range; a null collection throws.
        /// </summary>
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if (addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }

            return addressRanges.Select(range => GetEstimatedCommandExecutionOverhead(targetMemory, range)).Sum();
        }

        /// <summary>
        /// A range that fits in the payload capacity costs its byte count plus one header, so 20
        /// bytes with an 8-byte header gives 28. Larger ranges are priced by
        /// GetSegmentedEstimatedCommandExecutionOverhead with the same capacity.
        /// </summary>
        private double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRange addressRange)
        {
            double estimatedExecutionTime = 0.0;
            int payloadCapacity = _connection.SlaveCommandBufferLength - _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength;

            if (addressRange.ByteCount > payloadCapacity)
            {
                estimatedExecutionTime += this.GetSegmentedEstimatedCommandExecutionOverhead(targetMemory, addressRange, payloadCapacity);
            }
            else
            {
                // Command buffer header plus the copied block
                estimatedExecutionTime += addressRange.ByteCount + _slaveCommandFormattingStrategy.SlaveCommandHeaderByteLength;
            }

            return estimatedExecutionTime;
        }
    }
}
