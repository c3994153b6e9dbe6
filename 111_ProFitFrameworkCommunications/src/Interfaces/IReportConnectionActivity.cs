/*
 * Callbacks for reporting read, recovery and write activity, and changes in fitting connection
 * status.
 */
namespace ProFit.Framework.Communications.Interfaces
{
    public interface IReportConnectionActivity
    {
        void SetReadInProgress(bool value);
        void SetRecoveryInProgress(bool value);
        /// <summary>
        /// Callers that omit the suppress flag get false.
        /// </summary>
        void SetWriteInProgress(bool writeInProgress, bool suppressWriteInProgressChangedEvent = false);
        void UpdateFittingConnectionStatus(FittingConnectionStatus newStatus);
    }
}
