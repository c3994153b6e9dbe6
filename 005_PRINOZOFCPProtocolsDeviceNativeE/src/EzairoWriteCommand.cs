/*
 * Checks the arguments at once, then queues the write on the device queue. Buffers larger than the
 * protocol buffer go to SegmentedWrite; others are sent as one command after processing is
 * disabled and memory access is allowed. The memory bank's word size feeds both the flags byte and
 * the segmented path.
 */
namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.BufferLength;
    using PRINOZO.FCP.Protocols.Commands;

    /// <summary>
    /// Writes bytes to a word address of the chip's internal memory; the command is framed as the read command's
    /// (see EzairoReadCommand) with the data after the address.
    /// </summary>
    public class EzairoWriteCommand : IWriteDataCommand
    {
        private const byte WriteMemoryCommandCode = 0x57;

        [NeedsDependency]
        private readonly ITaskQueue _deviceQueue;

        [NeedsDependency]
        private readonly IDeviceSendReceiveConnection _connection;

        [NeedsDependency]
        private readonly IDspRunningStatusToggle _runningStatusCommand;

        [NeedsDependency]
        private readonly IDspSecurityModeCommand _securityModeCommand;

        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryBankProperties;

        [NeedsDependency]
        private readonly IProtocolBufferLengthTrait _protocolBufferLength;

        [NeedsDependency]
        private readonly ICategorizedLogger _logger;

        public void Write(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            this.WriteAsync(buffer, memory, targetWordOffset).AwaitSynchronously();
        }

        public Task WriteAsync(byte[] buffer, MemoryIdentifier memory, int targetWordOffset)
        {
            buffer.ThrowIfNull(nameof(buffer));
            // These checks throw before anything is queued, so the caller sees them directly
            // rather than through the returned task.
            if (targetWordOffset < 0 || targetWordOffset > EzairoProtocol.MaximumWordAddress)
            {
                throw new ArgumentOutOfRangeException(nameof(targetWordOffset), targetWordOffset, "Word address must be 2-byte addressable.");
            }

            var wordSizeInBytes = this._memoryBankProperties.MemoryBankProperties[memory].WordSizeInBytes;
            // The test is strictly greater, so a buffer of exactly the protocol buffer size is
            // still sent as one command.
            if (buffer.Length > this._protocolBufferLength.BufferByteCount)
            {
                return this._deviceQueue.RunTaskAsync(() => this.SegmentedWrite(buffer, memory, targetWordOffset, this._protocolBufferLength.BufferByteCount, wordSizeInBytes, this._deviceQueue));
            }

            return this._deviceQueue.RunTaskAsync(() =>
            {
                // The range check above keeps this cast lossless.
                ushort wordAddress = (ushort)targetWordOffset;
                // Processing is disabled and memory access allowed before the command is sent;
                // each call is waited on inside the queued task, so the order holds.
                this._runningStatusCommand.DisableProcessingAsync().AwaitSynchronously();
                this._securityModeCommand.AllowMemoryAccessAsync(true).AwaitSynchronously();

                int memoryBankBits = this._memoryBankProperties.MemoryBankProperties[memory].ID << 2;
                // Bit 4 is set when the data fits in one word, the bank ID sits from bit 2 up, and
                // the low bits hold the word size minus one; bank ID 1 with a 2-byte word gives
                // 0x15 for 2 bytes of data and 0x05 for 6 bytes.
                byte flags = (byte)((Convert.ToInt32(buffer.Length <= wordSizeInBytes) << 4) | memoryBankBits | (wordSizeInBytes - 1));
                // The address goes high byte first, so word offset 0x0123 is sent as 0x01, 0x23,
                // followed by the data.
                byte[] writeCommand = new[] { WriteMemoryCommandCode, flags, wordAddress.HighByte(), wordAddress.LowByte() }.Concat(buffer).ToArray();

                this._connection.Send(writeCommand);
                this._logger.Debug(() => $"Wrote {buffer.Length} bytes to {memory} word address {targetWordOffset}: {buffer.ToHexString(" ")}");
            });
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            // Returns zero whatever memory and address ranges are given.
            return 0;
        }
    }
}
