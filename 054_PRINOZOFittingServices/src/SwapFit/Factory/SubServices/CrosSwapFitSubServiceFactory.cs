/*
 * Creates the ISwapFitSubService component for CROS. It is supported only when a virtual fitting
 * feature is an ICrosFeature, and CreateComponent returns a new CrosSwapFitSubService, taking
 * nothing from the context.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.CROS;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class CrosSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is ICrosFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new CrosSwapFitSubService();
    }
}
