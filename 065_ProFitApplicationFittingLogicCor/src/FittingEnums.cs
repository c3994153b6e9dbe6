#region Using directives

using System;

#endregion

namespace ProFit.Application.FittingLogicCore;

/// <summary>
/// Various Options for Best Fit modes
/// </summary>
public enum BestFitMode
{
    /// <summary>
    /// Applies Best Fit to one side monaurally.  Causes a one time auto
    /// fit if needed
    /// </summary>
    BestFitSingle,

    /// <summary>
    /// Applies Best Fit to both sides monaurally.  Causes a one time auto
    /// fit if needed
    /// </summary>
    BestFitAll,

    /// <summary>
    /// Causes a one time audiometric export.
    /// Applies Target Match (only if necessary) to one side monaurally
    /// Applies Best ReFit based on the goal of Target Match
    /// </summary>
    TargetFitSingle,

    /// <summary>
    /// Causes a one time audiometric export.
    /// Applies Target Match (only if necessary) to both sides monaurally
    /// Applies Best ReFit based on the goal of Target Match
    /// </summary>
    TargetFitAll,

    /// <summary>
    /// Causes a one time tinnitus matching export
    /// Applies Target Match to both sides monaurally
    /// Applies Best ReFit based on the goal of Tinnitus matching
    /// </summary>
    TargetFitTinnitus,

    /// <summary>
    /// Causes a one time audiometric export.
    /// Applies Target Match (only if necessary) to both sides monaurally
    /// Does not apply Fit Output after
    /// </summary>
    TargetMatchStreaming,

    /// <summary>
    /// A BestFit option intended to be used when the fitting system simply wants to
    /// channel all the logic that needs to be completed to set up a hearing aid with
    /// default REM settings to a single place so that settings are working in a good
    /// place
    /// </summary>
    BestFitInitialize,

    /// <summary>
    /// A BestFit option to detect whether the instrument has test sounds active.
    /// Exit Test mode if device has active Test Mode to avoid the device playing audible tones
    /// during the remaining Best Fit operations.
    /// </summary>
    ExitTestModeDuringRead,

    // 052: members the MVC controllers and models name (the target-match and initial modes by their other names)
    TargetMatchAll = TargetFitAll,
    TargetMatchSingle = TargetFitSingle,
    TargetMatchTinnitus = TargetFitTinnitus,
    Initial = BestFitInitialize,
    //  the reset and data-log modes no best fit is run in; the program best fit that checks each side's
    //  tinnitus stimulus is the tinnitus target match, the one with audio streaming the streaming target match
    Reset = 8,
    Reset_BBA = 9,
    DataLogUpdate = 10,
    Programs = TargetFitTinnitus,
    ProgramWithAudioStreaming = TargetMatchStreaming,

    // 042 Commands/Directors, 096 FrequencyTranslation: the best fits the commands, directors and views run (another
    //  version's names): a fit of all memories, the frequency translation's of the current one
    DSLio = BestFitAll,
    GainsAndGlobalGain = BestFitAll,
    Reduction = BestFitSingle,
    DeviceReadData = BestFitAll,
    Realization = BestFitAll,
    ZenrovioBestFit = BestFitAll
}

/// <summary>
/// Used to indicate which conditions in the fitting system logic need to be satisfied in order to prompt the fitter to either:
/// Turn on gain acclimation with a 1 minute delay time in Spec-17
/// Turn on gain acclimation with a 0 minute delay time and then ask the user to wear the device for 90 seconds and then click OK to continue
/// For technologies that implement either of these techniques, the user will be prompted for either approach if they are both supported
/// and required.
/// </summary>
[Flags]
public enum BestFitPromptConditions : int

{
    None = 0,

    ManualGainAcclimation = 1 << 0,

    AutomaticGainAcclimation = 1 << 1,

    /// <summary>
    /// Both bits set, which equals 3.
    /// </summary>
    ManualAndAutomaticGainAcclimation = ManualGainAcclimation | AutomaticGainAcclimation,

    // 052: the prompt conditions the MVC fitting model and contexts name (the switches are the acclimation modes they test)
    ManualSwitch = ManualGainAcclimation,
    AutomaticSwitch = AutomaticGainAcclimation,
    NeverPrompt = 1 << 2,
    NeedsApplySettings = 1 << 3,
    ShouldBePrompted = 1 << 4,
    GainAboveRecommended = 1 << 5,
    InputOutputAppliedOrUsersGainIsDifferent = 1 << 6,

    // 042 Commands/Directors: names the commands and directors use
    OboardEudl = 1 << 11,
    PromptForBestFitOverwriteIfAlreadyPerformed = 1 << 12,
    PromptForTargetAvailability = 1 << 13,

