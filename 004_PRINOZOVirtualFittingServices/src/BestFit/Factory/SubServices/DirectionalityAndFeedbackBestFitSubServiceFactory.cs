using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Combined Directionality and Feedback Cancellation Best Fit sub-service
    /// </summary>
    public class DirectionalityAndFeedbackBestFitSubServiceFactory : VirtualFittingServiceFactory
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
            // Either feature alone is enough. A device with only feedback cancellation also makes
            // the feedback cancellation factory report support, and both factories produce
            // IBestFitSubService.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && (context.IsFeatureSupported<IDirectionalityFeature>()
                || context.IsFeatureSupported<IFeedbackCancellationFeature>());
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
          // Only the firmware version is passed. Which of the two features is present is not
          // handed to the sub-service.
          return new DirectionalityAndFeedbackBestFitSubService(context.FirmwareConfigurationVersion);
        }
    }
}
