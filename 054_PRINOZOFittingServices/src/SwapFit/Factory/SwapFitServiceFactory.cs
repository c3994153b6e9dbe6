/*
 * Supplies the ISwapFitService component for every context, because IsComponentSupportedFor
 * returns true unconditionally. CreateComponent builds a SwapFitService from the context's hearing
 * aid configuration and logger, plus a new EnvironmentsSwapFitService.
 */
using System;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation;

namespace PRINOZO.Fitting.Services.SwapFit.Factory
{
    public class SwapFitServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return true;
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new SwapFit.Implementation.SwapFitService(
                context.HearingAidConfiguration,
                new EnvironmentsSwapFitService(),
                context.Logger);
        }
    }
}
