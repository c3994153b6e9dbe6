using System.Collections.Generic;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;

using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Default write strategy, uses the full potential of SetParameters command to modify
	/// any combination of independent memory locations in one command.
	/// </summary>
	public class SpecificLocationsWriteStrategy : IWriteStrategy, ICapabilityDependentCommand
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SpecificLocationsWriteStrategy"/> class.
		/// </summary>
		/// <param name="alwaysSkipVerification">if set to <c>true</c> verification is always skipped.</param>
		public SpecificLocationsWriteStrategy(bool alwaysSkipVerification = false)
		{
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
			// As in the compact strategy, the constructor flag can only turn verification off,
			// never on.
			return SpecificLocationsWriteTransaction.CreateIfValid(targetMemory, knownSegments, dirtyRanges, verify && !_alwaysSkipVerification, _memoryBankPropertyProvider, _readAndVerifyCommand, _setParametersCommand, _ssiChecksumSupport.IsSsiChecksumSupported, _calculateChecksumCommand, _readStrategy);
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
			ICapabilityDependentCommand setParametersCapabilityDependentCommand = _setParametersCommand as ICapabilityDependentCommand;
			// A set-parameters command without capability limits counts as available for every
			// device.
			return setParametersCapabilityDependentCommand == null || setParametersCapabilityDependentCommand.IsCommandAvailableForCapabilities(capabilities);
		}

		#endregion

		#region Dependencies

		private readonly bool _alwaysSkipVerification;
		[NeedsDependency]
		private readonly IMemoryBankPropertyProvider _memoryBankPropertyProvider;
		[NeedsDependency]
		private readonly ISetParametersCommand _setParametersCommand;
		[NeedsDependency]
		private readonly ISupportSsiChecksum _ssiChecksumSupport;
		[NeedsDependency(Required = false)]
		private readonly ICalculateChecksumCommand _calculateChecksumCommand;
		/// <summary>
		/// Optional here, unlike in the other write strategies, so the transaction may receive null
		/// for the read-and-verify command.
		/// </summary>
		[NeedsDependency(Required = false)]
		private readonly IReadAndVerifyDataCommand _readAndVerifyCommand;
		[NeedsDependency]
		private readonly IReadStrategy _readStrategy;
		#endregion
	}
}
