/*
 * Reports the receiver-change service as supported for every context and builds it around the
 * context's virtual hearing aid.
 */
using System;

using PRINOZO.Fitting.Services.Framework;
using PRINOZO.Fitting.Services.ReceiverChange.Implementation;
using PRINOZO.VirtualFitting.HearingAid;

namespace PRINOZO.Fitting.Services.ReceiverChange.Factory
{
    public class ReceiverChangeFittingServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType => typeof(IReceiverChangeFittingService);

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // The cast throws InvalidCastException if the context's virtual hearing aid does not
            // implement ITransactionalMatrixChangeListener.
            return new ReceiverChangeFittingService((ITransactionalMatrixChangeListener) context.VirtualHearingAid);
        }

        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return true;
        }
    }
}
