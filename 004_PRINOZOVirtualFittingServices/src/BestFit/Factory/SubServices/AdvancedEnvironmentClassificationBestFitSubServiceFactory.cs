using System.Linq;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Advanced Environment Classification Best Fit sub-service
    /// </summary>
    public class AdvancedEnvironmentClassificationBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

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
            // This type test matches the one used in CreateComponent, which keeps the First call
            // there from throwing.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IAdvancedEnvironmentClassificationFeature);
        }

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The first matching feature is cast and passed on together with the hearing aid
            // configuration and the firmware version. First throws if the support check above was
            // skipped.
            return new AdvancedEnvironmentClassificationBestFitSubService(
                (IAdvancedEnvironmentClassificationFeature)context.Features.First(
                    feature => feature is IAdvancedEnvironmentClassificationFeature),
                context.HearingAidConfiguration,
                context.FirmwareConfigurationVersion);
        }
    }
}
