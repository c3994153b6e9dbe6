namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    /// <summary>
    /// The reason passed to CancelAsync, so a process can tell a user cancel from an error abort or
    /// a failure on the paired ear.
    /// </summary>
    public enum CancellationReason
    {
        /// <summary>
        /// The user clicked the cancel button on the UI
        /// </summary>
        CancelledByUser,

        /// <summary>
        /// The process was pre-maturely aborted due to errors
        /// </summary>
        CancelledDueToError,

        /// <summary>
        /// Cancelled due to a failure in the other side's operation when operating on both sides
        /// </summary>
        CancelledByBinauralPair
    }
}
