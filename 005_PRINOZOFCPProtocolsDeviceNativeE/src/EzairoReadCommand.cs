namespace PRINOZO.FCP.Protocols.DeviceNative.Ezairo
{
    using System;
    using System.Threading.Tasks;

    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.FCP.Programmers;
    using PRINOZO.FCP.Programmers.Connection;
    using PRINOZO.FCP.Protocols.BufferLength;
    using PRINOZO.FCP.Protocols.Commands;

    public class EzairoReadCommand : IReadDataCommand, ICanEstimateCommandExecutionOverhead
    {
        private const byte ReadMemoryCommandCode = 0x52;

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

        /// <summary>
        /// Reads a number of bytes from the supplied word address from the internal memory of an EzairoCFX.
        /// </summary>
        /// <remarks>
        /// This method blocks until complete.
        /// </remarks>
        /// <param name="memory">The memory bank for which to read.</param>
        /// <param name="sourceOffsetWords">
        /// The word address to begin reading bytes from. Must be a valid word address for the memory
        /// bank being read.
        /// </param>
        /// <param name="lengthBytes">
        /// The number of bytes to read from the specified memory address. Must not cross a memory bank boundary.
        /// </param>
        /// <returns>An array of <paramref name="lengthBytes"/> read.</returns>
        public byte[] Read(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            return this.ReadAsync(memory, sourceOffsetWords, lengthBytes).AwaitSynchronously();
        }

        /// <summary>
        /// The address must be between 0 and 0xFFFF. Lengths over the buffer size go through a
        /// segmented read instead of one command.
        /// </summary>
        public Task<byte[]> ReadAsync(MemoryIdentifier memory, int sourceOffsetWords, int lengthBytes)
        {
            if (sourceOffsetWords < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceOffsetWords), sourceOffsetWords, "Word address cannot be negative.");
            }

            if (sourceOffsetWords > EzairoProtocol.MaximumWordAddress)
            {
                throw new ArgumentOutOfRangeException(nameof(sourceOffsetWords), sourceOffsetWords, "Word address must be 2-byte addressable.");
            }

            var wordSizeInBytes = this._memoryBankProperties.MemoryBankProperties[memory].WordSizeInBytes;
            if (lengthBytes > this._protocolBufferLength.BufferByteCount)
            {
                return this._deviceQueue.RunTaskAsync(() => this.SegmentedRead(memory, sourceOffsetWords, lengthBytes, this._protocolBufferLength.BufferByteCount, wordSizeInBytes, this._deviceQueue));
            }

            return this._deviceQueue.RunTaskAsync(() =>
            {
                // With verified firmware sizes 2 characters is sufficient
                ushort wordAddress = (ushort)sourceOffsetWords;
                // Processing must be stopped and memory unlocked before the read command is sent.
                this._runningStatusCommand.DisableProcessingAsync().AwaitSynchronously();
                this._securityModeCommand.AllowMemoryAccessAsync(true).AwaitSynchronously();

                int memoryBankBits = this._memoryBankProperties.MemoryBankProperties[memory].ID << 2;
                int numberOfWordsBitmask = wordSizeInBytes - 1;

                // Bit 4 is set when the read fits in one word, bits 2 and 3 and up hold the bank
                // ID, and the low bits hold word size minus one. For example, Yram (ID 2, 3-byte
                // words) reading 3 bytes gives 0x10 | 0x08 | 0x02 = 0x1A.
                byte flags = (byte)((Convert.ToInt32(lengthBytes <= wordSizeInBytes) << 4) | memoryBankBits | numberOfWordsBitmask);
                byte[] readCommand =
                {
                    ReadMemoryCommandCode,
                    flags,
                    wordAddress.HighByte(),
                    wordAddress.LowByte()
                };

                byte[] response = this._connection.SendAndReceive(readCommand, lengthBytes);
                this._logger.Debug(() => $"Read {lengthBytes} bytes from {memory} word address {sourceOffsetWords}: {response.ToHexString(" ")}");
                return response;
            });
        }

        /// <summary>
        /// Always reports no extra overhead.
        /// </summary>
        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            return 0;
        }
    }
}
