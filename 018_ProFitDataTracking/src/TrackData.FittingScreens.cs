namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the fitting screens (096 FrequencyTranslation, QuickFit) record: frequency translation turned on for an
    /// audiogram that does not qualify, and a quick fit control clicked (under the streaming feature while streaming),
    /// each under the feature and key the constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackFrequencyTranslationEnabledForUnqualifiedAudiogram()
        {
            Track(DataTrackingConstants.FEATURE__FREQUENCY_TRANSLATION,
                (DataTrackingConstants.KEY__FREQUENCY_TRANSLATION_UNQUALIFIED_USER_ENABLED, bool.TrueString));
        }

        public static void QuickFitControlClicked(string control, bool isStreaming)
        {
            Track(isStreaming ? DataTrackingConstants.FEATURE__QUICKFIT_STREAMING_CONTROL_CLICKED : DataTrackingConstants.FEATURE__QUICKFIT_CONTROL_CLICKED,
                (DataTrackingConstants.KEY__QUICKFIT_CONTROL_CLICKED, control));
        }
    }
}
