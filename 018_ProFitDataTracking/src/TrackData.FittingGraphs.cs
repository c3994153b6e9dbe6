/*
 * Each method turns one action on the fitting screens into a single call to the shared Track
 * method of the partial class, passing a feature name and zero or more key and value pairs; none
 * keeps state or depends on call order. Numbers and flags are turned into text with the invariant
 * culture before they are passed, so the recorded values do not change with the user's regional
 * settings, while strings from callers go through unchanged.
 */
using System.Globalization;

namespace ProFit.DataTracking
{
    /// <summary>
    /// The events the fitting views (096: graphs, side and mute buttons, memory balloons, indicators, best fit, device access settings) record, under the feature and keys
    /// the constants name; the memory change and the patient indicators state, which no constant names, under their own.
    /// </summary>
    public static partial class TrackData
    {
        /// <summary>
        /// These are private, so only the TrackData partial class can use them; changing one of
        /// these texts changes the name events are recorded under, so records made before and after
        /// the change no longer share a key.
        /// </summary>
        private const string FEATURE__MEMORY_CHANGED = "Memory Changed";
        private const string KEY__MEMORY_CHANGED_MEMORY = "Memory";
        private const string KEY__MEMORY_CHANGED_FROM = "Changed From";
        private const string KEY__GRAPHICAL_ADJUSTMENTS_CURVE = "Curve";
        private const string KEY__GRAPHICAL_ADJUSTMENTS_SELECTED = "Selected Handles";
        private const string KEY__GRAPHICAL_ADJUSTMENTS_ADJUSTABLE = "Adjustable Handles";
        private const string KEY__PATIENT_INDICATORS_STATE = "State";

        public static void TrackSideChanged(string side)
        {
            Track(DataTrackingConstants.FEATURE__SIDE_CHANGED, (DataTrackingConstants.KEY__SIDE_CHANGED, side));
        }

        public static void TrackMemoryChanged(string memory, string changedFrom)
        {
            Track(FEATURE__MEMORY_CHANGED, (KEY__MEMORY_CHANGED_MEMORY, memory), (KEY__MEMORY_CHANGED_FROM, changedFrom));
        }

        /// <summary>
        /// The two counts are formatted with the invariant culture, so 3 selected of 12 adjustable
        /// handles are recorded as "3" and "12" in every culture; the curve name goes through as
        /// given.
        /// </summary>
        public static void TrackGraphicalAdjustments(string curve, int selectedHandles, int adjustableHandles)
        {
            Track(DataTrackingConstants.FEATURE__GRAPHICAL_ADJUSTMENTS,
                (KEY__GRAPHICAL_ADJUSTMENTS_CURVE, curve),
                (KEY__GRAPHICAL_ADJUSTMENTS_SELECTED, selectedHandles.ToString(CultureInfo.InvariantCulture)),
                (KEY__GRAPHICAL_ADJUSTMENTS_ADJUSTABLE, adjustableHandles.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackDirectionalGraphLinkClicked() => Track(DataTrackingConstants.FEATURE__GRAPHHYPERLINK_FIXEDDIRECTIONAL_CLICKED);

        public static void TrackTinnitusGraphLinkClicked() => Track(DataTrackingConstants.FEATURE__GRAPHHYPERLINK_TINNITUS_CLICKED);

        public static void TrackExperienceLevelGraphLinkClicked() => Track(DataTrackingConstants.FEATURE__GRAPHHYPERLINK_EXPERIENCELEVEL_CLICKED);

        public static void TrackAutoAccGraphLinkClicked() => Track(DataTrackingConstants.FEATURE__GRAPHHYPERLINK_AUTOACCLIMITIZATION_CLICKED);

        public static void MuteClicked(string side)
        {
            Track(DataTrackingConstants.FEATURE__MUTE_CLICKED, (DataTrackingConstants.KEY__MUTE_SIDE_CLICKED, side));
        }

        public static void UnmuteClicked(string side)
        {
            Track(DataTrackingConstants.FEATURE__UNMUTE_CLICKED, (DataTrackingConstants.KEY__UNMUTE_SIDE_CLICKED, side));
        }

        public static void DeviceAccessSettingsOkButtonClicked() => Track(DataTrackingConstants.FEATURE__DEVICE_ACCESS_SETTINGS_OK_BUTTON_CLICKED);

        public static void DeviceAccessSettingsCancelButtonClicked() => Track(DataTrackingConstants.FEATURE__DEVICE_ACCESS_SETTINGS_CANCEL_BUTTON_CLICKED);

        /// <summary>
        /// bool.ToString ignores the provider and gives "True" or "False", so the checkbox state is
        /// the same text whatever the user's culture.
        /// </summary>
        public static void TrackDeviceReadRuleCheckboxes(bool isChecked)
        {
            Track(DataTrackingConstants.FEATURE__DEVICE_READ_RULE,
                (DataTrackingConstants.KEY__DEVICE_READ_RULE_CHECKBOX, isChecked.ToString(CultureInfo.InvariantCulture)));
        }

        public static void TrackHearingAidLockCodeChecked(bool isChecked)
        {
            Track(DataTrackingConstants.FEATURE__HEARING_AID_LOCK_CODE,
                (DataTrackingConstants.KEY__HEARING_AID_LOCK_CODE_CHECKBOX, isChecked.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// The caller's action text becomes the key itself, so every distinct action adds its own
        /// key under the one feature, with the value beside it.
        /// </summary>
        public static void TrackIndicatorScreenAction(string action, string value)
        {
            Track(DataTrackingConstants.FEATURE__INDICATORS_SCREEN_ACTION, (action, value));
        }

        public static void BestFitClicked(string mode)
        {
            Track(DataTrackingConstants.FEATURE__BEST_FIT_CLICKED, (DataTrackingConstants.KEY__BEST_FIT_CLICKED, mode));
        }

        /// <summary>
        /// The state goes under the private State key, so it is recorded apart from any key in
        /// DataTrackingConstants.
        /// </summary>
        public static void TrackPatientIndicatorsClicked(string state)
        {
            Track(DataTrackingConstants.FEATURE__PATIENTINDICATORS_CLICKED, (KEY__PATIENT_INDICATORS_STATE, state));
        }
    }
}
