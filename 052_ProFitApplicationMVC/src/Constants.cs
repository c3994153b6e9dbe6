using System.ComponentModel;
using System.Linq;


using ProFit.Framework.UnhandledExceptions;

namespace ProFit.Application.MVC
{
    /// <summary>
    /// Preset audiogram shapes; Separator is listed among the shapes as a value of its own.
    /// </summary>
    public enum AudiogramPresetType
    {
        Unknown,
        Separator,
        Notched,
        CookieBite,
        RisingSevere,
        RisingModerate,
        RisingMild,
        GradFlatSevere,
        GradFlatModerate,
        GradFlatMild,
        SteeplySlopingSevere,
        SteeplySlopingModerate,
        SteeplySlopingMild,
        Precip1500ModSev,
        Precip1500MildMod,
        Precip2000Severe,
        Precip2000MildMod,

        // 013 (WrappedAudiogramPreset): the presets under its names; its notched 500 and 1000 presets are the
        // precipitous 1500 and 2000 ones, as their brush keys (hls__500..., hls__000...) show
        FlatMld = GradFlatMild,
        FlatMod = GradFlatModerate,
        FlatSev = GradFlatSevere,
        FlatNotched = Notched,
        Notched500MildMod = Precip1500MildMod,
        Notched500ModSev = Precip1500ModSev,
        Notched1000MildMod = Precip2000MildMod,
        Notched1000ModSev = Precip2000Severe,
        RisingMod = RisingModerate,
        SteepSlopeMild = SteeplySlopingMild,
        SteepSlopeMod = SteeplySlopingModerate,
        SteepSlopeSevere = SteeplySlopingSevere,
        Cookiebite = CookieBite,

        // 013: no preset, and normal hearing
        None = Unknown,
        Normal = 17,
    }

    public enum CommunicationsViewType
    {
        /// <summary>
        /// The standard version of the Comm View which has both the clipboard and the visual inquiry table in it.
        /// </summary>
        Standard,

        // members the application main part (042) uses
        CommunicationsTemp = 1
    }

    /// <summary>
    /// The different types of counseling tools that are available to the user
    /// </summary>
    public enum CounselingToolsViewType
    {
        /// <summary>
        /// The hearing loss simulator
        /// </summary>
        HearingLossSimulator,

        // 042 Commands/Directors: the simulator command asks for the counseling tools view, the simulator's view
        CounselingTools = HearingLossSimulator,
    }

    /// <summary>
    /// What happens to an object when it is released: nothing, dispose, close, or close and then
    /// dispose.
    /// </summary>
    public enum DisposalRule
    {
        Unknown,
        DoNothing,
        Dispose,
        Close,
        CloseAndDispose,

        // 042 Commands/Directors: an object its owner closes and disposes by an explicit call (the tracker does nothing)
        ExplicitCall = DoNothing,
    }

    /// <summary>
    /// The names of all Fitting Client Features
    /// </summary>
    public enum FittingFeatures
    {
        //Plain Features
        None,

        DemoRoom,
        AutoRealEarMeasurement,
        MultiCurveView,
        OutputView,
        GainView,
        Coupler2CC,
        CouplerNone,
        InputStimulusSpeech,
        InputStimulusSinusoid,
        ShowInputStimulusSelectionInMenu,
        ShowInputStimulusCurves,
        ShowGraphIndicatorButtons,
        SpeechMapping,
        SpeechMappingControls,
        SpeechMappingScreen,
        GraphDisplayModeChange,
        FittingFormulaChange,
        VerifyLoudness,
        DataLog,
        SelfDiagnosis,
        DirectionalDataLog,
        SaveSession,
        BestFit,
        AcousticOptions,
        AudiogramThresholds,
        ResetDataLog,
        InstrumentCopy,
        FrequencyTranslation,
        Accessories,
        AccessoriesLE,
        AudioStreaming,
        Cros,
        AutoFit,
        FeedbackCanceller,
        UserControls,
        MemoryBar,
        PairedWireless,
        SingleMicNoiseReduction,
        MonauralNoiseReduction,
        Tinnitus,
        AutoAcclimatization,
        AcousticAnalyzer,
        CloudFeatures,
        FallManagement,

        // Discrete from WPF Product Features Set
        CloudProgramming,

