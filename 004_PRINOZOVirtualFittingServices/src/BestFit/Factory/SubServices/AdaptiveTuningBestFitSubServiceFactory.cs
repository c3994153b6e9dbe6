/*
 * Registers the adaptive tuning best fit sub-service as an IBestFitSubService. It is offered only
 * when best fit is supported and the context's feature list holds an IAdaptiveTuningFeature.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Adaptive Tuning Best Fit sub-service
    /// </summary>
    public class AdaptiveTuningBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Both checks must pass. The feature is only tested for presence, and CreateComponent
            // takes nothing from the context.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IAdaptiveTuningFeature);
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new AdaptiveTuningBestFitSubService();
        }
    }
}
