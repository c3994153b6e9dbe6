namespace ProFit.Application.FittingLogicCore.LongRunningProcess
{
    /// <summary>
    /// Enumerates the compliment of state values for Long Running Processes.
    /// </summary>
    public enum LongRunningProcessState
    {
        /// <summary>
        /// Failed, Cancelled and CompletedSuccessfully are end states; Paused can return to
        /// Running.
        /// </summary>
        NotStarted,
        Running,
        Paused,
        Failed,
        Cancelled,
        CompletedSuccessfully
    }
}
