namespace ProFit.DataTracking
{
    /// <summary>
    /// The event the frequency translation view (096 FrequencyTranslation) records: frequency translation turned on for
    /// an audiogram that does not qualify, under the feature and key the constants name.
    /// </summary>
    public static partial class TrackData
    {
        public static void TrackFrequencyTranslationEnabledForUnqualifiedAudiogram()
        {
            Track(DataTrackingConstants.FEATURE__FREQUENCY_TRANSLATION,
                (DataTrackingConstants.KEY__FREQUENCY_TRANSLATION_UNQUALIFIED_USER_ENABLED, bool.TrueString));
        }
    }
}
