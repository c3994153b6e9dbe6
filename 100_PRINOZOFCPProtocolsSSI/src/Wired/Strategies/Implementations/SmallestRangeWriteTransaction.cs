using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write transaction that will raise the dirty ranges to the smallest address range
	/// that is a consecutive area containing all of the original dirty ranges.
	/// </summary>
	public class SmallestRangeWriteTransaction : WriteTransactionBase
	{
		/// <summary>
		/// Creates a new smallest range write transaction if the given information allows it.
		/// </summary>
		/// <param name="targetMemory">Memory identifier to write.</param>
		/// <param name="knownSegments">Current memory contents.</param>
		/// <param name="dirtyRanges">Ranges to update.</param>
		/// <param name="verify">Check memory contents after writing.</param>
		/// <param name="memoryBankPropertyProvider">Memory bank information provider.</param>
		/// <param name="readAndVerifyCommand">Implementation for ReadAndVerify (FCP Command 5).</param>
		/// <param name="writeAndVerifyCommand">Implementation for WriteAndVerify (FCP Command 6).</param>
		/// <param name="writeCommand">Implementation for Write (FCP Command 8).</param>
		/// <param name="readStrategy">Implementation of IReadStrategy</param>
		/// <returns>A new transaction object if the parameters are valid, otherwise null.</returns>
		public static SmallestRangeWriteTransaction CreateIfValid(
			MemoryIdentifier targetMemory,
			BufferSegmentCollection knownSegments,
			AddressRangeCollection dirtyRanges,
			bool verify,
			IMemoryBankPropertyProvider memoryBankPropertyProvider,
			IReadAndVerifyDataCommand readAndVerifyCommand,
			IWriteAndVerifyDataCommand writeAndVerifyCommand,
			IWriteDataCommand writeCommand,
			IReadStrategy readStrategy)
		{
			return ValidateTransaction(new SmallestRangeWriteTransaction(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, writeAndVerifyCommand, writeCommand, readStrategy));
		}

		/// <summary>
		/// Gets the used WriteAndVerifyData command.
		/// </summary>
		public IWriteAndVerifyDataCommand WriteAndVerifyCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the used WriteData command.
		/// </summary>
		public IWriteDataCommand WriteCommand
		{
			get;
			private set;
		}

		private SmallestRangeWriteTransaction(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider, IReadAndVerifyDataCommand readAndVerifyCommand, IWriteAndVerifyDataCommand writeAndVerifyCommand, IWriteDataCommand writeCommand, IReadStrategy readStrategy)
			: base(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, readStrategy)
		{
			WriteAndVerifyCommand = writeAndVerifyCommand.ThrowIfNull("writeAndVerifyCommand");
			WriteCommand = writeCommand.ThrowIfNull("writeCommand");
		}

		/// <summary>
		/// Gets the estimated command execution overhead of this write operation.
		/// </summary>
		/// <returns>Estimated number of seconds this operation will take to complete.</returns>
		protected override double GetEstimatedCommandExecutionOverhead()
		{
			// Single() relies on GetExpandedDirtyRanges producing exactly one range; with no dirty
			// ranges it would throw.
			return GetEstimatedCommandExecutionOverheadForBasicWrite(DirtyRanges.Single(), WriteAndVerifyCommand, WriteCommand);
		}

		/// <summary>
		/// Gets the expanded dirty ranges that were originally given for this transaction.
		/// </summary>
		/// <param name="originalDirtyRanges">Original dirty ranges</param>
		/// <returns>Expanded set of dirty ranges.</returns>
		protected override AddressRangeCollection GetExpandedDirtyRanges(AddressRangeCollection originalDirtyRanges)
		{
			AddressRange combinedRange = base.GetExpandedDirtyRanges(originalDirtyRanges).Combine();
			// Combine returns null when there is nothing to combine, so an empty collection is
			// produced instead of a null range.
			return combinedRange == null ? new AddressRangeCollection() : new AddressRangeCollection(combinedRange);
		}

		/// <summary>
		/// Implementation of the actual communication with the device.
		/// </summary>
		/// <param name="knownSegments"></param>
		/// <returns>Result segments.</returns>
		protected override async Task<BufferSegmentCollection> CommitProtectedAsync(BufferSegmentCollection knownSegments)
		{
			// The whole combined range is read from the known segments, including the parts
			// between the original ranges; those parts must already be known, or the write could
			// not be built.
			var changes = knownSegments.Read(DirtyRanges.Single());
			// Sent as a single command, so unchanged bytes between the original ranges are
			// rewritten with their known values.
			await WriteSingleSegmentAsync(changes, WriteAndVerifyCommand, WriteCommand).ConfigureAwait(false);
			return knownSegments;
		}
	}
}
