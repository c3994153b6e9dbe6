namespace ProFit.Application.FittingLogicCore.LongRunningProcess.FbcInitialization
{
    /// <summary>
    /// Simulated TalnoMex outcomes, running from Success to Failure.
    /// </summary>
    public enum SimulatedTalnomexResultType
    {
        Success,
        Marginal,
        /// <summary>
        /// Hard to describe this. Its not a failure but its also not a success... it means something is wrong with the gain table and the hearing aid has self-organized its AGC to prevent feedback.
        /// </summary>
        HasFeedbackPotential,
        FeedbackInMfm,
        NoFeedbackMeasured,
        Failure,

        // 065: the likely-stable result the simulated settings provider reads
        LikelyStable,
    }

}
