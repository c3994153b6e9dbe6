using System.Linq;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Accessories Best Fit sub-service
    /// </summary>
    public class AccessoriesBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="AccessoriesBestFitSubService"/>
        /// </summary>
        /// <param name="context">The specific factory context</param>
        /// <returns>Created <see cref="AccessoriesBestFitSubService"/> as an <see cref="object"/></returns>
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // First throws if no accessories feature is present. IsComponentSupportedFor checks
            // for that feature, so it must be true before this is called. If several accessories
            // features are present, only the first is passed on.
            return new AccessoriesBestFitSubService(
                (IAccessoriesFeature)context.Features.First(feature => feature is IAccessoriesFeature));
        }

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
            // This uses the same type test as CreateComponent, so a true result here guarantees
            // that the cast and First call there succeed.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IAccessoriesFeature);
        }

        /// <summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </summary>
        public override System.Type ComponentType => typeof(IBestFitSubService);
    }
}
