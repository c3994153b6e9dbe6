/*
 * Each method sends one event from the dialog, speech mapping and conflict screens to Track,
 * passing caller strings unchanged and flags as invariant text. The two frequency translation
 * conflict methods write to the same feature in the same way, so the records do not show which of
 * them was called.
 */
using System.Globalization;
using ProFit.DataTracking.DataTrackingObjects;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the remote-programming token service (023), the fitting view services and the real-time capture of the
    /// main application (042 FittingViewsServices/, RealTimeCapture/) record, each under the feature and keys the
    /// constants name; a conflict is recorded under its own message as the key, the answer as the value.
    /// </summary>
    public static partial class TrackData
    {
        public static void DialogVisited(string dialog)
        {
            Track(DataTrackingConstants.FEATURE__DIALOG_VISITED, (DataTrackingConstants.KEY__DIALOG_VISITED, dialog));
        }

        public static void TrackBNRFrequencyTranslationConflict(string conflict, string choice)
        {
            // A null message becomes an empty key instead of a null one, and each distinct message
            // text adds its own key under the feature.
            Track(DataTrackingConstants.FEATURE__FREQUENCY_TRANSLATION_CONFLICT, (conflict ?? string.Empty, choice));
        }

        public static void TrackFrequencyTranslationConflict(string conflict, string choice)
        {
            Track(DataTrackingConstants.FEATURE__FREQUENCY_TRANSLATION_CONFLICT, (conflict ?? string.Empty, choice));
        }

        public static void SpeechMappingTurnedOn(string currentScreen)
        {
            Track(DataTrackingConstants.FEATURE__SPEECH_MAPPING_TURNED_ON, (DataTrackingConstants.KEY__SPEECH_MAPPING_TURNED_ON_CURRENT_SCREEN, currentScreen));
        }

        /// <summary>
        /// This uses the same display style key as the configuration event, so both events can be
        /// matched on that key.
        /// </summary>
        public static void TrackSpeechMappingViewChanged(string displayStyle)
        {
            Track(DataTrackingConstants.FEATURE__SPEECH_MAPPING_VIEW_CHANGED, (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_DISPLAY_STYLE, displayStyle));
        }

        /// <summary>
        /// The two text settings go through as given, and the five show flags become "True" or
        /// "False"; with only max output shown, four keys read "False" and one reads "True".
        /// </summary>
        public static void TrackSpeechMappingConfig(SpeechMappingConfigData data)
        {
            Track(DataTrackingConstants.FEATURE__SPEECH_MAPPING_CONFIGURATION,
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_VIEW_MODE, data.ViewMode),
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_DISPLAY_STYLE, data.DisplayStyle),
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_AUD_CURVES, data.ShowAudiometricThresholdCurves.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_SOFT_CURVES, data.ShowSoftTargetsAndResponseCurves.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_AVG_CURVES, data.ShowAverageTargetsAndResponseCurves.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_LOUD_CURVES, data.ShowLoudTargetsAndResponseCurves.ToString(CultureInfo.InvariantCulture)),
                (DataTrackingConstants.KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_MAX_CURVES, data.ShowMaxOutputCurves.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
