/*
 * Registers the tinnitus best fit sub-service as an IBestFitSubService, offered when best fit is
 * supported and the context's features contain an ITinnitusFeature.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Tinnitus Best Fit sub-service
    /// </summary>
    public class TinnitusBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // OfType().Any() is true as soon as one feature implements ITinnitusFeature, and an
            // empty feature list gives false.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.OfType<ITinnitusFeature>().Any();
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Created without any data from the context.
            return new TinnitusBestFitSubService();
        }
    }
}
