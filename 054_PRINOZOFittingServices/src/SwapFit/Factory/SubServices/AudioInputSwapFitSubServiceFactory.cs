/*
 * Creates the ISwapFitSubService component for audio input. Support depends on a virtual fitting
 * feature implementing IAudioInputFeature being present, and each call returns a new
 * AudioInputSwapFitSubService, ignoring the context passed in.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.AudioInput;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class AudioInputSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IAudioInputFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new AudioInputSwapFitSubService();
    }
}
