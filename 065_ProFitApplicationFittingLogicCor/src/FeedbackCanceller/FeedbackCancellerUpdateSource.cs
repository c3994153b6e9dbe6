namespace ProFit.Application.FittingLogicCore.FeedbackCanceller
{
    /// <summary>
    /// Source of the most recent FeedbackCancellerInitializationState update to display
    /// </summary>
    public enum FeedbackCancellerUpdateSource
    {
        /// <summary>
        /// Not a known update source. Possible but undesirable if it happens.
        /// </summary>
        None,

        /// <summary>
        /// Source of FeedbackCancellerInitializationState is the FBC Screen
        /// </summary>
        FeedbackCancellerScreen,

        /// <summary>
        /// Source of FeedbackCancellerInitializationState is the AutoFit Screen
        /// </summary>
        AutoFitScreen
    }
}
