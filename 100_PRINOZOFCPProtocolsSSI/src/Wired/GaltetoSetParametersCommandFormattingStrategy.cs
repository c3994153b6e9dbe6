namespace PRINOZO.FCP.Protocols.SSI.Wired
{
    using System;
    using System.Linq;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Parameters.MemoryModel;
    using PRINOZO.Common.Parameters.PhysicalDefinitions;

    /// <summary>
    /// Sets parameters with the following max block sizes allowed:
    /// PRAM, XRAM, YRAM, EEPROM - up to 65535 bytes.
    /// </summary>
    public class GaltetoSetParametersCommandFormattingStrategy : SetParametersCommandFormattingStrategyBase
    {
        /// <summary>Command code for this command.</summary>
        public const byte SetParametersCommandCode = 0x11;

        /// <summary>
        /// Initializes a new instance of the <see cref="GaltetoSetParametersCommandFormattingStrategy" /> class.
        /// </summary>
        /// <param name="headerFormattingStrategy">The header formatting strategy.</param>
        public GaltetoSetParametersCommandFormattingStrategy(ISlaveCommandFormattingStrategy headerFormattingStrategy)
            : base(headerFormattingStrategy, new[] 
            {
                MemoryIdentifier.Eeprom,
                MemoryIdentifier.BluetoothEeprom,
                MemoryIdentifier.Xram,
                MemoryIdentifier.Yram,
                MemoryIdentifier.Pram
            })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GaltetoSetParametersCommandFormattingStrategy" /> class.
        /// </summary>
        /// <param name="headerFormattingStrategy">The header formatting strategy.</param>
        /// <param name="supportedMemories">The supported memories.</param>
        public GaltetoSetParametersCommandFormattingStrategy(ISlaveCommandFormattingStrategy headerFormattingStrategy, System.Collections.Generic.IEnumerable<MemoryIdentifier> supportedMemories)
            : base(headerFormattingStrategy, supportedMemories)
        {
        }

        /// <summary>Creates the command header for the specified expanded word segments. Expanded word segments contain only whole word segments for the command.</summary>
        /// <param name="wordSegments">Word segments for the command.</param>
        /// <returns>
        /// Byte array containing the command header.
        /// </returns>
        protected override byte[] CreateCommandHeader(IBufferSegment[] wordSegments)
        {
            // The header carries the word-segment count as byteCount. Bank and address are set to
            // zero because each word segment carries its own.
            return HeaderFormattingStrategy.CreateSlaveCommandBuffer(SetParametersCommandCode,
                0, (uint)wordSegments.Length, 0, 0);
        }

        /// <summary>Gets the bytes for a word segment.</summary>
        /// <param name="wordSegment">The word segment.</param>
        /// <param name="targetMemory">The target memory bank.</param>
        /// <param name="memoryBankPropertyProvider">The memory bank property provider.</param>
        /// <returns>
        /// Byte array containing the bytes for the command.
        /// </returns>
        protected override byte[] GetBytesForWordSegment(IBufferSegment wordSegment, MemoryIdentifier targetMemory,
            IMemoryBankPropertyProvider memoryBankPropertyProvider)
        {
            var properties = memoryBankPropertyProvider.MemoryBankProperties[targetMemory];
            
            var buffer = wordSegment.Data;

            // Each word is written as a 1-byte bank ID, a 24-bit big-endian word address, and the
            // data bytes. The word address is the byte index divided by the word size, for example
            // byte 12 with 4-byte words gives address 3.
            return new[] { properties.ID }
                    .Concat(IntExtensions.To24BitBigEndianInt(wordSegment.Location.ByteIndex / properties.WordSizeInBytes))
                    .Concat(buffer).ToArray();
        }
    }
}
