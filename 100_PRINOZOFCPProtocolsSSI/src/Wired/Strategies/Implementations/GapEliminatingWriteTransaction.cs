using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Linq;
using System.Threading.Tasks;

using System;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write transaction which expands dirty ranges to make writes more effective by using the given method.
	/// </summary>
	public class GapEliminatingWriteTransaction : WriteTransactionBase
	{
		/// <summary>
		/// Creates a new gap eliminating write transaction if the given information allows it.
		/// </summary>
		/// <param name="targetMemory">Memory identifier to write.</param>
		/// <param name="knownSegments">Current memory contents.</param>
		/// <param name="dirtyRanges">Ranges to update.</param>
		/// <param name="verify">Check memory contents after writing.</param>
		/// <param name="memoryBankPropertyProvider">Memory bank information provider.</param>
		/// <param name="readAndVerifyCommand">Implementation for ReadAndVerify (FCP Command 5).</param>
		/// <param name="actualWriteStrategy">The actual write strategy used after narrowing down the ranges.</param>
		/// <param name="minimumAllowedGapSizeInWords">Minimum allowed gap size in words.</param>
		/// <returns>A new transaction object if the parameters are valid, otherwise null.</returns>
		public static GapEliminatingWriteTransaction CreateIfValid(
			MemoryIdentifier targetMemory,
			BufferSegmentCollection knownSegments,
			AddressRangeCollection dirtyRanges,
			bool verify,
			IMemoryBankPropertyProvider memoryBankPropertyProvider,
			IReadAndVerifyDataCommand readAndVerifyCommand,
			IWriteStrategy actualWriteStrategy,
			int minimumAllowedGapSizeInWords,
			IReadStrategy readStrategy)
		{
			return ValidateTransaction(new GapEliminatingWriteTransaction(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, actualWriteStrategy, minimumAllowedGapSizeInWords, readStrategy));
		}

		/// <summary>
		/// Gets the actual write strategy used after gap eliminating is performed.
		/// </summary>
		public IWriteStrategy ActualWriteStrategy
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the minimum allowed gap size in words.
		/// </summary>
		public int MinimumAllowedGapSizeInWords
		{
			get;
			private set;
		}

		private GapEliminatingWriteTransaction(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider, IReadAndVerifyDataCommand readAndVerifyCommand, IWriteStrategy actualWriteStrategy, int minimumAllowedGapSizeInWords, IReadStrategy readStrategy)
			: base(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, readStrategy)
		{
			ActualWriteStrategy = actualWriteStrategy.ThrowIfNull("actualWriteStrategy");
			MinimumAllowedGapSizeInWords = minimumAllowedGapSizeInWords;
		}

		/// <summary>
		/// Is this the best possible transaction for the given situation?
		/// </summary>
		protected override bool IsValid
		{
			get
			{
				// Valid only if the wrapped strategy would accept the gap-filled ranges; otherwise
				// the whole transaction is rejected.
				return base.IsValid && DummyActualTransaction != null;
			}
		}

		/// <summary>
		/// Gets the expanded dirty ranges that were originally given for this transaction.
		/// </summary>
		/// <param name="originalDirtyRanges">Original dirty ranges</param>
		/// <returns>Expanded set of dirty ranges.</returns>
		protected override AddressRangeCollection GetExpandedDirtyRanges(AddressRangeCollection originalDirtyRanges)
		{
			// The value is passed as is, with no conversion from words to bytes, unlike the read
			// strategy, which multiplies the gap limit by the word size.
			return base.GetExpandedDirtyRanges(originalDirtyRanges).EliminateGaps(MinimumAllowedGapSizeInWords);
		}

		/// <summary>
		/// Gets the estimated command execution overhead of this write operation.
		/// </summary>
		/// <returns>Estimated number of seconds this operation will take to complete.</returns>
		protected override double GetEstimatedCommandExecutionOverhead()
		{
			// The overhead is the wrapped transaction's estimate for the same expanded ranges;
			// reading this before IsValid has passed could dereference null.
			return DummyActualTransaction.EstimatedExecutionOverhead;
		}

		/// <summary>
		/// Dummy actual transaction that is used as a workaround to get estimated execution overhead.
		/// </summary>
		private IWriteTransaction DummyActualTransaction
		{
			get
			{
				// Built once and cached. It exists only for validation and estimation and is never
				// committed.
				if (_dummyActualTransaction == null)
				{
					// Create zero-filled segments for unknown words so that the actual strategy sees them as known.
					var knownSegmentsWithUnknownWordsAsSegments = new BufferSegmentCollection(KnownSegments);
					// The gap-filled ranges contain words whose contents are unknown. Zero-filled
					// placeholders make the wrapped strategy treat them as known, so it does not
					// refuse the ranges or plan reads for them. These zeros are never written.
					knownSegmentsWithUnknownWordsAsSegments.AddRange(UnknownWords.Select(r => new BufferSegment(r, new byte[r.ByteCount])), true);

					_dummyActualTransaction = ActualWriteStrategy.CreateWriteTransactionIfValid(TargetMemory, knownSegmentsWithUnknownWordsAsSegments, DirtyRanges, Verify);
				}
				return _dummyActualTransaction;
			}
		}

		/// <summary>
		/// Implementation of the actual communication with the device.
		/// </summary>
		/// <param name="knownSegments"></param>
		/// <returns>Result segments.</returns>
		protected override Task<BufferSegmentCollection> CommitProtectedAsync(BufferSegmentCollection knownSegments)
		{
			// The real transaction is created from the commit-time known segments, which by now
			// should contain the gap contents, rather than from the zero-filled placeholders.
			var actualTransaction = ActualWriteStrategy.CreateWriteTransactionIfValid(TargetMemory, knownSegments, DirtyRanges, Verify);
			if (actualTransaction == null)
			{
				// A transaction that passed validation earlier can still be refused here if the
				// known segments changed in the meantime; that is treated as an error rather than
				// a silent skip.
				throw new InvalidOperationException("Write transaction should not be null.");
			}
			return actualTransaction.CommitAsync();
		}

		private IWriteTransaction _dummyActualTransaction;
	}
}
