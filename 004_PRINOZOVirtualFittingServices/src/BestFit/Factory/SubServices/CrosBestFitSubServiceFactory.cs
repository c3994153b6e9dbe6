using System.Linq;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the CROS Best Fit sub-service
    /// </summary>
    public class CrosBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="CrosBestFitSubService"/>
        /// </summary>
        /// <param name="context">The specific factory context</param>
        /// <returns>Created <see cref="CrosBestFitSubService"/> as an <see cref="object"/></returns>
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // First throws when no CROS feature exists, so this factory must only run after
            // IsComponentSupportedFor returned true. When several match, the first one wins.
            return new CrosBestFitSubService(
                (ICrosFeature)context.Features.First(feature => feature is ICrosFeature));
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
            // The same type test as CreateComponent, which guarantees the First call there finds a
            // feature.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is ICrosFeature);
        }

        /// <summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </summary>
        public override System.Type ComponentType => typeof(IBestFitSubService);
    }
}
