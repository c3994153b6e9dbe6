/*
 * Creates the spectral tilt service, passing in the context's logger, which the service
 * constructor rejects when null. Support needs exactly one tinnitus feature and has no tier check;
 * a null context gives false, and two tinnitus features make SingleOrDefault throw.
 */
using System;
using System.Linq;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.Tinnitus.Implementation;

namespace PRINOZO.VirtualFitting.Services.Tinnitus.Factory
{
    public class TinnitusSpectralTiltServiceFactory : VirtualFittingServiceFactory
    {
        public override Type ComponentType => typeof(ITinnitusSpectralTiltService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new TinnitusSpectralTiltService(context.Logger);
        }

        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context?.Features?.OfType<ITinnitusFeature>().SingleOrDefault() != null;
        }
    }
}
