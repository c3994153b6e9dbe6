/*
 * Creates the ISwapFitSubService component for advanced environment classification. It is
 * supported only when some virtual fitting feature implements
 * IAdvancedEnvironmentClassificationFeature, and CreateComponent returns a new
 * AdvancedEnvironmentClassificationSwapFitSubService without using the context.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.AEC;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class AdvancedEnvironmentClassificationSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IAdvancedEnvironmentClassificationFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new AdvancedEnvironmentClassificationSwapFitSubService();
    }
}
