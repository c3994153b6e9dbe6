using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write transaction that writes every meaningful segment in the set dirty ranges separately.
	/// </summary>
	public class ModifiedRangesWriteTransaction : WriteTransactionBase
	{
		#region Constructors

		/// <summary>
		/// Creates a new modified ranges write transaction if the given information allows it.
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
		public static ModifiedRangesWriteTransaction CreateIfValid(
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
			return ValidateTransaction(new ModifiedRangesWriteTransaction(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, writeAndVerifyCommand, writeCommand, readStrategy));
		}

		#endregion

		#region Public properties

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

		#endregion

		#region Protected members

		private ModifiedRangesWriteTransaction(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify, IMemoryBankPropertyProvider memoryBankPropertyProvider, IReadAndVerifyDataCommand readAndVerifyCommand, IWriteAndVerifyDataCommand writeAndVerifyCommand, IWriteDataCommand writeCommand, IReadStrategy readStrategy)
			: base(targetMemory, knownSegments, dirtyRanges, verify, memoryBankPropertyProvider, readAndVerifyCommand, readStrategy)
		{
			// Both commands are checked eagerly because either one may be chosen at commit time,
			// depending on verify.
			WriteAndVerifyCommand = writeAndVerifyCommand.ThrowIfNull("writeAndVerifyCommand");
			WriteCommand = writeCommand.ThrowIfNull("writeCommand");
		}

		/// <summary>
		/// Gets the estimated command execution overhead of this write operation.
		/// </summary>
		/// <returns>Estimated number of seconds this operation will take to complete.</returns>
		protected override double GetEstimatedCommandExecutionOverhead()
		{
			// The estimate sums the per-range overhead, because each dirty range costs one
			// separate write command.
			return GetEstimatedCommandExecutionOverheadForBasicWrite(DirtyRanges, WriteAndVerifyCommand, WriteCommand);
		}

		/// <summary>
		/// Implementation of the actual communication with the device.
		/// </summary>
		/// <param name="knownSegments"></param>
		/// <returns>Result segments.</returns>
		protected override async Task<BufferSegmentCollection> CommitProtectedAsync(BufferSegmentCollection knownSegments)
		{
			// One write command is sent per changed segment, in order. If one fails, the segments
			// before it stay written and the segments after it are never sent.
			foreach (var segment in GetExpandedChanges(knownSegments))
			{
				await WriteSingleSegmentAsync(segment, WriteAndVerifyCommand, WriteCommand).ConfigureAwait(false);
			}
			// The segments passed in are returned unchanged.
			return knownSegments;
		}

		#endregion
	}
}
