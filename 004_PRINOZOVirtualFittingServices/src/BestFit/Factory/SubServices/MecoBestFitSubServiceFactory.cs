using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Meco Best Fit sub-service
    /// </summary>
    public class MecoBestFitSubServiceFactory : VirtualFittingServiceFactory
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
            // Support depends only on the best fit check, so every best fit device gets this
            // sub-service.
            return BestFitServiceFactory.IsBestFitSupported(context);
        }

        /// <summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </summary>
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Created without arguments.
            return new MecoBestFitSubService();
        }
    }
}
