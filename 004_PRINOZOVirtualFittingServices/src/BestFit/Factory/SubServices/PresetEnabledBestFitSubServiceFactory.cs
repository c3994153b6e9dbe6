/*
 * Registers the preset enabled best fit sub-service as an IBestFitSubService, offered whenever
 * best fit is supported, with no further feature check.
 */
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the PresetEnabled Best Fit sub-service
    /// </summary>
    public class PresetEnabledBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return BestFitServiceFactory.IsBestFitSupported(context);
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Built with no constructor arguments, so nothing from the context reaches the
            // sub-service.
            return new PresetEnabledBestFitSubService();
        }
    }
}
