/*
 * Offers the adaptive tuning correction as a post-deserialization correction service when the
 * device supports adaptive tuning.
 */
using System;
using PRINOZO.VirtualFitting.Services.Correction.Implementation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.Correction.Factory
{
	public class AdaptiveTuningCorrectionServiceFactory : VirtualFittingServiceFactory
	{
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
			// Both conditions must hold: the feature must be supported and the factory options
			// must not ask to skip updating adaptive tuning values.
			return context.IsFeatureSupported<IAdaptiveTuningFeature>() && context.FactoryOptions.AdaptiveTuning.SkipUpdatingAdaptiveTuningValues == false;
		}

        public override Type ComponentType => typeof(IPostDeserializationCorrectionService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // No arguments are needed because the service receives its features through its
            // NeedsDependency fields.
            return new AdaptiveTuningCorrectionService();
        }
    }
}
