/*
 * Holds the active reconnection plan, lets callers swap in an alternate plan or restore the
 * default, and signals plan changes.
 */
namespace ProFit.Framework.Communications.Interfaces;

public interface IReconnectionPlanManager
{
    #region Public API

    IReconnectHearingAidPlan ReconnectionPlan { get; }

    void UseAlternateReconnectionPlan(IReconnectHearingAidPlan plan);
    void RestoreDefaultReconnectionPlan();
    event EventHandler ReconnectionPlanChanged;
    bool IsPerformingSilentReconnect { get; }

    #endregion
}
