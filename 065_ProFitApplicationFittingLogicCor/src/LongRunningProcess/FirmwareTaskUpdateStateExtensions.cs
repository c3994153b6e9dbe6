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
            // Only the three Complete states count as finished; Started and Loading are covered by
            // InProgress, and any other state matches neither.
            switch (state)
            {
                case LongRunningProcessState.Complete:
                case LongRunningProcessState.CompleteWithErrors:
                case LongRunningProcessState.CompleteWithWarnings:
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
                // Started and Loading are the only in-progress states; a state can be neither in
                // progress nor finished.
                case LongRunningProcessState.Started:
                case LongRunningProcessState.Loading:
                    return true;
            }
            return false;
        }
    }
}
