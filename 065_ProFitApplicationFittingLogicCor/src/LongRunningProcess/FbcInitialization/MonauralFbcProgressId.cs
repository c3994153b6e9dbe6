namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    /// <summary>
    /// Enumerate the status updates that each monaural TalnoMex operation can give.
    /// </summary>
    public enum MonauralFbcProgressId
    {
        /// <summary>
        /// Steps listed in the order they run, from initializing the aid to saving the filter.
        /// </summary>
        InProgress,
        InitializingAid,
        PerformingFBCInitialization,
        ReadingFBCInitResults,
        GeneratingFBCInitFilter,
        SavingFBCInitFilter,
    }
}
