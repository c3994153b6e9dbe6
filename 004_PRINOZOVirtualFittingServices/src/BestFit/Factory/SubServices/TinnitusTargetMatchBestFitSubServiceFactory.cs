/*
 * Registers the tinnitus target match best fit sub-service as an IBestFitSubService. It is offered
 * only when best fit is supported and the tinnitus target match service factory also reports
 * support for the same context.
 */
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;
using PRINOZO.VirtualFitting.Services.TargetMatch.Factory;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    /// <summary>
    /// Specific Factory for the Tinnitus BestFit target matching sub-service
    /// </summary>
    public class TinnitusTargetMatchBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        /// <inheritdoc />
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            // The tinnitus target match check is delegated to TinnitusTargetMatchServiceFactory,
            // so this factory follows whatever rule that factory applies.
            return BestFitServiceFactory.IsBestFitSupported(context)
                && TinnitusTargetMatchServiceFactory.IsTinnitusTargetMatchSupported(context);
        }

        /// <inheritdoc />
        public override System.Type ComponentType => typeof(IBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            return new TinnitusTargetMatchBestFitSubService();
        }
    }
}
