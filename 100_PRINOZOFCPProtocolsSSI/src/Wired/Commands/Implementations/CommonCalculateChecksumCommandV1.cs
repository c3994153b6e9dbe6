/*
 * Computes a checksum over a word-aligned memory range. It splits the range into segments no
 * larger than one device transfer, asks the device for a 16-bit CRC of each segment, and folds
 * those CRCs into one value with ChecksumGenerator.Common.Combine. Word size and bank ID come from
 * the injected memory-bank properties, and each command buffer comes from the formatting strategy
 * given to the constructor. The command is offered only when the capabilities include
 * BlockChecksum. Its time estimate grows linearly with the byte count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.Common.Parameters.MemoryModel;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Commands.Implementations
{
    public class CommonCalculateChecksumCommandV1 : ICalculateChecksumCommand, ICanEstimateCommandExecutionOverhead, ICapabilityDependentCommand
    {
        public const byte ChecksumCommandCode = 0x04;

        [NeedsDependency]
        private readonly ICanProcessSlaveCommand _connection;
        [NeedsDependency]
        private readonly IMemoryBankPropertyProvider _memoryInfo;
        private readonly ISlaveCommandFormattingStrategy _slaveCommandFormattingStrategy;

        public CommonCalculateChecksumCommandV1(ISlaveCommandFormattingStrategy slaveCommandFormattingStrategy)
        {
            _slaveCommandFormattingStrategy = slaveCommandFormattingStrategy;
        }

        public virtual int CalculateChecksum(MemoryIdentifier memoryBank, int wordAddress, int byteCount)
        {
            if (byteCount <= 0)
                throw new ArgumentOutOfRangeException(nameof(byteCount));
            // Word size drives both the alignment check and the conversions between byte and word
            // addresses below.
            ushort bytesPerMemoryWord = _memoryInfo.MemoryBankProperties[memoryBank].WordSizeInBytes;
            // Example: with 2-byte words, a byteCount of 6 passes and 5 throws.
            if (byteCount % bytesPerMemoryWord != 0)
                throw new ArgumentException("This device cannot calculate the checksum of an incomplete word.",
                                            nameof(byteCount));

            // MaximumTransferLength is counted in words and converted to bytes here. For example,
            // 64 words of 2 bytes gives segments of at most 128 bytes.
            int maxBytesPerTransfer = _slaveCommandFormattingStrategy.MaximumTransferLength * bytesPerMemoryWord;
            // The word address becomes a byte index. For example, word 0x10 with 2-byte words
            // starts at byte 32.
            var segments = new AddressRange(wordAddress * bytesPerMemoryWord, byteCount)
                .SplitIntoSegments(maxBytesPerTransfer);
            var crcs = new List<CrcResult>();
            foreach (AddressRange segment in segments)
            {
                // The device addresses memory in words, so each segment's byte offset and length
                // are divided back by the word size.
                int segmentWordAddress = segment.ByteIndex / bytesPerMemoryWord;
                int segmentWordCount = segment.ByteCount / bytesPerMemoryWord;
                // The checksum code 0x04 is sent with the bank ID, the segment's word count and
                // its word address, and zero as the last field.
                byte[] commandBuffer = _slaveCommandFormattingStrategy.CreateSlaveCommandBuffer(ChecksumCommandCode,
                                                                                                _memoryInfo.
                                                                                                    MemoryBankProperties
                                                                                                    [memoryBank].ID,
                                                                                                (uint)segmentWordCount,
                                                                                                segmentWordAddress, 0);
                // Each segment reply is two bytes long.
                byte[] responseBuffer = _connection.ProcessSlaveCommand(commandBuffer, 2);
                // High byte first. For example, a reply of 0x12, 0x34 gives 0x1234.
                var crc = (ushort)((responseBuffer[0] << 8) + responseBuffer[1]);
                int segmentByteCount = segmentWordCount * (int)bytesPerMemoryWord;
                crcs.Add(new CrcResult(crc, segmentByteCount));
            }
            // byteCount was checked to be positive, so at least one segment is expected. First
            // would throw on an empty list.
            int firstCrc = crcs.First().CrcValue;
            // Folds left in segment order, passing each appended segment's byte length to Combine,
            // so the result covers the segments in the order they were produced.
            return crcs.Skip(1).Aggregate(firstCrc, (current, segmentResult) => ChecksumGenerator.Common.Combine(current, segmentResult.CrcValue, segmentResult.ByteCount));
        }

        /// <summary>
        /// Pairs each segment CRC with the segment's byte length, which Combine needs.
        /// </summary>
        private struct CrcResult
        {
            public readonly int CrcValue;
            public readonly int ByteCount;

            public CrcResult(int crcValue, int byteCount)
            {
                CrcValue = crcValue;
                ByteCount = byteCount;
            }
        }

        public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
        {
            return capabilities.Contains(Capability.BlockChecksum);
        }

        public double GetEstimatedCommandExecutionOverhead(MemoryIdentifier targetMemory, AddressRangeCollection addressRanges)
        {
            if(addressRanges == null)
            {
                throw new ArgumentNullException(nameof(addressRanges));
            }

            // 0.055 per byte, summed over all ranges; targetMemory is not used. For example,
            // ranges of 100 and 200 bytes give 16.5.
            return addressRanges.Sum((addressRange) => { return (addressRange.ByteCount * 0.055); });
        }
    }
}
