/*
 * Builds the async remote programming accept-adjustment service for the fitting service framework.
 * It is offered only when the firmware platform is Piccolo and the context is not simulated, and
 * it wires in the Piccolo indicator phrase identifier provider and a logger category named after
 * the service.
 */
using System;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.ToneGeneration.Implementation;
using PRINOZO.Fitting.Services.AsynchronousRemoteProgramming.Implementation;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.Fitting.Services.AsynchronousRemoteProgramming.Factory
{
    public class AsyncRemoteProgrammingAcceptAdjustmentServiceFactory : FittingServiceFactory
    {
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) => context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() && !context.IsSimulated;

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            return new AsyncRemoteProgrammingAcceptAdjustmentService(new IndicatorPhraseParameterIdentifierProviderPiccolo(), context.Logger.BindCategory(nameof(AsyncRemoteProgrammingAcceptAdjustmentService)));
        }

        public override Type ComponentType { get; } = typeof(IAsyncRemoteProgrammingAcceptAdjustmentService);
    }
}
