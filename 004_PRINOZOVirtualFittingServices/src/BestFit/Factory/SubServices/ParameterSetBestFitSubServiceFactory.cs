using System;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
        /// <summary>
    /// Specific Factory for the ParameterSet Best Fit sub-service
    /// </summary>
    public class ParameterSetBestFitSubServiceFactory : VirtualFittingServiceFactory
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
            // Present for every device that supports best fit.
            return BestFitServiceFactory.IsBestFitSupported(context);
        }

        /// <Summary>
        /// Each concrete VirtualFittingServiceFactory should define what is its ComponentType
        /// </Summary>
        public override Type ComponentType => typeof(IParameterSetBestFitSubService);

        /// <inheritdoc />
        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The firmware version and the hearing aid configuration are passed straight from the
            // context.
            return new ParameterSetBestFitSubService(context.FirmwareConfigurationVersion, context.HearingAidConfiguration);
        }
    }
}
