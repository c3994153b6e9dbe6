/*
 * Builds Roxo set-parameters commands in two kinds of pieces. A header comes from the injected
 * slave-command header strategy, using command code 0x18. Each word segment becomes a block whose
 * first two bytes pack the memory bank ID and the word address, followed by the segment's data.
 * The constructor limits the base to the Xram, Yram and Pram targets. Bank ID and word size come
 * from the memory bank property provider for the target memory.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Roxo
{
	public class RoxoSetParametersCommandFormattingStrategy : SetParametersCommandFormattingStrategyBase
	{
		private const byte SetParametersCommandCode = 0x18;

		public RoxoSetParametersCommandFormattingStrategy(ISlaveCommandFormattingStrategy headerFormattingStrategy)
			: base(headerFormattingStrategy, new[] {MemoryIdentifier.Xram, MemoryIdentifier.Yram, MemoryIdentifier.Pram})
		{
		}

		protected override byte[] CreateCommandHeader(IBufferSegment[] wordSegments)
		{
			// The count is limited to 1 through 128 segments. The header byte count is the segment
			// count times two, so 3 segments give 6. Bank ID, word address and interrupt are all
			// zero.
			if (wordSegments.Length < 1 || wordSegments.Length > 128)
				throw new ArgumentOutOfRangeException(nameof(wordSegments),
				                                      "There must be at least one bufferSegment and a max of 128");

			// write
			return HeaderFormattingStrategy.CreateSlaveCommandBuffer(SetParametersCommandCode,
			                                                         0,
			                                                         (uint) (wordSegments.Length*2),
			                                                         0,
			                                                         0);
		}

		protected override byte[] GetBytesForWordSegment(IBufferSegment wordSegment,
		                                                 MemoryIdentifier targetMemory,
		                                                 IMemoryBankPropertyProvider memoryBankPropertyProvider)
		{
			// This indexer lookup throws if the provider has no entry for the target memory.
			var memoryBankProperty = memoryBankPropertyProvider.MemoryBankProperties[targetMemory];
			var memoryBankId = memoryBankProperty.ID;
			var memoryBankWordSize = memoryBankProperty.WordSizeInBytes;

			// header
			var byteIndex = wordSegment.Location.ByteIndex;
			// Converts the segment's byte offset into a word address, e.g. byte index 12 in a bank
			// with 3-byte words gives word 4. The ushort cast keeps only the low 16 bits.
			var wordAddressU16 = (ushort)(byteIndex / memoryBankWordSize);
			var data = wordSegment.Data;
			var resultBytes = new byte[2 + data.Length];

			// The top two bits of the address's high byte must be clear because they hold the bank
			// ID. Only word addresses below 0x4000 are accepted.
			if ((wordAddressU16.HighByte() & 0xC0) != 0)
				throw new ArgumentOutOfRangeException(nameof(wordSegment), "Invalid address specified in memorySegment name-value pair.");

			// Bank ID 2 with word address 0x0123 gives the bytes 0x81 and 0x23.
			resultBytes[0] = (byte) (memoryBankId << 6 | wordAddressU16.HighByte());
			resultBytes[1] = wordAddressU16.LowByte();

			// data
			data.CopyTo(resultBytes, 2);

			return resultBytes;
		}
	}
}
