/*
 * Registers the power management best fit sub-service as an IBestFitSubService, available when
 * best fit is supported and the context holds an IPowerManagementFeature.
 */
using System.Linq;
using PRINOZO.VirtualFitting.Features.PowerManagement;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the PowerManagement Best Fit sub-service
    /// </summary>
    public class PowerManagementBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return BestFitServiceFactory.IsBestFitSupported(context)
                && context.Features.Any(feature => feature is IPowerManagementFeature);
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The feature is only checked for presence and is not passed on; creation instead
            // passes the firmware configuration version and the hearing aid configuration from the
            // context.
            return new PowerManagementBestFitSubService(context.FirmwareConfigurationVersion, context.HearingAidConfiguration);
        }
    }
}
