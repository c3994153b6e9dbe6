using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;

using System.Collections.Generic;
using System.Linq;

using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write strategy that will transform the set of given ranges into one consecutive range
	/// that is large enough to contain all of the given ranges.
	/// </summary>
	public class SmallestRangeWriteStrategy : IWriteStrategy, ICapabilityDependentCommand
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
			return SmallestRangeWriteTransaction.CreateIfValid(targetMemory, knownSegments, dirtyRanges, verify, _memoryBankPropertyProvider, _readAndVerifyCommand, _writeAndVerifyCommand, _writeCommand, _readStrategy);
		}

		#endregion

		#region Dependencies

		[NeedsDependency]
		private readonly IMemoryBankPropertyProvider _memoryBankPropertyProvider;
		[NeedsDependency]
		private readonly IWriteAndVerifyDataCommand _writeAndVerifyCommand;
		[NeedsDependency]
		private readonly IWriteDataCommand _writeCommand;
		[NeedsDependency]
		private readonly IReadAndVerifyDataCommand _readAndVerifyCommand;
		[NeedsDependency]
		private readonly IReadStrategy _readStrategy;

		#endregion

		#region ICapabilityDependentCommand Members

		/// <summary>
		/// Determines whether this command can be used for a device with the given capabilities.
		/// </summary>
		/// <param name="capabilities">The capabilities of the device.</param>
		/// <returns><value>true</value> if command can be used with given capabilities; otherwise, <value>false</value>.</returns>
		public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
		{
			// Any command that is not capability-dependent counts as always available. Both
			// commands must be allowed, since either one may be used depending on verify.
			return new object[] { _writeAndVerifyCommand, _writeCommand }
					.OfType<ICapabilityDependentCommand>()
					.All(c => c.IsCommandAvailableForCapabilities(capabilities));
		}

		#endregion
	}
}