        // 042 Commands/Directors: the features the commands and directors test (another version's names joined to the declared ones where the
        //  same view is meant)
        AccInstrument,
        AccessFeatures,
        AcousticTraumaRelief,
        Amplification,
        AsymmetricAidSimulation,
        Audiometer,
        AutomaticYourVoice,
        BackupCurrentFitting,
        BasicButtons,
        BatContinue,
        BatteryPerformance,
        BinauralFitting,
        BinauralToggle,
        CalculationWindow,
        CopyFitting,
        Directionality,
        DisplayDialog,
        EMapSyncModeTracking,
        EnvmSupportScreen,
        FeedbackCancellation,
        FeedbackCancellerInitialization,
        FittingGuide,
        FittingSide,
        FocusSettings,
        FreqTransposition,
        FullScreenMode,
        GainAcclimation,
        Gains,
        GoTo,
        HearingAidLoading,
        HearingLossSimulator,
        HideModelWindow,
        InSituMeasurements,
        ListeningScenarios,
        LiveRealEarMeasurement,
        LiveSpeechMapping,
        LocalContextExtensions,
        MPO,
        MemoryCopy,
        MemoryCustomization,
        MiclabInstrument,
        MinimumVolume,
        Modifications,
        NoiseManager,
        OneTouch,
        OptionsSettings,
        PCODSafetyWarning,
        PackageInstrumentDeviceComponent,
        Page1,
        PerceptionModeler,
        PerceptionModelerMultiStateSearch,
        PersonalizeAndSaveSettings,
        PhaseCancellationSimulation,
        Print,
        ProFitButtons,
        ProfitCOD,
        ProgramDropDown,
        QuickFitStreaming,
        RealTime,
        RealTimeAccessory,
        RealTimeCapture,
        RecWavPlay,
        RecordSpeech,
        RemoteFitting,
        ResetCommand,
        Save,
        SelfCheckAdjustment,
        SessionNotes,
        SessionNotesFullview,
        SharedButtons,
        SideButtons,
        SpiralRealEarTest,
        StartCounseling,
        StartTutorial,
        TestBoxButtons,
        TesterButtons,
        TinnitusCustomStimulusPrompt,
        TinnitusNarrowbandNoise,
        TinnitusStimulus,
        ToolBox,
        VentOptimization,
        VisualCueOverlay,
        VolumeControl,
        WindSensitivity,
        DsDataLog = DataLog,
        NotchTuning = FeedbackCanceller,
        BlueTooth_UAF = AutoFit,
        WxSpeechPlus = FrequencyTranslation,
        SelfCheck = SelfDiagnosis,
        // 042 navigation: the accessories screen (the classic and the LE audio accessories), verify and comfort, and the
        //  paired-device settings of the user controls are the features the model answers
        ControlAccessory = Accessories,
        ControlAccessoryControlDevice = AccessoriesLE,
        VerifyAndComfort = VerifyLoudness,
        ShowPairedDeviceSettingsButton = PairedWireless,

        // 096 fitting graphs: the unprocessed audiogram curves are the audiogram's thresholds
        UnprocessedAudiogram = AudiogramThresholds,

        // 042 RealTimeCapture: the speech-mapping button a view offers
        SpeechMappingButton = SpeechMappingControls,
        // 096 UpperGraphs: the average curves display
        AverageCurves = 137,

        // members the application main part (042) uses: the display mode, graphs, couplers and stimuli the model answers
        //  (the real-ear display's Open is no coupler)
        FittingFormula = FittingFormulaChange,
        GainGraph = GainView,
        GraphDisplaySettingValidation = GraphDisplayModeChange,
        GraphIndicator = ShowGraphIndicatorButtons,
        InputStimulus = ShowInputStimulusCurves,
        MultiCurveGraph = MultiCurveView,
        NoiseInputStimulus = InputStimulusSpeech,
        OccludedCoupler = Coupler2CC,
        OpenCoupler = CouplerNone,
        OutputGraph = OutputView,
        SweepInputStimulus = InputStimulusSinusoid,
        // 042 Tools > Clear real-ear targets: the measured real-ear speech is the auto real-ear measurement's
        MeasuredRealEarSpeech = AutoRealEarMeasurement,

        // 096 VerifyComfort, HearingAidTest: binaural sweep centering and the voice feature of the environment manager
        BinauralSweepCentering = 149,
        VoiceIQ = 150,

        // 096 AcousticOptions: the receiver is changed in the acoustic options screen
        ReceiverChange = AcousticOptions,

        // 096 UpperGraphs: the real-ear measurements tab of the upper graphs is the auto real-ear measurement
        UpperGraphsTabRealEarMeasurements = AutoRealEarMeasurement,
    }

