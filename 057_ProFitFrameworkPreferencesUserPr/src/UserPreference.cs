/*
 * Names each stored user preference by a fixed integer value, covering display options, regional
 * settings, fitting formulas and their targets, report headers, device guide tips, Auto REM and
 * streaming defaults. Members after SRPVideoBackgroundBlur either take new values above 107 or are
 * set equal to an earlier member, so the second name refers to the same preference as the first.
 * Comparisons, dictionary keys and stored integers see such aliases as one preference, since only
 * the value tells members apart.
 */
using ProFit.Framework.Configuration;

namespace ProFit.Framework.Preferences.UserPreferences
{
    /// <summary>
    /// Each value is written out explicitly, so inserting or reordering members never shifts the
    /// values of the others; only editing a number does.
    /// </summary>
    public enum UserPreference
    {
        /// <summary>
        /// Numbering starts at 1, so default(UserPreference), the value of an unassigned field, is
        /// 0 and matches no member.
        /// </summary>
        DisplayThresholdsOnSplGraph = 1,
        DisplayShadingOnSplGraph = 2,
        DefaultGraphicalView = 3,
        Region = 4,
        Country = 5,
        TargetAudience = 6,
        Locale = 7,
        DisplayMaxOutputCurve = 8,
        LaunchMediaPlayerAutomatically = 9,
        ExperienceManagerDefaultLevel = 10,
        ApplyDefaultExperienceLevelAtBestFit = 11,
        MuteDeviceAutomatically = 12,
        OnDemandURL = 13,
        TrackUsageData = 14,
        HearingAidLockCode = 15,
        VoiceLanguageGeneral = 16,
        ShowPatientNamesInToast = 17,

        SupportDownUpUserControl = 18,
        SupportLeftRaiseRightLowerUserControl = 19,
        SupportSprinklerIncreaseUserControl = 20,

        OneWayMemoryLinking = 21,

        SaveFastData = 22,

        RemoteCloudProgramming = 23,

        ApplyAutoGainAdjust = 24,
        ModifyReserveGainWithoutPrompting = 25,

        TargetLevelSoft = 26,
        TargetLevelMedium = 27,
        TargetLevelLoud = 28,

        /// <summary>
        /// Fitting formula members take values from 29 to 35; FittingFormulaNALNL3 comes later at
        /// 103, outside this run.
        /// </summary>
        FittingFormulaWFA = 29,
        FittingFormulaDSLIO5 = 30,
        FittingFormulaNALR = 32,
        FittingFormulaNALNL2 = 33,
        FittingFormulaSHA = 34,
        FittingFormulaGenesis = 35,

        DefaultFittingFormula = 36,
        NonDefaultFittingFormula = 37,

        TargetInputStimulus = 38,

        BinauralCorrection = 39,
        AirboneGapCorrection = 40,

        BestFitPerformedOnFittingFormulaChange = 41,

        DSLv5Audiometry = 42,
        DSLv5UsenHL = 43,
        DSLv5nHLeHLConversion = 44,

        EnableAutoAcclimatizationAltCurveMode = 45,

        IgnoreFittingFormulaConflictFlag = 46,
        IgnoreFittingFormulaConflictFlagUseDefault = 47,

        DisplayAudiometricThresholdsForSoundView = 48,
        DisplaySoftTargetResponseForSoundView = 49,
        DisplayAverageTargetResponseForSoundView = 50,
        DisplayLoudTargetResponseForSoundView = 51,
        DisplayMaxOutputForSoundView = 52,

        ReportHeaderSelectedOption = 53,
        ReportHeaderImageFile = 54,

        /// <summary>
        /// The four header text lines take consecutive values 55 to 58.
        /// </summary>
        ReportHeaderTextLine1 = 55,
        ReportHeaderTextLine2 = 56,
        ReportHeaderTextLine3 = 57,
        ReportHeaderTextLine4 = 58,

        ReportHeaderIncludePatientName = 59,
        ReportHeaderIncludeSessionDate = 60,
        ReportHeaderIncludePatientDateOfBirth = 61,

        //Device Guide
        DeviceGuideTipsForSuccessText1 = 62,
        DeviceGuideTipsForSuccessText2 = 63,
        /// <summary>
        /// Tip text n and its include flag n sit 8 apart, e.g. DeviceGuideTipsForSuccessText3 is 64
        /// and DeviceGuideTipsForSuccessInclude3 is 72.
        /// </summary>
        DeviceGuideTipsForSuccessText3 = 64,
        DeviceGuideTipsForSuccessText4 = 65,
        DeviceGuideTipsForSuccessText5 = 66,
        DeviceGuideTipsForSuccessText6 = 67,
        DeviceGuideTipsForSuccessText7 = 68,
        DeviceGuideTipsForSuccessText8 = 69,

        DeviceGuideTipsForSuccessInclude1 = 70,
        DeviceGuideTipsForSuccessInclude2 = 71,
        DeviceGuideTipsForSuccessInclude3 = 72,
        DeviceGuideTipsForSuccessInclude4 = 73,
        DeviceGuideTipsForSuccessInclude5 = 74,
        DeviceGuideTipsForSuccessInclude6 = 75,
        DeviceGuideTipsForSuccessInclude7 = 76,
        DeviceGuideTipsForSuccessInclude8 = 77,
        
