using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the AudioInput Best Fit sub-service
    /// </summary>
    public class AudioInputBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Allows the inheriting class to do things like check which services are supported by the
        /// specified configuration.  Exactly one factory per type (as defined by the ComponentType)
        /// should return true for a component type given a context or the factory container will not
        /// know which implementation to use and will probably encounter an error.
        /// </summary>
        /// <param name="context">The VirtualFittingServiceFactoryContext</param>
        /// <returns>If this factory provides the Component (defined by ComponentType) is supported
        /// for the supplied configuration context</returns>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Uses IsFeatureSupported instead of scanning Features, so the result follows the
            // context's own notion of support.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.IsFeatureSupported<IAudioInputFeature>();
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The sub-service gets no constructor arguments; the audio input feature is only used
            // for the decision above.
            return new AudioInputBestFitSubService();
        }
    }
}
