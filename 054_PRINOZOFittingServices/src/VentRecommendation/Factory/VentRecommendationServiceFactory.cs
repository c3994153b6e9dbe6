/*
 * Creates the vent recommendation service with the context logger. It offers the service only for
 * custom acoustic model optimization on devices whose CROS type is not CrosT.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Fitting.Services;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.VentRecommendation.Implementation;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using System;
using System.Linq;

namespace PRINOZO.Fitting.Services.VentRecommendation.Factory
{
    public class VentRecommendationServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(IVentRecommendationService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new VentRecommendationService(context.Logger);
        }

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Only the first measured real-ear data feature is consulted. With no such feature,
            // the value is null, which never equals Custom, so the service is unsupported.
            var optimizationType = context.VirtualFittingFeatures.OfType<IMeasuredRealEarDataFeature>().FirstOrDefault()?.SupportedAcousticModelOptimizationType;
            return optimizationType == AcousticModelOptimizationType.Custom
                && context.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.CrosT;
        }
    }
}
