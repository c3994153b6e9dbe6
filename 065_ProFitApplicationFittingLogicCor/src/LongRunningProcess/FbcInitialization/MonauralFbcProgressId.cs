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
        // 096 FeedbackCanceller: the progress steps it labels (next numbers)
        NoFeedbackPathTest = 6,
        SendingInitialGainSettings = 7,
        RunFeedbackCancellerLvcTest = 8,
        RunFeedbackCancellerStabilityTest = 9,
        RunFeedbackCancellerFrequencyResponseTest = 10,
        CalculatingBandSpecificFeedbackResults = 11,
        NoneProgressWasTooFastToCaptureOnTheUI = 12,
        DemonstratingCancellation = 13,
        SendingDefaultGainSettings = 14,
        RestoringPreviousSettings = 15,
    }
}
