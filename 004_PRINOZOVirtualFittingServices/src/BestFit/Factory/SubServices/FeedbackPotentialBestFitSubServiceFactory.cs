using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the FeedbackPotential Best Fit sub-service
    /// </summary>
    public class FeedbackPotentialBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <summary>
        /// Creates an instance of the <see cref="FeedbackPotentialBestFitSubService"/> class
        /// </summary>
        /// <param name="context">A VirtualFittingServiceFactoryContext used as part of creating a ComponentType</param>
        /// <returns>Created <see cref="FeedbackPotentialBestFitSubService"/> as an <see cref="object" /></returns>
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // No context data is passed to the sub-service.
            return new FeedbackPotentialBestFitSubService();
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
            // IsBestFitSupported already checks IMecoFeature, so the second condition repeats it.
            // The effective extra requirement is advanced environment classification.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.IsFeatureSupported<IMecoFeature>()
                && context.IsFeatureSupported<IAdvancedEnvironmentClassificationFeature>();
        }

        /// <summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </summary>
        public override System.Type ComponentType => typeof(IFeedbackPotentialBestFitSubService);
    }
}
