/*
 * Records the fitting managers' events by passing a feature constant and string key/value pairs to
 * Track. Each public method turns its arguments into strings first. Booleans either pick a value
 * constant or become "True"/"False", enums become their ToString text, and integers are formatted
 * with the invariant culture. The left and right tinnitus target-match entry points fix the side
 * string and share one private helper. Several events share a feature and are told apart only by
 * their keys.
 */
using System.Collections.Generic;
using System.Globalization;
using ProFit.Framework.Components;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the fitting logic's managers (065 Managers/) record: the audio streaming demo and its mute, the
    /// receiver ID reading, the auto fit's initial state and the tinnitus stimulus and target match, each under the
    /// feature and keys the constants name.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// The sides the auto fit supports and has enabled when a fitting starts.
        /// </summary>
        public class AutoFitInitialTrackingData
        {
            public FittingSide SupportedSide { get; set; }

            public FittingSide EnabledSide { get; set; }
        }

        /// <summary>
        /// Start and stop go under the same feature as the mute change in
        /// TrackAudioStreamingDemoMuteState. Only the key tells the two kinds of event apart:
        /// "State" here and "Mute State" there.
        /// </summary>
        public static void TrackAudioStreamingDemoState(bool started)
        {
            Track(DataTrackingConstants.FEATURE__AUDIO_STREAMING_DEMO_STATE,
                ("State", started ? DataTrackingConstants.VALUE__AUDIO_STREAMING_DEMO_STARTED : DataTrackingConstants.VALUE__AUDIO_STREAMING_DEMO_STOPPED));
        }

        public static void TrackAudioStreamingDemoMuteState(bool muted)
        {
            Track(DataTrackingConstants.FEATURE__AUDIO_STREAMING_DEMO_STATE,
                ("Mute State", muted ? DataTrackingConstants.VALUE__AUDIO_STREAMING_DEMO_MUTED : DataTrackingConstants.VALUE__AUDIO_STREAMING_DEMO_UNMUTED));
        }

        /// <summary>
        /// The flag picks the feature, so a reading at fitting start and a later reading land under
        /// different features with the same keys. ridPresent is written as "True" or "False"
        /// whatever the current culture, and side is passed through unchecked.
        /// </summary>
        public static void TrackRIDState(bool ridPresent, string side, bool atFittingStart)
        {
            Track(atFittingStart ? DataTrackingConstants.FEATURE__RID_RECEIVER_AT_START : DataTrackingConstants.FEATURE__RID_RECEIVER_USED,
                (DataTrackingConstants.KEY__RID_RECEIVER_USED, ridPresent.ToString(CultureInfo.InvariantCulture)),
                ("Side", side));
        }

        /// <summary>
        /// state must not be null, since both properties are read without a check. Each side is
        /// written with the enum's ToString, so a named member gives its name.
        /// </summary>
        public static void TrackInitialAutoFitState(AutoFitInitialTrackingData state)
        {
            Track(DataTrackingConstants.FEATURE__AUTOFIT_INITIALIZED_STATE,
                (DataTrackingConstants.KEY__AUTOFIT_INITIAL_SUPPORTED_SIDE, state.SupportedSide.ToString()),
                (DataTrackingConstants.KEY__AUTOFIT_INITIAL_ENABLED_SIDE, state.EnabledSide.ToString()));
        }

        /// <summary>
        /// The key is chosen by the caller, so this one feature holds stimulus shapes under
        /// whatever keys callers pass.
        /// </summary>
        public static void TinnitusStimulusShapeSelected(string key, string stimulusShape)
        {
            Track(DataTrackingConstants.FEATURE__TINNITUS_STIMULUS, (key, stimulusShape));
        }

        /// <summary>
        /// Left and right differ only in the side string they hand to the shared helper below.
        /// </summary>
        public static void TinnitusTargetMatchCalledLeft(string stimulusShape, int presetIndex)
        {
            TinnitusTargetMatchCalled("Left", stimulusShape, presetIndex);
        }

        public static void TinnitusTargetMatchCalledRight(string stimulusShape, int presetIndex)
        {
            TinnitusTargetMatchCalled("Right", stimulusShape, presetIndex);
        }

        /// <summary>
        /// Unlike the other methods, the feature comes from the caller. A null band list is tracked
        /// as an empty string rather than failing, and a list of 3, 5 and 7 becomes "3,5,7". The
        /// preset index uses the same "Memory" key as the target-match event.
        /// </summary>
        public static void TrackCurrentTinnitusLevels(string feature, List<int> bandLevels, int presetIndex)
        {
            Track(feature,
                ("Memory", presetIndex.ToString(CultureInfo.InvariantCulture)),
                ("Band Levels", string.Join(",", bandLevels ?? new List<int>())));
        }

        /// <summary>
        /// Shared by the left and right entry points. The stimulus shape goes under the
        /// stimulus-selected key and the preset index under "Memory", formatted invariantly, so
        /// preset 2 is always "2".
        /// </summary>
        private static void TinnitusTargetMatchCalled(string side, string stimulusShape, int presetIndex)
        {
            Track(DataTrackingConstants.FEATURE__TINNITUS_TARGETMATCH,
                ("Side", side),
                (DataTrackingConstants.KEY__TINNITUS_STIMULUS_SELECTED, stimulusShape),
                ("Memory", presetIndex.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
