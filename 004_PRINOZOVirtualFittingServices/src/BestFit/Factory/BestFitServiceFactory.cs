using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory
{
    /// <summary>
    /// Specific Factory for the Best Fit Services
    /// </summary>
    public class BestFitServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Support for the top-level service depends only on the Meco feature.
            return IsBestFitSupported(context);
        }

        /// <summary>
        /// does not include bary, but does not exclude support by individual subservices, ultimately should be removed with barys going away
        /// </summary>
        public static bool IsBestFitSupported(VirtualFittingServiceFactoryContext context)
        {
            // Every sub-service factory below checks this first, so a device without the Meco
            // feature gets neither the best fit service nor any of its sub-services.
            return context.IsFeatureSupported<IMecoFeature>();
        }

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new BestFitService();
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitService);
    }
}
