/*
 * Turns a SessionNotesFeature value into the display text used for it, looked up through
 * UITranslator. Most values map to the tooltip string of their menu item, while FrequencyLowering
 * and SelfCheck use Features_ keys instead. QuickFitFineTuning has no key of its own, so it joins
 * the Quick Fit and Fine Tuning texts. A value outside the listed cases throws rather than
 * returning an empty or default text.
 */
using System;
using ProFit.Framework.Components;


namespace ProFit.Application.FittingLogicCore.SessionNotes;

public static class SessionNotesFeatureExtensions
{
    /// <summary>
    /// The text is fetched on every call, with no caching, so it follows whatever UITranslator
    /// returns at that moment.
    /// </summary>
    public static string ToLocalizedString(this SessionNotesFeature feature)
    {
        // For QuickFitFineTuning, the two looked-up texts are joined by "/" with no spaces, as in
        // "<quick fit text>/<fine tuning text>". Any value with no case here reaches the discard
        // arm. This includes a number cast to the enum that matches no member, and the exception
        // message names that value.
        return feature switch
        {
            SessionNotesFeature.GlobalAdjustments => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_GLOBAL_ADJUSTMENTS_TOOLTIP),
            SessionNotesFeature.QuickFitFineTuning => $"{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_QUICK_FIT_TOOLTIP)}/{UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_FINE_TUNING_TOOLTIP)}",
            SessionNotesFeature.QuickFit => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_QUICK_FIT_TOOLTIP),
            SessionNotesFeature.FineTuning => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_FINE_TUNING_TOOLTIP),
            SessionNotesFeature.FeedbackCanceller => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_FEEDBACK_CANCELLER_TOOLTIP),
            SessionNotesFeature.UserControls => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_USER_CONTROLS_TOOLTIP),
            SessionNotesFeature.CrosBiCros => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_CROS_BICROS_TOOLTIP),
            SessionNotesFeature.Experience => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_EXPERIENCE_TOOLTIP),
            SessionNotesFeature.Programs => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_PROGRAMS_TOOLTIP),
            SessionNotesFeature.Indicators => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_INDICATORS_TOOLTIP),
            SessionNotesFeature.SoundManager => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_SOUND_MANAGER_TOOLTIP),
            SessionNotesFeature.DataLog => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_DATA_LOG_TOOLTIP),
            SessionNotesFeature.AudioStreaming => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_AUDIO_STREAMING_TOOLTIP),
            SessionNotesFeature.Accessories => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_ACCESSORIES_TOOLTIP),
            SessionNotesFeature.FrequencyLowering => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Features_FrequencyLowering),
            SessionNotesFeature.Tinnitus => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_TINNITUS_TOOLTIP),
            SessionNotesFeature.VerifyComfort => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.MENUITEM_VERIFY_COMFORT_TOOLTIP),
            SessionNotesFeature.SelfCheck => UITranslator.GetString(ProFitStringEnums.ProFitStringKeys.Features_SelfCheck),
            _ => throw new ArgumentOutOfRangeException(nameof(feature), $"{feature} is not a valid SessionNotesFeature."),
        };
    }
}
