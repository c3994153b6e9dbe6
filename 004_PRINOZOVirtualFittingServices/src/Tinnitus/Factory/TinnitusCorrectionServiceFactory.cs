/*
 * Decides whether a tinnitus correction service applies to a fitting context and creates it under
 * the general virtual fitting service type. It applies only when the context holds exactly one
 * tinnitus feature and the hearing aid tier is low end.
 */
using System;
using System.Linq;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Tinnitus.Implementation;
using PRINOZO.TeldeLia.Definition.ProductStructures;

namespace PRINOZO.VirtualFitting.Services.Tinnitus.Factory
{
    public class TinnitusCorrectionServiceFactory : VirtualFittingServiceFactory
    {
        public override Type ComponentType => typeof(IVirtualFittingService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new TinnitusCorrectionService();
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // A null context or feature list gives false, but more than one tinnitus feature makes
            // SingleOrDefault throw.
            return context?.Features?.OfType<ITinnitusFeature>().SingleOrDefault() != null && context.HearingAidConfiguration.Tier == Tier.LowEnd;
        }
    }
}
