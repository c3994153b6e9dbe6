/*
 * Creates the programming-service command that stores a cookie value: the command code followed by
 * the cookie as four big-endian bytes, with no response payload.
 */
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.SetCookieV1 instead.", false)]
	public class LpiSetCookieCommandFactory : ILpiSetCookieCommandFactory
	{
		#region ILpiSetCookieCommandFactory Members

		/// <inheritdoc />
		public byte CommandCode { get; } = 0x4E;

		/// <inheritdoc />
		public int CapabilityBitIndex { get; } = 14;

		public IPiccoloCommand< INullResponse > CreateCommand( uint cookie )
		{
			// Zero is rejected, so the smallest cookie accepted is 1.
			cookie.ThrowIfLessThan( nameof( cookie ), 1 );

			// For example, cookie 258 is sent as 0x00 0x00 0x01 0x02 after the code byte.
			var command = new byte[] { CommandCode }.Concat( cookie.ToBigEndianBytes( 4 ) );
			return new ExtendedPacketizationPiccoloCommandWithNullResponse( PiccoloServiceType.Programming, command, false );
		}

		#endregion
	}
}
