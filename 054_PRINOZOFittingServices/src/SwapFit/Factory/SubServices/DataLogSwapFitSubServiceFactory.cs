/*
 * Creates the ISwapFitSubService component for the data log. It is supported only when some
 * virtual fitting feature implements IDataLogFeature, and every call returns a new
 * DataLogSwapFitSubService without reading the context.
 */
using System;
using System.Linq;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.SwapFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Features.DataLog;

namespace PRINOZO.Fitting.Services.SwapFit.Factory.SubServices
{
    public class DataLogSwapFitSubServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(ISwapFitSubService);

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context) =>
            context.VirtualFittingFeatures.Any(feature => feature is IDataLogFeature);

        public override object CreateComponent(FittingServiceFactoryContext context) =>
            new DataLogSwapFitSubService();
    }
}
