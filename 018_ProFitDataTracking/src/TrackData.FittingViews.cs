/*
 * Each method is a one-line wrapper that sends one screen action to Track under a feature name and
 * keys written as literals here, not taken from DataTrackingConstants. Flags go through the
 * private Format helper and numbers through the invariant culture, so values read the same in
 * every culture; whole objects such as table data, swap fit or conflict records are sent as one
 * JSON string under a single Data key. Nothing is stored between calls.
 */
using System.Globalization;
using Newtonsoft.Json;
using ProFit.DataTracking.DataTrackingObjects;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the fitting views (096) record: the screen's buttons, toggles and table steps, each under a feature
    /// named after the action and keys named after the values the callers hand over.
    /// </summary>
    public static partial class TrackData
    {
        public static void DataLogActionTaken(string action) => Track("Data Log Action Taken", ("Action", action));

        public static void MemoriesAdvancedActionTaken(string action) => Track("Memories Advanced Action Taken", ("Action", action));

        public static void AudiometerPresentationStarted(string presentation) => Track("Audiometer Presentation Started", ("Presentation", presentation));

        public static void ResetToFactoryResult(string result) => Track("Reset To Factory Result", ("Result", result));

        public static void ExpertAssistant(string complaintAndAction) => Track("Expert Assistant", ("Action", complaintAndAction));

        public static void UndoExpertAssistantAdjustment() => Track("Undo Expert Assistant Adjustment");

        public static void TrackHearingAidLockCodeButtonClicked(string button) => Track("Hearing Aid Lock Code Button Clicked", ("Button", button));

        public static void TrackExpienceLevelChanged(string experienceLevel) => Track("Experience Level Changed", ("Level", experienceLevel));

        public static void TrackAutoAccSync(bool synchronized) => Track("Auto Acclimation Sync", ("Synchronized", Format(synchronized)));

        public static void TrackAccessoryPaired(string side, string accessory) => Track("Accessory Paired", ("Side", side), ("Accessory", accessory));

        public static void TrackAccessoryDeleted(string side, string accessory) => Track("Accessory Deleted", ("Side", side), ("Accessory", accessory));

        public static void TrackLEAudioAccessoryPaired(string side, string accessory) => Track("LE Audio Accessory Paired", ("Side", side), ("Accessory", accessory));

        public static void TrackLEAudioAccessoryDeleted(string side, string accessory) => Track("LE Audio Accessory Deleted", ("Side", side), ("Accessory", accessory));

        public static void TrackMemoryLinked(string memories, bool oneWay) => Track("Memory Linked", ("Memories", memories), ("One Way", Format(oneWay)));

        public static void TrackMemoryUnlinked(string memories, bool oneWay) => Track("Memory Unlinked", ("Memories", memories), ("One Way", Format(oneWay)));

        /// <summary>
        /// Both overloads record the same feature, and the keys tell them apart: this one sends
        /// Fine Tune and From My Fit, the other sends Show Table alone.
        /// </summary>
        public static void TrackFineTuningModeToggle(bool fineTune, bool fromMyFit) => Track("Fine Tuning Mode Toggle", ("Fine Tune", Format(fineTune)), ("From My Fit", Format(fromMyFit)));

        public static void TrackFineTuningModeToggle(bool showTable) => Track("Fine Tuning Mode Toggle", ("Show Table", Format(showTable)));

        /// <summary>
        /// As with the fine tuning toggle, the two overloads share one feature and differ only in
        /// their keys.
        /// </summary>
        public static void TrackQuickFitFTToggle(bool isModeFTForward, bool isFromListeningTest) => Track("Quick Fit Fine Tuning Toggle", ("Fine Tuning Forward", Format(isModeFTForward)), ("From Listening Test", Format(isFromListeningTest)));

        public static void TrackQuickFitFTToggle(bool quickFitFT) => Track("Quick Fit Fine Tuning Toggle", ("Quick Fit Fine Tuning", Format(quickFitFT)));

        public static void TrackFineTuningSliderInteraction(string interaction, bool isStreaming) => Track("Fine Tuning Slider Interaction", ("Interaction", interaction), ("Streaming", Format(isStreaming)));

        public static void TrackFineTuningTableMode(string mode, bool isStreaming) => Track("Fine Tuning Table Mode", ("Mode", mode), ("Streaming", Format(isStreaming)));

        /// <summary>
        /// The group number is written with the invariant culture, so group 2 collapsed while
        /// streaming gives Group "2", Collapsed "True" and Streaming "True".
        /// </summary>
        public static void TrackFineTuningExpanderClicked(int groupOfGroups, bool collapsed, bool isStreaming) =>
            Track("Fine Tuning Expander Clicked", ("Group", groupOfGroups.ToString(CultureInfo.InvariantCulture)), ("Collapsed", Format(collapsed)), ("Streaming", Format(isStreaming)));

        /// <summary>
        /// Newtonsoft serializes the whole object with default settings, so every public property
        /// it finds lands in one JSON text under Data; a null object becomes the text "null".
        /// </summary>
        public static void TrackFineTuningTableData(FineTuningTableData data, bool isStreaming) =>
            Track("Fine Tuning Table Data", ("Data", JsonConvert.SerializeObject(data)), ("Streaming", Format(isStreaming)));

        public static void TrackSwapFit(SwapFitData data) => Track("Swap Fit", ("Data", JsonConvert.SerializeObject(data)));

        public static void TrackFittingFormulaConflict(FittingFormulaConflictData data) => Track("Fitting Formula Conflict", ("Data", JsonConvert.SerializeObject(data)));

        public static void TrackDfuStarted(FFU data) => Track("Device Firmware Update Started", ("Data", JsonConvert.SerializeObject(data)));

        /// <summary>
        /// Both durations are recorded as the whole seconds passed in, so a 95-second update with a
        /// 12-second reconnect records "95" and "12".
        /// </summary>
        public static void TrackDfuComplete(bool succeeded, string side, int durationSeconds, int reconnectDurationSeconds) =>
            Track("Device Firmware Update Complete", ("Succeeded", Format(succeeded)), ("Side", side),
                ("Duration", durationSeconds.ToString(CultureInfo.InvariantCulture)), ("Reconnect Duration", reconnectDurationSeconds.ToString(CultureInfo.InvariantCulture)));



        /// <summary>
        /// bool.ToString ignores the provider, so this always returns "True" or "False" and keeps
        /// every flag in this file the same text.
        /// </summary>
        private static string Format(bool value) => value.ToString(CultureInfo.InvariantCulture);
    }
}
