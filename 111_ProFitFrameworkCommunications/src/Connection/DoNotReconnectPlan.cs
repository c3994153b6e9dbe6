/*
 * Reconnection plan that never reconnects. Its delay completes at once, its decision is always no
 * retry with the fitting status set to PermanentlyDisconnected, whatever status or token is passed
 * in, and its reconnecting event hook does nothing.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications.Connection
{
    public class DoNotReconnectPlan : BaseReconnectHearingAidPlan
    {
        public DoNotReconnectPlan() : base(TimeSpan.FromSeconds(1), false, false, false)
        {
        }

        public override Task ExecuteReconnectionDelayAsync()
        {
            return Task.CompletedTask;
        }

        public override Task<(bool Retry, FittingConnectionStatus FittingConnectionStatus)> ShouldContinueToReconnectAsync(FittingConnectionStatus fittingConnectionStatus, CancellationToken cancellationToken)
        {
            return Task.FromResult((false, FittingConnectionStatus.PermanentlyDisconnected));
        }

        protected override void OnFiringReconnectingEvent()
        {
        }
    }
}
