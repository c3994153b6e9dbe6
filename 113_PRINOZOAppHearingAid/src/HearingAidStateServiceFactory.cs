/*
 * Registers IHearingAidStateService as a fitting service and creates it from the context's virtual
 * hearing aid.
 */
using System;
using PRINOZO.Fitting.Services.Framework;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// The service is offered for every context.
    /// </summary>
    public class HearingAidStateServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(IHearingAidStateService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // Each call builds a new service over context.VirtualHearingAid.
            return new HearingAidStateService(context.VirtualHearingAid);
        }

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return true;
        }
    }
}