    // 096 (fitting views) and 042: conditions the real-ear and acoustic-model views and the fitting formula toolbar name
    // (the type is widened from byte: nothing stores it, it is only passed to the best fit)
    MissingData = 1 << 7,
    TargetExceeds5Db = 1 << 8,
    PromptForBinauralGainLoss = 1 << 9,
    PromptForSingleFitLossDifference = 1 << 10,
}


/// <summary>
/// Specifies what type the graph refers to
/// </summary>
public enum FittingGraphType
{
    /// <summary>
    /// REIG
    /// </summary>
    Standard,

    /// <summary>
    /// REIG for music
    /// </summary>
    Music,

    /// <summary>
    /// REM only
    /// </summary>
    FrequencyTranslation,

    /// <summary>
    /// Verify Comfort (REAG)
    /// </summary>
    VerifyComfort,

    /// <summary>
    /// Tinnitus
    /// </summary>
    Tinnitus,

    /// <summary>
    /// Tinnitus Wizard
    /// </summary>
    TinnitusWizard,

    /// <summary>
    /// Audiometer
    /// </summary>
    Audiometer,

    /// <summary>
    /// The values in this enum have no explicit numbers, so inserting a member shifts every member
    /// after it.
    /// </summary>
    FeedbackCanceller,

    VerificationReport,

    AcousticModelUpdated,

    // 042: the graph type of a provider given none
    Unspecified,

    // 042 Commands/Directors: names the commands and directors use: the main, audio-streaming, AutoFit and real-ear
    //  directors' graphs and the graph decorator's audiogram graph are the standard graph, the verify-loudness and
    //  s-filter graphs the verify-comfort and frequency-translation ones, the updated acoustic model's its own
    AdjustmentBinding = Standard,
    AutoFitPrescription = Standard,
    Combined = Standard,
    Gain = 14,
    MaxStableGain = 15,
    REM = Standard,
    SFilterGraph = FrequencyTranslation,
    TCG = 18,
    VerifyLoudness = VerifyComfort,
    Normal = Standard,
    AcousticModelUpdate = AcousticModelUpdated,
    // 096 fitting graphs: the response and max-output curves are drawn on the standard graph (FittingGraph), the
    //  graph the main director and decorator show; the vertical axis's types follow
    MaxOutput = Standard,
    ResponseCurve = Standard,
    FORE = 22,
    Aided = 23,
    ACE = 24,
    BackgroundNoise = 25,
    // 042 WPFMainGraphDecorator: the graphs it shows for the updated acoustic model and the standard (audiogram) graph
    AcousticModelUpdatedGraph = AcousticModelUpdated,
    Audiogram = Standard
}

/// <summary>
/// Unknown comes first and is therefore the default value, 0.
/// </summary>
public enum FittingInstrumentSource
{
    Unknown,
    ChosenFromSimulation,
    LoadedFromOfficeSystem,
    Live,
    Cloud,

    // 065: no source
    None = Unknown,

    // 052: members the MVC controllers and models name
    Simulated = ChosenFromSimulation,
    Simulation = ChosenFromSimulation,
    Virtual = ChosenFromSimulation,
    OfficeSystem = LoadedFromOfficeSystem,
    RemoteProgrammer = Cloud,
    Changeable = Live,
    NotLoaded = Unknown,

    // 042 Commands/Directors: names the commands and directors use (an aid through a programmer is live; the fittings
    //  outside a live one are the simulated one and the loaded session)
    LocalSurrogate = ChosenFromSimulation,
    OfflineFile = LoadedFromOfficeSystem,
    SProgrammer = Live,
    Aid = Live,

    // 096 (fitting views): sources its views test for
    TabletBluetooth = 7,
    External = 8,
    OTC = 9,

    // 042: the report's simulated-fitting watermark (a fitting from the file system) and the save dialog's live aids
    FileSystem = ChosenFromSimulation,
    HearingAid = Live,
    // 096 Reports: the source the data-log report leaves out (nothing sets it)
    ATC = 12,
    // 096 HearingAidLockCode: the physically connected aid
    Device = Live,
}

/// <summary>
/// Curve Types determined by UI input devices.  The option None is suitable to use
/// after a Real Ear Measurement, MPO, or GE measure has begun which clears any remnant
/// of a previously viewed REIG, GTI, or MPG plot
/// </summary>
public enum CurveInputLevel
{
    /// <summary>
    /// Clear any plot
    /// </summary>
    None,

    Soft,

    Average,

    Loud,

    MaxOutput,

    // 096 fitting graphs: the verify-comfort point that takes no adjustment
    MAPoint = 5,

