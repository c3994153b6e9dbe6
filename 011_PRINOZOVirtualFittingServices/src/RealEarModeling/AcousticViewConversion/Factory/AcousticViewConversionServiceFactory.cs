/*
 * Supplies the IAcousticViewConversionService component to the service framework.
 * IsComponentSupportedFor offers it only when the context reports IAcousticOptionsFeature as
 * supported. Each CreateComponent call returns a new AcousticViewConversionService, so created
 * instances share no state through the factory.
 */
using System;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.AcousticViewConversion.Factory
{
	public class AcousticViewConversionServiceFactory : VirtualFittingServiceFactory
	{
		public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
		{
			return context.IsFeatureSupported<IAcousticOptionsFeature>();
		}

		public override Type ComponentType => typeof(IAcousticViewConversionService);

		public override object CreateComponent(VirtualFittingServiceFactoryContext context)
		{
			return new AcousticViewConversionService();
		}
	}
}
