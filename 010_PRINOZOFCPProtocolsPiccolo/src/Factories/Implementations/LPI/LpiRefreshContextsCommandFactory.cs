/*
 * Creates the programming-service command that refreshes a set of contexts. The bytes are the
 * command code, a count byte, then one byte per context index, and no response payload is
 * expected.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.RefreshContextsV1 instead.", false)]
	public class LpiRefreshContextsCommandFactory : ILpiRefreshContextsCommandFactory
	{
		#region ILpiRefreshContextsCommandFactory Members

		public IPiccoloCommand< INullResponse > CreateCommand( IEnumerable< byte > contextIndexes )
		{
			contextIndexes.ThrowIfNull( nameof( contextIndexes ) );

			// The count and the appended bytes below are both taken from this one collection, so
			// they describe the same entries.
			var contextIndexesList = contextIndexes.AsCollection();

			// An empty input is allowed and still produces a command whose count byte is 0.
			var command = new byte[] { CommandCode, ( byte )contextIndexesList.Count }.Concat( contextIndexesList );
			return new ExtendedPacketizationPiccoloCommandWithNullResponse( PiccoloServiceType.Programming, command, true );
		}

		/// <inheritdoc />
		public byte CommandCode { get; } = 0x4A;
		/// <inheritdoc />
		public int CapabilityBitIndex { get; } = 10;

		#endregion
	}
}
