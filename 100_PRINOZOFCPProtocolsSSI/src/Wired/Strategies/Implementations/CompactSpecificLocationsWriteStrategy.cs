using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write strategy that uses the sparse write command to write the data.
	/// This strategy can be used in situations in which the given data needs only need to be written to a very small number of locations during the transaction.
	/// </summary>
	public class CompactSpecificLocationsWriteStrategy : IWriteStrategy, ICapabilityDependentCommand
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CompactSpecificLocationsWriteStrategy"/> class.
		/// </summary>
		/// <param name="alwaysSkipVerification">if set to <c>true</c> verification is always skipped.</param>
		public CompactSpecificLocationsWriteStrategy(bool alwaysSkipVerification)
		{
			// Fixed for the lifetime of the strategy; it is applied to every transaction this
			// instance creates.
			_alwaysSkipVerification = alwaysSkipVerification;
		}

		#endregion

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
			// Verification runs only when the caller asks for it and the strategy was not built to
			// skip it, so the constructor flag can turn verification off but never on. Returns
			// null when the transaction base judges this strategy unfit for the given ranges.
			return CompactSpecificLocationsWriteTransaction.CreateIfValid(targetMemory, knownSegments, dirtyRanges, verify && !_alwaysSkipVerification, _memoryBankPropertyProvider, _readAndVerifyCommand, _sparseWriteCommand, _ssiChecksumSupport.IsSsiChecksumSupported, _calculateChecksumCommand, _readStrategy);
		}

		#endregion

		#region ICapabilityDependentCommand Members

		/// <summary>
		/// Determines whether this command can be used for a device with the given capabilities.
		/// </summary>
		/// <param name="capabilities">The capabilities of the device.</param>
		/// <returns></returns>
		public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
		{
			// A sparse write command that does not implement ICapabilityDependentCommand is
			// treated as available for every device; only one that does implement it can veto this
			// strategy.
			ICapabilityDependentCommand sparseWriteCapabilityDependentCommand = _sparseWriteCommand as ICapabilityDependentCommand;
			bool sparseWriteCommandIsPresentAndLimited = sparseWriteCapabilityDependentCommand != null;
			return !sparseWriteCommandIsPresentAndLimited || sparseWriteCapabilityDependentCommand.IsCommandAvailableForCapabilities(capabilities);
		}

		#endregion

		#region Dependencies

		private readonly bool _alwaysSkipVerification;
		[NeedsDependency]
		private readonly IMemoryBankPropertyProvider _memoryBankPropertyProvider;
		[NeedsDependency]
		private readonly ISparseWriteCommand _sparseWriteCommand;
		[NeedsDependency]
		private readonly ISupportSsiChecksum _ssiChecksumSupport;
		/// <summary>
		/// Optional, so it may be null; it is passed on unchecked and the transaction base decides
		/// how a missing checksum command affects verification.
		/// </summary>
		[NeedsDependency(Required = false)]
		private readonly ICalculateChecksumCommand _calculateChecksumCommand;
		[NeedsDependency]
		private readonly IReadAndVerifyDataCommand _readAndVerifyCommand;
		[NeedsDependency]
		private readonly IReadStrategy _readStrategy;

		#endregion
	}
}
