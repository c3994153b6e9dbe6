/*
 * Creates the ISwapFitSubService component for directionality. Support requires at least one
 * virtual fitting feature implementing IDirectionalityFeature, and each call builds a new
 * DirectionalitySwapFitSubService, with the context left unused.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.Directionality;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class DirectionalitySwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IDirectionalityFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new DirectionalitySwapFitSubService();
    }
}
