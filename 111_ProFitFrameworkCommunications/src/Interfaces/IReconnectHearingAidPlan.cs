namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Policy for reconnecting to an aid: duration, delay, and which dialogs or modes are allowed.
/// </summary>
public interface IReconnectHearingAidPlan
{
    TimeSpan ReconnectAttemptDuration { get; }

    /// <summary>
    /// Determines whether reconnect attempt should continue.
    /// </summary>
    /// <param name="fittingConnectionStatus"></param>
    /// <returns>Tuple: bool -> whether handling complete; FittingConnectionStatus -> resulting connection status</returns>
    Task<(bool Retry, FittingConnectionStatus FittingConnectionStatus)> ShouldContinueToReconnectAsync(FittingConnectionStatus fittingConnectionStatus, CancellationToken cancellationToken);

    event EventHandler IsReconnecting;

    /// <summary>
    /// Lets callers raise IsReconnecting on behalf of the plan.
    /// </summary>
    void FireReconnectingEvent();

    bool AllowForcedLiveDisconnectedMode { get; }

    bool AllowStandardDisconnectedDialog { get; }

    bool NotifyOnReconnectCompleted { get; }

    /// <summary>
    /// Waits between reconnect attempts.
    /// </summary>
    Task ExecuteReconnectionDelayAsync();
}
