/*
 * Supplies a fitting configuration swap-fit sub-service: support depends only on whether the
 * context lists a fitting configuration feature, and creation returns a new sub-service registered
 * under ISwapFitSubService.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class FittingConfigurationSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return context.VirtualFittingFeatures.Any(feature => feature is IFittingConfigurationFeature);
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Ignores the context and does not recheck support; every call returns a fresh
            // instance.
            return new FittingConfigurationSwapFitSubService();
        }

        public override Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