    // 096 (fitting views): the offset curves and the audio table's rows (6 and 7: the graphs' verify-comfort point takes 5)
    Offset = 6,
    Audio = 7,

    // 096 Reports/TableView: the curve spellings of the levels above; the base level is the compression-ratio rows' (None)
    SoftCurve = Soft,
    AverageCurve = Average,
    LoudCurve = Loud,
    MaxMethodeCurve = MaxOutput,
    Base = None,
}


/// <summary>
/// Indicates which Audiogram will drive the calculation features.
/// </summary>
public enum AudiogramMode
{
    /// <summary>
    /// None is the default value, 0.
    /// </summary>
    None,
    InSitu,
    Regular,

    // 052: members the MVC controllers and models name (the office system's audiogram is the regular one; the patient and
    //  all-systems modes the serializer sets)
    NotSet = None,
    Undefined = None,
    Traditional = Regular,
    OfficeSystem = Regular,
    Patient = 4,
    EnableAllSystemsMode = 5,
}

public enum FittingAudiogramCurveType
{
    /// <summary>
    /// Unknown is the default value, 0.
    /// </summary>
    Unknown,
    ACL,
    UCL,
    BCL,

    // 013: the air and bone conduction thresholds under its names
    ATL = ACL,
    BoneThreshold = BCL,
}

/// <summary>
/// Result of an audiogram conflict resolution dialog.
/// </summary>
public enum AudiogramConflictResolution
{
    /// <summary>
    /// Indicates that the instrument's audiogram was selected for conflict resolution.
    /// </summary>
    UseInstrument,
    /// <summary>
    /// Indicates that the office system's audiogram was selected for conflict resolution.
    /// </summary>
    UseOfficeSystem,
    /// <summary>
    /// Indicates that the resulting value of the conflict resolution was unknown.
    /// </summary>
    DoNotResolve,

    // 052: members the MVC controllers and models name
    UseAudiogramOnDevice = UseInstrument,
    UseOfficeSystemAudiogram = UseOfficeSystem,

    // 042 WPFGeneralDialogService: the audiogram conflict prompt's answers (use the aid's, the office system's, neither)
    CallRodFS_UseOffInstrument = UseOfficeSystem,
    CallRodFS_UseOnInstrument = UseInstrument,
    DoNotCallRodFS = DoNotResolve
}

/// <summary>
/// Indicates the result of a completed round-trip communication with the cloud.
/// </summary>
public enum CloudDataStatus
{
    /// <summary>
    /// Indicates that the cloud availability status is not known due to missing authentication tokens, personal identification credentials, or a connection failure.
    /// </summary>
    NotChecked,
    /// <summary>
    /// Indicates that the cloud asserts that the customer's personal identification number is not associated with any accepted connection request to its clinic.
    /// </summary>
    Unauthorized,
    /// <summary>
    /// Indicates that the customer contains one or more connections to a service center and cloud data may be requested.
    /// </summary>
    Ready
}

/// <summary>
/// Exclude is the default value, 0.
/// </summary>
public enum CrosTypeProductNameFormat
{
    Exclude,
    Full,
    Abbreviated
}

public enum FeatureCommandCompletedStatus
{
    /// <summary>
    /// Feature ran successfully and the result is OK.
    /// </summary>
    SuccessfullyCompleted,

    /// <summary>
    /// The feature has been aborted and the result is false.
    /// </summary>
    Canceled,

    /// <summary>
    /// Feature completed with errors.
    /// </summary>
    Failed,

    /// <summary>
    /// A feature has executed on a stereo aid as a pair
    /// where responses vary or the results expected to be
    /// obtained independently per side.
    /// </summary>
    VariesBetweenSides,

    /// <summary>
    /// The status of the feature is not known or unspecified
    /// </summary>
    None,

    // 065: its spelling
    Successful = SuccessfullyCompleted,

    // 096 SelfCheck: a side whose source is not connected or not in the fitting
    SourceNotConnectedOrInFitting = 5,
    // 096 SwapFit: an aborted command is a canceled one; an abort outside the transfer's action state has a value of its own
    Aborted = Canceled,
    AbortedWhileTransferIsNotInActionState = 6,
}

/// <summary>
/// Get the streaming progress any command dispatched by ProFIT.
/// </summary>
public delegate void FeatureCommandProgressEventHandler(object sender, FeatureCommandProgressArgs e);

/// <summary>
/// By default, sets allow to true during every event dispatch. Subscribers can check the value and set it to false to block
/// the action executed by the event publisher, if possible.
/// </summary>
public delegate void BooleanUserInputEventHandler(ref bool allow);
