/*
 * Offers the measured real-ear service whenever the measured real-ear data feature is present.
 */
using System;
using PRINOZO.VirtualFitting.Features.MeasuredRealEarData;
using PRINOZO.VirtualFitting.Services.MeasuredRealEar.Implementation;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.MeasuredRealEar.Factory
{
    public class MeasuredRealEarServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return context.IsFeatureSupported<IMeasuredRealEarDataFeature>();
        }

        public override Type ComponentType => typeof(IMeasuredRealEarService);

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // Each call returns a new service, built without any input from the context.
            return new MeasuredRealEarService();
        }
    }
}