    /// <summary>
    /// Stable ids for the main fitting views; the Description text holds each view's display name.
    /// Undefined is -1 and no view uses 0.
    /// </summary>
    public enum FittingViewId
    {
        /// <summary>Represents an undefined or unknown FittingViewId</summary>
        Undefined = -1,

        /// <summary>View containing the features/representation needed to see the part(s) of the Fit that are visible to/easily accssisally by the client</summary>
        [Description("QuickFit")]
        QuickFit = 1,

        /// <summary>View containing the features/representation needed to see and interact with the entire fitting state.</summary>
        [Description("Fine Tuning")]
        FineTuning = 2,

        /// <summary>FBC Simulated Data Selector Dialog selector.</summary>
        [Description("Feedback Canceller")]
        FeedbackCanceller = 3,

        /// <summary>User Controls - Assign User Controls Dialog.</summary>
        [Description("User Controls Assign User Controls")]
        UserControlsAssignUserControls = 4,

        /// <summary>View containing the features/representation needed to see and interact with CrosBicros</summary>
        [Description("CrosBiCros")]
        CrosBiCros = 5,

        /// <summary>View containing the features/representation needed to enter experiential data.</summary>
        [Description("Experience")]
        Experience = 6,

        /// <summary>View containing the features/representation needed to create and manage memories.</summary>
        [Description("Memories")]
        Memories = 7,

        /// <summary>View containing the features/representation needed to enable/configure Indicators.</summary>
        [Description("Indicators")]
        Indicators = 8,

        /// <summary>View containing the features/representation needed to control Environmental Sound Levels.</summary>
        [Description("Sound Manager")]
        SoundManager = 9,

        /// <summary>View containing the features/representation needed to see the current data log for the instrument.</summary>
        [Description("Data Log")]
        DataLog = 10,

        /// <summary>FittingSessionFactory View for accessories.</summary>
        [Description("Accessories")]
        Accessories = 11,

        /// <summary>View containing the features/representation needed to control Frequency Lowering Features.</summary>
        [Description("Frequency Lowering")]
        FrequencyLowering = 12,

        /// <summary>View containing the features/representation needed to control Tinnitus features.</summary>
        [Description("Tinnitus")]
        TinnitusAccordion = 13,

        /// <summary>View containing the features/representation needed to interact with Speech Mapping.</summary>
        [Description("Speech Mapping")]
        SpeechMapping = 14,

        /// <summary>View containing the features/representation needed to initiate entering self-check.</summary>
        [Description("Self Check")]
        SelfCheck = 15,

        /// <summary>View containing the features/representation needed to interact with the entering self-check instruction steps.</summary>
        [Description("Hearing Aid Test")]
        HearingAidTest = 16,

        /// <summary>View containing the features/representation needed to interact with the Audiometer (Program Existing).</summary>
        [Description("Audiometer")]
        Audiometer = 17,

        /// <summary>View containing the features/representation needed to interact with Verify Comfort.</summary>
        [Description("Verify Comfort")]
        VerifyComfort = 18,

        /// <summary>View containing the features/representation needed to interact with TeleHear.</summary>
        [Description("TeleHear")]
        TeleHear = 19,

        /// <summary>View containing the features/representation needed to interact with Troubleshooting.</summary>
        [Description("Troubleshooting")]
        Troubleshooting = 20,

        /// <summary>View containing the features/representation needed to interact with and view the Fitting Summary (Counsel).</summary>
        [Description("Fitting Summary")]
        FittingSummary = 21,

        /// <summary>
        /// Audio streaming view.
        /// </summary>
        [Description("Audio Streaming")]
        AudioStreaming = 22,

        /// <summary>User Controls - Power On Delay Dialog.</summary>
        [Description("User Controls Power On Delay")]
        UserControlsPowerOnDelay = 23,

        /// <summary>View containing the features/representation needed to interact with SessionNotes.</summary>
        [Description("Session Notes")]
        SessionNotes = 24,

        /// <summary>
        /// Auto fit view.
        /// </summary>
        [Description("Auto Fit")]
        AutoFit = 25,

        // 105 Navigation: the navigation rail's and toolbar's views of another version (joined where a declared view is the same)
        Tinnitus = TinnitusAccordion,
        DataLogging = DataLog,
        Programs = Memories,
        SessionNotesQuickEntry = SessionNotes,
        Initial = QuickFit,
        Duplicate = Indicators,
        StartFitting = QuickFit,
        ProductSelection = 27,
        Surveys = 28,
        Connect = 29,
        OutputSettings = 30,
        FittingLinks = FineTuning,
        NoticeBoard = 32,
        FittingRules = 33,
        RealEarVerification = 34,
        RealAcoustics = 35,
        Telecoil = 36,
        Documents = SessionNotes,

