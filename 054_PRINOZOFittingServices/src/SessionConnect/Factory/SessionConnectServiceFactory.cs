/*
 * Registers the session connect service with the fitting service framework. It declares
 * ISessionConnectService as the component it builds, accepts every context, and chooses the
 * implementation class from the firmware platform in the context, passing the context's logger to
 * either one.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.SessionConnect.Factory
{
    public class SessionConnectServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(ISessionConnectService);

        /// <summary>
        /// Returns true for every context, so the only choice made here is which class
        /// CreateComponent returns.
        /// </summary>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) => true;

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Piccolo platforms use a dedicated session connect service implementation.
            // All others use the default implementation.
            if (context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
                return new Implementation.PiccoloSessionConnectService(context.Logger);
            else
                return new Implementation.SessionConnectService(context.Logger);
        }
    }
}
