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

        // 065: the firmware task's names for the declared states: started is running, loading is paused (waiting to go
        //  on), complete is completed; its completions with errors or warnings are the failed and cancelled ends
        Started = Running,
        Complete = CompletedSuccessfully,
        Loading = Paused,
        CompleteWithErrors = Failed,
        CompleteWithWarnings = Cancelled,
        // 096 DeviceUpdate: a failure aborted during recovery, the end of an ear whose partner's failure cancels it; a lost
        //  communication is the pause an update takes on a disconnect
        FailedAbortedDuringRecovery = 9,
        CommunicationsLost = Paused,
        // 096 DeviceUpdate: the tier update waiting at the depot (paused) and run by this program (running)
        InProgressAtNGDepot = Paused,
        InProgressByProFit = Running,
    }
}