        // 042 DataContextServiceProvider: its navigation commands ask for the declared views under these names
        AudioStreamingSoundView = AudioStreaming,
        Cros = CrosBiCros,
        ExperienceManager = Experience,
        FrequencyTranslation = FrequencyLowering,
        PatientToolsSelfCheckView = SelfCheck,
        UserControls = UserControlsAssignUserControls,
        UserControlsIndicators = Indicators,
        UserControlsSoundManager = SoundManager,
        UserMemory = Memories,
        WirelessConfigurationAccessoriesView = Accessories
    }

    /// <summary>
    /// All views and dialogs the fitting client can show. The numbers are explicit and gap-free
    /// from 0 to 74, so a new entry takes the next number and existing numbers stay as they are.
    /// </summary>
    public enum FittingViewType
    {
        Default = 0,

        QuickFit = 1,
        ExperienceManager = 2,
        FrequencyTranslation = 3,

        Audiometer = 4,
        Band = 5,
        Channel = 6,
        VolumeControl = 7,
        Features = 8,
        FeatureValidation = 9, // Primarily for Dev Unit Testing

        WpfFeatures = 10, // Special case - temporarily used for testing
        SoundView = 11,
        Indicators = 12,
        MemoriesStandard = 13,

        VerifyComfort = 14,
        MemoriesAdvanced = 15,
        ExpertAssistant = 16,
        Memories = 17,
        FittingSummary = 18,

        FineTuningHeader = 19,
        FineTuning = 20,
        FineTuningTables = 21,
        MusicFineTuningTables = 22,
        DataLog = 23,
        TestMode = 24,
        WirelessConfigurationAccessories = 25,
        LEAudioAccessories = 26,

        Welcome = 27,
        RetrieveSession = 28,
        TinnitusAccordion = 29,

        FeedbackCanceller = 30,
        UserControlsAssignUserControls = 31,
        UserControlsPowerOnDelay = 32,

        CrosBiCros = 33,
        PatientTools = 34,  // Parent view for the Counseling windows
        TeleHear = 35, // TeleHear session

        // FT Selection Views
        AudioStreaming = 36,

        AudioStreamingFineTuningTables = 37, // Fine Tuning tables view -- advanced
        AudioStreamingFineTuningSliders = 38, // Simple Slider view -- fitting summary
        AudioStreamingQuickFit = 39, // QuickFit Slider view

        SessionNotes = 40,
        AutoFit = 41,

        /// <summary>Dialog placeholder for unknown dialog content.</summary>
        DialogPlaceHolder = 42,

        /// <summary>Abandoned AFI Corruption Indicator</summary>
        AFI_Corruption = 43,

        /// <summary>For Feature Sensitivity dialog</summary>
        FeatureSensitivity = 44,
        
        /// <summary>For Self Diagnosis dialog</summary>
        SelfDiagnosis = 45,

        /// <summary>
        /// Auto real ear measurement view.
        /// </summary>
        AutoRealEarMeasurement = 46,

        /// <summary>DSLIO Options dialog</summary>
        DSLIOOptions = 47,

        /// <summary>Update Firmware dialog</summary>
        UpdateFirmware = 48,

        /// <summary>Set To Ship Settings dialog</summary>
        SetToShipSettings = 49,

        /// <summary>
        /// Dialogs for resolving conflicts in wireless, indicator and fitting formula settings
        /// share this numbered range.
        /// </summary>
        WirelessSettingConflictResolution = 50,

        IndicatorConflictResolution = 51,

        /// <summary>
        /// Swap fit view.
        /// </summary>
        SwapFit = 52,

        /// <summary>
        /// Acoustic options variants, each for a different point at which the options are opened.
        /// </summary>
        AcousticOptions = 53,
        AcousticOptionsWithRID_StartingFitting = 54,
        AcousticOptionsWithRID = 55,
        AcousticOptionsInitial = 56,
        AcousticOptionsDueToIncompleteReceiverChange = 57,

        /// <summary>
        /// Entry of a hearing aid lock code.
        /// </summary>
        HearingAidLockCodeEntry = 58,

        DeviceAccessSettings = 59,

        FittingFormulaConflictResolution = 60,

        /// <summary>Passive Enhancement Regimen Details</summary>
        SoundEnhancementDetails = 61,

