/*
 * Supplies a touch tone on demand swap-fit sub-service: support depends only on whether the
 * context lists a touch tone on demand feature, and creation returns a new sub-service registered
 * under ISwapFitSubService.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.TouchToneOnDemand;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class TouchToneOnDemandSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return context.VirtualFittingFeatures.Any(feature => feature is ITouchToneOnDemandFeature);
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Ignores the context and does not recheck support; every call returns a fresh
            // instance.
            return new TouchToneOnDemandSwapFitSubService();
        }

        public override Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
