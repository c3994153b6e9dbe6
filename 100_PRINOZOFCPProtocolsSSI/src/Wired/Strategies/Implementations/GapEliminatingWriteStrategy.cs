using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Parameters.MemoryModel;

using System;
using System.Collections.Generic;

using PRINOZO.FCP.Protocols.SSI.Wired.Commands;
using PRINOZO.FCP.Protocols.Commands;

namespace PRINOZO.FCP.Protocols.SSI.Wired.Strategies.Implementations
{
	/// <summary>
	/// Write strategy that tries to eliminate small gaps in the targeted memory address ranges.
	/// Elimination of the gaps is done by writing the unknown contents of the gaps in the given ranges
	/// even if they are not modified. For example, if the original ranges are "0x1000-0x1010", "0x1020-0x1030" and "0x1100-0x1110",
	/// this strategy will convert them into ranges "0x1000-0x1030" and "0x1100-0x1110" by writing the unknown contents of the gap section "0x1010-0x1020".
	/// This will only be done if the gap is small enough (determined by the "minimum allowed gap size" constructor parameter, for example 65 (words) might be the best
	/// for FF-H1 bus in order to eliminate the need for time-consuming reads when the command 14 is declared slow on some devices).
	/// </summary>
	public class GapEliminatingWriteStrategy : IWriteStrategy, ICapabilityDependentCommand
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="GapEliminatingWriteStrategy"/> class.
		/// </summary>
		/// <param name="actualWriteStrategy">An actual write strategy used after gap eliminating.</param>
		/// <param name="minimumAllowedGapSizeInWords">Gaps smaller than or equal to this are accepted and will be written as dirty.</param>
		/// <exception cref="System.ArgumentNullException">
		/// </exception>
		public GapEliminatingWriteStrategy(IWriteStrategy actualWriteStrategy, int minimumAllowedGapSizeInWords = GapEliminatingWriteStrategy.DefaultMinimumAllowedGapSizeInWords)
		{
			// Fails fast here, because every transaction delegates its writing to this strategy.
			if (actualWriteStrategy == null)
			{
				throw new ArgumentNullException("actualWriteStrategy");
			}
			this._actualWriteStrategy = actualWriteStrategy;
			// Not range-checked here, unlike in the read strategy; the value is passed straight to
			// EliminateGaps.
			this._minimumAllowedGapSizeInWords = minimumAllowedGapSizeInWords;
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
			// Verification is passed through unchanged; whether it is skipped is decided by the
			// wrapped strategy.
			return GapEliminatingWriteTransaction.CreateIfValid(targetMemory, knownSegments, dirtyRanges, verify, _memoryBankPropertyProvider, _readAndVerifyCommand, _actualWriteStrategy, _minimumAllowedGapSizeInWords, _readStrategy);
		}

		#endregion

		#region Dependencies and actual instances

		/// <summary>
		/// Default value for minimum allowed gap size in words.
		/// </summary>
		public const int DefaultMinimumAllowedGapSizeInWords = 65;

		/// <summary>
		/// The wrapped strategy's own dependencies are injected through this field, so it must not
		/// be injected separately.
		/// </summary>
		[SubMembersNeedDependencies]
		private readonly IWriteStrategy _actualWriteStrategy;
		private readonly int _minimumAllowedGapSizeInWords;
		[NeedsDependency]
		private readonly IMemoryBankPropertyProvider _memoryBankPropertyProvider;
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
		/// <returns></returns>
		public bool IsCommandAvailableForCapabilities(HashSet<Capability> capabilities)
		{
			ICapabilityDependentCommand capabilityDependentWriteStrategy = _actualWriteStrategy as ICapabilityDependentCommand;
			// The gap-eliminating layer has no requirements of its own; it is only as available as
			// the strategy it wraps.
			return capabilityDependentWriteStrategy == null || capabilityDependentWriteStrategy.IsCommandAvailableForCapabilities(capabilities);
		}

		#endregion
	}
}
