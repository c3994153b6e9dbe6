namespace ProFit.Application.FittingViews.Indicators
{
    /// <summary>
    /// Test plan verbiage refers to different conflicts as Tracks.
    /// Ordering of the enum members should not be changed since order defines the precedence of a conflict.
    /// Also index in the list that stores conflicts for a side maps directly to this ordering.
    /// </summary>
    public enum IndicatorConflicts
    {
        /// <summary>
        /// Each member's ordinal is its slot in the per-side conflict list. Inserting a member
        /// shifts every later slot and changes precedence.
        /// </summary>
        VoiceLanguage,
        LevelDependancy,
        Stimulus,
        SpeechAlertTone,
        VisualIndicators
    }
}
