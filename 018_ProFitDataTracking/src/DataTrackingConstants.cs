/*
 * Defines the labels, key texts, value texts, format templates, XML element names and a relative
 * folder path, all as compile-time string constants. The class holds no state and has no methods,
 * so nothing here needs to be called in any order. Feature, Key and Value texts fall into labelled
 * regions, and many Key texts repeat a Feature text followed by the " - " separator. Several texts
 * are identical across regions or within one, so comparing by text cannot tell which constant
 * produced a string. The XML constants give one-character element names plus a fixed declaration,
 * and the final constant is a relative folder path.
 */
using System;
using System.Linq;

namespace ProFit.DataTracking
{
    /// <summary>
    /// Every member is a public const string, and consts are implicitly static, so callers write
    /// DataTrackingConstants.NAME without creating an instance. C# copies each const value into
    /// every assembly that uses it at compile time. Editing a text here therefore reaches other
    /// assemblies only after they are rebuilt. Any string already stored or compared elsewhere
    /// keeps the old text.
    /// </summary>
    public class DataTrackingConstants
    {
        #region Feature

        /// <summary>
        /// Feature texts are readable phrases, and some equal a Key text exactly. "Windows
        /// Administrator Status" is both this value and KEY__ADMINISTRATOR_STATUS, so a string
        /// comparison cannot tell the two apart, and editing one without the other makes them
        /// diverge.
        /// </summary>
        public const string FEATURE__ADMINISTRATOR_STATUS = "Windows Administrator Status";
        /// <summary>
        /// The Start and End texts share "Fitting Session" and differ only after the " - "
        /// separator, so a StartsWith test on "Fitting Session" matches both.
        /// </summary>
        public const string FEATURE__FITTING_SESSION_START = "Fitting Session - Start";
        public const string FEATURE__FITTING_SESSION_END = "Fitting Session - End";
        /// <summary>
        /// "Screen Visited" and "Dialog Visited" are also the exact texts of KEY__SCREEN_VISITED
        /// and KEY__DIALOG_VISITED further down.
        /// </summary>
        public const string FEATURE__SCREEN_VISITED = "Screen Visited";
        public const string FEATURE__DIALOG_VISITED = "Dialog Visited";
        /// <summary>
        /// This text equals KEY__QUICKFIT_CONTROL_CLICKED. The streaming variant on the next line
        /// puts "Streaming" in the middle, so the plain text is neither a prefix nor a suffix of
        /// it.
        /// </summary>
        public const string FEATURE__QUICKFIT_CONTROL_CLICKED = "QuickFit Control Clicked";
        public const string FEATURE__QUICKFIT_STREAMING_CONTROL_CLICKED = "QuickFit Streaming Control Clicked";
        /// <summary>
        /// The text equals KEY__EXPERT_ASSISTANT. The two other expert-assistant keys say
        /// "Standard" rather than "Advanced", so none of them share this text.
        /// </summary>
        public const string FEATURE__EXPERT_ASSISTANT = "Expert Assistant Advanced";
        /// <summary>
        /// These three texts begin with "Speech Mapping ". The integrated text further down begins
        /// with "Integrated", so a StartsWith filter on "Speech Mapping" does not catch it.
        /// </summary>
        public const string FEATURE__SPEECH_MAPPING_CONFIGURATION = "Speech Mapping Configuration";
        public const string FEATURE__SPEECH_MAPPING_VIEW_CHANGED = "Speech Mapping View Changed";
        public const string FEATURE__SPEECH_MAPPING_TURNED_ON = "Speech Mapping Turned On";
        public const string FEATURE__SPEECH_MAPPING_REAL_TIME_CURVES_CAPTURED = "Speech Mapping Real Time Curves Captured";
        /// <summary>
        /// The step texts end with " - Step", which is FORMAT__SPACED_HYPHEN_SEPARATOR plus "Step".
        /// For example, "Auto Path" + " - " + "Step" gives exactly FEATURE__AUTO_PATH_STEP.
        /// </summary>
        public const string FEATURE__INTEGRATED_SPEECH_MAPPING_STEP = "Integrated Speech Mapping - Step";
        public const string FEATURE__GRAPH_VIEW_CHANGED = "Graph View Changed";
        public const string FEATURE__INTEGRATED_REAL_EAR_STEP = "Integrated Real Ear - Step";
        public const string FEATURE__ADVANCED_REAL_EAR_STEP = "Advanced Real Ear - Step";
        public const string FEATURE__ADVANCED_REAL_EAR_COMMAND_EXECUTED = "Advanced Real Ear - Command Executed";
        public const string FEATURE__AUTO_PATH_STEP = "Auto Path - Step";
        public const string FEATURE__AUTO_PATH_SPEECH_MAPPING_CLICKED = "Auto Path - Speech Mapping Clicked";
        /// <summary>
        /// This text spells "pop-ups" with a hyphen, while
        /// KEY__FEATURES_SCREEN_GAIN_REDUCTION_POPUP_NAME uses "Popup", so a search for one
        /// spelling does not find the other.
        /// </summary>
        public const string FEATURE__FEATURES_SCREEN_GAIN_REDUCTION_POPUP_NAME = "Features Screen - Gain Reduction pop-ups"; 
        /// <summary>
        /// "Undo" and "Redo" are prefixes of the toolbar values "Undo (Single)", "Redo (Multiple)"
        /// and the rest in the Value region. A StartsWith("Undo") test therefore matches those
        /// values as well.
        /// </summary>
        public const string FEATURE__UNDO = "Undo";
        public const string FEATURE__REDO = "Redo";
        public const string FEATURE__INDICATORS_SCREEN_ACTION = "Indicators Screen Action";
        /// <summary>
        /// "Mute Clicked" is also the exact text of VALUE__HLS_ACTION_MUTE_CLICKED, so that feature
        /// text and that value are indistinguishable by text alone.
        /// </summary>
        public const string FEATURE__MUTE_CLICKED = "Mute Clicked";
        public const string FEATURE__UNMUTE_CLICKED = "Unmute Clicked";
        public const string FEATURE__MEMORIES_ADVANCED_ACTION_TAKEN = "Memories Advanced Action Taken";
        /// <summary>
        /// "Memory Linked" and "Memory Unlinked" are suffixes of the one-way texts below, so an
        /// EndsWith or Contains test on them also matches "One-Way Memory Linked". Both also equal
        /// KEY__MEMORY_LINKED and KEY__MEMORY_UNLINKED.
        /// </summary>
        public const string FEATURE__MEMORY_LINKED = "Memory Linked";
        public const string FEATURE__MEMORY_UNLINKED = "Memory Unlinked";
        public const string FEATURE__ONEWAYMEMORY_LINKED = "One-Way Memory Linked";
        public const string FEATURE__ONEWAYMEMORY_UNLINKED = "One-Way Memory Unlinked";
        /// <summary>
        /// These two texts equal KEY__MENU_ITEM_CLICKED and KEY__TOOLBAR_ITEM_CLICKED.
        /// REPORT_PRINTED_OR_PREVIEWED below likewise equals its key.
        /// </summary>
        public const string FEATURE__MENU_ITEM_CLICKED = "Menu Item Clicked";
        public const string FEATURE__TOOLBAR_ITEM_CLICKED = "Toolbar Item Clicked";
        public const string FEATURE__DATA_LOG_ACTION_TAKEN = "Data Log Action Taken";
        public const string FEATURE__EAR_ICON_CLICKED = "Ear Icon Clicked";
        public const string FEATURE__RECEIVER_CHANGED = "Receiver Changed";
        public const string FEATURE__REPORT_PRINTED_OR_PREVIEWED = "Report Printed or Previewed";
        /// <summary>
        /// The three remote-programming texts share the prefix "Remote Programming ". The cloud
        /// text before them does not.
        /// </summary>
        public const string FEATURE__CLOUD_PROGRAMMING_SHOWN = "Cloud Programming Shown";
        public const string FEATURE__REMOTE_PROGRAMMING_SHOWN = "Remote Programming Shown";
        public const string FEATURE__REMOTE_PROGRAMMING_PRINTED = "Remote Programming Printed";
        public const string FEATURE__REMOTE_PROGRAMMING_TOKEN_GENERATED = "Remote Programming Token Generated";
        /// <summary>
        /// The first two HLS texts equal KEY__HLS_AUDIOGRAM_VIEW_CHANGED and
        /// KEY__HLS_AUDIOGRAM_PRESET_CHANGED. KEY__HLS_ACTION ("HLS - Action") is a prefix of "HLS
        /// - Action Taken", so a prefix test on the key also matches this feature text.
        /// </summary>
        public const string FEATURE__HLS_AUDIOGRAM_VIEW_CHANGED = "HLS - Audiogram View Changed";
        public const string FEATURE__HLS_AUDIOGRAM_PRESET_CHANGED = "HLS - Audiogram Preset Changed";
        public const string FEATURE__HLS_ACTION_TAKEN = "HLS - Action Taken";
        /// <summary>
        /// Joining this text with FORMAT__SPACED_HYPHEN_SEPARATOR gives "General Stats - ", the
        /// prefix of every KEY__GENERAL_STATS_DATA_* text.
        /// </summary>
        public const string FEATURE__GENERAL_STATS = "General Stats";
        /// <summary>
        /// The macro and scene texts equal KEY__SURROUND_TOWN_MACRO_CLICKED and
        /// KEY__SURROUND_TOWN_SCENE_CLICKED. All three texts start with "Surround Town - ".
        /// </summary>
        public const string FEATURE__SURROUND_TOWN_HOT_SPOT_ACTIVATION = "Surround Town - Hot Spot Activation";
        public const string FEATURE__SURROUND_TOWN_MACRO_CLICKED = "Surround Town - Macro Clicked";
        public const string FEATURE__SURROUND_TOWN_SCENE_CLICKED = "Surround Town - Scene Clicked";
        /// <summary>
        /// KEY__TOAST_ACTION ("Toast Action") is a prefix of this text, and FEATURE__TOAST
        /// ("Toast") is a prefix of both.
        /// </summary>
        public const string FEATURE__TOAST_ACTION_TAKEN = "Toast Action Taken";
        public const string FEATURE__RESET_TO_FACTORY = "Reset To Factory";
        public const string FEATURE__HEARING_AID_LOCKED = "Hearing Aid Locked";
        public const string FEATURE__HELP_LAUNCHED_ONLINE = "Help Launched Online";
        public const string FEATURE__HEARING_AID_TEST_SCREEN_TEST_MODE_CLICKED = "Hearing Aid Test Screen - Test Mode Clicked";
        public const string FEATURE__BEST_FIT_CLICKED = "Best Fit Clicked";
        public const string FEATURE__STREAMING_TARGET_MATCH_CLICKED = "Streaming Target Match Clicked";
        /// <summary>
        /// The exception texts KEY__EXCEPTION_MESSAGE and KEY__EXCEPTION_DISPLAYED_TO_USER do not
        /// share this text's wording, so a prefix search from this feature finds neither.
        /// </summary>
        public const string FEATURE__UNHANDLED_EXCEPTION_OCCURRED = "Unhandled Exception Occurred";
        public const string FEATURE__WIZARD_FINISHED = "Wizard Finished";
        public const string FEATURE__WIRELESS_LQA_CAPTURED = "Wireless Link Quality Assessment Captured";
        /// <summary>
        /// "Sharc Firmware Log File" (KEY__SHARC_FIRMWARE_LOG_FILE) is a prefix of this feature
        /// text and of KEY__SHARC_FIRMWARE_LOG_FILE_NAME, so a StartsWith test on the key matches
        /// all three.
        /// </summary>
        public const string FEATURE__SHARC_FIRMWARE_LOG_FILE_CAPTURED = "Sharc Firmware Log File Captured";
        public const string FEATURE__WIRELESS_DIAGNOSTICS = "Wireless Diagnostics";
        /// <summary>
        /// The text is "Media Player Played" whatever the member name says. FEATURE__MEDIA_PLAYER's
        /// "Media Player" is a prefix of it and equals VALUE__TOOLBAR_ITEM_MEDIA_PLAYER exactly.
        /// </summary>
        public const string FEATURE__DULLUTH_MEDIA_PLAYER_PLAYED = "Media Player Played";
        public const string FEATURE__MEDIA_PLAYER = "Media Player";
        /// <summary>
        /// "Swap Fit" is a prefix of "Swap Fit Launched" and, with the " - " separator, of every
        /// KEY__SWAPFIT_* text.
        /// </summary>
        public const string FEATURE__SWAPFIT = "Swap Fit";
        public const string FEATURE__SWAPFIT_LAUNCHED = "Swap Fit Launched";
        /// <summary>
        /// "Fine Tuning View" equals KEY__FINE_TUNING_VIEW. The streaming variants put "Streaming"
        /// after "Fine Tuning", so "Fine Tuning" alone is a prefix of all six texts here.
        /// </summary>
        public const string FEATURE__FINE_TUNING_VIEW = "Fine Tuning View";
        public const string FEATURE__FINE_TUNING_STREAMING_VIEW = "Fine Tuning Streaming View";
        public const string FEATURE__FINE_TUNING_TABLE_VIEW_ADJUSTMENT = "Fine Tuning - Table View Adjustment";
        public const string FEATURE__FINE_TUNING_TABLE_STREAMING_VIEW_ADJUSTMENT = "Fine Tuning Streaming - Table View Adjustment";
        public const string FEATURE__FINE_TUNING_TABLE_VIEW_MODE = "Fine Tuning - Table View Mode";
        public const string FEATURE__FINE_TUNING_STREAMING_TABLE_VIEW_MODE = "Fine Tuning Streaming - Table View Mode";
        /// <summary>
        /// "Toast" also equals VALUE__SWAPFIT_LAUCH_TOAST, so the text cannot show whether it came
        /// from the Feature or the Value region.
        /// </summary>
        public const string FEATURE__TOAST = "Toast";
        public const string FEATURE__BRIDGE = "Bridge to Inspire";
        public const string FEATURE__SELFCHECK_RUN = "Self Check Run";
        /// <summary>
        /// These texts spell out "Feedback Canceller", while the matching keys abbreviate it to
        /// "FBC", so no shared prefix links a feature text to its keys.
        /// </summary>
        public const string FEATURE__FBC_SCREEN = "Feedback Canceller Screen";
        public const string FEATURE__FBC_PARAMETERS = "Feedback Canceller Parameter Data";
        public const string FEATURE__FBC_INITIALIZED_STATE = "Feedback Canceller Initialized State";
        public const string FEATURE__FBC_FITTING_END = "Feedback Canceller Fitting End";
        public const string FEATURE__FBC_AMO_V2_PARAMETERS = "Feedback Canceller - AMOv2";
        /// <summary>
        /// "Self Learning" also equals VALUE__QUICK_FIT_CONTROL_SELF_LEARNING, and it is a prefix
        /// of the per-memory text below and of every KEY__SELF_LEARNING_* text.
        /// </summary>
        public const string FEATURE__SELF_LEARNING = "Self Learning";
        public const string FEATURE__SELF_LEARNING_APPLIED = "Self Learning Applied Per Memory";
        /// <summary>
        /// KEY__INSPIRE_LAUNCH_METHOD ("Inspire Launch Method") begins with this text.
        /// </summary>
        public const string FEATURE__INSPIRE_LAUNCH_METHOD = "Inspire Launch";
        public const string FEATURE__FREQUENCY_TRANSLATION = "Frequency Translation";
        public const string FEATURE__IOINTEGRITY_EXCEPTION_OCCURRED = "IOIntegrity exception occurred";
        /// <summary>
        /// Opened and Closed are separate constants with no shared suffix. Each is compared as a
        /// whole string.
        /// </summary>
        public const string FEATURE__APPLICATION_CLOSED = "Application Closed";
        public const string FEATURE__APPLICATION_OPENED = "Application Opened";
        /// <summary>
        /// "Hearing Aid Lock Code" is a prefix of the dialog text below and of both
        /// KEY__HEARING_AID_LOCK_CODE_* texts.
        /// </summary>
        public const string FEATURE__HEARING_AID_LOCK_CODE = "Hearing Aid Lock Code";
        public const string FEATURE__HEARING_AID_LOCK_CODE_DISPLAYED = "Hearing Aid Lock Code - Dialog Displayed";
        /// <summary>
        /// These button texts write "Ok", while VALUE__HEARING_AID_LOCK_CODE_OK and
        /// VALUE__USER_CONTROLS_DIALOG_RESULT_OK write "OK". An ordinal comparison is
        /// case-sensitive and treats them as different.
        /// </summary>
        public const string FEATURE__DEVICE_ACCESS_SETTINGS_OK_BUTTON_CLICKED = "Device Access Settings - Ok Button clicked";
        public const string FEATURE__DEVICE_ACCESS_SETTINGS_CANCEL_BUTTON_CLICKED = "Device Access Settings - Cancel Button clicked";
        /// <summary>
        /// All five user-preferences texts start with "User Preferences - ", so one prefix test
        /// selects the whole group.
        /// </summary>
        public const string FEATURE__USER_PREFERENCES_CANCEL = "User Preferences - Cancel button clicked";
        public const string FEATURE__USER_PREFERENCES_OK = "User Preferences - Ok button clicked";
        public const string FEATURE__USER_PREFERENCES_APPLY = "User Preferences - Apply button clicked";
        public const string FEATURE__USER_PREFERENCES_HEARING_AID_LOCK_CODE_ENABLED = "User Preferences - Hearing Aid Lock Code Enabled";
        public const string FEATURE__USER_PREFERENCES_HEARING_AID_LOCK_CODE_DISABLED = "User Preferences - Hearing Aid Lock Code Disabled";
        /// <summary>
        /// The related keys "Chosen Environment" and "Changed by" carry no prefix, so they are
        /// found only by exact text.
        /// </summary>
        public const string FEATURE__MEMORY_ENVIRONMENT_CHANGED = "Memory Environment Changed";
        public const string FEATURE__SERIAL_NUMBER_OVERRIDE = "Serial Number Override";
        public const string FEATURE__ONLINE_ORDER_FORM = "Online Order Form";
        /// <summary>
        /// "Blank ProductLine" is also the exact text of KEY__BLANK_PRODUCTLINE.
        /// </summary>
        public const string FEATURE__DISK_2_REQUESTED = "Disk 2 Requested";
        public const string FEATURE__BLANK_PRODUCTLINE = "Blank ProductLine";
        public const string FEATURE__DEVICE_READ_RULE = "Device Read Rule";
        /// <summary>
        /// "FFU" is a prefix of "FFU Launched", "FFU Blocked" and many KEY__FFU_* texts. A
        /// StartsWith("FFU") test matches all of them.
        /// </summary>
        public const string FEATURE__FFU = "FFU";
        public const string FEATURE__PICCOLO_PROTOCOL_COMMUNICATION = "Piccolo Communication";
        public const string FEATURE__FFU_LAUNCHED = "FFU Launched";
        public const string FEATURE__FFU_BLOCKED = "FFU Blocked";
        /// <summary>
        /// "Side Changed" equals KEY__SIDE_CHANGED.
        /// </summary>
        public const string FEATURE__SIDE_CHANGED = "Side Changed";
        public const string FEATURE__GRAPHICAL_ADJUSTMENTS = "Graphical Adjustments";
        public const string FEATURE__AUDIOLOGY_ON_DEMAND_LAUNCHED = "Audiology On Demand Launched";
        public const string FEATURE__RESOURCES_LAUNCHED = "Resources Launched";
        public const string FEATURE__LATESTNEWS_LAUNCHED = "Latest News Launched";
        public const string FEATURE__TELEHEAR_PORTAL_LAUNCHED = "TeleHear Portal Launched";
        public const string FEATURE__GEN_AI_PRO_FIT_ASSISTANT_LAUNCHED = "Gen AI Pro Fit Assistant Launched";
        public const string FEATURE__EXPERT_ASSISTANT_UNDO = "Expert Assistant Undo";
        /// <summary>
        /// "Patient Hash" equals KEY__PATIENTHASH. The two texts after it likewise equal
        /// KEY__PAIRADDRESS_SET_DURING_SESSION_CONNECT and KEY__UNPAIR_BLUETOOTH_REMINDER.
        /// </summary>
        public const string FEATURE__PATIENTHASH = "Patient Hash";
        /// <summary>
        /// Every KEY__AUTO_ACCLIMATIZATION_* text begins with this text followed by a space.
        /// </summary>
        public const string FEATURE__AUTO_ACCLIMATIZATION = "Auto Acclimatization";
        public const string FEATURE__PAIRADDRESS_SET_DURING_SESSION_CONNECT = "Session Connect - Pair Address copied from session to aid";
        public const string FEATURE__UNPAIR_BLUETOOTH_REMINDER = "Unpair Bluetooth Reminder";
        /// <summary>
        /// "Target Curves" is not a prefix of the KEY__TARGET_CURVES_* texts. Those read "Target
        /// Curve:" with a colon, and the two strings first differ at the character after "Target
        /// Curve".
        /// </summary>
        public const string FEATURE__TARGET_CURVES = "Target Curves";
        public const string FEATURE__TARGET_CURVES_STARTFITTING = "Target Curves Start";
        public const string FEATURE__TARGET_CURVES_ENDFITTING = "Target Curves End";
        /// <summary>
        /// This text followed by ":" begins every KEY__FITTING_FORMULA_CONFLICT_* text, so a prefix
        /// test on it selects those keys too.
        /// </summary>
        public const string FEATURE__FITTING_FORMULA_CONFLICT = "Fitting Formula Conflict";
        public const string FEATURE__EDITAUDIOGRAM_CLICKED = "Edit Audiogram";
        public const string FEATURE__USE_ESTIMATED_AUDIOGRAM_DATA_CLICKED = "Use Estimated Audiogram Data clicked";
        public const string FEATURE__TINNITUS_VIEW = "Tinnitus View";
        /// <summary>
        /// These seven texts start with "User Controls - ", which is FEATURE__USER_CONTROLS plus
        /// FORMAT__SPACED_HYPHEN_SEPARATOR.
        /// </summary>
        public const string FEATURE__USERCONTROLS_DONT_SHOW_INFORMATION_CHECKBOX_CLICKED = "User Controls - Don't show information checkbox clicked";
        public const string FEATURE__USERCONTROLS_SHOW_TUTORIAL_CLICKED = "User Controls - Show tutorial clicked";
        public const string FEATURE__USERCONTROLS_INFORMATION_BUTTON_CLICKED = "User Controls - Information button clicked";
        public const string FEATURE__USERCONTROLS_REPLAY_TUTORIAL_CLICKED = "User Controls - Replay tutorial clicked";
        public const string FEATURE__USERCONTROLS_TUTORIAL_EXITED_BEFORE_COMPLETION = "User Controls - Tutorial exited before completion";
        /// <summary>
        /// The single quotes inside this literal need no escaping in a C# string and stay part of
        /// the text.
        /// </summary>
        public const string FEATURE__USERCONTROLS_START_DEMO_MODE_CLCIKED = "User Controls - 'Start Demo Mode' clicked";
        public const string FEATURE__USERCONTROLS_STOP_DEMO_MODE_CLICKED = "User Controls - 'Stop Demo Mode' clicked";
        /// <summary>
        /// This text equals KEY__RID_RECEIVER_USED and is a prefix of the next constant's text. A
        /// StartsWith test on it therefore also matches the "at filling start" label.
        /// </summary>
        public const string FEATURE__RID_RECEIVER_USED = "RID receiver used";
        public const string FEATURE__RID_RECEIVER_AT_START = "RID receiver used at filling start";
        public const string FEATURE__RID_MISSED_READ = "Resistive ID Missed Read";
        /// <summary>
        /// The related acoustic-option keys are short words such as "Connector" and "Vent" with no
        /// group prefix.
        /// </summary>
        public const string FEATURE__ACOUSTIC_OPTIONS = "Acoustic Options";
        /// <summary>
        /// "Print Dialog" plus " - " begins the three KEY__PRINT_* texts.
        /// </summary>
        public const string FEATURE__PRINT_DIALOG = "Print Dialog";
        /// <summary>
        /// Each warning-dialog feature text equals the matching VALUE__DIALOG_VISITED_NAME_* text.
        /// The KEY__*_RESPONSE texts add " - User Response" to it.
        /// </summary>
        public const string FEATURE__FREQUENCY_RESPONSE_WARNING_DIALOG = "Frequency Response Warning Dialog";
        public const string FEATURE__TINNITUS_RESPONSE_WARNING_DIALOG = "Tinnitus Response Warning Dialog";
        /// <summary>
        /// The text has no spaces and equals KEY__AID_SIDE_SWITCHED.
        /// </summary>
        public const string FEATURE__AID_SIDE_SWITCHED = "AidSideSwitched";
        public const string FEATURE__NON_SUITE_BRANDED_DEVICE_IN_FITTING = "Started fitting with device not branded by Mfg Suite"; 
        public const string FEATURE__WIRELESS_END_FITTING_BUTTON = "Wireless end fitting clicked";
        public const string FEATURE__AUDIOGRAM_EDITOR_PRINT_BUTTON = "Audiogram Editor print button clicked";
        /// <summary>
        /// This text equals KEY__AUDIOGRAM_EDITOR_NOTES_WITH_REPORT.
        /// </summary>
        public const string FEATURE__AUDIOGRAM_EDITOR_NOTES_WITH_REPORT = "Notes included with Audiogram Report";
        public const string FEATURE__AUDIOGRAM_CONFLICT_OFFICE_SYSTEM_CLICKED = "Audiogram Conflict - Office System clicked";
        public const string FEATURE__AUDIOGRAM_CONFLICT_HEARING_AID_CLICKED = "Audiogram Conflict - Hearing Aid clicked";
        /// <summary>
        /// "Copy Tinnitus" is a prefix of "Copy Tinnitus button clicked", so a StartsWith test
        /// cannot separate the two.
        /// </summary>
        public const string FEATURE__COPY_TINNITUS_BUTTON_CLICKED = "Copy Tinnitus button clicked";
        public const string FEATURE__COPY_TINNITUS_PERFORMED = "Copy Tinnitus";
        public const string FEATURE__HALF_BAKED_AID_DETECTED = "Half-Baked aid was selected";
        public const string FEATURE__APPLY_INITIAL_FIT_CLICKED = "Apply Initial Fit Clicked";
        /// <summary>
        /// "Experience Level Changed" equals KEY__EXPERIENCE_LEVEL_CHANGED.
        /// </summary>
        public const string FEATURE__EXPERIENCE_LEVEL_CHANGED = "Experience Level Changed";
        public const string FEATURE__WIRELESS_PROGRAMMER_RESET_COMMAND_FAILED = "Wireless Programmer Reset Command Failed";
        public const string FEATURE__SPATIAL_HEARING_CHANGED = "Spatial Hearing Feature Changed";
        public const string FEATURE__PREFERENCESCLEARED = "Preferences Cleared";
        /// <summary>
        /// The five hyperlink texts share "Graph Hyperlink - ".
        /// </summary>
        public const string FEATURE__GRAPHHYPERLINK_FIXEDDIRECTIONAL_CLICKED = "Graph Hyperlink - Fixed Directional";
        public const string FEATURE__GRAPHHYPERLINK_TINNITUS_CLICKED = "Graph Hyperlink - Tinnitus";
        public const string FEATURE__GRAPHHYPERLINK_EXPERIENCELEVEL_CLICKED = "Graph Hyperlink - Experience Level";
        public const string FEATURE__GRAPHHYPERLINK_AUTOACCLIMITIZATION_CLICKED = "Graph Hyperlink - Auto Acc";
        public const string FEATURE__GRAPHHYPERLINK_SPATIALHEARING_CLICKED = "Graph Hyperlink - Spatial Hearing";
        public const string FEATURE__PATIENTINDICATORS_CLICKED = "Patient Indicators";
        public const string FEATURE__FREQUENCY_TRANSLATION_CONFLICT = "FrequencyLowering Conflict Dialog";
        /// <summary>
        /// KEY__ACCESSORY_PAIRED_SIDE and the other accessory keys begin with these texts plus " -
        /// ". The LE Audio texts start with "LE Audio" and do not share that prefix.
        /// </summary>
        public const string FEATURE__ACCESSORY_PAIRED = "Accessory Paired";
        public const string FEATURE__ACCESSORY_DELETED = "Accessory Deleted";
        public const string FEATURE__LEAUDIO_ACCESSORY_PAIRED = "LE Audio Accessory Paired";
        public const string FEATURE__LEAUDIO_ACCESSORY_DELETED = "LE Audio Accessory Deleted";
        public const string FEATURE__AUDIO_STREAMING_DEMO_STATE = "Audio Streaming Demo";
        /// <summary>
        /// Prefixing this text with "Standalone - " gives
        /// FEATURE__STANDALONE_CLOUD_FITTING_LAUNCHED exactly. The synchronous text on the next
        /// line pairs with its standalone text the same way.
        /// </summary>
        public const string FEATURE__INSPIRE_CLOUD_FITTING_LAUNCHED = "Cloud Fitting Launched";
        public const string FEATURE__INSPIRE_SYNCHRONOUS_CLOUD_FITTING_LAUNCHED = "Synchronous Cloud Fitting Launched";
        /// <summary>
        /// KEY__CLOUD_SESSION_PATIENT_SELECTION_Succeeded begins with this text plus " - ".
        /// </summary>
        public const string FEATURE__CLOUD_SESSION_PATIENT_SELECTION = "Cloud Session Patient Selection";        
        public const string FEATURE__SURVEYKEY = "SurveyKey";
        public const string FEATURE__FALL_DETECTION_QUESTIONNAIRE = "Fall Detection Questionnaire Answers";
        public const string FEATURE__REM_WIZARD = "REM - Wizard";
        public const string FEATURE__REM_MEASUREMENT_DATA = "Auto Real Ear - Measurement Data";
        public const string FEATURE__AUTOREM_CLEAR_OK_CLICKED = "Auto Real Ear - Clear Ok Clicked";
        /// <summary>
        /// All eight texts begin "Tinnitus Wizard - ", so one prefix test selects them.
        /// </summary>
        public const string FEATURE__TINNITUSWIZARD_INFORMATION_BUTTON_CLICKED = "Tinnitus Wizard - Information button clicked";
        public const string FEATURE__TINNITUSWIZARD_CANCEL_BUTTON_CLICKED = "Tinnitus Wizard - Cancel button clicked";
        public const string FEATURE__TINNITUSWIZARD_COULDNOTTESTLEFT_BUTTON_CLICKED = "Tinnitus Wizard - Left Could Not Test button clicked";
        public const string FEATURE__TINNITUSWIZARD_COULDNOTTESTRIGHT_BUTTON_CLICKED = "Tinnitus Wizard - Right Could Not Test button clicked";
        public const string FEATURE__TINNITUSWIZARD_MDLTEST_COMPLETED = "Tinnitus Wizard - Completed MDL Test";
        public const string FEATURE__TINNITUSWIZARD_MMLTEST_COMPLETED = "Tinnitus Wizard - Completed MML Test";
        public const string FEATURE__TINNITUSWIZARD_TINNITUSOUTPUT_INCREASE = "Tinnitus Wizard - Increase stimulus level";
        public const string FEATURE__TINNITUSWIZARD_TINNITUSOUTPUT_DECREASE = "Tinnitus Wizard - Decrease stimulus level";
        public const string FEATURE__TINNITUS = "Tinnitus";
        public const string FEATURE__TINNITUS_TARGETMATCH = "Tinnitus Target Match";
        /// <summary>
        /// "(in 2cc Coupler dB SPL)" is part of the label text itself, so it must be kept when
        /// comparing against these constants. The Left and Right texts differ only in their first
        /// word.
        /// </summary>
        public const string FEATURE__TINNITUS_TARGETMATCH_DEFAULTBANDLEVELSLEFT = "Left Tinnitus Target Match - Default Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_TARGETMATCH_DEFAULTBANDLEVELSRIGHT = "Right Tinnitus Target Match - Default Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_TARGETMATCH_FINALBANDLEVELSLEFT = "Left Tinnitus Target Match - Final Adjusted Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_TARGETMATCH_FINALBANDLEVELSRIGHT = "Right Tinnitus Target Match - Final Adjusted Band Levels (in 2cc Coupler dB SPL)";
        /// <summary>
        /// "Tinnitus" is a prefix of this text and of many others in this block, so a
        /// StartsWith("Tinnitus") filter matches broadly.
        /// </summary>
        public const string FEATURE__TINNITUS_WIZARD_BUTTON_CLICKED = "Tinnitus Stimulus Personalization (wizard) button clicked";
        public const string FEATURE__TINNITUS_WIZARD_FREQUENCYGROUPINGS = "Tinnitus Wizard Frequency Group Start Indexes - Low:0";
        public const string FEATURE__TINNITUSWIZARD_SELECTEDFREQUENCYGROUP_INCREASE = "Tinnitus Wizard - Increase frequency group";
        public const string FEATURE__TINNITUSWIZARD_SELECTEDFREQUENCYGROUP_DECREASE = "Tinnitus Wizard - Decrease frequency group";
        public const string FEATURE__TINNITUS_STIMULUS = "Tinnitus Stimulus Selection";
        /// <summary>
        /// The eight texts below cover every mix of Left and Right, MDL and MML, and Starting Band
        /// Levels and Results. Each one begins "Tinnitus Wizard " followed by the side.
        /// </summary>
        public const string FEATURE__TINNITUS_WIZARD_MDLTEST_STARTBANDLEVELSLEFT = "Tinnitus Wizard Left - MDL Test Starting Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MDLTEST_STARTBANDLEVELSRIGHT = "Tinnitus Wizard Right - MDL Test Starting Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MMLTEST_STARTBANDLEVELSLEFT = "Tinnitus Wizard Left - MML Test Starting Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MMLTEST_STARTBANDLEVELSRIGHT = "Tinnitus Wizard Right - MML Test Starting Band Levels (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MMLTEST_MEASUREDLEVELSLEFT = "Tinnitus Wizard Left - MML Test Results (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MMLTEST_MEASUREDLEVELSRIGHT = "Tinnitus Wizard Right - MML Test Results (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MDLTEST_MEASUREDLEVELSLEFT = "Tinnitus Wizard Left - MDL Test Results (in 2cc Coupler dB SPL)";
        public const string FEATURE__TINNITUS_WIZARD_MDLTEST_MEASUREDLEVELSRIGHT = "Tinnitus Wizard Right - MDL Test Results (in 2cc Coupler dB SPL)";
        /// <summary>
        /// Tilt Decrease and Tilt Increase differ only in the last word.
        /// </summary>
        public const string FEATURE__TINNITUS_TILT_DECREASE = "Tinnitus Tilt Decrease";
        public const string FEATURE__TINNITUS_TILT_INCREASE = "Tinnitus Tilt Increase";
        /// <summary>
        /// The two link texts differ only by "page" versus "session".
        /// </summary>
        public const string FEATURE__TINNITUS_PAUSEDATPAGEEXITMESSAGE_LINKCLICKED = "Tinnitus paused at page exit message - Link clicked";
        public const string FEATURE__TINNITUS_PAUSEDATSESSIONEXITMESSAGE_LINKCLICKED = "Tinnitus paused at session exit message - Link clicked";        
        /// <summary>
        /// The workflow keys "Workflow - Changed" and "Workflow - Start" begin with this text plus
        /// " - ".
        /// </summary>
        public const string FEATURE__WORKFLOW = "Workflow";
        public const string FEATURE__NAMECONFLICT = "Name Conflict";
        /// <summary>
        /// The text has no spaces. The related KEY__FITTING_BLE_CONNECTION_* texts ("Lost", "Side"
        /// and so on) do not start with it.
        /// </summary>
        public const string FEATURE__FITTING_BLE_CONNECTION = "FittingBleConnection";
        /// <summary>
        /// Each KEY__DIALOG_UNPROGRAMMED_* text begins with this text plus " - ".
        /// </summary>
        public const string FEATURE__UNPROGRAMMED_RECEIVER = "Unprogrammed Receiver";
        public const string FEATURE__SESSION_NOTES = "Session Notes";
        /// <summary>
        /// The features write "Auto Fit" with a space, while the KEY__AUTOFIT_* texts write
        /// "AutoFit". A prefix taken from one therefore never matches the other.
        /// </summary>
        public const string FEATURE__AUTOFIT_INITIALIZED_STATE = "Auto Fit - Initialized State";
        public const string FEATURE__AUTOFIT_OPERATION = "Auto Fit - Operation";
        public const string FEATURE__AUTOFIT_CLEAR = "Auto Fit - Clear Measurement";
        public const string FEATURE__USER_CONTROLS = "User Controls";
        /// <summary>
        /// The installer keys below use the single-underscore prefix KEY_INST_, so a search for
        /// names starting "KEY__" skips them.
        /// </summary>
        public const string FEATURE__INSTALLER_TRACKING = "Install Tracking";
        public const string FEATURE__INSTALLER_ERROR = "Install Error";
        /// <summary>
        /// All six standalone texts start with "Standalone - ".
        /// </summary>
        public const string FEATURE__STANDALONE_SCREEN_REFRESH = "Standalone - Screen Refresh";
        public const string FEATURE__STANDALONE_REQUEST_DELETED = "Standalone - Request Deleted";
        public const string FEATURE__STANDALONE_CLOUD_FITTING_LAUNCHED = "Standalone - Cloud Fitting Launched";
        public const string FEATURE__STANDALONE_SYNCHRONOUS_CLOUD_FITTING_LAUNCHED = "Standalone - Synchronous Cloud Fitting Launched";
        public const string FEATURE__STANDALONE_CLOUD_APP_OPENED = "Standalone - Cloud App Opened";
        public const string FEATURE__STANDALONE_CLOUD_APP_CLOSED = "Standalone - Cloud App Closed";

        #endregion


        #region Key

        /// <summary>
        /// This text equals FEATURE__ADMINISTRATOR_STATUS, and
        /// KEY__GENERAL_STATS_DATA_ADMINISTRATOR_STATUS differs from it. Each key is a distinct
        /// constant, so editing one text leaves any equal text elsewhere unchanged.
        /// </summary>
        public const string KEY__ADMINISTRATOR_STATUS = "Windows Administrator Status";
        /// <summary>
        /// These keys follow the pattern "Fitting Data - " + side + field. Left and right constants
        /// come in pairs, so adding a field for one side usually needs its twin.
        /// </summary>
        public const string KEY__FITTING_DATA_RIGHT_INSTRUMENT = "Fitting Data - Right Instrument";
        public const string KEY__FITTING_DATA_RIGHT_DATA_LOG = "Fitting Data - Right Data Log";
        public const string KEY__FITTING_DATA_RIGHT_SERIAL_NUMBER = "Fitting Data - Right Serial Number";
        public const string KEY__FITTING_DATA_RIGHT_ENCRYPTED_AID_ID = "Fitting Data - Right Encrypted Aid Id";
        public const string KEY__FITTING_DATA_LEFT_INSTRUMENT = "Fitting Data - Left Instrument";
        public const string KEY__FITTING_DATA_LEFT_DATA_LOG = "Fitting Data - Left Data Log";
        public const string KEY__FITTING_DATA_LEFT_SERIAL_NUMBER = "Fitting Data - Left Serial Number";
        public const string KEY__FITTING_DATA_LEFT_ENCRYPTED_AID_ID = "Fitting Data - Left Encrypted Aid Id";
        public const string KEY__FITTING_DATA_RIGHT_PRODUCT_PROFILE = "Fitting Data - Right Product Profile";
        public const string KEY__FITTING_DATA_LEFT_PRODUCT_PROFILE = "Fitting Data - Left Product Profile";
        public const string KEY__FITTING_DATA_RIGHT_TIER = "Fitting Data - Right Product Tier";
        public const string KEY__FITTING_DATA_LEFT_TIER = "Fitting Data - Left Product Tier";
        public const string KEY__FITTING_DATA_RIGHT_PAIRED_ACCESSORIES = "Fitting Data - Right Paired Accessories";
        public const string KEY__FITTING_DATA_LEFT_PAIRED_ACCESSORIES = "Fitting Data - Left Paired Accessories";
        public const string KEY__FITTING_DATA_RIGHT_FIRMWARE_VERSION = "Fitting Data - Right Firmware Version";
        public const string KEY__FITTING_DATA_LEFT_FIRMWARE_VERSION = "Fitting Data - Left Firmware Version";
        /// <summary>
        /// The session-wide fitting-data texts (pediatric group, source, programmer, ID, session
        /// type and notes) carry no side word.
        /// </summary>
        public const string KEY__FITTING_DATA_PEDIATRIC_GROUP = "Fitting Data - Pediatric Group";
        public const string KEY__FITTING_DATA_FITTING_INSTRUMENT_SOURCE = "Fitting Data - Fitting Instrument Source";
        public const string KEY__FITTING_DATA_PROGRAMMER_NAME = "Fitting Data - Programmer Name";
        public const string KEY__FITTING_DATA_ID = "Fitting Data - ID";
        public const string KEY__FITTING_DATA_PROGRAMMER_FIRMWARE = "Fitting Data - Programmer Firmware";
        public const string KEY__FITTING_DATA_SESSION_TYPE = "Fitting Data - Session Type";
        public const string KEY__FITTING_DATA_SESSION_NOTES = "Fitting Data - Session Notes";
        public const string KEY__FITTING_DATA_RIGHT_BATTERY_VOLTAGE_DATA = "Fitting Data - Right Battery Voltage Data";
        public const string KEY__FITTING_DATA_LEFT_BATTERY_VOLTAGE_DATA = "Fitting Data - Left Battery Voltage Data";
        /// <summary>
        /// These four keys repeat feature texts or extend them. "Dialog Visited" is a prefix of
        /// "Dialog Visited Duration".
        /// </summary>
        public const string KEY__SCREEN_VISITED = "Screen Visited";
        public const string KEY__DIALOG_VISITED = "Dialog Visited";
        public const string KEY__DIALOG_VISITED_DURATION = "Dialog Visited Duration";
        public const string KEY__QUICKFIT_CONTROL_CLICKED = "QuickFit Control Clicked";
        public const string KEY__EXPERT_ASSISTANT_RESPONSE = "Expert Assistant Standard Response";
        public const string KEY__EXPERT_ASSISTANT_BEGIN = "Expert Assistant Standard Begin";
        public const string KEY__EXPERT_ASSISTANT = "Expert Assistant Advanced";
        /// <summary>
        /// These keys use the abbreviation "Sp Map Config Data - ", not "Speech Mapping", so they
        /// do not share a prefix with the speech-mapping features.
        /// </summary>
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_VIEW_MODE = "Sp Map Config Data - View Mode";
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_DISPLAY_STYLE = "Sp Map Config Data - Display Style";
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_AUD_CURVES = "Sp Map Config Data - Show Audio Threshold Curves";
        /// <summary>
        /// The "&amp;" in these texts must become "&amp;amp;" in XML built by hand. XmlWriter and
        /// XElement escape it on their own.
        /// </summary>
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_SOFT_CURVES = "Sp Map Config Data - Show Soft Tar & Resp Curves";
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_AVG_CURVES = "Sp Map Config Data - Show Avg Tar & Resp Curves";
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_LOUD_CURVES = "Sp Map Config Data - Show Loud Tar & Resp Curves";
        public const string KEY__SPEECH_MAPPING_CONFIG_DATA_SHOW_MAX_CURVES = "Sp Map Config Data - Show Max Output Curves";
        /// <summary>
        /// The remaining speech-mapping keys here begin "Speech Mapping" or "Integrated Speech
        /// Mapping" and have no " - " separator.
        /// </summary>
        public const string KEY__SPEECH_MAPPING_TURNED_ON_CURRENT_SCREEN = "Speech Mapping Turned On Current Screen";
        public const string KEY__SPEECH_MAPPING_REAL_TIME_CAPTURE_TYPE = "Speech Mapping Real Time Capture Type";
        public const string KEY__INTEGRATED_SPEECH_MAPPING_STEP = "Integrated Speech Mapping Step";
        public const string KEY__GRAPH_VIEW_CHANGED = "Graph View Changed"; 
        /// <summary>
        /// The integrated and advanced real-ear keys differ only in their first word, so each needs
        /// an exact comparison.
        /// </summary>
        public const string KEY__INTEGRATED_REAL_EAR_STEP_DESCRIPTION = "Integrated Real Ear Step Description";
        public const string KEY__ADVANCED_REAL_EAR_STEP_DESCRIPTION = "Advanced Real Ear Step Description";
        public const string KEY__ADVANCED_REAL_EAR_MEASURE_TYPE = "Advanced Real Ear Measure Type";
        public const string KEY__AUTO_PATH_STEP = "Auto Path Step";
        public const string KEY__FEATURES_SCREEN_GAIN_REDUCTION_POPUP_NAME = "Features Screen Gain Reduction Popup Name";
        /// <summary>
        /// All indicator keys after the audiogram-view one start "Indicator " in the singular. The
        /// audiogram-view key starts "Indicators".
        /// </summary>
        public const string KEY__INDICATORS_AUDIOGRAM_VIEW_CHANGED = "Indicators Audiogram View Changed";
        public const string KEY__INDICATOR_TONE_PLAYED = "Indicator Tone Played";
        public const string KEY__INDICATOR_VOICE_LANGUAGE_SELECTED = "Indicator Voice Language Selected";
        public const string KEY__INDICATOR_VOLUME_CONTROL_SCHEME_SELECTED = "Indicator Volume Control Scheme Selected";
        public const string KEY__INDICATOR_TONE_DEMOED = "Indicator Tone Demo Played";
        public const string KEY__INDICATOR_GLOBAL_RESET_CLICKED = "Indicator Global Reset Clicked";
        public const string KEY__INDICATOR_GLOBAL_LEVEL_INCREASED = "Indicator Global Level Increased";
        public const string KEY__INDICATOR_GLOBAL_LEVEL_DECREASED = "Indicator Global Level Decreased";
        public const string KEY__INDICATOR_RESET_CLICKED = "Indicator Reset Clicked";
        public const string KEY__INDICATOR_LEVEL_INCREASED = "Indicator Level Increased";
        public const string KEY__INDICATOR_LEVEL_DECREASED = "Indicator Level Decreased";
        /// <summary>
        /// Mute and unmute keys differ only by the "Un" prefix. "Mute Side Clicked" is a suffix of
        /// "Unmute Side Clicked" when compared case-insensitively.
        /// </summary>
        public const string KEY__MUTE_SIDE_CLICKED = "Mute Side Clicked";
        public const string KEY__UNMUTE_SIDE_CLICKED = "Unmute Side Clicked";
        /// <summary>
        /// The linked and unlinked keys equal FEATURE__MEMORY_LINKED and FEATURE__MEMORY_UNLINKED.
        /// </summary>
        public const string KEY__MEMORIES_ADVANCED_ACTION = "Memories Advanced Action";
        public const string KEY__MEMORY_LINKED = "Memory Linked";
        public const string KEY__MEMORY_UNLINKED = "Memory Unlinked";
        public const string KEY__MENU_ITEM_CLICKED = "Menu Item Clicked";
        public const string KEY__TOOLBAR_ITEM_CLICKED = "Toolbar Item Clicked";
        public const string KEY__DATA_LOG_ACTION = "Data Log Action";
        public const string KEY__EAR_ICON_SIDE_CLICKED = "Ear Icon Side Clicked";
        public const string KEY__REPORT_PRINTED_OR_PREVIEWED = "Report Printed or Previewed";
        /// <summary>
        /// These keys equal or prefix the HLS feature texts. Their values are the VALUE__HLS_*
        /// constants.
        /// </summary>
        public const string KEY__HLS_AUDIOGRAM_VIEW_CHANGED = "HLS - Audiogram View Changed";
        public const string KEY__HLS_AUDIOGRAM_PRESET_CHANGED = "HLS - Audiogram Preset Changed";
        public const string KEY__HLS_ACTION = "HLS - Action";
        /// <summary>
        /// Every general-stats key starts with "General Stats - ". Some field names, such as
        /// Updater GUID, recur without the prefix in the system-data keys further down.
        /// </summary>
        public const string KEY__GENERAL_STATS_DATA_INSPIRE_VERSION = "General Stats - Inspire Version";
        public const string KEY__GENERAL_STATS_DATA_IS_UPDATER_INSTALLED = "General Stats - Is Updater Installed";
        public const string KEY__GENERAL_STATS_DATA_IS_UPDATER_ON = "General Stats - Is Updater On";
        public const string KEY__GENERAL_STATS_DATA_UPDATER_GUID = "General Stats - Updater GUID";
        public const string KEY__GENERAL_STATS_DATA_USER_PREFERENCES = "General Stats - User Preferences";
        public const string KEY__GENERAL_STATS_DATA_MACHINE_NAME = "General Stats - Machine Name";
        public const string KEY__GENERAL_STATS_DATA_CPU_SPEEDS = "General Stats - CPU Speeds";
        public const string KEY__GENERAL_STATS_DATA_CPU_NAME = "General Stats - CPU Name";
        public const string KEY__GENERAL_STATS_DATA_VIDEO_CARDS = "General Stats - Video Cards";
        public const string KEY__GENERAL_STATS_DATA_CHASSIS_TYPES = "General Stats - Chassis Types";
        public const string KEY__GENERAL_STATS_DATA_SCREEN_COUNT = "General Stats - Screen Count";
        public const string KEY__GENERAL_STATS_DATA_PRIMARY_SCREEN_RES_WIDTH = "General Stats - Primary Screen Resolution Width";
        public const string KEY__GENERAL_STATS_DATA_PRIMARY_SCREEN_RES_HEIGHT = "General Stats - Primary Screen Resolution Height";
        public const string KEY__GENERAL_STATS_DATA_SUPPORT_TOUCH = "General Stats - Touch Screen Supported";
        public const string KEY__GENERAL_STATS_DATA_ADMINISTRATOR_STATUS = "General Stats - Administrator Status";
        public const string KEY__GENERAL_STATS_DATA_OS_BIT_WIDTH = "General Stats - OS Bit Width";
        public const string KEY__GENERAL_STATS_DATA_OFFICE_SYSTEM = "General Stats - Office System";
        public const string KEY__GENERAL_STATS_DATA_ACTIVE_OFFICE_SYSTEM = "General Stats - Active Office System";
        public const string KEY__GENERAL_STATS_DATA_ACTIVE_OFFICE_SYSTEM_MODE = "General Stats - Active Office System Mode";
        public const string KEY__GENERAL_STATS_DATA_PROGRAMMER_NAME = "General Stats - Programmer Name";
        public const string KEY__GENERAL_STATS_DATA_HIGHEST_DOTNET_VERSION = "General Stats - Highest DotNet Version";
        public const string KEY__GENERAL_STATS_DATA_GRAPHICS_TIER = "General Stats - Graphics Tier";
        public const string KEY__GENERAL_STATS_DATA_FONT_SIZE = "General Stats - Font Size";
        public const string KEY__GENERAL_STATS_DATA_DEFAULT_BROWSER_NAME = "General Stats - Default Browser Name";
        public const string KEY__GENERAL_STATS_DATA_DEFAULT_BROWSER_VERSION = "General Stats - Default Browser Version";
        public const string KEY__GENERAL_STATS_DATA_INSTALLED_MODULES = "General Stats - Installed Modules";
        public const string KEY__GENERAL_STATS_DATA_INSTALLED_COMPONENTS = "General Stats - Installed Components";
        /// <summary>
        /// The macro and scene keys equal their Surround Town feature texts.
        /// </summary>
        public const string KEY__SURROUND_TOWN_MACRO_CLICKED = "Surround Town - Macro Clicked";
        public const string KEY__SURROUND_TOWN_SCENE_CLICKED = "Surround Town - Scene Clicked";
        public const string KEY__TOAST_ACTION = "Toast Action";
        /// <summary>
        /// The three reset-to-factory keys share "Reset To Factory " and pair with the
        /// VALUE__RESET_TO_FACTORY_* texts.
        /// </summary>
        public const string KEY__RESET_TO_FACTORY_SOURCE = "Reset To Factory Source";
        public const string KEY__RESET_TO_FACTORY_SIDE = "Reset To Factory Side";
        public const string KEY__RESET_TO_FACTORY_RESULT = "Reset To Factory Result";
        public const string KEY__REMOTE_PROGRAMMING_TOKEN_PATIENT_ASSOCIATED = "RP Token - Is Patient Associated";
        public const string KEY__HEARING_AID_TEST_CLICKED = "Hearing Aid Test Clicked";
        public const string KEY__BEST_FIT_CLICKED = "Best Fit Clicked";
        /// <summary>
        /// "Displayed To User" carries no prefix, so it is found only by exact text.
        /// </summary>
        public const string KEY__EXCEPTION_MESSAGE = "Exception Message";
        public const string KEY__EXCEPTION_DISPLAYED_TO_USER = "Displayed To User";
        public const string KEY__WIZARD_NAME = "Wizard Name";
        public const string KEY__WIRELESS_LQA_DATA = "Wireless Link Quality Assessment Data";
        public const string KEY__SHARC_FIRMWARE_LOG_FILE_NAME = "Sharc Firmware Log File Name";
        public const string KEY__SHARC_FIRMWARE_LOG_FILE = "Sharc Firmware Log File";
        /// <summary>
        /// The two media-player keys start with "Media Player - ".
        /// </summary>
        public const string KEY__MEDIA_PLAYER_TRACK_PLAYED = "Media Player - Track Played";
        public const string KEY__MEDIA_PLAYER_PLAYED_FROM = "Media Player - Played From";
        /// <summary>
        /// The swap-fit keys run side by role by field. Two sides × source and destination × six
        /// fields give the 24 constants after the two launch keys, and each text follows "Swap Fit
        /// - {side} {Source|Dest} {field}".
        /// </summary>
        public const string KEY__SWAPFIT_LAUCHED_FROM = "Swap Fit - Launched From";
        public const string KEY__SWAPFIT_START_CLICKED = "Swap Fit - Start Clicked";
        public const string KEY__SWAPFIT_LEFT_SOURCE_PRODUCT_FAMILY = "Swap Fit - Left Source Device Product Family";
        public const string KEY__SWAPFIT_LEFT_SOURCE_STYLE = "Swap Fit - Left Source Style";
        public const string KEY__SWAPFIT_LEFT_SOURCE_MATRIX = "Swap Fit - Left Source Reciever Matrix";
        public const string KEY__SWAPFIT_LEFT_SOURCE_DESIGN_GROUP = "Swap Fit - Left Source Design Group";
        public const string KEY__SWAPFIT_LEFT_SOURCE_CIRCUIT_FEATURE_PACKAGE = "Swap Fit - Left Source Circuit Feature Package";
        public const string KEY__SWAPFIT_LEFT_SOURCE_FWCONFIG = "Swap Fit - Left Source FWConfig Version";
        public const string KEY__SWAPFIT_LEFT_DEST_PRODUCT_FAMILY = "Swap Fit - Left Dest Device Product Family";
        public const string KEY__SWAPFIT_LEFT_DEST_STYLE = "Swap Fit - Left Dest Style";
        public const string KEY__SWAPFIT_LEFT_DEST_MATRIX = "Swap Fit - Left Dest Reciever Matrix";
        public const string KEY__SWAPFIT_LEFT_DEST_DESIGN_GROUP = "Swap Fit - Left Dest Design Group";
        public const string KEY__SWAPFIT_LEFT_DEST_CIRCUIT_FEATURE_PACKAGE = "Swap Fit - Left Dest Circuit Feature Package";
        public const string KEY__SWAPFIT_LEFT_DEST_FWCONFIG = "Swap Fit - Left Dest FWConfig Version";
        public const string KEY__SWAPFIT_RIGHT_SOURCE_PRODUCT_FAMILY = "Swap Fit - Right Source Device Product Family";
        public const string KEY__SWAPFIT_RIGHT_SOURCE_STYLE = "Swap Fit - Right Source Style";
        public const string KEY__SWAPFIT_RIGHT_SOURCE_MATRIX = "Swap Fit - Right Source Reciever Matrix";
        public const string KEY__SWAPFIT_RIGHT_SOURCE_DESIGN_GROUP = "Swap Fit - Right Source Design Group";
        public const string KEY__SWAPFIT_RIGHT_SOURCE_CIRCUIT_FEATURE_PACKAGE = "Swap Fit - Right Source Circuit Feature Package";
        public const string KEY__SWAPFIT_RIGHT_SOURCE_FWCONFIG = "Swap Fit - Right Source FWConfig Version";
        public const string KEY__SWAPFIT_RIGHT_DEST_PRODUCT_FAMILY = "Swap Fit - Right Dest Device Product Family";
        public const string KEY__SWAPFIT_RIGHT_DEST_STYLE = "Swap Fit - Right Dest Style";
        public const string KEY__SWAPFIT_RIGHT_DEST_MATRIX = "Swap Fit - Right Dest Reciever Matrix";
        public const string KEY__SWAPFIT_RIGHT_DEST_DESIGN_GROUP = "Swap Fit - Right Dest Design Group";
        public const string KEY__SWAPFIT_RIGHT_DEST_CIRCUIT_FEATURE_PACKAGE = "Swap Fit - Right Dest Circuit Feature Package";
        public const string KEY__SWAPFIT_RIGHT_DEST_FWCONFIG = "Swap Fit - Right Dest FWConfig Version";
        /// <summary>
        /// The fine-tuning table keys start with "Fine Tuning Table - ". The view key equals
        /// FEATURE__FINE_TUNING_VIEW.
        /// </summary>
        public const string KEY__FINE_TUNING_VIEW = "Fine Tuning View";
        public const string KEY__FINE_TUNING_TABLE_RADIO_BUTTON = "Fine Tuning Table - Radio Button Selected";
        public const string KEY__FINE_TUNING_TABLE_ADJUSTMENT_DIRECTON = "Fine Tuning Table - Adjustment Direction";
        public const string KEY__FINE_TUNING_TABLE_ADJUSTMENT_LEFT_CELL = "Fine Tuning Table - Left Cell"; // Low, Mid, High, Max
        public const string KEY__FINE_TUNING_TABLE_ADJUSTMENT_RIGHT_CELL = "Fine Tuning Table - Right Cell"; // Low, Mid, High, Max
        public const string KEY__FINE_TUNING_VIEW_SLIDER_ADJUSTED = "Fine Tuning View - Slider Adjusted";        
        /// <summary>
        /// The three toast keys start with "Toast - ".
        /// </summary>
        public const string KEY__TOAST_DISCOVERED_DEVICES = "Toast - Devices Discovered";
        public const string KEY__TOAST_DISCOVERED_LEGACY_DEVICES = "Toast - Legacy Devices Discovered";
        public const string KEY__TOAST_DISPLAYED_PROGRAMMERS = "Toast - Programmers Displayed";
        /// <summary>
        /// This key alone starts with "Bridge - ". The self-check keys after it share "Self Check "
        /// with FEATURE__SELFCHECK_RUN.
        /// </summary>
        public const string KEY__BRIDGE_INSPIRE_INSTALLED = "Bridge - Was Inspire Installed";
        public const string KEY__SELFCHECK_ROUTINE = "Self Check Routine";
        public const string KEY__SELFCHECK_LAUNCHED_FROM = "Self Check Launched From";
        /// <summary>
        /// The FBC keys start with "FBC". Their side and before/after variants come in matched
        /// constants, so adding one variant usually means adding its opposite.
        /// </summary>
        public const string KEY__FBC_SCREEN_AUTO_GAIN_ADJUST_ENABLED = "FBC - Auto Gain Adjust Enabled";
        public const string KEY__FBC_SCREEN_AUTO_GAIN_ADJUST_CLICKED = "FBC - Auto Gain Adjust Clicked";
        public const string KEY__FBC_LEFT_PARAMETER_XML = "FBC Parameters - Left XML";
        public const string KEY__FBC_RIGHT_PARAMETER_XML = "FBC Parameters - Right XML";
        public const string KEY__FBC_DIGITALGAIN_LEFT = "FBC - Left Digital Gain";
        public const string KEY__FBC_DIGITALGAIN_RIGHT = "FBC - Right Digital Gain";
        public const string KEY__FBC_INITIALIZED_FOR_SIDE = "FBC Parameters - InitializedSide";
        public const string KEY__FBC_BULKDELAY_LEFT_VALUE = "FBC - Left BulkDelay";
        public const string KEY__FBC_BULKDELAY_RIGHT_VALUE = "FBC - Right BulkDelay";
        /// <summary>
        /// These four keys cover left and right × before and after for the initialized state.
        /// </summary>
        public const string KEY__FBC_INITIALIZED_STATE_LEFT_BEFORE = "FBC - Initialized State Left Before";
        public const string KEY__FBC_INITIALIZED_STATE_LEFT_AFTER = "FBC - Initialized State Left After";
        public const string KEY__FBC_INITIALIZED_STATE_RIGHT_BEFORE = "FBC - Initialized State Right Before";
        public const string KEY__FBC_INITIALIZED_STATE_RIGHT_AFTER = "FBC - Initialized State Right After";
        public const string KEY__FBC_MEMORY_ENVIRONMENTS_LEFT = "FBC - Left Memory Environments";
        public const string KEY__FBC_MEMORY_ENVIRONMENTS_RIGHT = "FBC - Right Memory Environments";
        public const string KEY__FBC_NAVBAR_ALERT_STATE = "FBC - Nav Bar Alert State";
        /// <summary>
        /// The AMOv2 keys start with "FBC - AMOv2: ", with a colon after the version tag.
        /// </summary>
        public const string KEY__FBC_AMO_V2_VERSION_INDEX_BEFORE = "FBC - AMOv2: Version Index Before";
        public const string KEY__FBC_AMO_V2_VERSION_INDEX_AFTER = "FBC - AMOv2: Version Index After";
        public const string KEY__FBC_AMO_V2_ENABLED_SIDE_AFTER = "FBC - AMOv2: Enabled Side After";
        public const string KEY__FBC_AMO_V2_ENABLED_SIDE_BEFORE = "FBC - AMOv2: Enabled Side Before";
        public const string KEY__FBC_AMO_V2_MODELING_INDEX_BEFORE = "FBC - AMOv2: Modeling Index Before";
        public const string KEY__FBC_AMO_V2_MODELING_INDEX_AFTER = "FBC - AMOv2: Modeling Index After";
        public const string KEY__FBC_AMO_V2_MODELING_INDEX_CHANGED = "FBC - AMOv2: Modeling Index Changed";
        /// <summary>
        /// Every self-learning key starts with "Self Learning - ".
        /// </summary>
        public const string KEY__SELF_LEARNING_UNDO_LEARNING = "Self Learning - Undo Self Learning";
        public const string KEY__SELF_LEARNING_QUICK_FIT_ALERT_SHOWN = "Self Learning - Quick Fit Alert Shown";
        public const string KEY__SELF_LEARNING_QUICK_FIT_BUTTON_CLICKED = "Self Learning - Quick Fit Button Clicked";
        /// <summary>
        /// These two texts contain a composite-format placeholder.
        /// string.Format(KEY__SELF_LEARNING_RIGHT_MEMORY, 2) yields "Self Learning - Right
        /// Memory2", with no space before the number. Used without formatting, the literal "{0}"
        /// stays in the text.
        /// </summary>
        public const string KEY__SELF_LEARNING_RIGHT_MEMORY = "Self Learning - Right Memory{0}";
        public const string KEY__SELF_LEARNING_LEFT_MEMORY = "Self Learning - Left Memory{0}";
        public const string KEY__SELF_LEARNING_OCCURRED = "Self Learning - Self Learning Occurred";
        public const string KEY__SELF_LEARNING_ENABLED = "Self Learning - Self Learning Enabled";
        /// <summary>
        /// The frequency-translation keys share "Frequency Translation ". The eligibility values
        /// are VALUE__FREQUENCY_TRANSLATION_INELIGIBLE and its two neighbours.
        /// </summary>
        public const string KEY__INSPIRE_LAUNCH_METHOD = "Inspire Launch Method";
        public const string KEY__FREQUENCY_TRANSLATION_AUTO_ENABLED = "Frequency Translation Auto Enabled";
        public const string KEY__FREQUENCY_TRANSLATION_ELIGIBLE = "Frequency Translation Eligible";
        public const string KEY__FREQUENCY_TRANSLATION_UNQUALIFIED_USER_ENABLED = "Frequency Translation Enabled Unqualified Audiogram";
        /// <summary>
        /// Both lock-code keys start with "Hearing Aid Lock Code-", with no spaces around the
        /// hyphen. That is not the " - " separator used elsewhere.
        /// </summary>
        public const string KEY__HEARING_AID_LOCK_CODE_CHECKBOX = "Hearing Aid Lock Code-Fitting Protection Checkbox";
        public const string KEY__HEARING_AID_LOCK_CODE_BUTTON_CLICKED = "Hearing Aid Lock Code-Button Clicked";
        /// <summary>
        /// The system-data keys have no shared prefix. "Updater GUID" is a suffix of the
        /// general-stats updater key, so an EndsWith test would match both.
        /// </summary>
        public const string KEY__SYSTEM_DATA_IS_ZENROVIO_MACHINE = "Is Zenrovio Machine";
        public const string KEY__SYSTEM_DATA_COMPUTER_MANUFACTURER = "Computer Manufacturer";
        public const string KEY__SYSTEM_DATA_COMPUTER_PROCESSOR_COUNT = "Computer Number Of Processors";
        public const string KEY__SYSTEM_DATA_COMPUTER_TOTAL_PHYSICAL_MEMORY = "Computer Total Memory";
        public const string KEY__SYSTEM_DATA_COMPUTER_MODEL = "Computer Model";
        public const string KEY__SYSTEM_DATA_OS_NAME = "OS Name";
        public const string KEY__SYSTEM_DATA_OS_LANGUAGE = "OS Language";
        public const string KEY__SYSTEM_DATA_OS_LOCALE = "OS Locale";
        public const string KEY__SYSTEM_DATA_OS_VERSION = "OS Version";
        public const string KEY__SYSTEM_DATA_OS_PRODUCT_ID = "OS Product";
        public const string KEY__SYSTEM_DATA_OS_SERVICE_PACK_MAJOR_VERSION = "OS Service Pack Major Version";
        public const string KEY__SYSTEM_DATA_OS_SERVICE_PACK_MINOR_VERSION = "OS Service Pack Minor Version";
        public const string KEY__SYSTEM_DATA_OS_DOTNET_VERSION = ".NET Version";
        public const string KEY__SYSTEM_DATA_IP_ADDRESS_INTERNAL = "Internal IP Address";
        public const string KEY__SYSTEM_DATA_TIMEZONE = "Current Time Zone";
        public const string KEY__SYSTEM_DATA_DAYLIGHT_SAVINGS = "Daylight Savings In Effect";
        public const string KEY__SYSTEM_DATA_APPLICATION_NAME = "Application Name";
        public const string KEY__SYSTEM_DATA_APPLICATION_VERSION = "Application Version";
        public const string KEY__SYSTEM_DATA_DATATRACKING_VERSION = "DataTracking Version";
        public const string KEY__SYSTEM_DATA_UPDATER_GUID = "Updater GUID";
        public const string KEY__SYSTEM_DATA_TARGET_AUDIENCE = "Target Audience";
        public const string KEY__SYSTEM_DATA_INSPIRE_LOCALE = "Inspire Locale";
        /// <summary>
        /// These keys and the few after them ("Changed by", "Code Entered") are short texts with no
        /// group prefix.
        /// </summary>
        public const string KEY__MEMORY_ENVIRONMENT_CHOSEN = "Chosen Environment";
        public const string KEY__MEMORY_ENVIRONMENT_CHANGED_BY = "Changed by";
        public const string KEY__SERIAL_NUMBER_OVERRIDE_CODE_ENTERED = "Code Entered";
        public const string KEY__ONLINE_ORDER_FORM_TYPE = "Online Order Form Type";
        public const string KEY__ONLINE_ORDER_FORM_LOCATION = "Online Order Form Launched From";
        public const string KEY__BLANK_PRODUCTLINE = "Blank ProductLine";
        public const string KEY__DEVICE_READ_RULE_CHECKBOX = "Device Read Rule Checkbox";
        /// <summary>
        /// The FFU keys start with "FFU"; check the exact separator character against each constant
        /// before comparing text.
        /// </summary>
        public const string KEY__FFU_UPGRADE_TYPE = "FFU - Upgrade Type";
        public const string KEY__FFU_UPGRADE_FROM_VERSION = "FFU - Upgrade From Version";
        public const string KEY__FFU_UPGRADE_TO_VERSION = "FFU - Upgrade To Version";
        public const string KEY__FFU_SIDE = "FFU - Side";
        public const string KEY__FFU_SUCCEEDED = "FFU - Succeeded";
        public const string KEY__FFU_FAILED = "FFU - Failed";
        public const string KEY__FFU_FROM_PRODUCTPROFILE = "FFU - FromProductProfile";
        public const string KEY__FFU_TO_PRODUCTPROFILE = "FFU - ToProductProfile";
        public const string KEY__FFU_FROM_CATALOG_ID = "FFU - FromCatalogId";
        public const string KEY__FFU_STYLE_ID = "FFU – StyleID";
        public const string KEY__FFU_DURATION = "FFU – FFU Duration";
        public const string KEY__FFU_PROGRAMMER_USED = "FFU – Programmer Used";
        public const string KEY__FFU_ENCRYPTED_AID_ID = "FFU - Encrypted Aid Id";
        public const string KEY__FFU_FROM_TIER = "FFU - SourceTier";
        public const string KEY__FFU_TO_TIER = "FFU - DestTier";
        public const string KEY__FFU_IS_DEMO_UNIT = "FFU - IsDemoUnit";
        public const string KEY__FFU_FINAL_RECONNECT_DURATION = "FFU - Final Reconnect Duration";
        public const string KEY__FFU_BATTERY_LEVEL = "FFU - Battery Level";
        /// <summary>
        /// The DFU keys start with "DFU - ". The three after the Piccolo key are bare ("Battery
        /// Level", "Device Side", "StyleID"), and each is a suffix of an FFU or DFU key.
        /// </summary>
        public const string KEY__DFU_AGENT_STATUS_CHANGED = "DFU - Agent Status Changed";
        public const string KEY__DFU_SIDE = "DFU - Device Side";
        public const string KEY__DFU_AGENT_STATE = "DFU - Agent State";
        public const string KEY__DFU_AGENT_ERROR_CODE = "DFU - Agent Error Code";
        public const string KEY__DFU_PROGRESS_CHECKPOINT = "DFU - Progress Checkpoint";
        public const string KEY__DFU_PROGRESS_SUCCEEDED = "DFU - Checkpoint Succeeded";
        public const string KEY__DFU_PROGRESS_FEEDBACK = "DFU - Checkpoint Failed Feedback";
        public const string KEY__DFU_EXCEPTION = "DFU - Firmware Exception";
        public const string KEY__DFU_LOGFILE_EXCEPTIONS = "DFU - Firmware Exception Logfile"; // reports the Message property of exceptions in the firmware
        public const string KEY__DFU_LOGFILE_TRACE = "DFU - Firmware Exception Trace Logfile"; // reports the StackTrace property of exceptions in the firmware
        public const string KEY__DFU_BLE_FAULT_LOG_AS_BASE_64 = "DFU - BLE Fault Logfile"; // reports the BLE_FAULT_LOG read from the hearing aid
        public const string KEY__PICCOLO_LONGTIMEOUTDURATIONEXCEEDED = "Piccolo response long duration timeout exceeded";
        public const string KEY__DFU_LAUNCH_BATTERY_LEVEL = "Battery Level";
        public const string KEY__DFU_LAUNCH_SIDE = "Device Side";
        public const string KEY__DFU_LAUNCH_STYLEID = "StyleID";
        public const string KEY__SIDE_CHANGED = "Side Changed";
        /// <summary>
        /// The grab keys take the VALUE__GRAPH_GRAB_HANDLES_* texts as their values.
        /// </summary>
        public const string KEY__GRAPH_GRAB_CURVE = "Graph Grab Curve";
        public const string KEY__GRAPH_GRAB_HANDLES = "Graph Grab Handles";
        public const string KEY__PATIENTHASH = "Patient Hash";
        public const string KEY__AUTO_ACCLIMATIZATION_ENABLE = "Auto Acclimatization Enable";
        public const string KEY__AUTO_ACCLIMATIZATION_STARTSETTING = "Auto Acclimatization Start Setting";
        public const string KEY__AUTO_ACCLIMATIZATION_SYNC = "Auto Acclimatization Sync";
        public const string KEY__PAIRADDRESS_SET_DURING_SESSION_CONNECT = "Session Connect - Pair Address copied from session to aid";
        public const string KEY__UNPAIR_BLUETOOTH_REMINDER = "Unpair Bluetooth Reminder";
        /// <summary>
        /// The four target-curve keys begin "Target Curve: ", and the max curve's text ends with
        /// "UCL".
        /// </summary>
        public const string KEY__TARGET_CURVES_SOFT = "Target Curve: Soft";
        public const string KEY__TARGET_CURVES_MID = "Target Curve: Moderate";
        public const string KEY__TARGET_CURVES_LOUD = "Target Curve: Loud";
        public const string KEY__TARGET_CURVES_MAX = "Target Curve: UCL";
        /// <summary>
        /// The fitting-formula keys form left and right × before and after, plus a
        /// manual-resolution key whose text ends with a colon.
        /// </summary>
        public const string KEY__FITTING_FORMULA_CONFLICT_LEFT_BEFORE = "Fitting Formula Conflict: Left Side Before";
        public const string KEY__FITTING_FORMULA_CONFLICT_LEFT_AFTER = "Fitting Formula Conflict: Left Side After";
        public const string KEY__FITTING_FORMULA_CONFLICT_RIGHT_BEFORE = "Fitting Formula Conflict: Right Side Before";
        public const string KEY__FITTING_FORMULA_CONFLICT_RIGHT_AFTER = "Fitting Formula Conflict: Right Side After";
        public const string KEY__FITTING_FORMULA_CONFLICT_RESOLUTION_MANUAL = "Fitting Formula Conflict: Resolved Manually:";
        /// <summary>
        /// The expander keys below carry trailing notes naming the kind of value each one takes.
        /// </summary>
        public const string KEY__QUICKFIT_FINETUNING_TOGGLE = "Quick Fit / Fine Tuning Toggle Clicked";
        public const string KEY__FINE_TUNING_TABLE_EXPANDER_CLICKED = "Fine Tuning - Expander clicked"; // Section
        public const string KEY__FINE_TUNING_VIEW_TOGGLED = "Fine Tuning - View style toggled"; // Style
        public const string KEY__TINNITUS_TABLE_EXPANDER_CLICKED = "Tinnitus - Expander clicked"; // Section
        public const string KEY__RID_RECEIVER_USED = "RID receiver used";
        public const string KEY__RID_MISSED_READ = "Resistive ID Missed Read";
        /// <summary>
        /// The acoustic-option keys are single generic words, so they are unique only by exact
        /// match within their group.
        /// </summary>
        public const string KEY__ACOUSTICOPTIONS_CONNECTOR = "Connector";
        public const string KEY__ACOUSTICOPTIONS_TUBESIZE = "Tube Size";
        public const string KEY__ACOUSTICOPTIONS_MATRIX = "Matrix";
        public const string KEY__ACOUSTICOPTIONS_RECEIVERTYPE = "Receiver Type";
        public const string KEY__ACOUSTICOPTIONS_EARPIECE_TYPE = "Earpiece Type";
        public const string KEY__ACOUSTICOPTIONS_EARBUD = "Earbud";
        public const string KEY__ACOUSTICOPTIONS_VENT = "Vent";
        /// <summary>
        /// The print keys pair with the VALUE__PRINT_* report and option texts.
        /// </summary>
        public const string KEY__PRINT_REPORT = "Print Dialog - Selected Report";
        public const string KEY__PRINT_REPORT_OPTIONS = "Print Dialog - Report Option";
        public const string KEY__PRINT_BUTTONCLICKED = "Print Dialog - Button Clicked";
        public const string KEY__FREQUENCY_RESPONSE_WARNING_DIALOG_RESPONSE = "Frequency Response Warning Dialog - User Response";
        public const string KEY__TINNITUS_RESPONSE_WARNING_DIALOG_RESPONSE = "Tinnitus Response Warning Dialog - User Response";
        public const string KEY__AID_SIDE_SWITCHED = "AidSideSwitched";
        /// <summary>
        /// The three spatial-hearing keys distinguish candidate, non-candidate and automatic
        /// enabling.
        /// </summary>
        public const string KEY__EXPERIENCE_LEVEL_CHANGED = "Experience Level Changed";
        public const string KEY__SPATIAL_HEARING_NON_CANDIDATE_MANUALLY_ENABLED = "Spatial Hearing - Non-Candidate - Manual Enable";
        public const string KEY__SPATIAL_HEARING_CANDIDATE_MANUALLY_ENABLED = "Spatial Hearing - Candidate - Manual Enable";
        public const string KEY__SPATIAL_HEARING_AUTOMATICALLY_ENABLED = "Spatial Hearing - Auto Enable";
        public const string KEY__NON_SUITE_BRANDED_DEVICE_SERIAL_NUMBER = "Non-Suite Branded Serial Number";
        /// <summary>
        /// The text ends with ": ". Appending VALUE__AUDIOGRAM_PARTIAL_DATA gives "Initial
        /// audiogram had: Partial data".
        /// </summary>
        public const string KEY__AUDIOGRAM_INITIAL_STATE = "Initial audiogram had: ";
        public const string KEY__AUDIOGRAM_EDITOR_NOTES_WITH_REPORT = "Notes included with Audiogram Report";
        public const string KEY__RECHARGEABLE_BATTERY_LOW_AT_FITTING_START = "Toast - Rechargeable battery is low";
        /// <summary>
        /// The four conflict keys cover both directions between frequency translation and each of
        /// BNR and Dnn Spatial Adaptation. They pair with the *_CHOSEN values.
        /// </summary>
        public const string KEY__BNR_ENABLED_FREQUENCY_TRANSLATION_CONFLICT = "BNR Enable attempted while Frequency Translation is enabled";
        public const string KEY__DNNSA_ENABLED_FREQUENCY_TRANSLATION_CONFLICT = "Dnn Spatial Adaptation Enable attempted while Frequency Translation is enabled";
        public const string KEY__FREQUENCY_TRANSLATION_ENABLED_BNR_CONFLICT = "Frequency Translation Enable attempted while BNR is enabled";
        public const string KEY__FREQUENCY_TRANSLATION_ENABLED_DNNSA_CONFLICT = "Frequency Translation Enable attempted while Dnn Spatial Adaptation is enabled";
        public const string KEY__CLOUD_SESSION_PATIENT_SELECTION_Succeeded = "Cloud Session Patient Selection - Selection Succeeded";
        /// <summary>
        /// The side and accessory keys take VALUE__SIDE_* and VALUE_ACCESSORY_* texts as their
        /// values.
        /// </summary>
        public const string KEY__ACCESSORY_PAIRED_SIDE = "Accessory Paired - Side";
        public const string KEY__ACCESSORY_DELETED_SIDE = "Accessory Deleted - Side";
        public const string KEY__ACCESSORY_PAIRED_ACCESSORY = "Accessory Paired - Accessory";
        public const string KEY__ACCESSORY_DELETED_ACCESSORY = "Accessory Deleted - Accessory";
        public const string KEY__TINNITUS_STIMULUS_SELECTED = "Tinnitus Stimulus Selected"; //Type of noise
        public const string KEY__TINNITUS_STIMULUS_PAUSED = "Tinnitus Stimulus Paused";
        public const string KEY__TINNITUS_STIMULUSSHAPESELECTEDLEFT = "Left Tinnitus Stimulus Shape Selected";
        public const string KEY__TINNITUS_STIMULUSSHAPESELECTEDRIGHT = "Right Tinnitus Stimulus Shape Selected";
        public const string KEY__AUDIOMETER_PRESENTATION_STARTED = "Audiometer Presentation Started"; //The type of audiomtery presentation started
        /// <summary>
        /// These keys read "Session Retrieved" and "Session Connected", while
        /// VALUE__SESSION_CONNECT_RETRIEVE reads "Session Retrieve". Key and value therefore differ
        /// by one letter.
        /// </summary>
        public const string KEY__SESSION_CONNECT_RETRIEVE = "Session Retrieved";
        public const string KEY__SESSION_CONNECT_CONNECT = "Session Connected";
        public const string KEY__WORKFLOW_CHANGED = "Workflow - Changed";
        public const string KEY__WORKFLOW_START = "Workflow - Start";
        /// <summary>
        /// The two name-conflict keys take the VALUE__NAMECONFLICT_ACTION_* and VALUE__SIDE_*
        /// texts.
        /// </summary>
        public const string KEY__NAMECONFLICT_ACTION = "Name Conflict - Action";
        public const string KEY__NAMECONFLICT_SIDE = "Name Conflict - Side";
        public const string KEY__FITTING_BLE_CONNECTION_LOST = "Lost"; // True or False
        public const string KEY__FITTING_BLE_CONNECTION_RECONNECT_DURATION = "Reconnected_SecondsElapsed";
        public const string KEY__FITTING_BLE_CONNECTION_PROMPT_RESPONSE_RETRY = "PromptRetry_SecondsElapsed"; // How long till user requests reconnect
        public const string KEY__FITTING_BLE_CONNECTION_PROMPT_RESPONSE_CANCEL = "PromptGivingUp_SecondsElapsed"; // How long till user gives up
        public const string KEY__FITTING_BLE_CONNECTION_SIDE = "Side"; // Left Right Binaural
        /// <summary>
        /// The five unprogrammed-receiver keys start with "Unprogrammed Receiver - ".
        /// </summary>
        public const string KEY__DIALOG_UNPROGRAMMED_RECEIVER_DIALOG_OPENED = "Unprogrammed Receiver - Dialog opened";
        public const string KEY__DIALOG_UNPROGRAMMED_RECEIVER_RESULT = "Unprogrammed Receiver - Dialog result";
        public const string KEY__DIALOG_UNPROGRAMMED_RECEIVER_POWER = "Unprogrammed Receiver - Power level chosen";
        public const string KEY__DIALOG_UNPROGRAMMED_RECEIVER_MODEL = "Unprogrammed Receiver - Model chosen";
        public const string KEY__DIALOG_UNPROGRAMMED_AID_SERIAL_NUMBER = "Unprogrammed Receiver - Aid serial number";
        /// <summary>
        /// Every REM key starts with "REM - ". The module and result keys pair with the
        /// VALUE__REM_* texts.
        /// </summary>
        public const string KEY__REM_MODULE = "REM - Module";
        public const string KEY__REM_RESULT = "REM - Result";
        public const string KEY__REM_START_CALIBRATION_COUNT = "REM - Start Calibration Count";
        public const string KEY__REM_START_UNAIDED_MEASUREMENT_COUNT = "REM - Start Unaided Measurement Count";
        public const string KEY__REM_START_AIDED_MEASUREMENT_COUNT = "REM - Start Aided Measurement Count";
        public const string KEY__REM_START_MANUAL_ADJUST_MEASUREMENT_COUNT = "REM - Start Manual Adjust Measurement Count";
        public const string KEY__REM_TARGET_MATCH_COUNT = "REM - Target Match Count";
        public const string KEY__REM_AVERAGE_REAL_EAR_UNAIDED_GAIN = "REM - Average REUG";
        public const string KEY__REM_RAW_REAL_EAR_UNAIDED_GAIN = "REM - Raw REUG";
        public const string KEY__REM_MEASURED_REAL_EAR_UNAIDED_GAIN = "REM - Measured REUG";
        public const string KEY__REM_MEASURED_MODEL_ERROR = "REM - Measured Model Error";
        public const string KEY__REM_MODERATE_TARGET_PRE_MEASURED_REAL_EAR_UNAIDED_GAIN = "REM - Moderate Target Pre-Measured REUG";
        public const string KEY__REM_MODERATE_TARGET_POST_MEASURED_REAL_EAR_UNAIDED_GAIN = "REM - Moderate Target Post-Measured REUG";
        public const string KEY__REM_MODERATE_TARGET_POST_REAL_EAR_AIDED_RESPONSE = "REM - Moderate Target Post-REAR";
        public const string KEY__REM_MODERATE_PRE_ADJUSTMENT_REAL_EAR_AIDED_RESPONSE = "REM - Moderate Pre-Adjustment REAR";
        public const string KEY__REM_MODERATE_POST_ADJUSTMENT_REAL_EAR_AIDED_RESPONSE = "REM - Moderate Post-Adjustment REAR";
        public const string KEY__REM_MODERATE_MANUAL_ADJUST_VALIDATION_RESPONSE = "REM - Moderate Manual Adjust Validation Response";
        /// <summary>
        /// The session-notes keys pair with the VALUE__SESSION_NOTES_* texts. "Save Dialog" appears
        /// as both an export source and a link value.
        /// </summary>
        public const string KEY__SESSION_NOTES_EXPORT_SOURCE = "Session Notes - Export Source";
        public const string KEY__SESSION_NOTES_EXPORT_TYPE = "Session Notes - Export Type";
        public const string KEY__SESSION_NOTES_LINK_CLICKED = "Session Notes - Link Clicked";        
        /// <summary>
        /// The AutoFit keys split into "Initialization:", "Operation:" and "Clear:" groups after
        /// "AutoFit - ".
        /// </summary>
        public const string KEY__AUTOFIT_INITIAL_SUPPORTED_SIDE = "AutoFit - Initialization: Supported Side";
        public const string KEY__AUTOFIT_INITIAL_ENABLED_SIDE = "AutoFit - Initialization: Enabled Side";
        public const string KEY__AUTOFIT_OPERATION_SIDE = "AutoFit - Operation: Side";
        public const string KEY__AUTOFIT_OPERATION_SELECTION = "AutoFit - Operation: Selection";
        public const string KEY__AUTOFIT_OPERATION_WEAR_DETECTION_FLAGGED = "AutoFit - Operation: Wear Detection Flagged";
        public const string KEY__AUTOFIT_OPERATION_LEAK_DETECTION_FLAGGED = "AutoFit - Operation: Leak Detection Flagged";
        public const string KEY__AUTOFIT_OPERATION_UNRELIABLE_MEASUREMENT_FLAGGED = "AutoFit - Operation: Unreliable Measurement Flagged";
        public const string KEY__AUTOFIT_OPERATION_WEAR_MATCHES_LEAK = "AutoFit - Operation: Wear Matches Leak";
        public const string KEY__AUTOFIT_OPERATION_RECD_INSERT = "AutoFit - Operation: RECD Insert";
        public const string KEY__AUTOFIT_OPERATION_RESIDUAL_CAVITY_CORRECTION = "AutoFit - Operation: Residual Cavity Correction";
        public const string KEY__AUTOFIT_OPERATION_VENT_IN_CORRECTION = "AutoFit - Operation: Vent In Correction";
        public const string KEY__AUTOFIT_OPERATION_VENT_OUT_CORRECTION = "AutoFit - Operation: Vent Out Correction";
        public const string KEY__AUTOFIT_OPERATION_RECEIVER_SENSITIVITY = "AutoFit - Operation: Receiver Sensitivity";
        public const string KEY__AUTOFIT_CLEAR_ON_SIDE = "AutoFit - Clear: Clear On Side";
        public const string KEY__AUTOFIT_CLEAR_ENABLED_SIDE = "AutoFit - Clear: Enabled Side";
        public const string KEY__AUTOFIT_CLEAR_ALL_SIDES_CLEARED = "AutoFit - Clear: All Sides Cleared";
        public const string KEY__USER_CONTROLS_ACTION_TYPE = "User Controls - Action Type"; //  "Assign", "Remove", or "Reassign"
        public const string KEY__USER_CONTROLS_ACTION_RESULT = "User Controls - Action Result"; // "OK" or "Cancel"
        /// <summary>
        /// The count key and the serialization key both start with "Windows Bluetooth - ".
        /// </summary>
        public const string KEY__PC_BLUETOOTH_RADIOS_COUNT = "Windows Bluetooth - BLE radio count";
        public const string KEY__PC_BLUETOOTH_RADIOS = "Windows Bluetooth - BLE radio serializations";
        /// <summary>
        /// The installer keys use the single-underscore KEY_INST_ prefix, and their texts start
        /// with "Machine:", "Installer:" or nothing.
        /// </summary>
        public const string KEY_INST_MACHINE_CPU = "Machine: CPU";
        public const string KEY_INST_MACHINE_RAM = "Machine: RAM";
        public const string KEY_INST_MACHINE_HW_EXCEL = "Machine: HW-Excel";
        public const string KEY_INST_MACHINE_OperatingSystem = "Machine: Operating System";
        public const string KEY_INST_MACHINE_OS_SERVICEPACK = "Machine: OS SP";
        public const string KEY_INST_INSPIRE_VERSION = "Installer: Version";
        public const string KEY_INST_INSPIRE_PREVIOUSVERSION = "Installer: Previous Version";
        public const string KEY_INST_INSTALLED_FEATURES = "Installed Features";
        public const string KEY_INST_INSTALL_SUCCESSFUL = "Install Successful"; // Set to True in the event of a succesful Inspire installer completion and false in the event of any failed result   
        public const string KEY_INST_INSTALL_FAILED_REASON = "Install Failed Reason";
        public const string KEY_INST_INSTALL_DURATION = "Install Duration";
        public const string KEY_INST_INSTALL_CACHED = "Install Cached";
        public const string KEY_INST_INSTALL_ERROR = "InspireInstall Error";
        public const string KEY_INST_INSTALL_SOURCE = "InspireInstall Source";

        #endregion


        #region Value

        /// <summary>
        /// The lifestyle values are whole phrases. The screen name in parentheses makes each hover
        /// text unique.
        /// </summary>
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_SHOW_RECOMMENDATIONS = "Show Recommendations";
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_SHOW_ALL = "Show All";
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_SHOW_STYLES = "Show Styles";
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_HOVER_POPUP_QUESTIONS = "Hover Popup for Questions";
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_HOVER_POPUP_PRODUCT_FEATURES_PRODUCTS_SCREEN = "Hover Popup for Product Features (Products screen)";
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_HOVER_POPUP_PRODUCT_FEATURES_SUMMARY_SCREEN = "Hover Popup for Product Features (Summary screen)";
        public const string VALUE__LIFESTYLE_SOLUTIONS_ACTION_HOVER_POPUP_PRODUCT_ENVIRONMENTS_SUMMARY_SCREEN = "Hover Popup for Product Environments (Summary screen)";
        /// <summary>
        /// The trailing dot makes this a prefix. Appending a sub-view name such as "X" gives
        /// "CounselingToolsViewType.RecommendedSolutions.X".
        /// </summary>
        public const string VALUE__LIFESTYLE_SOLUTIONS_BASE_SUB_VIEW_NAME = "CounselingToolsViewType.RecommendedSolutions.";
        /// <summary>
        /// These dialog names use verbatim strings, but none contains a backslash or doubled quote,
        /// so the @ does not change any value. Some are dotted type-style names and others are
        /// plain phrases.
        /// </summary>
        public const string VALUE__DIALOG_VISITED_NAME_DIRECTIONAL_SYSTEM = @"FittingViewType.TopazFeatures.DirectionalSystem";
        public const string VALUE__DIALOG_VISITED_NAME_HEARING_AID_LOCK_CODE_ENTRY = @"Hearing Aid Lock Code Key Entry Dialog";
        public const string VALUE__DIALOG_VISITED_NAME_ROLL_OFF = @"FittingViewType.TopazFeatures.RollOff";
        public const string VALUE__DIALOG_VISITED_NAME_TIME_CONSTANTS = @"FittingViewType.TopazFeatures.TimeConstants";
        public const string VALUE__DIALOG_VISITED_NAME_COMFORT_CONTROL = @"FittingViewType.TopazFeatures.ComfortControl";
        public const string VALUE__DIALOG_VISITED_NAME_WIRELESS_RECOVERY = @"WirelessRecoveryWindow";
        public const string VALUE__DIALOG_VISITED_NAME_TOAST_BALLOON = @"ToastWindow";
        public const string VALUE__DIALOG_VISITED_NAME_WIRELESS_QUALITY_ASSESMENT = @"WirelessQualityAssesment";
        public const string VALUE__DIALOG_VISITED_NAME_SERIAL_NUMBER_OVERRIDE = @"SerialNumberOverride";
        public const string VALUE__DIALOG_VISITED_NAME_PROGRAMMER_SELECTION = @"ProgrammerSelection";
        public const string VALUE__DIALOG_VISITED_NAME_PRINT = @"Print";
        public const string VALUE__DIALOG_VISITED_NAME_FREQUENCY_RESPONSE_WARNING = @"Frequency Response Warning Dialog";
        public const string VALUE__DIALOG_VISITED_NAME_TINNITUS_RESPONSE_WARNING = @"Tinnitus Response Warning Dialog";
        public const string VALUE__DIALOG_VISITED_NAME_FALLMANAGEMENT = @"Fall Management";
        public const string VALUE__DIALOG_VISITED_NAME_AUDIOFILES_ADD_CATEGORY = @"Audio Files Add Category Dialog";
        public const string VALUE__DIALOG_VISITED_NAME_AUDIOFILES_EDIT_CATEGORY = @"Audio Files Edit Category Dialog";
        public const string VALUE__DIALOG_VISITED_NAME_AUDIOFILES_ADD_AUDIOFILE = @"Audio Files Add Audio File";
        public const string VALUE__DIALOG_VISITED_NAME_AUDIOFILES_EDIT_AUDIOFILE = @"Audio Files Edit Audio File";
        public const string VALUE__DIALOG_VISITED_NAME_TINNITUS_PAUSED_AT_SESSTION_EXIT = @"Tinnitus paused at session exit";
        /// <summary>
        /// The quick-fit control values are whole phrases. "Self Learning" and "User Controls" also
        /// equal feature texts.
        /// </summary>
        public const string VALUE__QUICK_FIT_CONTROL_EXPERIENCE_MGR = "Experience Manager";
        public const string VALUE__QUICK_FIT_CONTROL_AFI = "AFI";
        public const string VALUE__QUICK_FIT_CONTROL_SELF_CHECK = "Self Check";
        public const string VALUE__QUICK_FIT_CONTROL_EXPERT_ASSISTANT = "Expert Assistant";
        public const string VALUE__QUICK_FIT_CONTROL_SELF_LEARNING = "Self Learning";
        public const string VALUE__QUICK_FIT_CONTROL_USER_CONTROLS = "User Controls";
        public const string VALUE__SPEECH_MAPPING_REAL_TIME_CAPTURE_TYPE_SNAPSHOT = "Snapshot";
        public const string VALUE__SPEECH_MAPPING_REAL_TIME_CAPTURE_TYPE_OVER_TIME = "Over Time";
        /// <summary>
        /// The global indicator type values are "PureTone" and "Voice", written with no spaces.
        /// </summary>
        public const string VALUE__INDICATORS_AUDIOGRAM_VIEW_SHOWN = "Audiogram View Shown";
        public const string VALUE__INDICATORS_AUDIOGRAM_VIEW_HIDDEN = "Audiogram View Hidden";
        public const string VALUE__INDICATORS_GLOBAL_INDICATOR_TYPE_PURETONE = "PureTone";
        public const string VALUE__INDICATORS_GLOBAL_INDICATOR_TYPE_VOICE = "Voice";
        public const string VALUE__MEMORIES_ADVANCED_ACTION_COPY = "Copy";
        public const string VALUE__MEMORIES_ADVANCED_ACTION_MOVE = "Move";
        /// <summary>
        /// "All" is a single generic word, so a match on it cannot show which group it came from.
        /// </summary>
        public const string VALUE__MEMORY_ALL = "All";
        /// <summary>
        /// Several toolbar values reuse texts found elsewhere. "Print" equals
        /// VALUE__PRINT_PRINTBUTTON and VALUE__DIALOG_VISITED_NAME_PRINT, and "Media Player" equals
        /// FEATURE__MEDIA_PLAYER.
        /// </summary>
        public const string VALUE__TOOLBAR_ITEM_CLIENT = "Client";
        public const string VALUE__TOOLBAR_ITEM_AUDIOGRAM = "Audiogram";
        public const string VALUE__TOOLBAR_ITEM_VIEWAUDIOGRAM = "View Audiogram";
        public const string VALUE__TOOLBAR_ITEM_NEW_SESSION = "New Session";
        public const string VALUE__TOOLBAR_ITEM_OPEN_SESSION = "Open Session";
        public const string VALUE__TOOLBAR_ITEM_SAVE_SESSION = "Save Session";
        public const string VALUE__TOOLBAR_ITEM_PRINT = "Print";
        public const string VALUE__TOOLBAR_ITEM_UNDO_SINGLE = "Undo (Single)"; // Undo a single command
        public const string VALUE__TOOLBAR_ITEM_UNDO_HISTORY_DROPDOWN = "Undo (History Dropdown)"; // Undo via the history dropdown arrow
        public const string VALUE__TOOLBAR_ITEM_UNDO_MULTIPLE = "Undo (Multiple)"; // Undo multiple commands at once
        public const string VALUE__TOOLBAR_ITEM_REDO_SINGLE = "Redo (Single)"; // Redo a single command
        public const string VALUE__TOOLBAR_ITEM_REDO_HISTORY_DROPDOWN = "Redo (History Dropdown)"; // Redo via the history dropdown arrow
        public const string VALUE__TOOLBAR_ITEM_REDO_MULTIPLE = "Redo (Multiple)"; // Redo multiple commands at once
        public const string VALUE__TOOLBAR_ITEM_SURROUND_TOWN = "Surround Town";
        public const string VALUE__TOOLBAR_ITEM_MEDIA_PLAYER = "Media Player";
        public const string VALUE__TOOLBAR_ITEM_MEDIA_PLAYER_RECORD = "Media Player (Record)";
        public const string VALUE__TOOLBAR_ITEM_MEDIA_PLAYER_STOP = "Media Player (Stop)";
        /// <summary>
        /// The shortcut values name the key combination inside the text, so changing the shortcut
        /// needs a matching text edit.
        /// </summary>
        public const string VALUE__MENU_SHORTCUT_UNDO = "Shortcut - Undo (ctrl+Z)"; // Undo via a keyboard shortcut
        public const string VALUE__MENU_SHORTCUT_REDO = "Shortcut - Redo (ctrl+Y)"; // Redo via a keyboard shortcut
        public const string VALUE__TOOLBAR_ITEM_MEDIA_PLAYER_PLAY_PAUSE = "Media Player (Play/Pause)";
        public const string VALUE__TOOLBAR_ITEM_MEDIA_PLAYER_AUDIO_FILE_DROPDOWN = "Media Player (Audio File Dropdown)";
        public const string VALUE__TOOLBAR_ITEM_MEDIA_PLAYER_AUDIO_FILE_CHANGED = "Media Player (Audio File Changed)";
        public const string VALUE__TOOLBAR_ITEM_FITTING_FORMULA_DROPDOWN = "Fitting Formula (Dropdown)";
        public const string VALUE__TOOLBAR_ITEM_FITTING_FORMULA_CHANGED = "Fitting Formula (Changed)";
        public const string VALUE__TOOLBAR_ITEM_FITTING_FORMULA_OPTIONS = "Fitting Formula Options";
        public const string VALUE__TOOLBAR_ITEM_AUDIOLOGY_ON_DEMAND = @"Audiology On Demand";
        public const string VALUE__TOOLBAR_ITEM_REPORT_A_PROBLEM = @"Report a Problem";
        public const string VALUE__TOOLBAR_ITEM_HELP = @"Help";
        /// <summary>
        /// The two reset values differ only in the side word.
        /// </summary>
        public const string VALUE__DATA_LOG_ACTION_APPLY_RECOMMENDATIONS = "Apply Recommendations";
        public const string VALUE__DATA_LOG_ACTION_RESET_RIGHT = "Reset Right";
        public const string VALUE__DATA_LOG_ACTION_RESET_LEFT = "Reset Left";
        /// <summary>
        /// The HLS values fall into view values, "Overlay Clicked (…)" values and "Drawing Tools
        /// Clicked (…)" values. "Drawing Tools Used" is the one drawing value without parentheses.
        /// </summary>
        public const string VALUE__HLS_AUDIOGRAM_VIEW_2D = "Audiogram View 2D";
        public const string VALUE__HLS_AUDIOGRAM_VIEW_3D = "Audiogram View 3D";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_FAUCET = "Overlay Clicked (Faucet)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_MAN = "Overlay Clicked (Man)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_WOMAN = "Overlay Clicked (Woman)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_CHILD = "Overlay Clicked (Child)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_TREE = "Overlay Clicked (Tree)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_CELL_PHONE = "Overlay Clicked (Cell Phone)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_TAXI = "Overlay Clicked (Taxi)";
        public const string VALUE__HLS_ACTION_OVERLAY_CLICKED_LAWN_MOWER = "Overlay Clicked (Lawn Mower)";
        public const string VALUE__HLS_ACTION_PATIENT_AUDIOGRAM_CLICKED = "Patient Audiogram Clicked";
        public const string VALUE__HLS_ACTION_NORMAL_AUDIOGRAM_CLICKED = "Normal Audiogram Clicked";
        public const string VALUE__HLS_ACTION_PRESET_AUDIOGRAM_CLICKED = "Preset Audiogram Clicked";
        public const string VALUE__HLS_ACTION_DISPLAY_COMMON_SOUNDS_CLICKED = "Display Common Sounds Clicked";
        public const string VALUE__HLS_ACTION_DISPLAY_SPEECH_SOUNDS_CLICKED = "Display Speech Sounds Clicked";
        public const string VALUE__HLS_ACTION_DISPLAY_SPEECH_SPECTRUM_CLICKED = "Display Speech Spectrum Clicked";
        public const string VALUE__HLS_ACTION_STOP_SOUNDS_CLICKED = "Stop Sounds Clicked";
        public const string VALUE__HLS_ACTION_DISPLAY_ARTICULATION_INDEX_CLICKED = "Display Articulation Index Clicked";
        public const string VALUE__HLS_ACTION_DISPLAY_SEVERITY_OF_LOSS_CLICKED = "Display Severity of Loss Clicked";
        public const string VALUE__HLS_ACTION_MUTE_CLICKED = "Mute Clicked";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_FREEHAND = "Drawing Tools Clicked (Freehand)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_ELLIPSE = "Drawing Tools Clicked (Ellipse)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_RECTANGLE = "Drawing Tools Clicked (Rectangle)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_LINE = "Drawing Tools Clicked (Line)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_ARROW = "Drawing Tools Clicked (Arrow)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_UNDO = "Drawing Tools Clicked (Undo)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_CLEAR = "Drawing Tools Clicked (Clear)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_COLOR = "Drawing Tools Clicked (Color)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_CLICKED_SHOW_HIDE = "Drawing Tools Clicked (Show/Hide)";
        public const string VALUE__HLS_ACTION_DRAWING_TOOLS_USED = "Drawing Tools Used";
        /// <summary>
        /// "Session Connect" here equals VALUE__SESSION_CONNECT_CONNECT, so the two are
        /// indistinguishable by text.
        /// </summary>
        public const string VALUE__TOAST_ACTION_CLIENT = "Client Toast";
        public const string VALUE__TOAST_ACTION_AUDIOGRAM = "Audiogram Toast";
        public const string VALUE__TOAST_ACTION_QUICK_CONNECT = "Quick Connect";
        public const string VALUE__TOAST_ACTION_SESSION_CONNECT = "Session Connect";
        public const string VALUE__SESSION_CONNECT_RETRIEVE = "Session Retrieve";
        public const string VALUE__SESSION_CONNECT_CONNECT = "Session Connect";
        public const string VALUE__TOAST_ACTION_AUTO_PATH = "Auto Path";
        public const string VALUE__TOAST_ACTION_UPGRADE = "Firmware Upgrade";
        public const string VALUE__TOAST_ACTION_TIER = "Change Tier";
        public const string VALUE__TOAST_ACTION_FITTING_TEST = "Fitting Test";
        /// <summary>
        /// The success and fail values pair with KEY__RESET_TO_FACTORY_RESULT. The two "From …"
        /// values pair with the source key.
        /// </summary>
        public const string VALUE__RESET_TO_FACTORY_SUCCESS = "Success";
        public const string VALUE__RESET_TO_FACTORY_FAIL = "Fail";
        public const string VALUE__RESET_TO_FACTORY_WITHINFITTING = "From Within Fitting";
        public const string VALUE__RESET_TO_FACTORY_GETSTARTED = "From Get Started";
        /// <summary>
        /// "Auto Path" also equals VALUE__TOAST_ACTION_AUTO_PATH.
        /// </summary>
        public const string VALUE__WIZARD_NAME_AUTO_PATH = @"Auto Path";
        public const string VALUE__MEDIA_PLAYER_DIALOG = "Dialog";
        public const string VALUE__MEDIA_PLAYER_CUSTOM_TRACK = "CUSTOM";
        public const string VALUE__SWAPFIT_LAUCH_TOAST = "Toast";
        public const string VALUE__SWAPFIT_LAUCH_MENU = "Menu";
        /// <summary>
        /// The fine-tuning cell values "Low", "Mid" and "High" equal the VALUE__TABLE_SECTION_*
        /// texts of the same words.
        /// </summary>
        public const string VALUE__FINE_TUNING_VIEW_ADVANCED = "Advanced";
        public const string VALUE__FINE_TUNING_VIEW_STANDARD = "Standard";
        public const string VALUE__FINE_TUNING_TABLE_RADIO_MPO = "MPO";
        public const string VALUE__FINE_TUNING_TABLE_RADIO_CR = "CR";
        public const string VALUE__FINE_TUNING_ADJUSTMENT_INCREASE = "Increase";
        public const string VALUE__FINE_TUNING_ADJUSTMENT_DECREASE = "Decrease";
        public const string VALUE__FINE_TUNING_ADJUSTMENT_CELL_MAX = "Max";
        public const string VALUE__FINE_TUNING_ADJUSTMENT_CELL_HIGH = "High";
        public const string VALUE__FINE_TUNING_ADJUSTMENT_CELL_MID = "Mid";
        public const string VALUE__FINE_TUNING_ADJUSTMENT_CELL_LOW = "Low";
        /// <summary>
        /// "OK" and "Cancel" recur across several value groups, so these texts alone do not
        /// identify the dialog.
        /// </summary>
        public const string VALUE__USER_CONTROLS_DIALOG_RESULT_OK = "OK";
        public const string VALUE__USER_CONTROLS_DIALOG_RESULT_CANCEL = "Cancel";
        /// <summary>
        /// "Dialog" equals VALUE__MEDIA_PLAYER_DIALOG.
        /// </summary>
        public const string VALUE__SELFCHECK_ROUTINE_BASELINE = "Set Baseline";
        public const string VALUE__SELFCHECK_ROUTINE_DIAGNOSTIC = "Run Diagnostic";
        public const string VALUE__SELFCHECK_LAUNCH_DIALOG = "Dialog";
        public const string VALUE__SELFCHECK_LAUNCH_PATIENTTOOLS = "Patient Tools";
        public const string VALUE__SELFCHECK_LAUNCH_AUTOPATH = "Autopath";
        public const string VALUE__SELF_LEARNING_UNDO_ALL = "ALL";
        /// <summary>
        /// The six launch values share "Inspire " and then "Launched" or "launched". An ordinal
        /// comparison is case-sensitive, so each text must be matched exactly.
        /// </summary>
        public const string VALUE__INSPIRE_LAUNCHED_NOAH4 = @"Inspire Launched - Noah4";
        public const string VALUE__INSPIRE_LAUNCHED_NOAH_ES = @"Inspire Launched - NoahES";
        public const string VALUE__INSPIRE_LAUNCHED_PATIENTBASE = @"Inspire Launched - PatientBase";
        public const string VALUE__INSPIRE_LAUNCHED_PATIENTBASE_DISCONNECTED = @"Inspire Launched - PatientBase, disconnected";
        public const string VALUE__INSPIRE_LAUNCHED_STANDALONE_ONLY = @"Inspire launched - Standalone only";
        public const string VALUE__INSPIRE_LAUNCHED_STANDALONE_CONNECTED = @"Inspire launched - Standalone then connected to Noah4";
        /// <summary>
        /// These lock-code values pair with the two lock-code keys, checkbox texts with the
        /// checkbox key and button texts with the button key.
        /// </summary>
        public const string VALUE__HEARING_AID_LOCK_CODE_RESET = "Reset to Full-on Gain";
        public const string VALUE__HEARING_AID_LOCK_CODE_OK = "OK";
        public const string VALUE__HEARING_AID_LOCK_CODE_CANCEL = "Cancel";
        public const string VALUE__HEARING_AID_LOCK_CODE_CHECKED = "Checked";
        public const string VALUE__HEARING_AID_LOCK_CODE_UNCHECKED = "Unchecked";
        public const string VALUE__MEMORY_CHANGED_MEMORY_SCREENS = "Memory screens";
        public const string VALUE__MEMORY_CHANGED_ENVIRONMENT_BALOONS = "Environment Baloons";
        public const string VALUE__FREQUENCY_TRANSLATION_INELIGIBLE = "Not Eligible";
        public const string VALUE__FREQUENCY_TRANSLATION_BORDERLINE = "Borderline Candidate";
        public const string VALUE__FREQUENCY_TRANSLATION_NORMAL = "Normal Candidate";
        public const string VALUE__ONLINE_ORDER_FORM_LAUNCHED_PRODUCT_SELECTION = "Product Selection";
        public const string VALUE__ONLINE_ORDER_FORM_LAUNCHED_PRODUCT_SERVICES = "Product Services";
        public const string VALUE__ONLINE_ORDER_FORM_TYPE_HEARING_AID = "Hearing Aid";
        public const string VALUE__ONLINE_ORDER_FORM_TYPE_EARMOLD = "Earmold";
        public const string VALUE__ONLINE_ORDER_FORM_TYPE_REPAIR = "Repair";
        /// <summary>
        /// The side texts match the three options listed beside KEY__FITTING_BLE_CONNECTION_SIDE.
        /// </summary>
        public const string VALUE__SIDE_RIGHT = "Right";
        public const string VALUE__SIDE_LEFT = "Left";
        public const string VALUE__SIDE_BINAURAL = "Binaural";
        public const string KEY__DEVICE_READ_RULE_CHECKBOX_UNRESTRICTED = "Device Read Rule Checkbox - Restricted";
        public const string KEY__DEVICE_READ_RULE_CHECKBOX_NORMAL = "Device Read Rule Checkbox - Normal";
        /// <summary>
        /// The three grab-handle values are All, Multiple and One.
        /// </summary>
        public const string VALUE__GRAPH_GRAB_HANDLES_ALL = "All Grab Handles Selected";
        public const string VALUE__GRAPH_GRAB_HANDLES_MULTIPLE = "Multiple Grab Handles Selected";
        public const string VALUE__GRAPH_GRAB_HANDLES_ONE = "One Grab Handle Selected";
        public const string VALUE__FBC_IFBD_NO_VALUE = "No TalnoMex data availiable";
        /// <summary>
        /// The three alert values describe never displayed, displayed but not resolved, and
        /// displayed and resolved.
        /// </summary>
        public const string VALUE__FBC_FEEDBACK_ALERT_NEVER_DISPLAYED = "Feedback Alert Never Displayed";
        public const string VALUE__FBC_FEEDBACK_ALERT_DISPLAYED = "Feedback Alert Displayed But Not Resolved";
        public const string VALUE__FBC_FEEDBACK_ALERT_RESOLVED = "Feedback Alert Displayed And Resolved";
        /// <summary>
        /// "Quick Fit" and "Fine Tuning" are the two sides of KEY__QUICKFIT_FINETUNING_TOGGLE. The
        /// expanded and collapsed values go with the expander keys.
        /// </summary>
        public const string VALUE__QUICKFIT = "Quick Fit";
        public const string VALUE__FINE_TUNING = "Fine Tuning";
        public const string VALUE__TABLE_SECTION_EXPANDED = "Expanded";
        public const string VALUE__FINE_TUNING_VIEW_TABLES = "Table View";
        public const string VALUE__FINE_TUNING_VIEW_SLIDERS = "Slider View";
        public const string VALUE__TABLE_SECTION_COLLAPSED = "Collapsed";
        public const string VALUE__TABLE_SECTION_LOW = "Low";
        public const string VALUE__TABLE_SECTION_MID = "Mid";
        public const string VALUE__TABLE_SECTION_HIGH = "High";
        public const string VALUE__TABLE_SECTION_ULTRA = "Ultra";
        /// <summary>
        /// The report values end with "report" except "Device Guide". VALUE__PRINT_UNKNOWN covers a
        /// report type outside the listed ones.
        /// </summary>
        public const string VALUE__PRINT_PRINTBUTTON = "Print";
        public const string VALUE__PRINT_PRINTPREVIEWBUTTON = "Print Preview";
        public const string VALUE__PRINT_DEVICEGUIDE = "Device Guide";
        public const string VALUE__PRINT_FITTINGREPORT = "Fitting report";
        public const string VALUE__PRINT_DATALOG = "Data Log report";
        public const string VALUE__PRINT_VERIFICATION = "Verification report";
        public const string VALUE__PRINT_LIFESTYLE = "LifeStyle report";
        public const string VALUE__PRINT_HLS = "Hearing loss simulator report";
        public const string VALUE__PRINT_ORDER = "Order report";
        public const string VALUE__PRINT_AUDIOGRAM = "Audiogram report";
        public const string VALUE__PRINT_UNKNOWN = "Unknown report";
        /// <summary>
        /// Most option values start with "Include ". "Print Language" is the exception.
        /// </summary>
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_MFA = "Include MFA";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_MINIREMOTEMIC = "Include Mini Remote Mic";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_REMOTE = "Include remote control";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_REMOTE2 = "Include remote control 2.0";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_TVS = "Include TV Streamer";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_NUANCE = "Include Nuance";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_LEAUDIO_REMOTEMIC = "Include LE Audio Remote Mic";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_LEAUDIO_TVS = "Include LE Audio TV Streamer";
        public const string VALUE__PRINT_OPTIONS_ACCESSORIES_LEAUDIO_TABLEMIC = "Include LE Audio Table Mic";
        public const string VALUE__PRINT_OPTIONS_SESSIONNOTES = "Include session notes";
        public const string VALUE__PRINT_OPTIONS_NUMERIC = "Include numeric info";
        public const string VALUE__PRINT_OPTIONS_GAINADAPTATION = "Include Gain Adaptation data";
        public const string VALUE__PRINT_OPTIONS_GRAPHS = "Include graphs";
        public const string VALUE__PRINT_OPTIONS_STREAMING = "Include streaming";
        public const string VALUE__PRINT_OPTIONS_AUTOREALEAR_GRAPHS = "Include REM Target Match Graphs";
        public const string VALUE__PRINT_OPTIONS_AUTOFIT_GRAPHS = "Include AutoFit Graphs";
        public const string VALUE__PRINT_OPTIONS_TIPS = "Include tips for success";
        public const string VALUE__PRINT_OPTIONS_SMARTPHONE_COMPATIBILITY = "Include smartphone compatibility";
        public const string VALUE__PRINT_OPTIONS_LANGUAGE = "Print Language";
        /// <summary>
        /// "Cancel" and "Continue" also appear among the name-conflict values.
        /// </summary>
        public const string VALUE__RESPONSE_CANCEL = "Cancel";
        public const string VALUE__RESPONSE_CONTINUE = "Continue";
        public const string VALUE__AID_SIDE_SWITCHED_BINAURAL = "Binaural pair swapped";
        public const string VALUE__EXP_LEVEL_AUTO = "Auto";
        public const string VALUE__AUDIOGRAM_EMPTY = "No data";
        public const string VALUE__AUDIOGRAM_PARTIAL_DATA = "Partial data";
        /// <summary>
        /// "Enabled" and "Disabled" are generic and can pair with any key that records an on or off
        /// state.
        /// </summary>
        public const string VALUE__COMMON_ENABLED = "Enabled";
        public const string VALUE__COMMON_DISABLED = "Disabled";
        public const string VALUE__BNR_CHOSEN = "BNR Chosen";
        public const string VALUE__DNNSA_CHOSEN = "Spatial Adaptation Chosen";
        public const string VALUE__FREQUENCY_TRANSLATION_CHOSEN = "Frequency Translation Chosen";
        /// <summary>
        /// The questionnaire values include a third state for no answer, not just yes and no.
        /// </summary>
        public const string VALUE__QUESTIONNAIRE_ANSWER_YES = "Yes";
        public const string VALUE__QUESTIONNAIRE_ANSWER_NO = "No";
        public const string VALUE__QUESTIONNAIRE_ANSWER_NOT_ANSWERED = "Not answered";
        public const string VALUE__TINNITUSWIZARD_LOWFREQUENCYGROUP = "Low Frequency Group";
        public const string VALUE__TINNITUSWIZARD_MIDFREQUENCYGROUP = "Mid Frequency Group";
        public const string VALUE__TINNITUSWIZARD_HIGHFREQUENCYGROUP = "High Frequency Group";
        public const string VALUE__TINNITUSSTIMULUSSHAPE_FLAT = "Flat";
        public const string VALUE__TINNITUSSTIMULUSSHAPE_AUDIOGRAMSHAPED = "Audiogram-Shaped";
        public const string VALUE__TINNITUSSTIMULUSSHAPE_CUSTOM = "Custom";
        /// <summary>
        /// The three FFU types are written without spaces, unlike most values here.
        /// </summary>
        public const string VALUE__FFUTYPE_FIRMWARE = "FirmwareUpgrade";
        public const string VALUE__FFUTYPE_FIRMWAREPRODUCT = "FirmwareProductUpgrade";
        public const string VALUE__FFUTYPE_TIER = "TierUpgrade";
        /// <summary>
        /// The five name-conflict actions include "Yes" and "No" alongside the reset, continue and
        /// cancel texts.
        /// </summary>
        public const string VALUE__NAMECONFLICT_ACTION_RESET = "Reset";
        public const string VALUE__NAMECONFLICT_ACTION_CONTINUE = "Continue";
        public const string VALUE__NAMECONFLICT_ACTION_CANCEL = "Cancel";
        public const string VALUE__NAMECONFLICT_ACTION_YES = "Yes";
        public const string VALUE__NAMECONFLICT_ACTION_NO = "No";
        /// <summary>
        /// The streaming-demo values come as two pairs: Started/Stopped and Muted/UnMuted.
        /// </summary>
        public const string VALUE__AUDIO_STREAMING_DEMO_STARTED = "Started";
        public const string VALUE__AUDIO_STREAMING_DEMO_STOPPED = "Stopped";
        public const string VALUE__AUDIO_STREAMING_DEMO_MUTED = "Muted";
        public const string VALUE__AUDIO_STREAMING_DEMO_UNMUTED = "UnMuted";
        public const string VALUE__SESSION_NOTES_EXPORT_SOURCE_VIEW = "View";
        public const string VALUE__SESSION_NOTES_EXPORT_SOURCE_SAVE_DIALOG = "Save Dialog";
        public const string VALUE__SESSION_NOTES_EXPORT_TYPE_FILE = "File";
        public const string VALUE__SESSION_NOTES_EXPORT_TYPE_CLIPBOARD = "Clipboard";
        public const string VALUE__SESSION_NOTES_LINK_CLICKED_ALERT = "Alert";
        public const string VALUE__SESSION_NOTES_LINK_CLICKED_SAVE_DIALOG = "Save Dialog";
        public const string VALUE__SESSION_NOTES_LINK_CLICKED_SAVE_DIALOG_ALERT = "Save Dialog Alert";
        /// <summary>
        /// The input-source values separate click, drag and keyboard input.
        /// </summary>
        public const string VALUE__INPUT_SOURCE_MOUSE_CLICK = "Mouse Click";
        public const string VALUE__INPUT_SOURCE_MOUSE_DRAG = "Mouse Drag";
        public const string VALUE__INPUT_SOURCE_KEYBOARD = "Keyboard";
        public const string VALUE__REM_MODULE_NONE = "None";
        public const string VALUE__REM_RESULT_UNKNOWN = "Unknown";
        public const string VALUE__REM_RESULT_COMPLETED_NEW_MEASUREMENT = "Completed (New Measurement)";
        public const string VALUE__REM_RESULT_COMPLETED_ADJUST = "Completed (Adjust)";
        public const string VALUE__REM_RESULT_CANCELLED = "Cancelled";
        /// <summary>
        /// These accessory values use the single-underscore VALUE_ prefix. Their texts are written
        /// without spaces, and "None" also equals VALUE__REM_MODULE_NONE.
        /// </summary>
        public const string VALUE_ACCESSORY_NONE = "None";
        public const string VALUE_ACCESSORY_TABLE_MIC = "TableMic";
        public const string VALUE_ACCESSORY_REMOTE_MIC = "RemoteMic";
        public const string VALUE_ACCESSORY_UNKNOWN_MIC = "UnknownMic";
        public const string VALUE_ACCESSORY_TV_STREAMER = "TVStreamer";
        public const string VALUE_ACCESSORY_REMOTE_CONTROL = "RemoteControl";

        #endregion


        #region Formats

        /// <summary>
        /// string.Format(FORMAT__SPECTRUM_POINT, 250, 60) gives "[250,60],". Joining several such
        /// points leaves a trailing comma, which the WITHOUT_COMMA variant avoids for the last
        /// point.
        /// </summary>
        public const string FORMAT__SPECTRUM_POINT = "[{0},{1}],";
        public const string FORMAT__SPECTRUM_POINT_WITHOUT_COMMA = "[{0},{1}]";
        /// <summary>
        /// Many texts in this class are two parts joined by this separator. For example, "Auto
        /// Path" + FORMAT__SPACED_HYPHEN_SEPARATOR + "Step" equals FEATURE__AUTO_PATH_STEP.
        /// </summary>
        public const string FORMAT__SPACED_HYPHEN_SEPARATOR = " - ";

        /// <summary>
        /// The templates take the control as {0} and the target or targets after it.
        /// string.Format(FORMAT__USER_CONTROLS_REASSIGNMENT, "Volume", "Left", "Right") gives
        /// "Reassigned 'Volume' from 'Left' to 'Right'". Passing fewer arguments than placeholders
        /// makes string.Format throw FormatException.
        /// </summary>
        public const string FORMAT__USER_CONTROLS_ASSIGNMENT = "Assigned '{0}' to '{1}'";
        public const string FORMAT__USER_CONTROLS_REMOVAL = "Removed '{0}' from '{1}'";
        public const string FORMAT__USER_CONTROLS_REASSIGNMENT = "Reassigned '{0}' from '{1}' to '{2}'";

        #endregion


        #region XML

        /// <summary>
        /// The element names are single characters. Readers and writers must use these exact
        /// case-sensitive names, because XML treats "R" and "r" as different elements.
        /// </summary>
        public const string XML_ROOT = @"R";
        public const string XML_FEATURE = @"F";
        public const string XML_TIMESTAMP = @"T";
        public const string XML_NAME = @"N";
        public const string XML_DATA = @"D";
        public const string XML_KEY = @"K";
        public const string XML_VALUE = @"V";
        /// <summary>
        /// In a verbatim string a doubled quote stands for one quote, so the value is &lt;?xml
        /// version="1.0" standalone="yes"?&gt;.
        /// </summary>
        public const string XML_HEADER = @"<?xml version=""1.0"" standalone=""yes""?>";

        #endregion


        #region Path and extension

        /// <summary>
        /// The path has no leading separator, so Path.Combine appends it under any base folder. Its
        /// backslash separators are the Windows form.
        /// </summary>
        public const string DataTrackingRelativeFileLocation = @"Zenrovio\ProFit\SupportFiles";

        #endregion
    }
}
