/*
 * Exposes IPotentialFeedbackService whenever the context reports the Meco feature. CreateComponent
 * returns a new PotentialFeedbackService without reading anything from the context.
 */
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Implementation;

namespace PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput.Factory
{
    /// <copydocfrom cref="VirtualFittingServiceFactory"/>
    public class PotentialFeedbackServiceFactory : VirtualFittingServiceFactory
    {
        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // Same single Meco check as the other Meco-gated factories here.
            return context.IsFeatureSupported<IMecoFeature>();
        }

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override System.Type ComponentType => typeof(IPotentialFeedbackService);

        /// <copydocfrom cref="VirtualFittingServiceFactory" />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new PotentialFeedbackService();
        }
    }
}
