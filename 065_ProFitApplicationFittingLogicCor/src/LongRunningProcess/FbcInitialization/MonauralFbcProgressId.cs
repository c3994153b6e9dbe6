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
        // 096 FeedbackCanceller: the progress steps it labels, joined in order to the steps the initializations send;
        //  the frequency-response test and the unlabelled steps no initialization sends
        NoFeedbackPathTest = InProgress,
        SendingInitialGainSettings = InitializingAid,
        RunFeedbackCancellerLvcTest = PerformingFBCInitialization,
        RunFeedbackCancellerStabilityTest = ReadingFBCInitResults,
        RunFeedbackCancellerFrequencyResponseTest = 10,
        CalculatingBandSpecificFeedbackResults = GeneratingFBCInitFilter,
        NoneProgressWasTooFastToCaptureOnTheUI = 12,
        DemonstratingCancellation = 13,
        SendingDefaultGainSettings = 14,
        RestoringPreviousSettings = 15,
    }
}