        /// <summary>Details regarind Comfortable Sound Analyzer & Counseling Tips</summary>
        AcousticAnalyzerComfortDetails = 62,

        /// <summary>Details regarind Directional Ambience Analyzer & Counseling Tips</summary>
        AcousticAnalyzerDirectionalityDetails = 63,

        /// <summary>Paris Streaming Accesory Pairing Instructions</summary>
        ParisBluetoothStreamingAccessoryPairingInstructions = 64,

        /// <summary>LE Audio Accesory Pairing Instructions</summary>
        LEAudioAccessoryPairingInstructions = 65,
        
        /// <summary>
        /// Tinnitus fitting wizard.
        /// </summary>
        TinnitusFittingWizard = 66,

        /// <summary>Acriva/Muse FastCompressor detail dialog</summary>
        FastCompressorDetails = 67,
        
        /// <summary>
        /// Update tier dialog.
        /// </summary>
        UpdateTier = 68,

        /// <summary>Mid Frequency Management Settings dialog</summary>
        MidFrequencyManagementSettings = 69,

        /// <summary>SCIF Mode dialog</summary>
        ScifMode = 70,
        
        /// <summary>
        /// Shown when the acoustic model has been updated.
        /// </summary>
        AcousticModelUpdated = 71,

        /// <summary>Bluetooth Communication dialog</summary>
        BluetoothCommunication = 72,

        /// <summary>FBC FT Data Selection Dialog.</summary>
        FbcSimulatedDataSelectorDialog = 73,
        
        /// <summary>Auto Fit Settings dialog.</summary>
        AutoFitSettingsDialog = 74,

        // 052: the views the view-kind extensions test for: the declared fine-tuning, acoustic-options, streaming and
        //  user-controls views
        NoahLinkPairing = FineTuning,
        MusicFineTuning = MusicFineTuningTables,
        RefineFitting = FineTuningTables,
        AcousticOptionsSpeechInNoise = AcousticOptionsWithRID_StartingFitting,
        AcousticOptionsMemory = AcousticOptionsWithRID,
        AcousticOptionsFocus = AcousticOptionsInitial,
        AcousticOptionsMusic = AcousticOptionsDueToIncompleteReceiverChange,
        Streaming = AudioStreaming,
        StreamingTvConnector = AudioStreamingFineTuningTables,
        StreamingRemoteMicrophone = AudioStreamingFineTuningSliders,
        StreamingTableMicrophone = AudioStreamingQuickFit,
        UserControlsRight = UserControlsAssignUserControls,
        UserControlsLeft = UserControlsPowerOnDelay,

        // 042 Commands/Directors: the views the commands and directors name (another version's names joined to the
        //  declared ones; the two director views no declared one is take numbers below 0, as IsDialog counts all above 42)
        TroubleShooting = ExpertAssistant,
        SpeechMapping = SoundView,
        SoundManager = -1,
        HearingAidTest = TestMode,
        SelfCheckOutOfCharger = UserControlsPowerOnDelay,
        ControlAccessoryTool = WirelessConfigurationAccessories,
        ControlAccessoryControlDeviceTool = LEAudioAccessories,
        CERTIFICATION_DATA_TRANSFER_LOGIC = DeviceAccessSettings,
        NormalFine = FineTuning,
        InitialFit = QuickFit,
        Emap = ExperienceManager,
        Cros = CrosBiCros,
        Tinnitus = TinnitusAccordion,
        DataLogging = DataLog,
        SelfCheck = -2,
        FV3_UpdateFirmware = UpdateFirmware,
        FV4_UpdateTier = UpdateTier,
        FrequencyLowering = FrequencyTranslation,
        AudioStreamingTool = AudioStreaming,
        FeedbackCancellerTool = FeedbackCanceller,
        SessionNotesTool = SessionNotes,
        VerifyAndComfort = VerifyComfort,
        InstrumentIndicators = Indicators,
        ScifModeView = ScifMode,
        BluetoothCommunicationView = BluetoothCommunication,

        // 105 Navigation: the view a fitting is entered through
        Fitting = Default,

        // 105 SimulateProducts: the simulated fitting is entered through the same view
        SimulateFitting = Default,

        // 042 root/RealTimeCapture: the real-time view is the speech-mapping view (the one the speech-mapping command opens)
        RealTime = SpeechMapping,
        RealTimeView = SpeechMapping,

