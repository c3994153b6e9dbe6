/*
 * Registers the streaming best fit sub-service as an IBestFitSubService, offered when best fit is
 * supported and the context's features include an IStreamingFeature.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.Streaming;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Streaming Best Fit sub-service
    /// </summary>
    public class StreamingBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // The streaming feature is only checked for presence by type. It is not passed on,
            // because creation uses the parameterless constructor.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IStreamingFeature);
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new StreamingBestFitSubService();
        }
    }
}
