using System.Linq;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the LEAudioAccessories Best Fit sub-service
    /// </summary>
    public class LEAudioAccessoriesBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // First throws if no LE Audio accessories feature is present. The support check below
            // guards against that.
            return new LEAudioAccessoriesBestFitSubService(
                (IAccessoriesLEAudioFeature)context.Features.First(feature => feature is IAccessoriesLEAudioFeature));
        }

        /// <Summary>
        /// Allows the inheriting class to do things like check which services are supported by the
        /// specified configuration.  Exactly one factory per type (as defined by the ComponentType)
        /// should return true for a component type given a context or the factory container will not
        /// know which implementation to use and will probably encounter an error.
        /// </Summary>
        /// <param name="context">The VirtualFittingServiceFactoryContext</param>
        /// <returns>If this factory provides the Component (defined by ComponentType) is supported
        /// for the supplied configuration context</returns>
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Uses the same type test as CreateComponent, so a true result here keeps the cast and
            // First call there valid.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IAccessoriesLEAudioFeature);
        }
    }
}
