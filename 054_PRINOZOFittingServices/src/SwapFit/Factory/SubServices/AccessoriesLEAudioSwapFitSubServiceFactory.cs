/*
 * Creates the swap-fit sub-service for the ISwapFitSubService component type. Support is granted
 * only when some virtual fitting feature implements IAccessoriesLEAudioFeature, and
 * CreateComponent returns a new AccessoriesLEAudioSwapFitSubService without reading the context.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class AccessoriesLEAudioSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IAccessoriesLEAudioFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new AccessoriesLEAudioSwapFitSubService();
    }
}
