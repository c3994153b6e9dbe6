/*
 * Creates the ISwapFitSubService component for accessories. IsComponentSupportedFor is true only
 * if at least one virtual fitting feature is an IAccessoriesFeature, and each creation returns a
 * new AccessoriesSwapFitSubService, ignoring the context.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.Accessories;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class AccessoriesSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IAccessoriesFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new AccessoriesSwapFitSubService();
    }
}
