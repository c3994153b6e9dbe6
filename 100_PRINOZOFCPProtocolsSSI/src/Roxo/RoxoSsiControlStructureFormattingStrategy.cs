/*
 * Builds the fixed 8-byte header that prefixes Roxo slave commands. The bytes are command code,
 * DSP interrupt, bank ID, word count, target word address (high byte first), then the constant
 * general-purpose buffer word address. Byte counts must be whole 2-byte words and must fit in a
 * one-byte word count.
 */
using System;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.SSI.Wired;

namespace PRINOZO.FCP.Protocols.SSI.Roxo
{
	public class RoxoSsiControlStructureFormattingStrategy : ISlaveCommandFormattingStrategy
	{
		/// <summary>
		/// Emitted as the last two bytes of every header.
		/// </summary>
		private const ushort SsiGeneralPurposeBufferWordAddress = 0x0005;

		private const int BytesPerWord = 2;

		#region Implementation of ISlaveCommandFormattingStrategy

		public byte[] CreateSlaveCommandBuffer(
			byte slaveCommandCode,
			byte memoryBankId,
			uint byteCount,
			int targetWordAddress,
			byte dspInterrupt = 0)
		{
			// The address must fit the two address bytes of the header.
			if (targetWordAddress < 0 || targetWordAddress > 0xFFFF)
				throw new ArgumentOutOfRangeException(nameof(targetWordAddress));

			if (byteCount > MaximumTransferLength)
				throw new ArgumentOutOfRangeException(nameof(byteCount));

			// An odd count such as 5 fails here with InvalidOperationException rather than an
			// out-of-range error.
			if ((byteCount % BytesPerWord) != 0)
				throw new InvalidOperationException("Roxo slave commands must specify complete words worth of data.");

			ushort wordCount = (ushort)(byteCount / BytesPerWord);

			// The count must fit in one byte, which makes this the real limit: at most 510 bytes.
			// For example, 512 bytes gives 256 words and is rejected even though it is below
			// MaximumTransferLength.
			if (wordCount > 0xFF)
				throw new ArgumentOutOfRangeException(nameof(byteCount));

			var wordAddressU16 = (ushort)targetWordAddress;

			return new[]
				   {
					   slaveCommandCode,
						dspInterrupt,
						memoryBankId,
						(byte) wordCount,
						wordAddressU16.HighByte(), wordAddressU16.LowByte(),
						SsiGeneralPurposeBufferWordAddress.HighByte(), SsiGeneralPurposeBufferWordAddress.LowByte()
				   };
		}

		/// <summary>
		/// Matches the eight bytes built by CreateSlaveCommandBuffer.
		/// </summary>
		public int SlaveCommandHeaderByteLength => 8;

		public int MaximumTransferLength => 0xFFFF;

		#endregion
	}
}
