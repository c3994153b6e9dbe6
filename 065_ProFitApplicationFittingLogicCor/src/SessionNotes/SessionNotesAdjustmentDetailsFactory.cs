/*
 * Maps each supported session-notes adjustment to a fixed set of attributes and, on request, turns
 * those attributes into the matching details object. A static table, built once when the class is
 * first used, holds per adjustment its kind, feature, optional text key, undo and reset
 * categories, note and link flags, and, for up/down kinds, a delta label and multiplier. Callers
 * either pass only the adjustment, and the text key is then translated into a localized and a
 * normalized string, or pass both strings themselves. Both paths end in the overload that picks
 * the details type from the adjustment kind, and an adjustment missing from the table yields null.
 */
using ProFit.Framework.Components;
using ProFit.Framework.Preferences.UserPreferencesLogicCore;

namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// Factory for creating SessionNotesAdjustmentDetails for specific adjustments.
    /// </summary>
    public static class SessionNotesAdjustmentDetailsFactory
    {
        /// <summary>
        /// Contains descriptive details for a Session Notes Adjustment.
        /// Can be used for the Up/Down Adjustment type
        /// </summary>
        /// <param name="AdjustmentType">Adjustment type</param>
        /// <param name="Feature">Feature that contains this adjustment</param>
        /// <param name="DescriptionKey">Optional localizer key to display when describing this adjustment</param>
        /// <param name="Category">A Session notes adjustment category that will be added to the TimelineEntry for undo purpose</param>
        /// <param name="ResetByCategory">Optional adjustment category that will determine if this adjustment is reset</param>
        /// <param name="ResetByCategoryFunc">Optional function used to determie the ResetByCategory</param>
        /// <param name="AlwaysNote">Determines if Session Notes are always created for this adjustment regardless of the user's Session Notes settings</param>
        /// <param name="Linkable">Determines if Session Notes can be linked to this adjustment</param>
        /// <param name="DeltaLabelKey">Optional localizer key to use to display the delta value</param>
        /// <param name="DeltaMultiplier">Optional multiplier to apply to the delta value</param>
        private record struct SessionNotesAdjustmentAttributes
        (
            SessionNotesAdjustmentType AdjustmentType,
            SessionNotesFeature Feature,
            ProFitStringEnums.ProFitStringKeys? DescriptionKey = null,
            SessionAdjustmentCategory Category = SessionAdjustmentCategory.Undefined,
            SessionAdjustmentCategory ResetByCategory = SessionAdjustmentCategory.Undefined,
            Func<SessionAdjustmentCategory>? ResetByCategoryFunc = null,
            bool AlwaysNote = false,
            bool Linkable = true,
            ProFitStringEnums.ProFitStringKeys? DeltaLabelKey = null,
            int? DeltaMultiplier = null
        );

        /// <summary>
        /// Delta multiplier set on the QuickFit (Meco) and AudioStreaming up/down entries,
        /// including both frequency-band entries. It reaches the details object only through the
        /// UpDown branch of the factory switch as deltaMultiplier. Changing this value changes all
        /// of those entries together. The GroupDiscretionaryOverrideGain and TargetMatchGain
        /// entries do not set DeltaMultiplier, so they pass null rather than this value.
        /// </summary>
        private const int GainDeltaMultiplier = 2;
        /// <summary>
        /// Delta multiplier used by a single table entry, TinnitusGain, which is an UpDown
        /// adjustment. It is kept apart from GainDeltaMultiplier so that entry can be changed
        /// without touching the QuickFit and AudioStreaming entries.
        /// </summary>
        private const int IndicatorDeltaMultiplier = 5;
        /// <summary>
        /// Localizer key given as DeltaLabelKey to every UpDown entry in the table. Only the UpDown
        /// arm of the factory switch forwards DeltaLabelKey, so setting it on a General or
        /// BeforeAfter entry would have no effect on the details object that is built.
        /// </summary>
        private const ProFitStringEnums.ProFitStringKeys DecibelLabelKey = ProFitStringEnums.ProFitStringKeys.Gl_DecibelSingular;

        /// <summary>
        /// Lookup table read by both factory overloads. It is created once in the static
        /// initializer, and nothing in this class changes it afterwards. The collection initializer
        /// calls Add for each entry, so a duplicated key throws while the type initializes, and
        /// every later call into the class then fails. Arguments left out of an entry take the
        /// record defaults. For example, FittingBestFit gets Category and ResetByCategory
        /// Undefined, no function, no delta label and a null multiplier. Several reset categories
        /// are joined with bitwise OR, as in BestFit | TargetMatch | EnvironmentChange on the Meco
        /// entries.
        /// </summary>
        private static readonly Dictionary<SessionNotesAdjustment, SessionNotesAdjustmentAttributes> _sessionNoteAdjustmentAttributes =
            new()
            {
                {
                    SessionNotesAdjustment.MecoOcclusion,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Occlusion_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoLowHz,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_LowPass_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoHighHz,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_HighPass_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoGain,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Gain_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoOutput,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Output_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoAllHz,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Bandwidth_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoBass,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Bass_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoMid,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Mid_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoTreble,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Treble_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.AudioStreamingLowHz,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.AudioStreaming,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_LowPass_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.TargetMatchStreaming,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.AudioStreamingGain,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.AudioStreaming,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Gain_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.TargetMatchStreaming,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.AudioStreamingHighHz,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.AudioStreaming,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_HighPass_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.TargetMatchStreaming,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.AudioStreamingOutput,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.AudioStreaming,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Output_Text,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.TargetMatchStreaming,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.MecoFrequencyBand,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.QuickFit,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch | SessionAdjustmentCategory.EnvironmentChange,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.AudioStreamingFrequencyBand,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.AudioStreaming,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.TargetMatchStreaming,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: GainDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.FittingBestFit,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Fitting_BestFit_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingTargetMatch,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Fitting_TargetMatch_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingExperienceLevel,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Fitting_ExperienceLevel_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingRunTargetAssistant,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.GL_RunTargetAssistant,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingQuickFit,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Header_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FeedbackManagement,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Feedback,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Feedback_Management_Button_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FeedbackWhistleBlock,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Feedback,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Whistle_Blocker_pre_7_Button_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FeedbackCancellation,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Feedback,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Feedback_Cancellation_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedMoveCopy,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        Category: SessionAdjustmentCategory.UnintentionalChange,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedMecoMicType,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        ResetByCategory: SessionAdjustmentCategory.UnintentionalChange | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedSoundleveling,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Sound_Leveling_Button_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedDirectionalMic,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Directional_Mic_Button_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedAutoPhoneTest,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Auto_Phone_Button_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedSpecStyle,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Spec_Format_Button_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedDataLogging,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_AdvancedFit_DataLogging_Text,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedMicNoiseReduction,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Mic_Noise_Reduction_Button_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedShowHideOptions,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_Advanced_Options,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedProgramOptions,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_Heading_AdvancedProgramOptions,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedMicType,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Mic_Button_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedVirtualTympanometry,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_Features_Systems,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedEarEqualization,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_AdvancedFit_EarEqualization_Text,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.AdvancedMicSeamlessSwitching,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.AdvancedFit,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AD_Mic_SeamlessSwitching_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TrimBass,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Trim,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Bass_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TrimTreble,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Trim,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Treble_Text,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.MagicWandGain,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.MagicWand,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_UpDown_Gain,
                        ResetByCategoryFunc: static () => new TargetAccessUserPreferencesFacade().IsExperienceManagerEnabled ? SessionAdjustmentCategory.BestFit : SessionAdjustmentCategory.Undefined,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.HearingAidChange,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.HearingAid,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.GL_HearingAid,
                        Category: SessionAdjustmentCategory.HearingAidRelated,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.HearingAidPair,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.HearingAid,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Pair_Text,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.HearingAidOutput,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.HearingAid,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Output_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.HearingAidAdvanced,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.HearingAid,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Advanced_Text,
                        ResetByCategory: SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.WirelessHearingAid,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Wireless,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.GL_HearingAid,
                        ResetByCategory: SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.WirelessCommPcff,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Wireless,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_CommPcff_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TinnitusEnable,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Tinnitus,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: false
                    )
                },
                {
                    SessionNotesAdjustment.TinnitusInvert,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Tinnitus,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_Tinnitus_InvertTherapy_ShortDesc,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TinnitusLowFreq,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Tinnitus,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.GL_Scale_LowFreq,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TinnitusHighFreq,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Tinnitus,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_Tinnitus_TuningCharacteristic_HighPitch,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TinnitusGain,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.Tinnitus,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey,
                        DeltaMultiplier: IndicatorDeltaMultiplier
                    )
                },
                {
                    SessionNotesAdjustment.SoundCheckRun,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.SoundCheck,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SC_Run_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.SoundCheck,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.BeforeAfter,
                        Feature: SessionNotesFeature.SoundCheck,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SC_Header_Text,
                        AlwaysNote: true,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.EnvironmentChange,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Environment,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Environment_Text,
                        ResetByCategory: SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.EnvironmentReset,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Environment,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AdjustmentResetEnvironment,
                        ResetByCategory: SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.EnvironmentReduction,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Environment,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_Button_Reduction_Text,
                        ResetByCategory: SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.GroupDiscretionaryOverrideAssist,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.DiscretionaryOverride,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_DiscretionaryOverride_Assist_Text,
                        Category: SessionAdjustmentCategory.RestoreAdded,
                        ResetByCategory: SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.GroupDiscretionaryOverrideAssistOff,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.DiscretionaryOverride,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_DiscretionaryOverride_AssistOff_Text,
                        ResetByCategory: SessionAdjustmentCategory.RestoreAdded | SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.GroupDiscretionaryOverrideAssistOn,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.DiscretionaryOverride,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_DiscretionaryOverride_AssistOn_Text,
                        ResetByCategory: SessionAdjustmentCategory.RestoreAdded | SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.GroupDiscretionaryOverrideGain,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.DiscretionaryOverride,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.RestoreAdded | SessionAdjustmentCategory.HearingAidRelated | SessionAdjustmentCategory.EnvironmentChange | SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramAdd,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramRemove,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramAddToSet,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramProperties,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramDisable,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_ManagePrograms_EnableDisable_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramEnable,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_ManagePrograms_EnableDisable_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramRename,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_ManagePrograms_Rename_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramReorder,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_ManagePrograms_Reorder_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.ManageProgramDefault,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.ManagingPrograms,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_ManagePrograms_Default_Text,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.TargetMatchGain,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.UpDown,
                        Feature: SessionNotesFeature.TargetMatch,
                        Category: SessionAdjustmentCategory.Undefined,
                        ResetByCategory: SessionAdjustmentCategory.BestFit | SessionAdjustmentCategory.TargetMatch,
                        AlwaysNote: false,
                        Linkable: true,
                        DeltaLabelKey: DecibelLabelKey
                    )
                },
                {
                    SessionNotesAdjustment.FittingMagicWand,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_Bar_MagicWand,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingAdvanced,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_ButtonAdvanced,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingABComparison,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.General,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_QF_AB_Title,
                        ResetByCategory: SessionAdjustmentCategory.BestFit,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingRestoreSession,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.BeforeAfter,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Restore_Session_Text,
                        Category: SessionAdjustmentCategory.ProgramOptions | SessionAdjustmentCategory.TargetMatchStreaming | SessionAdjustmentCategory.TargetMatch,
                        ResetByCategory: SessionAdjustmentCategory.ProgramOptions,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingRestoreProgram,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.BeforeAfter,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Restore_Program_Text,
                        ResetByCategory: SessionAdjustmentCategory.ProgramOptions,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingRestoreDefaults,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.BeforeAfter,
                        Feature: SessionNotesFeature.Fitting,
                        Category: SessionAdjustmentCategory.ProgramOptions | SessionAdjustmentCategory.TargetMatchStreaming | SessionAdjustmentCategory.TargetMatch,
                        ResetByCategory: SessionAdjustmentCategory.ProgramOptions,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingRestoreHearingAid,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.BeforeAfter,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Restore_HearingAid_Text,
                        Category: SessionAdjustmentCategory.ProgramOptions,
                        ResetByCategory: SessionAdjustmentCategory.ProgramOptions,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
                {
                    SessionNotesAdjustment.FittingRestoreEnvironment,
                    new SessionNotesAdjustmentAttributes
                    (
                        AdjustmentType: SessionNotesAdjustmentType.BeforeAfter,
                        Feature: SessionNotesFeature.Fitting,
                        DescriptionKey: ProFitStringEnums.ProFitStringKeys.US_SessionNotes_Restore_Environment_Text,
                        Category: SessionAdjustmentCategory.ProgramOptions,
                        ResetByCategory: SessionAdjustmentCategory.ProgramOptions,
                        AlwaysNote: false,
                        Linkable: true
                    )
                },
            };

        /// <summary>
        /// Builds details using only the table's own text. The entry's DescriptionKey is translated
        /// twice, once for display and once normalized, and then the overload that takes the
        /// strings does the construction. presetIndex defaults to null and is passed on unchanged.
        /// MagicWandGain's entry carries a ResetByCategoryFunc instead of a fixed ResetByCategory.
        /// Its static lambda constructs a new preferences facade each time it is invoked and
        /// returns BestFit when IsExperienceManagerEnabled is true, otherwise Undefined. That
        /// function is handed to the details object as it is.
        /// </summary>
        public static SessionNotesAdjustmentDetails? CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment adjustment, int? presetIndex = default)
        {
            // TryGetValue is used so that an adjustment missing from the table gives null instead
            // of a KeyNotFoundException. This lookup only supplies DescriptionKey. The overload
            // called below looks the same adjustment up again to read the rest of the attributes.
            if (_sessionNoteAdjustmentAttributes.TryGetValue(adjustment, out var attributes))
            {
                // Entries that leave DescriptionKey unset get a pair of String.Empty values and no
                // translator call. These include MecoFrequencyBand, AudioStreamingFrequencyBand,
                // AdvancedMoveCopy, TinnitusGain, TargetMatchGain, several ManageProgram entries
                // and FittingRestoreDefaults. Callers that need text for those adjustments must
                // use the overload that takes the strings. When a key is present, GetString and
                // GetNormalizedString are each called once with that same key.
                ProFitStringEnums.ProFitStringKeys? descriptionKey = attributes.DescriptionKey;
                (string, string) description = descriptionKey != null
                    ? (UITranslator.GetString(descriptionKey.Value), UITranslator.GetNormalizedString(descriptionKey.Value))
                    : (String.Empty, String.Empty);

                // The unnamed tuple converts to the named parameter by position. The first item
                // therefore becomes Description (the localized name) and the second becomes
                // NormalizedDescription. Swapping the order in the tuple above would swap the two
                // names in the details object that is built.
                return CreateSessionNotesAdjustmentDetails(adjustment, description, presetIndex);
            }

            // Reached when the adjustment has no table entry, for example an enum value that was
            // never added. Callers must handle a null result.
            return null;
        }

        /// <summary>
        /// Builds details from caller-supplied strings, which are used exactly as given with no
        /// translation. The table's DescriptionKey is ignored on this path, so it also serves
        /// entries that have no key and callers that want different wording. All other values come
        /// from the table entry. presetIndex is forwarded unchanged, defaulting to null.
        /// </summary>
        public static SessionNotesAdjustmentDetails? CreateSessionNotesAdjustmentDetails(SessionNotesAdjustment adjustment, (string Description, string NormalizedDescription) description, int? presetIndex = default)
        {
            // Repeats the lookup so this overload can also be called directly. An adjustment
            // missing from the table still returns null, even when the caller has supplied a
            // description.
            if (_sessionNoteAdjustmentAttributes.TryGetValue(adjustment, out var attributes))
            {
                // Picks the concrete details type from AdjustmentType. The BeforeAfter arm and the
                // default arm pass the same nine values, and the UpDown arm adds the delta label
                // key and multiplier. The PresetMoveCopy arm passes only Category and drops the
                // description, feature, reset data, preset index and flags. General, and any kind
                // without its own arm, falls to the default arm. For example, SoundCheck gives
                // BeforeAfter details, TinnitusGain gives up/down details with DecibelLabelKey and
                // IndicatorDeltaMultiplier, and FeedbackCancellation gives base details with
                // ResetByCategory BestFit.
                return attributes.AdjustmentType switch
                {
                    SessionNotesAdjustmentType.BeforeAfter =>
                        new BeforeAfterSessionNotesAdjustmentDetails
                        (
                            feature: attributes.Feature,
                            localizedAdjustmentName: description.Description,
                            normalizedAdjustmentName: description.NormalizedDescription,
                            resetByCategory: attributes.ResetByCategory,
                            resetByCategoryFunc: attributes.ResetByCategoryFunc,
                            category: attributes.Category,
                            presetIndex: presetIndex,
                            alwaysNote: attributes.AlwaysNote,
                            linkable: attributes.Linkable
                        ),
                    SessionNotesAdjustmentType.UpDown =>
                        new UpDownSessionNotesAdjustmentDetails
                        (
                            feature: attributes.Feature,
                            localizedAdjustmentName: description.Description,
                            normalizedAdjustmentName: description.NormalizedDescription,
                            resetByCategory: attributes.ResetByCategory,
                            resetByCategoryFunc: attributes.ResetByCategoryFunc,
                            category: attributes.Category,
                            presetIndex: presetIndex,
                            alwaysNote: attributes.AlwaysNote,
                            linkable: attributes.Linkable,
                            deltaLabelStringKey: attributes.DeltaLabelKey,
                            deltaMultiplier: attributes.DeltaMultiplier
                        ),
                    SessionNotesAdjustmentType.PresetMoveCopy =>
                        new PresetMoveCopySessionNotesAdjustmentDetails(attributes.Category),
                    _ =>
                        new SessionNotesAdjustmentDetails
                        (
                            feature: attributes.Feature,
                            localizedAdjustmentName: description.Description,
                            normalizedAdjustmentName: description.NormalizedDescription,
                            resetByCategory: attributes.ResetByCategory,
                            resetByCategoryFunc: attributes.ResetByCategoryFunc,
                            category: attributes.Category,
                            presetIndex: presetIndex,
                            alwaysNote: attributes.AlwaysNote,
                            linkable: attributes.Linkable
                        ),
                };
            }

            // Same rule as the other overload: no table entry means null, whatever description was
            // passed in.
            return null;
        }
    }
}
