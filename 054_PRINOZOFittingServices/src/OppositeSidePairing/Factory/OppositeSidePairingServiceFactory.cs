/*
 * Creates the opposite-side pairing service for a fitting, passing it the CROS device type from
 * the hearing aid configuration and the context's logger.
 */
namespace PRINOZO.Fitting.Services.OppositeSidePairing.Factory
{
	using System;

	using Framework;
	using OppositeSidePairing.Implementation;

	public class OppositeSidePairingServiceFactory : FittingServiceFactory
	{
		public override Type ComponentType => typeof(IOppositeSidePairingService);

		public override object CreateComponent(FittingServiceFactoryContext context)
		{
			return new OppositeSidePairingService(context.HearingAidConfiguration.CrosDeviceType, context.Logger);
		}

		/// <summary>
		/// Offered for every context.
		/// </summary>
		public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
		{
			return true;
		}
	}
}
