namespace ProFit.Framework.Communications.Interfaces
{
    using System;

    /// <summary>
    /// Receive the change reconnect plan.
    /// </summary>
    public interface IReconnnectionPlanManager
    {
        /// <summary>
        /// Gets the reconnection plan.
        /// </summary>
        IReconnectHearingAidPlan ReconnectionPlan { get; }

        /// <summary>
        /// There is a chance to change reconnect plan dynamically.
        /// </summary>
        /// <param name="plan">Reconnect plan.</param>
        void UseAlternateReconnectionPlan(IReconnectHearingAidPlan plan);

        /// <summary>
        /// Restore from dynamic reconnect plan.
        /// </summary>
        void RestoreDefaultReconnectionPlan();

        /// <summary>
        /// Occurs when Reconnect Plan is changed.
        /// </summary>
        event EventHandler ReconnectionPlanChanged;

        /// <summary>
        /// Gets a value indicating whether is performing silent reconnect.
        /// </summary>
        bool IsPerformingSilentReconnect { get; }
    }
}
