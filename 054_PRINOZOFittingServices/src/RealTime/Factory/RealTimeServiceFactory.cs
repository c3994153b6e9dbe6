/*
 * Creates the real-time service for every firmware platform on which IsPiccolo is false, and
 * passes the context's channel configuration to the new service.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.RealTime.Implementation;

namespace PRINOZO.Fitting.Services.RealTime.Factory
{
    public class RealTimeServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // Real time data unsupported for Piccolo
            return !context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
        }
        public override Type ComponentType { get; } = typeof(IRealTimeService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // After its first snapshot, the service keeps a data reader open until disposed, so
            // whoever receives this object must call Dispose.
            return new RealTimeService(context.ChannelConfiguration);
        }
    }
}
