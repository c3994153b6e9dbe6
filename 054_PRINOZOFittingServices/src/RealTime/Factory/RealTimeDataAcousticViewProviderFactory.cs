/*
 * Creates the real-time acoustic view provider only for contexts whose service data dictionary has
 * a "RealTime" entry, and passes the context's channel configuration to the new provider.
 */
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.RealTime.Implementation;
using System;

namespace PRINOZO.Fitting.Services.RealTime.Factory
{
    public class RealTimeDataAcousticViewProviderFactory : FittingServiceFactory
    {
        private const string RealTimeDataKey = "RealTime";

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            // A context whose service data lacks this key gets no provider of this type.
            return context.ServiceDataDictionary.ContainsKey(RealTimeDataKey);
        }
        public override Type ComponentType { get; } = typeof(IRealTimeDataAcousticViewProvider);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new RealTimeDataAcousticViewProvider(context.ChannelConfiguration);
        }
    }
}
