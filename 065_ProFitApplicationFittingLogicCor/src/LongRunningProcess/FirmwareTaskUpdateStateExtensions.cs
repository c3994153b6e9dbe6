namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    /// <summary>
    /// Public extensions for <see cref="LongRunningProcessState"/>
    /// </summary>
    public static class FirmwareTaskUpdateStateExtensions
    {
        /// <summary>
        /// Has Completed
        /// </summary>
        public static bool HasFinished(this LongRunningProcessState state)
        {
            // The end states (completed, failed, cancelled, failed after the partner) count as finished; Started and
            // Loading (running, paused) are covered by InProgress, and NotStarted matches neither.
            switch (state)
            {
                case LongRunningProcessState.Complete:
                case LongRunningProcessState.CompleteWithErrors:
                case LongRunningProcessState.CompleteWithWarnings:
                case LongRunningProcessState.FailedAbortedDuringRecovery:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Is InProgress
        /// </summary>
        public static bool InProgress(this LongRunningProcessState state)
        {
            switch (state)
            {
                // Started and Loading (running, paused) are the only in-progress states; NotStarted is
                // neither in progress nor finished.
                case LongRunningProcessState.Started:
                case LongRunningProcessState.Loading:
                    return true;
            }
            return false;
        }
    }
}
