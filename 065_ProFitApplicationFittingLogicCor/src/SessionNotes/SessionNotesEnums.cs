namespace ProFit.Application.FittingLogicCore.SessionNotes
{
    /// <summary>
    /// Supported features or product settings for session notes.
    /// </summary>
    public enum SessionNotesFeature
    {
        /// <summary>
        /// Unknown or no feature.
        /// </summary>
        Unknown,

        /// <summary>
        /// Global adjustments.
        /// </summary>
        GlobalAdjustments,

        /// <summary>
        /// Quick fit fine tuning.
        /// </summary>
        QuickFitFineTuning,

        /// <summary>
        /// Tracking for additional quick fit settings interaction.
        /// </summary>
        QuickFit,

        /// <summary>
        /// Top-level fine tuning.
        /// </summary>
        FineTuning,

        /// <summary>
        /// Feedback cancellation.
        /// </summary>
        FeedbackCanceller,

        /// <summary>
        /// User controls.
        /// </summary>
        UserControls,

        /// <summary>
        /// CROS/BiCROS.
        /// </summary>
        CrosBiCros,

        /// <summary>
        /// Experience.
        /// </summary>
        Experience,

        /// <summary>
        /// Programs.
        /// </summary>
        Programs,

        /// <summary>
        /// Indicators.
        /// </summary>
        Indicators,

        /// <summary>
        /// Sound manager.
        /// </summary>
        SoundManager,

        /// <summary>
        /// Data Log.
        /// </summary>
        DataLog,

        /// <summary>
        /// Audio streaming.
        /// </summary>
        AudioStreaming,

        /// <summary>
        /// LE Audio and slot-based accessories.
        /// </summary>
        Accessories,

        /// <summary>
        /// Frequency Lowering.
        /// </summary>
        FrequencyLowering,

        /// <summary>
        /// Tinnitus P4.
        /// </summary>
        Tinnitus,

        /// <summary>
        /// Verify Comfort.
        /// </summary>
        VerifyComfort,

        /// <summary>
        /// Self-check tool.
        /// </summary>
        SelfCheck,

        // 065: the session note table's feedback is the feedback canceller, and its other groups
        Feedback = FeedbackCanceller,
        AdvancedFit = 20,
        DiscretionaryOverride,
        Environment,
        Fitting,
        HearingAid,
        MagicWand,
        ManagingPrograms,
        SoundCheck,
        TargetMatch,
        Trim,
        Wireless,

        // 065 (SessionNotes): the feature the adjustment engine leaves untracked; no table entry sets it
        ProgramAssignment,

        // 096 (fitting views): the streaming quick fit and the ear information form its settings file notes under
        AudioStreamingQuickFit,
        MECO_EarInformationForm,
        // 096 SelfCheck: the self check's session note
        SelfDiagnosis,
    }


    /// <summary>
    /// Supported session note adjustments.
    /// </summary>
    public enum SessionNotesAdjustment
    {
        /// <summary>
        /// Default no value.
        /// </summary>
        Undefined,

        /// <summary>
        /// Meco occlusion adjustment.
        /// </summary>
        MecoOcclusion,

        /// <summary>
        /// Meco low Hz adjustment.
        /// </summary>
        MecoLowHz,

        /// <summary>
        /// Meco high Hz adjustment.
        /// </summary>
        MecoHighHz,

        /// <summary>
        /// Meco gain adjustment.
        /// </summary>
        MecoGain,

        /// <summary>
        /// Meco output adjustment.
        /// </summary>
        MecoOutput,

        /// <summary>
        /// Meco all Hz adjustment.
        /// </summary>
        MecoAllHz,

        /// <summary>
        /// Meco bass adjustment.
        /// </summary>
        MecoBass,

        /// <summary>
        /// Meco mid adjustment.
        /// </summary>
        MecoMid,

        /// <summary>
        /// Meco treble adjustment.
        /// </summary>
        MecoTreble,

        /// <summary>
        /// Meco fine tuning adjustment.
        /// </summary>
        MecoFineTuning,

        /// <summary>
        /// Audio streaming low Hz adjustment.
        /// </summary>
        AudioStreamingLowHz,

        /// <summary>
        /// Audio streaming gain adjustment.
        /// </summary>
        AudioStreamingGain,

        /// <summary>
        /// Audio streaming high Hz adjustment.
        /// </summary>
        AudioStreamingHighHz,

        /// <summary>
        /// Audio streaming output adjustment.
        /// </summary>
        AudioStreamingOutput,

        /// <summary>
        /// Audio streaming fine tuning adjustment.
        /// </summary>
        AudioStreamingFineTuning,

        /// <summary>
        /// Receiver type.
        /// </summary>
        ReceiverType,

        /// <summary>
        /// Vent size.
        /// </summary>
        VentSize,

        /// <summary>
        /// Tube size.
        /// </summary>
        TubeSize,

        /// <summary>
        /// Earpiece.
        /// </summary>
        Earpiece,

        /// <summary>
        /// Earbud.
        /// </summary>
        Earbud,

        /// <summary>
        /// Feedback canceller.
        /// </summary>
        FeedbackCanceller,

        /// <summary>
        /// Mid frequency management.
        /// </summary>
        MidFrequencyManagement,

        /// <summary>
        /// Feedback cancellation mode.
        /// </summary>
        FeedbackCancellationMode,

        /// <summary>
        /// Gestures.
        /// </summary>
        Gesture,

        /// <summary>
        /// Gestures.
        /// </summary>
        GestureE2E,

        /// <summary>
        /// Volume control range.
        /// </summary>
        VolumeControlRange,

        /// <summary>
        /// Volume control step size.
        /// </summary>
        VolumeControlStepSize,

        /// <summary>
        /// Tinnitus output range.
        /// </summary>
        TinnitusOutputRange,

        /// <summary>
        /// Tinnitus step size.
        /// </summary>
        TinnitusStepSize,

        /// <summary>
        /// Reset level on program change.
        /// </summary>
        ResetLevelsOnProgramChange,

        /// <summary>
        /// Edge Mode+ Adaptation.
        /// </summary>
        EdgeModePlusAdaptation,

        /// <summary>
        /// Double tap.
        /// </summary>
        DoubleTapSensitivity,

        /// <summary>
        /// Manage phone calls.
        /// </summary>
        ManagePhoneCalls,

        /// <summary>
        /// Power-on delay.
        /// </summary>
        PowerOnDelay,

        /// <summary>
        /// DTMF touch tone remote control.
        /// </summary>
        DTMFTouchToneRemoteControlEnable,

        /// <summary>
        /// HFTD touch tone remote control.
        /// </summary>
        HFTDTouchToneRemoteControlEnable,

        /// <summary>
        /// Always on Edge Mode+ Adaptation.
        /// </summary>
        AlwaysOnEdgeModePlus,

        /// <summary>
        /// CROS/BiCROS mode.
        /// </summary>
        CrosBiCrosMode,

        /// <summary>
        /// CROS balance control.
        /// </summary>
        BiCrosBalanceControl,

        /// <summary>
        /// Patient experience level.
        /// </summary>
        PatientExperienceLevel,

        /// <summary>
        /// Environment change.
        /// </summary>
        EnvironmentChange,

        /// <summary>
        /// Program 4 in rotation.
        /// </summary>
        IncludeProgramFourInRotation,

        /// <summary>
        /// Custom user Program for user environment control.
        /// </summary>
        IncludeCustomProgramInRotation,

        /// <summary>
        /// Mic attenuation.
        /// </summary>
        MicAttenuation,

        /// <summary>
        /// Sound manager.
        /// </summary>
        SoundManager,

        /// <summary>
        /// Motion optimization in sound manager.
        /// </summary>
        MotionOptimization,

        /// <summary>
        /// Indicators on/off.
        /// </summary>
        Indicators,

        /// <summary>
        /// Indicator level.
        /// </summary>
        IndicatorLevel,

        /// <summary>
        /// Automatic indicator level change.
        /// </summary>
        AutomaticIndicatorLevelChange,

        /// <summary>
        /// Indicator language.
        /// </summary>
        IndicatorLanguage,

        /// <summary>
        /// Indicator lights.
        /// </summary>
        IndicatorLights,

        /// <summary>
        /// Data log.
        /// </summary>
        DataLog,

        /// <summary>
        /// Reset data log.
        /// </summary>
        ResetDataLog,

        /// <summary>
        /// Frequency lowering - Toggle.
        /// </summary>
        FrequencyLowering,

        /// <summary>
        /// Frequency lowering - Bandwidth.
        /// </summary>
        FrequencyLoweringBandwidth,

        /// <summary>
        /// Frequency lowering - Gain.
        /// </summary>
        FrequencyLoweringGain,

        /// <summary>
        /// Tinnitus - Stimulus shape.
        /// </summary>
        TinnitusStimulusShape,

        /// <summary>
        /// Tinnitus - Modulation Rate.
        /// </summary>
        TinnitusStimulusModulationRate,

        /// <summary>
        /// Tinnitus - Microphone.
        /// </summary>
        TinnitusMicrophone,

        /// <summary>
        /// Tinnitus - Fine-Tuning.
        /// </summary>
        TinnitusFineTuning,

        /// <summary>
        /// LE Audio Accessories.
        /// </summary>
        LEAudioAccessories,

        /// <summary>
        /// LE Audio Accessories Saved/Restore.
        /// </summary>
        LEAudioAccessoriesPersistsAcrossBestFit,

        /// <summary>
        /// Slot Based Accessories.
        /// </summary>
        SlotBasedAccessories,

        /// <summary>
        /// Slot Based Accessories Saved/Restore.
        /// </summary>
        SlotBasedAccessoriesPersistsAcrossBestFit,

        /// <summary>
        /// Aid microphone level during streaming.
        /// </summary>
        AidMicrophoneLevelDuringStreaming,

        /// <summary>
        /// Aid microphone level during nuance streaming.
        /// </summary>
        AidMicrophoneLevelDuringNuanceStreaming,

        /// <summary>
        /// Aid microphone level during phone streaming.
        /// </summary>
        AidMicrophoneLevelDuringPhoneStreaming,

        /// <summary>
        /// PhoneAid Equalizer.
        /// </summary>
        PhoneEqualizer,

        /// <summary>
        /// Apple phone call streaming equalizer.
        /// </summary>
        ApplePhoneCallStreamingEqualizer,

        /// <summary>
        /// Verify Comfort.
        /// </summary>
        VerifyComfort,

        /// <summary>
        /// Scif Mode.
        /// </summary>
        ScifMode,

        /// <summary>
        /// Bluetooth Communication.
        /// </summary>
        BluetoothCommunication,

        /// <summary>
        /// Auto Sleep.
        /// </summary>
        AutoSleep,

        /// <summary>
        /// Preset Move.
        /// </summary>
        PresetMove,

        /// <summary>
        /// Preset Copy.
        /// </summary>
        PresetCopy,

        /// <summary>
        /// Measure after REM Target Match.
        /// </summary>
        REMTargetMatch_NewMeasurement,

        /// <summary>
        /// Adjust after REM Target Match.
        /// </summary>
        REMTargetMatch_Adjust,

        /// <summary>
        /// Clear REM Target Match. 
        /// </summary>
        ClearREMTargetMatch,

        /// <summary>
        /// Run Auto-Fit.
        /// </summary>
        RunAutoFit,

        /// <summary>
        /// Clear Auto-Fit.
        /// </summary>
        ClearAutoFit,

        // 065: the adjustments the session note table names, in the table's order;
        // an entry a caller records under a declared name is an alias of it (the graphical fine tuning's bands, whose text
        // the caller gives, the experience level, data logging, the tinnitus table's up/down)
        MecoFrequencyBand = MecoFineTuning,
        AudioStreamingFrequencyBand = AudioStreamingFineTuning,
        FittingBestFit = 83,
        FittingTargetMatch,
        FittingExperienceLevel = PatientExperienceLevel,
        FittingRunTargetAssistant = 86,
        FittingQuickFit,
        FeedbackManagement,
        FeedbackWhistleBlock,
        // the feedback canceller's state note (the watcher's)
        FeedbackCancellation = FeedbackCanceller,
        AdvancedMoveCopy = 91,
        AdvancedMecoMicType,
        AdvancedSoundleveling,
        AdvancedDirectionalMic,
        AdvancedAutoPhoneTest,
        AdvancedSpecStyle,
        AdvancedDataLogging = DataLog,
        AdvancedMicNoiseReduction = 98,
        AdvancedShowHideOptions,
        AdvancedProgramOptions,
        AdvancedMicType,
        AdvancedVirtualTympanometry,
        AdvancedEarEqualization,
        AdvancedMicSeamlessSwitching,
        TrimBass,
        TrimTreble,
        MagicWandGain,
        HearingAidChange,
        HearingAidPair,
        HearingAidOutput,
        HearingAidAdvanced,
        WirelessHearingAid,
        WirelessCommPcff,
        TinnitusEnable,
        TinnitusInvert,
        TinnitusLowFreq,
        TinnitusHighFreq,
        TinnitusGain = TinnitusFineTuning,
        SoundCheckRun = 119,
        SoundCheck,
        EnvironmentReset,
        EnvironmentReduction,
        GroupDiscretionaryOverrideAssist,
        GroupDiscretionaryOverrideAssistOff,
        GroupDiscretionaryOverrideAssistOn,
        GroupDiscretionaryOverrideGain,
        ManageProgramAdd,
        ManageProgramRemove,
        ManageProgramAddToSet,
        ManageProgramProperties,
        ManageProgramDisable,
        ManageProgramEnable,
        ManageProgramRename,
        ManageProgramReorder,
        ManageProgramDefault,
        TargetMatchGain,
        FittingMagicWand,
        FittingAdvanced,
        FittingABComparison,
        FittingRestoreSession,
        FittingRestoreProgram,
        FittingRestoreDefaults,
        FittingRestoreHearingAid,
        FittingRestoreEnvironment,

        // 042 Commands/Directors: names the commands and directors use
        MeasuredRealEar = 145,
        REM_ContinueWithPriorResults = 146,
        REM_FromUnaidedRealEarWizard = 147,

        // 096 (fitting views): the adjustments its view models file notes under
        AccessoryEqualizerPosition,
        AdaptiveTuningModeChange,
        AdjustmentGainAccIsEnabled,
        AlwaysOnAdaptiveTuningChange,
        ClientHasDocumentationPermittingSecondaryUseOfDevice,
        ColorControl,
        // the environment mediators' change, the fine tuning (streaming: FirstFit) and the quick fit's controls are the table's
        // (by the channels each quick-fit control moves: low, high, all gains, max output, soft gains, music bass/mid/treble)
        EnvironmentAdjustment = EnvironmentChange,
        FavoriteButtonAction = 155,
        FavoriteButtonSetting,
        FineTune = MecoFineTuning,
        FineTuningAdjustment = MecoFineTuning,
        FineTuningStarMirrorSignalNormal = 159,
        FirstFit = AudioStreamingFineTuning,
        FittingCheckContextualUIPhoneCall = 161,
        Gain = MecoHighHz,
        GainMid = 163,
        High,
        Low = MecoLowHz,
        MaxOutput = MecoOutput,
        MaxOutputLoud = 167,
        MaxOutputQuiet,
        MicrophoneEqualizerSetting,
        ModelingVent,
        MusicGainHigh = MecoTreble,
        MusicGainLow = MecoBass,
        MusicGainMid = MecoMid,
        OcclusionControl = MecoOcclusion,
        OcclusionSoft = MecoAllHz,
        OverallGainQuiet = MecoGain,
        PatientBleBlocked = 177,
        PhoneSupport,
        StepSize,
        TinnitusRelief,
        TinnitusStimulusMode,
        VolumeControlAdjustment,
        // 096 Indicators: the indicator adjustments (no table entry: no session note)
        IndicatorEnabled,
        IndicatorGroupLevel,
        PresetIndicatorAdjustment,
        SpeechAlertToneAdjustment,
        GlobalIndicatorsEnableLevelChange,
        GlobalIndicatorsVoiceLanguage,
        GlobalIndicatorsLedsEnabled,

        // 096 AcousticAnalyzer: a position adjustment of a sound class
        GenericPositionAdjustment,

        // 096 AcousticAnalyzer: the sound manager's motion based optimization switch
        EnableMotionBasedOptimization = 191,
    }

    /// <summary>
    /// Supported session note adjustment types.
    /// </summary>
    public enum SessionNotesAdjustmentType
    {
        /// <summary>
        /// Default no value.
        /// </summary>
        Undefined,

        /// <summary>
        /// Startup to end.
        /// </summary>
        BeforeAfter,

        /// <summary>
        /// Up and down adjustment count.
        /// </summary>
        UpDown,

        /// <summary>
        /// Move and copy.
        /// </summary>
        PresetMoveCopy,

        // 065: the session note table's general adjustments
        General,
    }

    /// <summary>
    /// Enum for which direction to move one step on the fine tuning level or the line item level.
    /// </summary>
    public enum UpDownSessionAdjustmentType
    {
        /// <summary>
        /// Increment fine tuning level.
        /// </summary>
        Increment,

        /// <summary>
        /// Decrement fine tuning level.
        /// </summary>
        Decrement,

        // 065: up and down
        Up = Increment,
        Down = Decrement,
    }
}
