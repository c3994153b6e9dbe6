/*
 * Offers the threshold kneepoint correction as a post-deserialization correction service whenever
 * the context carries an environments feature.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Services.Correction.Implementation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Features.Environments;

namespace PRINOZO.VirtualFitting.Services.Correction.Factory
{
	public class ThresholdKneePointCorrectionServiceFactory : VirtualFittingServiceFactory
	{
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
			// A null context or feature list yields false; more than one environments feature
			// makes SingleOrDefault throw rather than return.
			return context?.Features?.OfType<IEnvironmentsFeature>().SingleOrDefault() != null;
		}

        public override Type ComponentType => typeof(IPostDeserializationCorrectionService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Its dependencies are injected into the service's NeedsDependency fields, not passed
            // here.
            return new ThresholdKneePointCorrectionService();
        }
    }
}
