/*
 * Supplies a frequency translation swap-fit sub-service: support depends only on whether the
 * context lists a frequency translation feature, and creation returns a new sub-service registered
 * under ISwapFitSubService.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class FrequencyTranslationSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // An empty feature list makes Any return false, so the factory reports no support.
            return context.VirtualFittingFeatures.Any(feature => feature is IFrequencyTranslationFeature);
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new FrequencyTranslationSwapFitSubService();
        }

        public override Type ComponentType { get; } = typeof(ISwapFitSubService);
    }
}
