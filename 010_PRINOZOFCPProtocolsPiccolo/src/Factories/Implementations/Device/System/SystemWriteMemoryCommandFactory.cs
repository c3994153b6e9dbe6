namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.Device.System
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using Common.Logging;
    using PRINOZO.FCP.Protocols.Piccolo.Commands;
    using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
    using PRINOZO.FCP.Protocols.Piccolo.Factories.Device.System;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;
    using JetBrains.Annotations;

    /// <summary>
    /// Factory to create System WriteMemory command packets.
    /// </summary>
    [Obsolete("Use myPiccoloProtocol.Services.Programming.Device.System.WriteMemoryV1 instead.")]
    public class SystemWriteMemoryCommandFactory : DeviceSubCommandFactory, ISystemWriteMemoryCommandFactory
    {
        private const int SubCommandByteCount = 9;
        private readonly int _maximumPayloadLengthPerPacket;
        private readonly IMemoryBankPropertyProvider _memoryProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="SystemWriteMemoryCommandFactory"/> class.
        /// </summary>
        /// <param name="maximumPayloadLengthPerPacket">Maximum number of payload bytes per chunk packet to Aid.</param>
        /// <param name="memoryProperties">Memory properties configuration.</param>
        public SystemWriteMemoryCommandFactory(int maximumPayloadLengthPerPacket, [NotNull] IMemoryBankPropertyProvider memoryProperties) : base(null)
        {
            // The largest word size across all banks sets the lower bound below. This ensures
            // every supported bank can fit at least one whole word per packet.
            this._memoryProperties = memoryProperties.ThrowIfNull(nameof(memoryProperties));
            var maxWordSize = this._memoryProperties.MemoryBankProperties.Values.Max(i => i.WordSizeInBytes);
            // Range is SubCommandByteCount plus the largest word size up to ushort.MaxValue.
            // Anything smaller would let ChunkData compute zero words per chunk.
            this._maximumPayloadLengthPerPacket = maximumPayloadLengthPerPacket.ThrowIfOutOfBounds(nameof(maximumPayloadLengthPerPacket), SubCommandByteCount + maxWordSize, ushort.MaxValue);
        }

        /// <summary>
        /// Gets the command code protected by this factory.
        /// </summary>
        public override byte CommandCode { get; } = (byte)0x10;

        /// <summary>
        /// Gets the capability bit index reserved for this command.
        /// </summary>
        public override int CapabilityBitIndex { get; } = 16;

        /// <summary>
        /// Gets the DeviceCommandType already defined for this command.
        /// </summary>
        protected override DeviceCommandType CommandType { get; } = DeviceCommandType.System;

        /// <summary>
        /// Creates a collection of Write Memory packets.
        /// </summary>
        /// <param name="memory">Memory context to write to.</param>
        /// <param name="address">Address to write to.</param>
        /// <param name="data">Data to write to the new memory location.</param>
        /// <returns>Commands to be sent to the piccolo.</returns>
        public IEnumerable<IPiccoloCommand<INullResponse>> CreateCommands(MemoryIdentifier memory, uint address, IReadOnlyList<byte> data)
        {
            // The bank check runs before the data is looked at, so an unsupported bank fails even
            // when the data is valid.
            this._memoryProperties.ThrowIfMemoryBankIsNotSupported(memory);

            // Empty data is rejected. Otherwise no chunks would be produced and an empty command
            // list would be returned.
            if (data.Count < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(data), $"Invalid data length of '{data.Count}'. The buffer should have at least 1 byte.");
            }

            // current address offset while assembling packets
            uint currentAddressOffset = 0;

            // The word size drives both the chunk size and how far the address advances. Addresses
            // count words, not bytes.
            var wordSizeInBytes = this._memoryProperties.MemoryBankProperties[memory].WordSizeInBytes;

            var chunks = this.ChunkData(data, wordSizeInBytes);
            var result = new List<IPiccoloCommand<INullResponse>>(chunks.Count());

            foreach (var chunk in chunks)
            {
                // The count field holds the chunk length in bytes, big-endian, in two bytes.
                var chunkCount = (ushort)chunk.Count;
                // The address goes out as 4 big-endian bytes. It is the start address plus the
                // words already written, so each chunk lands right after the one before.
                var packetAddress = (address + currentAddressOffset).ToBigEndianBytes(4);
                // Layout is bank ID, 2-byte byte count, 4-byte address, then the chunk. That
                // header is 7 bytes, which is SubCommandByteCount - 2.
                var bytes = new List<byte>(SubCommandByteCount - 2 + data.Count)
                {
                    this._memoryProperties.MemoryBankProperties[memory].ID,
                    chunkCount.HighByte(),
                    chunkCount.LowByte()
                };

                bytes.AddRange(packetAddress);
                bytes.AddRange(chunk);

                result.Add(
                    new ExtendedPacketizationPiccoloCommandWithNullResponse(
                        PiccoloServiceType.Programming,
                        GetSubCommandBytes(bytes),
                        isRequestRequiringAcceptance: true));

                // For example, with 2-byte words a 100-byte chunk advances the address by 50. A
                // final chunk that is not a whole number of words drops the remainder here.
                currentAddressOffset += (uint)(chunk.Count / wordSizeInBytes);  // convert number of bytes to number of words for addressing.
            }

            return result;
        }

        private IEnumerable<List<byte>> ChunkData(IReadOnlyList<byte> data, int wordSizeInBytes)
        {
            var dataList = data.AsList();

            // This is the number of whole words that fit after the header. For example, a maximum
            // of 64 with 4-byte words gives (64 - 9) / 4 = 13 words, which is 52 bytes per chunk.
            var chunkCount = (this._maximumPayloadLengthPerPacket - SubCommandByteCount) / wordSizeInBytes;
            var sizeInBytes = chunkCount * wordSizeInBytes;

            for (var i = 0; i < dataList.Count; i += sizeInBytes)
            {
                // The last chunk takes whatever remains and may be shorter than sizeInBytes.
                // Because this method is lazy, chunks are recomputed on each enumeration.
                yield return dataList.GetRange(i, Math.Min(sizeInBytes, dataList.Count - i));
            }
        }
    }
}
