/*
 * Formats copy-memory commands for Roxo. It reuses the V1 formatter with the fixed values 2 and
 * 16, and adds one rule on top of the base argument checks: a copy whose source and target are
 * both program memory (Pram) is refused.
 */
using PRINOZO.Common.Parameters.MemoryModel;
using PRINOZO.FCP.Protocols.SSI.Wired;
using System;
using System.Globalization;

namespace PRINOZO.FCP.Protocols.SSI.Roxo
{
	public class RoxoCopyMemoryStructureFormattingStrategy : CopyMemoryStructureFormattingStrategyV1
	{
		/// <summary>
		/// The base receives 2 and 16 here, where the non-0x44 Tesla protocol passes 3 and 17 to
		/// the same V1 formatter.
		/// </summary>
		public RoxoCopyMemoryStructureFormattingStrategy() : base(2, 16)
		{
		}

		/// <summary>
		/// Base validation runs first, so its errors take precedence over the Pram rule below.
		/// </summary>
		protected override void ValidateArguments(
			MemoryIdentifier sourceMemory, int sourceAddress,
			MemoryIdentifier targetMemory, int targetAddress, int length)
		{
			// base will check the fields and throw any error
			base.ValidateArguments(sourceMemory, sourceAddress, targetMemory, targetAddress, length);

			// copying within program memory is unsupported on Roxo
			if (sourceMemory.Equals(MemoryIdentifier.Pram) &&
				targetMemory.Equals(MemoryIdentifier.Pram))
			{
				// The message comes from the base format string, filled with both memory names
				// under invariant culture, so it reads the same on every locale.
				throw new ArgumentException(
					string.Format(CultureInfo.InvariantCulture, CopyNotSupportedStringFormat,
						sourceMemory.Name, targetMemory.Name));
			}
		}
	}
}
