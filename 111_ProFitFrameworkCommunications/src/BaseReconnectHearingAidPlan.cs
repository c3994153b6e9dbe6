using PRINOZO.Common.Logging;
using ProFit.Framework.Communications.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ProFit.Framework.Communications
{
    /// <summary>
    /// The base class for and <see cref="IReconnectHearingAidPlan"/>.  This class provides new hearing aid plans
    /// with default settings and behavior which can be replaced or extended.
    /// </summary>
    /// <seealso cref="ProFit.Framework.Communications.Interfaces.IReconnectHearingAidPlan" />
    public abstract class BaseReconnectHearingAidPlan : IReconnectHearingAidPlan
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BaseReconnectHearingAidPlan"/> class.
        /// </summary>
        /// <param name="reconnectAttemptDuration"><inheritdoc cref="ReconnectAttemptDuration" path="/summary"/></param>
        /// <param name="allowForcedLiveDisconnectedMode"><inheritdoc cref="AllowForcedLiveDisconnectedMode" path="/summary"/></param>
        /// <param name="allowStandardDisconnectedDialog"><inheritdoc cref="AllowStandardDisconnectedDialog" path="/summary"/></param>
        /// <param name="notifyOnReconnectCompleted"><inheritdoc cref="NotifyOnReconnectCompleted" path="/summary"/></param>
        protected BaseReconnectHearingAidPlan(TimeSpan reconnectAttemptDuration, bool allowForcedLiveDisconnectedMode, bool allowStandardDisconnectedDialog, bool notifyOnReconnectCompleted)
        {
            // These values are fixed at construction; only NotifyOnReconnectCompleted can be
            // changed later by subclasses.
            ReconnectAttemptDuration = reconnectAttemptDuration;
            AllowForcedLiveDisconnectedMode = allowForcedLiveDisconnectedMode;
            AllowStandardDisconnectedDialog = allowStandardDisconnectedDialog;
            NotifyOnReconnectCompleted = notifyOnReconnectCompleted;
        }

        /// <inheritdoc/>
        public TimeSpan ReconnectAttemptDuration { get; }

        /// <inheritdoc/>
        public abstract Task<(bool Retry, FittingConnectionStatus FittingConnectionStatus)> ShouldContinueToReconnectAsync(FittingConnectionStatus fittingConnectionStatus, CancellationToken cancellationToken);

        /// <inheritdoc/>
        public event EventHandler? IsReconnecting;

        /// <inheritdoc/>
        public void FireReconnectingEvent()
        {
            // Subscribers are notified before the subclass hook runs, so they see the plan's state
            // from before the hook resets it.
            IsReconnecting?.Invoke(this, EventArgs.Empty);
            OnFiringReconnectingEvent();
        }

        /// <inheritdoc/>
        public bool AllowForcedLiveDisconnectedMode { get; }

        /// <inheritdoc/>
        public bool AllowStandardDisconnectedDialog { get; }

        /// <inheritdoc/>
        public bool NotifyOnReconnectCompleted { get; protected set; }

        /// <summary>
        /// Called when FireReconnectingEvent is called.
        /// </summary>
        protected abstract void OnFiringReconnectingEvent();

        /// <inheritdoc/>
        public abstract Task ExecuteReconnectionDelayAsync();
    }
}
