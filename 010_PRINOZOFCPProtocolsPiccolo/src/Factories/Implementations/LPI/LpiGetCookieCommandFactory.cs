/*
 * Creates the programming-service command that reads a cookie value. The request is just the
 * command-code byte, and ExtendedPacketizationPiccoloCommandReturningUint turns the reply into a
 * uint.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations;
using PRINOZO.FCP.Protocols.Piccolo.Factories.LPI;

namespace PRINOZO.FCP.Protocols.Piccolo.Factories.Implementations.LPI
{
	[Obsolete("Use myPiccoloProtocol.Services.Programming.Lpi.GetCookieV1 instead.", false)]
	public class LpiGetCookieCommandFactory : ILpiGetCookieCommandFactory
	{
		#region ILpiGetCookieCommandFactory Members

		/// <inheritdoc />
		public byte CommandCode { get; } = 0x4F;

		/// <inheritdoc />
		public int CapabilityBitIndex { get; } = 15;

		public IPiccoloCommand< uint > CreateCommand()
		{
			return new ExtendedPacketizationPiccoloCommandReturningUint( PiccoloServiceType.Programming,
			                                                             new[] { CommandCode }, false );
		}

		#endregion
	}
}
