using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using ProFit.Framework.Components;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications
{
    /// <summary>
    /// Represents a plan for reconnecting to a hearing aid, extending the base plan of <see cref="BaseReconnectHearingAidPlan" />
    /// with default settings and temporal behavior.
    /// </summary>
    /// <remarks>
    /// Temporal behavior is provided by retrying up until the plan's reconnectAttemptDuration
    /// before needing to continue running - within a grace period.  At the end of the grace period,
    /// allowing for it, contextual options will be provided to transition the application into
    /// a mode to allow further use of the app without a connection, continued attempts to reconnect,
    /// notify the user of alternate options for reconnecting,
    /// display and notification of specific users messages, and ability to stop the reconnection
    /// process and handle the disconnect externally.
    /// </remarks>
    /// <seealso cref="ProFit.Framework.Communications.BaseReconnectHearingAidPlan" />
    public class DefaultReconnectHearingAidPlan : BaseReconnectHearingAidPlan
    {
        #region private variables

        private readonly Side _side;
        private readonly IDefaultReconnectionPlanRetryHandler _retryHandler;
        private bool _isInitialReconnectAttempt = true;

        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultReconnectHearingAidPlan"/> class.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="retryHandler">The retry handler.</param>
        /// <exception cref="System.ArgumentOutOfRangeException">The side does not represent a single side.</exception>
        public DefaultReconnectHearingAidPlan(Side side, IDefaultReconnectionPlanRetryHandler retryHandler)
            : base(TimeSpan.FromSeconds(15), true, true, false)
        {
            // BOTH is rejected because the retry handler is given one fitting side derived from a
            // single side.
            if (side == Side.Both)
            {
                throw new ArgumentOutOfRangeException(nameof(side), FormattableString.Invariant($"The parameter {nameof(side)} must represent a single side."));
            }
            _side = side;

            _retryHandler = retryHandler.ThrowIfNull(nameof(retryHandler));
        }

        #endregion

        #region Methods: public

        /// <inheritdoc/>
        public override Task<(bool Retry, FittingConnectionStatus FittingConnectionStatus)> ShouldContinueToReconnectAsync(FittingConnectionStatus fittingConnectionStatus, CancellationToken cancellationToken)
        {
            NotifyOnReconnectCompleted = true;
            // The first call after a reconnect event passes true as the initial-attempt flag;
            // every later call passes false until OnFiringReconnectingEvent resets it.
            bool shouldContinue = !cancellationToken.IsCancellationRequested &&
                _retryHandler.ShouldRetryReconnection(this._isInitialReconnectAttempt, _side.ToFittingSide(), cancellationToken);
            if (this._isInitialReconnectAttempt)
            {
                this._isInitialReconnectAttempt = false;
            }
            // Continuing reports DISCONNECTED and stopping leaves the side in live-disconnected
            // mode, as no link was restored.
            FittingConnectionStatus newFittingConnectionStatus = shouldContinue ? FittingConnectionStatus.DisconnectedRecoverable : FittingConnectionStatus.LiveDisconnectedMode;

            return Task.FromResult<(bool, FittingConnectionStatus)>((shouldContinue, newFittingConnectionStatus));
        }

        /// <summary>
        /// Called when FireReconnectingEvent is called.
        /// </summary>
        protected override void OnFiringReconnectingEvent()
        {
            // A new reconnect cycle restores the initial-attempt state and turns off the
            // completion notice until ShouldContinueToReconnectAsync turns it on again.
            this._isInitialReconnectAttempt = true;
            NotifyOnReconnectCompleted = false;;
        }
        /// <inheritdoc/>
        public override Task ExecuteReconnectionDelayAsync()
        {
            // This plan adds no delay between attempts; any waiting is left to the caller and the
            // retry handler.
            return Task.CompletedTask;
        }

        #endregion
    }
}
