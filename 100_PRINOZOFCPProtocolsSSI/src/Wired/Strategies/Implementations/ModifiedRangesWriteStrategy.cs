using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.Commands;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write strategy that writes every modified address range separately.
	/// </summary>
	public class ModifiedRangesWriteStrategy : IWriteStrategy
	{
		#region IWriteStrategy Members

		/// <summary>
		/// Creates a new write transaction if this write strategy is valid for the given target memory.
		/// </summary>
		/// <param name="targetMemory"></param>
		/// <param name="knownSegments"></param>
		/// <param name="dirtyRanges"></param>
		/// <param name="verify"></param>
		/// <returns>
		/// New write transaction or null if this strategy is not valid for the given parameters.
		/// </returns>
		public IWriteTransaction CreateWriteTransactionIfValid(MemoryIdentifier targetMemory, BufferSegmentCollection knownSegments, AddressRangeCollection dirtyRanges, bool verify)
		{
			// Returns null when the base validation rejects the ranges, which lets a selector fall
			// back to another strategy.
			return ModifiedRangesWriteTransaction.CreateIfValid(targetMemory, knownSegments, dirtyRanges, verify, _memoryBankPropertyProvider, _readAndVerifyCommand, _writeAndVerifyCommand, _writeCommand, _readStrategy);
		}

		#endregion

		#region Dependencies

		[NeedsDependency]
		private readonly IMemoryBankPropertyProvider _memoryBankPropertyProvider;
		[NeedsDependency]
		private readonly IReadAndVerifyDataCommand _readAndVerifyCommand;
		/// <summary>
		/// Both the verified and the plain write command are needed; the transaction base chooses
		/// between them according to the verify flag.
		/// </summary>
		[NeedsDependency]
		private readonly IWriteAndVerifyDataCommand _writeAndVerifyCommand;
		[NeedsDependency]
		private readonly IWriteDataCommand _writeCommand;
		[NeedsDependency]
		private readonly IReadStrategy _readStrategy;

		#endregion
	}
}
