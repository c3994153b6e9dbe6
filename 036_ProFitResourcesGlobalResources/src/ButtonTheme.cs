/*
 * Lists every themed button kind in one enum, with None at zero, so a field left unset or built
 * with default(ButtonTheme) holds None. No member has an explicit number, so each one takes the
 * previous value plus one in declaration order: ToolbarClient is 1, ToolbarMediaPlayer 7 and
 * AudiometerNorth 8. Blank lines and comments only group members for the reader and change no
 * value, so inserting a member anywhere but the end renumbers every member after it.
 */
using System.Reflection;

namespace ProFit.Resources.GlobalResources
{
    [Obfuscation(Exclude = true)]
    public enum ButtonTheme
    {
        None = 0,

        ToolbarClient,
        ToolbarAudiogram,
        ToolbarFileNew,
        ToolbarFileOpen,
        ToolbarFileSave,
        ToolbarPrint,
        ToolbarMediaPlayer,

        /// <summary>
        /// The direction suffixes are separate members, not parts that can be combined. Values run
        /// in sequence rather than as bit flags, so ToolbarClient | ToolbarAudiogram gives 3, which
        /// is ToolbarFileNew.
        /// </summary>
        AudiometerNorth,
        AudiometerSouth,
        AudiometerEast,
        AudiometerWest,
        AudiometerCenter,
        AudiometerCounsel,

        BestFitBinaural,
        BestFitLeft,
        BestFitRight,

        CaptureCurveSnapshot,
        CaptureCurveTimeline,
        CaptureCurveDelete,

        Information,
        
        DemoRoomSideBinaural,
        DemoRoomSideLeft,
        DemoRoomSideRight,

        CurrentSettingString,

        OmniTab,
        DirectionalTab,
        MemoryTab,
        AllMemoryTab,

        Checkmark,

        MuteLeft,
        MuteRight,

        Program,
        ProgramNow,
        BackToSelection,

        /// <summary>
        /// Each side and each on or off state is its own member, so code that chooses among them
        /// must pick a whole value, for example MediaPlayerRecordOn (37) or MediaPlayerRecordOff
        /// (38).
        /// </summary>
        MediaPlayerPauseEast,
        MediaPlayerPlayEast,
        MediaPlayerRecordOn,
        MediaPlayerRecordOff,
        MediaPlayerStopOn,
        MediaPlayerStopOff,
        MediaPlayerPauseWest,
        MediaPlayerPlayWest,

        ExpandingSmallRightEast,
        ExpandingSmallRightSouth,
        ExpandingSmallRightWest,
        ExpandingSmallRightNorth,
        ExpandingSmallLeftEast,
        ExpandingSmallLeftSouth,
        ExpandingSmallLeftWest,
        ExpandingSmallLeftNorth,

        ExpandingAdjustEast,
        ExpandingAdjustWest,
        ExpandingAdjustSouth,
        ExpandingAdjustNorth,

        FittingRight,
        FittingLeft,
        FittingBinaural,

        StandardUp,
        StandardDown,

        RealTimeDisplay,
        MemoryButton,

        FeedbackCancel,
        OcclusionManagement,

         SelectionScrollLeft,
        SelectionScrollRight,

        ToolbarGraph,
        ToolbarDemoRoom,

        SetGainBelowMSG,

        // SoundView
        SoundViewPlay,
        /// <summary>
        /// The SoundView group starts at SoundViewPlay just above. Group comments mark ranges only
        /// for readers and give the compiler no boundary to check against.
        /// </summary>
        SoundViewPause,
        SoundViewCaptureStillQuarterRound,
        SoundViewCaptureMovieQuarterRound,
        SoundViewDisplayQuarterRound,
        SoundViewViewQuarterRound,
        SoundViewViewCaptures,
        SoundViewCaptureStillPill,
        SoundViewCaptureMoviePill,
        SoundViewSpeechMapWizard,
        SoundViewSpeechMapWizardLarge,
        SoundViewCaptureDelete,

        RealEarMeasurement,
        SelfDiagnostics,
        ResetDataLog,
        ReminderTone,

        VoiceLanguage,

        CopyREMRightToLeft,
        CopyREMLeftToRight,

        DropScreenExpanded,
        DropScreenCollapsed,

        BestFitAutofit,

        InternationalAudioFiles,
        ElectronicOrdering,
        nFusionUpdaterStatus,
        Help,

        // Begin TestModule
        TestLowBattery,
        TestMemoryChange,
        TestReminder,
        TestSelfCheckFail,
        TestSelfCheckPass,
        TestShutdown,
        TestStandby,
        TestTelephone,
        TestVolumeControl,
        // End TestModule

        // Begin ScrollBar
        ScrollBarSmallDown,
        ScrollBarSmallUp,
        ScrollBarSmallIndicator,
        // End ScrollBar

        // Begin UndoRedo button
        Undo,
        Redo,
        UndoRedoHistory,
        // End UndoRedoButton

        NavCollapseClose,
        NavCollapseOpen,

        ToolbarPlayEast,
        ToolbarPauseEast,
        ToolbarRecord,
        ToolbarStop,

        ToolbarFittingFormulaOption,

        ToolbarStarLink,

        TargetMatchSingle,
        TargetMatchAll,
        
        BestFitSingle,
        BestFitAll,

        QuickConnect,
        SessionConnect,

        BestFitExpanded,
        BestFitCollapsed,

        MemoryLink,
        MemoryUnlink,

        IndicatorPref1,

        EarHookFilterGreen,
        EarHookFilterWhite,
        EarHookFilterOpen,
        EarHookFilterUnfiltered,
        EarHookFilterOccluded,

        ChangeReceiver,
        CloseToast,

        GetStartedBack,
        GetStartedForward,
        GetStartedHome,
        GetStartedPrint,
        GetStartedStop,
        /// <summary>
        /// The last member has no trailing comma, so a member appended after it needs one added
        /// here. Appending at the end is the only placement that leaves every existing value
        /// unchanged.
        /// </summary>
        GetStartedUndo
    }
}
