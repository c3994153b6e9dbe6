/*
 * Reads ranges from a device memory bank after merging ranges split by small gaps, so fewer read
 * commands are sent. ReadAsync picks the plain or verifying read command and scales the gap size
 * from words to bytes by the bank's word size. It then sends one read per merged range and gathers
 * the results into one segment collection. Read blocks on ReadAsync.
 */
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	public class GapEliminatingReadStrategy : IReadStrategy
	{
		#region Constructors

		public GapEliminatingReadStrategy(int minimumAllowedGapSizeInWords = DefaultMinimumAllowedGapSizeInWords)
		{
			_minimumAllowedGapSizeInWords = minimumAllowedGapSizeInWords.ThrowIfNegative("minimumAllowedGapSizeInWords");
		}

		#endregion

		#region Read methods

		public BufferSegmentCollection Read(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify)
		{
			return ReadAsync(targetMemory, rangesToRead, verify).AwaitSynchronously();
		}

		public async Task<BufferSegmentCollection> ReadAsync(MemoryIdentifier targetMemory, AddressRangeCollection rangesToRead, bool verify)
		{
			BufferSegmentCollection mergedSegments = new BufferSegmentCollection();

			System.Func<MemoryIdentifier, int, int, Task<byte[]>> readFunc;

			if (verify)
			{
				readFunc = _readAndVerifyCommand.ReadAsync;
			}
			else
			{
				readFunc = _readCommand.ReadAsync;
			}

			ushort wordSizeInBytes = _bankInfo.MemoryBankProperties[targetMemory].WordSizeInBytes;

			// With the default 65 words and a 2-byte word, 130 bytes is passed as the gap
			// threshold.
			var rangesToReadWithoutGaps = rangesToRead.EliminateGaps(_minimumAllowedGapSizeInWords * wordSizeInBytes);

			foreach (var range in rangesToReadWithoutGaps)
			{
				// The command takes its start in words but its length in bytes, so a range at
				// ByteIndex 0x20 with 2-byte words starts at word 0x10.
				byte[] data = await readFunc(targetMemory, range.ByteIndex / wordSizeInBytes, range.ByteCount).ConfigureAwait(false);
				mergedSegments.Add(new BufferSegment(range.ByteIndex, data), true);
			}

			return mergedSegments;
		}

		#endregion

		#region Dependencies

		[NeedsDependency]
		private readonly IReadDataCommand _readCommand;
		[NeedsDependency]
		private readonly IMemoryBankPropertyProvider _bankInfo;
		[NeedsDependency]
		private readonly IReadAndVerifyDataCommand _readAndVerifyCommand;

		#endregion

		#region Private fields

		/// <summary>
		/// Default value for minimum allowed gap size in words.
		/// </summary>
		public const int DefaultMinimumAllowedGapSizeInWords = 65;
		/// <summary>
		/// Minimum allowable gap in the ranges to read for making read command more effective.
		/// </summary>
		private readonly int _minimumAllowedGapSizeInWords;

		#endregion
	}
}
