/*
 * Creates a wireless best-fit sub-service under IBestFitSubService whenever best fit is supported.
 * It needs no features or data from the context.
 */
using System;
using PRINOZO.VirtualFitting.Services.BestFit.Implementation.SubServices;
using PRINOZO.VirtualFitting.Services.Framework;

namespace PRINOZO.VirtualFitting.Services.BestFit.Factory.SubServices
{
    public class WirelessBestFitSubServiceFactory : VirtualFittingServiceFactory
    {
        public override bool IsComponentSupportedFor(VirtualFittingServiceFactoryContext context)
        {
            return BestFitServiceFactory.IsBestFitSupported(context);
        }

        public override Type ComponentType
        {
            get { return typeof(IBestFitSubService); }
        }

        public override object CreateComponent(VirtualFittingServiceFactoryContext context)
        {
            // The context is unused; each call returns a new instance.
            return new WirelessBestFitSubService();
        }
    }
}
