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
        CompletedSuccessfully,

        // 065: the firmware task's names (started is running, complete is completed); loading and the completions with errors or warnings: values of their own
        Started = Running,
        Complete = CompletedSuccessfully,
        Loading,
        CompleteWithErrors,
        CompleteWithWarnings,
        // 096 DeviceUpdate: a failure aborted during recovery and a lost communication (next numbers)
        FailedAbortedDuringRecovery = 9,
        CommunicationsLost = 10,
        // 096 DeviceUpdate: the tier update waiting at the depot and waiting for this program's confirmation (next numbers)
        InProgressAtNGDepot = 11,
        InProgressByProFit = 12,
    }
}