        IgnoreSerialNumberList = 78,

        //Auto REM
        AutoREMSelectedIMCServer = 79,
        /// <summary>
        /// Auto REM settings run from 80 to 86 after the selected server at 79;
        /// AutoREMMPOSweepLevel joins them later at 102.
        /// </summary>
        AutoREMIncludeSoftInputLevel = 80,
        AutoREMIncludeLoudInputLevel = 81,
        AutoREMMaxSoundLevel = 82,
        AutoREMScanForVerifits = 83,
        AutoREMIPAddressFrom = 84,
        AutoREMIPAddressTo = 85,
        AutoREMSelectedToolStimulus = 86,

        DefaultFineTuningToAdvancedView = 87,
        DefaultFineTuningForOpal2TablesVsSliders = 88,

        DefaultAudioSource = 89,
        DefaultVideoSource = 90,
        DefaultFeedbackCancellerOptimizeAcousticModel = 91,
        DefaultAutoOnOff = 93,

        PinNavMenu = 94,

        DefaultStreamingFineTuningSlidersView = 95,
        DefaultStreamingIsQuickFit = 96,
        DefaultAudioOutputDevice = 97,
        ShowFeedbackCancellerInstructionMessage = 98,
        AutomaticallyTargetMatchStreamedResponses = 99,

        SessionNotesExportPath = 100,
        EnableHardwareAcceleration = 101,

        AutoREMMPOSweepLevel = 102,

        FittingFormulaNALNL3 = 103,

        SessionNotesIncludeHearingAidInfo = 104,

        SRPVideoBackgroundBlur = 107,

        // The controller creation and the reset to factory settings (111) read the air-bone gap correction percentage of
        // their target preferences under these names.
        appPrefsFitLevelPercentageMPO = AirboneGapCorrection,
        /// <summary>
        /// Both aliases equal 40, so TargetPreference == AirboneGapCorrection is true, and ToString
        /// on 40 may return any name sharing that value, not necessarily the one written in code.
        /// </summary>
        TargetPreference = AirboneGapCorrection,

        // The fitting-target facade (047) monitors these.
        AdvancedPitchTarget = 108,
        RememberMostRecentAdvancedPitchSetting = 109,
        LoudnessTarget = 110,
        /// <summary>
        /// These take new values 111 to 117 and alias no FittingFormula member;
        /// FormulaDSLv5DefaultValue is 112, distinct from DefaultFittingFormula at 36.
        /// </summary>
        FormulaDSLv5ButtonValue = 111,
        FormulaDSLv5DefaultValue = 112,
        FormulaDSLv5NALButtonValue = 113,
        FormulaDSLv5NALDefaultValue = 114,
        FormulaDSLv5PassivEarSidedButtonValue = 115,
        FormulaDSLv5PassivEarSidedDefaultValue = 116,
        FormulaDSLv5PermanentSidedButtonValue = 117,

        // ...and the formula preferences under their short names.
        FormulaDSL = FittingFormulaDSLIO5,
        /// <summary>
        /// Each short name holds its long form's value: FormulaNALR is 32, ShowFFNL2 is 33 and
        /// ShowFFNL3 is 103.
        /// </summary>
        FormulaNALR = FittingFormulaNALR,
        DefaultFormula = DefaultFittingFormula,
        ShowFFNL2 = FittingFormulaNALNL2,
        ShowFFNL3 = FittingFormulaNALNL3,

        // The model and target parameters (065) watch the binaural correction, the ABR mode and the transducer of each side
        // under these names; one stored preference holds each (the transducer type is one for both sides).
        BinauralCorrectionOn = BinauralCorrection,
        ABR_Use_nHL = DSLv5UsenHL,
        DSLv5_Left_TransducerID = DSLv5Audiometry,
        /// <summary>
        /// With both sides at 42, a switch cannot list DSLv5_Left_TransducerID and
        /// DSLv5_Right_TransducerID as separate cases, because the compiler rejects duplicate case
        /// values.
        /// </summary>
        DSLv5_Right_TransducerID = DSLv5Audiometry,

        // 052: members the MVC controllers and models name (the two target preferences the session deserializer reads)
        EarSelectDefaultChan1 = BinauralCorrection,
        /// <summary>
        /// EarSelectDefaultChan1 equals 39 like BinauralCorrectionOn, and MainDefaultChan1 equals
        /// 40 like TargetPreference, so a store keyed by this enum treats each group as one entry.
        /// </summary>
        MainDefaultChan1 = AirboneGapCorrection,

        // 042 Commands/Directors: names the commands and directors use
        ConnectionType = 118,
        /// <summary>
        /// The values 118 to 123 lie above every earlier number, so none of these members aliases
        /// an existing preference.
        /// </summary>
        UseRealEarFile = 119,
        UserInterfaceExperience = 120,
        RightClickTalnomexInformationMessageDisplayed = 121,

        // 023 (CloudDatabaseEnvironmentManager): the cloud database the user prefers
        PreferredCloudDatabase = 122,

        // 105 Toast: the preference the wireless detected devices view watches
        MediaPlayerByStartIndex = 123,
    }
}
