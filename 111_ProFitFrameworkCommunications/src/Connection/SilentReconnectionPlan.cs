/*
 * Waits a fixed delay between attempts, gives the reconnecting-event hook an empty body, and hands
 * control to a manager on each continuation check. That check installs the supplied follow-up
 * plan, or restores the manager's default plan, then returns retry true with live disconnected
 * mode. The timeout goes to the base class with three false flags.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using PRINOZO.Common.Extensions.System;

using ProFit.Framework.Communications.Interfaces;

namespace ProFit.Framework.Communications.Connection
{
    public class SilentReconnectionPlan : BaseReconnectHearingAidPlan
    {
        private readonly IReconnectionPlanManager _reconnectionPlanManager;
        private readonly int _reconnectDelayInSeconds;

        private readonly IReconnectHearingAidPlan _nextReconnectHearingAidPlan;

        /// <summary>
        /// In seconds; the constructor turns it into a TimeSpan, so the default is a one-minute
        /// timeout.
        /// </summary>
        private const int DefaultReconnectionTimeout = 60;

        public SilentReconnectionPlan(IReconnectionPlanManager reconnectionPlanManager,
                                      int reconnectDelayInSeconds,
                                      int timeout = DefaultReconnectionTimeout,
                                      IReconnectHearingAidPlan nextReconnectHearingAidPlan = null)
            : base(TimeSpan.FromSeconds(timeout),
                false,
                false,
                false)
        {
            _reconnectionPlanManager = reconnectionPlanManager.ThrowIfNull(nameof(reconnectionPlanManager));

            _reconnectDelayInSeconds = reconnectDelayInSeconds;
            // May be null, in which case each continuation check restores the default plan.
            _nextReconnectHearingAidPlan = nextReconnectHearingAidPlan;
        }

        public override Task<(bool Retry, FittingConnectionStatus FittingConnectionStatus)> ShouldContinueToReconnectAsync(FittingConnectionStatus fittingConnectionStatus, CancellationToken cancellationToken)
        {
            if (_nextReconnectHearingAidPlan != null)
            {
                _reconnectionPlanManager.UseAlternateReconnectionPlan(_nextReconnectHearingAidPlan);
            }
            else
            {
                _reconnectionPlanManager.RestoreDefaultReconnectionPlan();
            }

            // Both branches return retry true; the only difference between them is which plan the
            // manager now holds.
            return Task.FromResult((true, FittingConnectionStatus.LiveDisconnectedMode));
        }

        protected override void OnFiringReconnectingEvent()
        {
            // Do nothing
        }

        public override Task ExecuteReconnectionDelayAsync()
        {
            // No cancellation token is passed, so the delay always runs in full; zero completes at
            // once, and a negative value throws.
            return Task.Delay(TimeSpan.FromSeconds(_reconnectDelayInSeconds));
        }
    }
}
