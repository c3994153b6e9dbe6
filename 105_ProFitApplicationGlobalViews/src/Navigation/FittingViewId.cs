/*
 * Numbers the fitting views that navigation tracks. Each named view carries a Description
 * attribute whose text ToAutomationId uses to build its string, so editing a description changes
 * the string ToAutomationId returns.
 */
using System.ComponentModel;

namespace ProFit.Application.GlobalViews.Navigation
{
    public enum FittingViewId
    {
        /// <summary>
        /// This constant is used when the items in the menu consists of keystrings only.
        /// IE Device1, Device2, Application.  These items are not tracked as primary views.
        /// </summary>
        Undefined = -1,
        /// <summary>
        /// Named values start at 1. default(FittingViewId) is 0, which matches no member and has no
        /// description.
        /// </summary>
        [Description("QuickFit")]
        QuickFit = 1,
        [Description("Fine Tuning")]
        FineTuning = 2,
        [Description("Feedback Canceller")]
        FeedbackCanceller = 3,
        /// <summary>
        /// Descriptions may hold spaces, which pass into the automation ID unchanged, giving for
        /// example NavMenuItem_User Controls Assign User Controls.
        /// </summary>
        [Description("User Controls Assign User Controls")]
        UserControlsAssignUserControls = 4,
        [Description("CrosBiCros")]
        CrosBiCros = 5,
        [Description("Experience")]
        Experience = 6,
        [Description("Memories")]
        Memories = 7,
        [Description("Indicators")]
        Indicators = 8,
        [Description("Sound Manager")]
        SoundManager = 9,
        [Description("Data Log")]
        DataLog = 10,
        [Description("Accessories")]
        Accessories = 11,
        [Description("Frequency Lowering")]
        FrequencyLowering = 12,
        /// <summary>
        /// The description differs from the member name, so TinnitusAccordion yields
        /// NavMenuItem_Tinnitus.
        /// </summary>
        [Description("Tinnitus")]
        TinnitusAccordion = 13,
        [Description("Speech Mapping")]
        SpeechMapping = 14,
        [Description("Self Check")]
        SelfCheck = 15,
        [Description("Hearing Aid Test")]
        HearingAidTest = 16,
        [Description("Audiometer")]
        Audiometer = 17,
        [Description("Verify Comfort")]
        VerifyComfort = 18,
        [Description("TeleHear")]
        TeleHear = 19,
        [Description("Troubleshooting")]
        Troubleshooting = 20,
        [Description("Fitting Summary")]
        FittingSummary = 21,
        [Description("Audio Streaming")]
        AudioStreaming = 22,
        [Description("User Controls Power On Delay")]
        UserControlsPowerOnDelay = 23,
        [Description("Session Notes")]
        SessionNotes = 24,
    }
}