        // 042 FittingDirectorView/FittingDialogView: the views and dialogs they make, joined to the declared ones the navigators ask for
        AMPOptionsView = AcousticOptionsDueToIncompleteReceiverChange,
        AccessoryPairingView = LEAudioAccessoryPairingInstructions,
        AcousticAnalyzer = SoundManager,
        AcousticAnalyzerDirectionalityDetailsView = AcousticAnalyzerDirectionalityDetails,
        AcousticAnalyzerView = AcousticOptionsWithRID,
        AcousticModelUpdatedView = AcousticModelUpdated,
        AcousticOptionsView = AcousticOptions,
        AudioStreamingBluetoothDevices = AudioStreamingFineTuningSliders,
        AudioStreamingLEAudioBroadcastPins = 106,
        AudioStreamingLEAudioBroadcasts = AudioStreamingFineTuningTables,
        AudioStreamingSettings = AudioStreamingQuickFit,
        AutoFitSettingsView = AutoFitSettingsDialog,
        AutoRealEarView = AutoRealEarMeasurement,
        AutomatedTestBoxControls = UserControlsPowerOnDelay,
        BluetoothCommunicationDialog = BluetoothCommunication,
        BluetoothPairingInstructionsView = ParisBluetoothStreamingAccessoryPairingInstructions,
        ChannelTable = FineTuningTables,
        DeviceAccessSettingsView = DeviceAccessSettings,
        DeviceReprogrammingView = UpdateTier,
        DeviceUpdateView = UpdateFirmware,
        FineTuningSliders = FineTuning,
        FittingFormulaOptionsAdvPanel = DSLIOOptions,
        FittingGraph = 120,
        FormulaAndDeviceOrderConflictView = FittingFormulaConflictResolution,
        FrequencyTable = MusicFineTuningTables,
        IndicatorConflictResolutionView = IndicatorConflictResolution,
        LEAudioQuickFit = AudioStreamingQuickFit,
        MidFrequencyManagementDialog = MidFrequencyManagementSettings,
        MidFrequencyManagementOptionsView = MidFrequencyManagementSettings,
        MoreDSPOptionsView = AcousticOptionsWithRID_StartingFitting,
        ParisAccessoryPairingInstructions = ParisBluetoothStreamingAccessoryPairingInstructions,
        PrimaryView = Default,
        ProfoundOptionsView = DSLIOOptions,
        RealEarMeasurement = AutoRealEarMeasurement,
        ScifDialog = ScifMode,
        ScifSuiteView = ScifMode,
        SettingConflictResolutionView = WirelessSettingConflictResolution,
        SimulateAutoFitSettingsDialog = AutoFitSettingsDialog,
        SimulateFbcSettingsDialog = FbcSimulatedDataSelectorDialog,
        SingleFit = 137,
        SlotBasedAccessories = WirelessConfigurationAccessories,
        SoundEnhancementDetailsView = SoundEnhancementDetails,
        SoundManagerComfortDetailsView = AcousticAnalyzerComfortDetails,
        SoundManagerView = AcousticOptionsInitial,
        SwapFitView = SwapFit,
        TinnitusWizardView = TinnitusFittingWizard,
        UserControls = UserControlsAssignUserControls,
        WirelessAccessoriesView = 145,
        // 042 StartFittingStateMachine: the views the start-fitting states open (another version's names joined to the declared ones)
        AidSettingsConflictResolutionMessage = WirelessSettingConflictResolution,
        VoiceIndicatorsConflictResolutionMessage = IndicatorConflictResolution,
        Component_RevertComponents = FittingFormulaConflictResolution,
        AcousticOptions_Container = AcousticOptionsInitial,
        Component_Adjust_FindYourHearingAidResults = AcousticOptionsDueToIncompleteReceiverChange,
        CheckForReceiverChange = AcousticOptionsWithRID_StartingFitting,
        Patient = Default,
        ChargerVerify = UpdateFirmware,
        CustomVoice = SwapFit,
        FriendlyUSB = UpdateTier,
        // 042 WelcomeView: the patient-selection view type the welcome view also answers to
        PatientSelection = Welcome,
    }

    /// <summary>
    /// Delegate with no parameters and no return value.
    /// </summary>
    public delegate void Function();

    /// <summary>
    /// Audiogram source for the hearing loss simulator: the patient's own, a preset, or normal
    /// hearing.
    /// </summary>
    public enum HLSAudiogramMode
    {
        Unknown,
        Patient,
        Preset,
        Normal,

        // 013: its names for the normal audiogram, a preset audiogram and none shown
        FOV = Normal,
        APM = Preset,
        None = Unknown,
    };
}
