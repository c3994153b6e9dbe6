using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write transaction without using a specific strategy.
	/// Changes in the known segments are calculated for the scope of the given dirty ranges,
	/// with addition of unknown words from the dirty ranges and expanded to APP_DATA_BLOCK
	/// boundaries.
	///
	/// NOTE: Please don't rename or remove this strategy, it's used on configurations
	/// (eg. for custom projects and for HART4.x mode)!
	/// </summary>
	public class CompactSpecificLocationsWriteTransaction : WriteTransactionBase
	{
		/// <summary>
		/// Creates a new compact specific locations write transaction if the given information allows it.
		/// </summary>
		/// <param name="targetMemory">Memory identifier to write.</param>
		/// <param name="knownSegments">Current memory contents.</param>
		/// <param name="dirtyRanges">Ranges to update.</param>
		/// <param name="verify">Check memory contents after writing.</param>
		/// <param name="memoryBankPropertyProvider">Memory bank information provider.</param>
		/// <param name="readAndVerifyCommand">Implementation for ReadAndVerify (FCP Command 5).</param>
		/// <param name="sparseWriteCommand">Implementation for SparseWrite (FCP command 14).</param>
		/// <param name="isSsiChecksumSupported">Does the current target support SSI checksum calculation.</param>
		/// <param name="calculateChecksumCommand">Implementation for CalculateChecksum (FCP command 15).</param>
		/// <param name="readStrategy">Implementation of IReadStrategy</param>
		/// <returns>A new transaction object if the parameters are valid, otherwise null.</returns>
		public static CompactSpecificLocationsWriteTransaction CreateIfValid(
			MemoryIdentifier targetMemory,
			BufferSegmentCollection knownSegments,
			AddressRangeCollection dirtyRanges,
			bool verify,
			IMemoryBankPropertyProvider memoryBankPropertyProvider,
			IReadAndVerifyDataCommand readAndVerifyCommand,
			ISparseWriteCommand sparseWriteCommand,
			bool isSsiChecksumSupported,
			ICalculateChecksumCommand calculateChecksumCommand,
			IReadStrategy readStrategy)
		{
			// ValidateTransaction returns null when IsValid is false, so callers must handle a
			// null result rather than an exception.
			return ValidateTransaction(new CompactSpecificLocationsWriteTransaction(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, sparseWriteCommand, isSsiChecksumSupported, calculateChecksumCommand, readStrategy));
		}

		/// <summary>
		/// Gets the sparse write command implementation.
		/// </summary>
		public ISparseWriteCommand SparseWriteCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets a value indicating whether the target supports SSI checksum calculation.
		/// </summary>
		public bool IsSsiChecksumSupported
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the checksum calculation command implementation.
		/// </summary>
		public ICalculateChecksumCommand CalculateChecksumCommand
		{
			get;
			private set;
		}

		private CompactSpecificLocationsWriteTransaction(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider, IReadAndVerifyDataCommand readAndVerifyCommand, ISparseWriteCommand sparseWriteCommand, bool isSsiChecksumSupported, ICalculateChecksumCommand calculateChecksumCommand, IReadStrategy readStrategy)
			: base(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, readStrategy)
		{
			// The sparse write command is mandatory because both IsValid and the commit call it; a
			// null here fails at construction instead of during a device transaction.
			SparseWriteCommand = sparseWriteCommand.ThrowIfNull("sparseWriteCommand");
			IsSsiChecksumSupported = isSsiChecksumSupported;
			// May be null, since the strategy marks this dependency as not required.
			CalculateChecksumCommand = calculateChecksumCommand;
		}

		/// <summary>
		/// Is this the best possible transaction for the given situation?
		/// </summary>
		protected override bool IsValid
		{
			get
			{
				// Besides the base checks, the target memory bank must accept sparse writes;
				// otherwise this strategy is rejected and another one has to be chosen.
				return base.IsValid && SparseWriteCommand.IsSupportedFor(TargetMemory);
			}
		}

		/// <summary>
		/// Gets the estimated command execution overhead of this operation.
		/// </summary>
		/// <returns>Estimated number of seconds this operation will take to complete minus the time it takes to transfer the actual data.</returns>
		protected override double GetEstimatedCommandExecutionOverhead()
		{
			// The estimate is based on DirtyRanges, while the commit sends the expanded changes,
			// so the two can differ in size.
			double writeOverhead = SparseWriteCommand.GetEstimatedCommandExecutionOverhead(TargetMemory, DirtyRanges);
			double verifyOverhead = GetEstimatedExecutionOverheadForVerification(DirtyRanges, IsSsiChecksumSupported, CalculateChecksumCommand);
			return writeOverhead + verifyOverhead;
		}

		/// <summary>
		/// Implementation of the actual communication with the device.
		/// </summary>
		/// <param name="knownSegments">Current memory contents.</param>
		/// <returns>Result segments.</returns>
		protected override async Task<BufferSegmentCollection> CommitProtectedAsync(BufferSegmentCollection knownSegments)
		{
			// Only the changed data within the expanded dirty ranges is sent, in a single sparse
			// write call.
			BufferSegmentCollection changes = GetExpandedChanges(knownSegments);
			// This call is synchronous and is not awaited, so the device write finishes before
			// verification starts.
			SparseWriteCommand.SparseWrite(TargetMemory, changes);

			// Volatile memory is never verified after writing, whatever the verify flag says;
			// verification happens only for non-volatile memory.
			if (TargetMemory.IsVolatile == false)
			{
				await VerifyWrittenChangesAsync(changes, IsSsiChecksumSupported, CalculateChecksumCommand).ConfigureAwait(false);
			}

			// The segments passed in are returned unchanged; this transaction produces no new
			// contents of its own.
			return knownSegments;
		}
	}
}
