/*
 * Bundles one options record per feature area into a single immutable record and publishes three
 * ready-made presets. Fitting sets every sub-option explicitly. Patient starts from Fitting and
 * uses nested with expressions to flip selected flags. MobileDfu starts from Fitting, reuses five
 * of Patient's sub-option instances and leaves Music and AnsiTest null. The presets are static
 * get-only properties, initialized once in declaration order, so each may only read presets
 * declared above it. Properties here are init-only, so a preset's sub-option references cannot be
 * replaced after creation, only copied into a new record with changes.
 */
namespace PRINOZO.VirtualFitting.ComponentFramework.Data;

public record FactoryOptions : IFactoryOptions
{
    /// <summary>
    /// Baseline preset: all nineteen properties get a value, so none is null here. The false flags
    /// equal the bool default and would read the same if omitted. Patient and MobileDfu copy from
    /// this instance, so it must stay declared first. Static initializers run top to bottom, and a
    /// with expression on a still-null Fitting would throw.
    /// </summary>
    public static FactoryOptions Fitting { get; } = new FactoryOptions
    {
        Accessories =
            new AccessoriesFactoryOptions
            {
                LimitToEqualizerAdjustments = false,
                LimitToMicrophoneLevelDuringStreamingAdjustment = false,
                LimitToMicrophoneLevelDuringPhoneStreamingAdjustment = false
            },
        AccessoriesLEAudio =
            new AccessoriesLEAudioFactoryOptions
            {
                ExcludeRemoteControlFavoriteButton = false,
                ExcludeAccessoryEqualizerPositions = false,
                ExcludeMicrophoneLevelPositions = false,
                ExcludeBroadcastAutoStartStop = false
            },
        AcousticOptions = new AcousticOptionsFactoryOptions { RequireFbcStimulusData = true },
        AdaptiveTuning = new AdaptiveTuningFactoryOptions { SkipUpdatingAdaptiveTuningValues = false },
        AdvancedEnvironmentClassification =
            new AdvancedEnvironmentClassificationFactoryOptions
            {
                IsElectroAcousticModelSupported = true,
                CreateGlobalAdjustments = true,
                CreateTransientNoiseReductionLevelAdjustment = true,
                CreateIsBinauralSpeechInNoiseGainReductionEnabledAdjustment = true,
                CreateMusicAdaptationStrengthAdjustment = true
            },
        AudioInput = new AudioInputFeatureFactoryOptions { AssumeTargetsDoNotChange = false },
        Cros = new CrosFeatureFactoryOptions { IncludeBalanceAdjustment = true },
        Directionality = new DirectionalityFeatureFactoryOptions { OnlyIncludeDirectionalityMode = false },
        EmergencyManagement =
            new EmergencyManagementFeatureFactoryOptions
            {
                ExcludePatientProfileAdjustment = false,
                AllowAdjustmentRules = true
            },
        Environments = new EnvironmentsFactoryOptions { AllowBinauralPartnerToBeNull = false },
        Expansion = new ExpansionFactoryOptions { CreateFeature = false },
        FeedbackCancellation = new FeedbackCancellationFactoryOptions { IncludeMaxStableGainParameters = true },
        FittingConfiguration = new FittingConfigurationFactoryOptions { OnlyUseSideWirelessAndScifAdjustments = false },
        FrequencyTranslation = new FrequencyTranslationFactoryOptions { LimitToIsFrequencyTranslationEnabledAdjustment = false },
        Meco = new MecoFeatureFactoryOptions { UseOneDecibelStepSize = false, SupportHighCompressionRatios = false },
        Music = new MusicFeatureFactoryOptions { ForceSkipMusicRules = false },
        PatientInformation = new PatientInformationFactoryOptions { OnlyIncludeAudiogramMembers = false },
        Tinnitus = new TinnitusFactoryOptions { IgnorePresetLinking = false },
        AnsiTest = new AnsiTestFactoryOptions { ForceVolumeForFullOnGainMode = false }
    };

    /// <summary>
    /// Derived from Fitting: the outer with copies every reference, then each listed sub-option is
    /// replaced by a copy of Fitting's with the named flags changed. Sub-options not listed (Cros,
    /// Directionality, Environments, Meco, AnsiTest) are the same instances as in Fitting. Flags
    /// not named inside a nested with keep Fitting's value. For example,
    /// AdvancedEnvironmentClassification here still has CreateGlobalAdjustments true, and
    /// AccessoriesLEAudio keeps its other three exclusions false.
    /// </summary>
    public static FactoryOptions Patient { get; } = Fitting with
    {
        Accessories = Fitting.Accessories with
        {
            LimitToEqualizerAdjustments = true,
            LimitToMicrophoneLevelDuringStreamingAdjustment = true,
            LimitToMicrophoneLevelDuringPhoneStreamingAdjustment = true
        },
        AccessoriesLEAudio = Fitting.AccessoriesLEAudio with { ExcludeRemoteControlFavoriteButton = true },
        AcousticOptions = Fitting.AcousticOptions with { RequireFbcStimulusData = false },
        AdaptiveTuning = Fitting.AdaptiveTuning with { SkipUpdatingAdaptiveTuningValues = true },
        AdvancedEnvironmentClassification = Fitting.AdvancedEnvironmentClassification with
        {
            IsElectroAcousticModelSupported = false,
            CreateTransientNoiseReductionLevelAdjustment = false,
            CreateIsBinauralSpeechInNoiseGainReductionEnabledAdjustment = false,
            CreateMusicAdaptationStrengthAdjustment = false
        },
        AudioInput = Fitting.AudioInput with { AssumeTargetsDoNotChange = true },
        EmergencyManagement = Fitting.EmergencyManagement with
        {
            ExcludePatientProfileAdjustment = true,
            AllowAdjustmentRules = false
        },
        Expansion = Fitting.Expansion with { CreateFeature = true },
        FeedbackCancellation = Fitting.FeedbackCancellation with { IncludeMaxStableGainParameters = false },
        FittingConfiguration = Fitting.FittingConfiguration with { OnlyUseSideWirelessAndScifAdjustments = true },
        FrequencyTranslation = Fitting.FrequencyTranslation with { LimitToIsFrequencyTranslationEnabledAdjustment = true },
        Music = Fitting.Music with { ForceSkipMusicRules = true },
        PatientInformation = Fitting.PatientInformation with { OnlyIncludeAudiogramMembers = true },
        Tinnitus = Fitting.Tinnitus with { IgnorePresetLinking = true }
    };

    /// <summary>
    /// Instance backing fields for the init-only properties below; their place between the static
    /// presets has no effect on static initialization order. A with expression copies each field's
    /// reference, not the object it points to.
    /// </summary>
    private TinnitusFactoryOptions tinnitus;
    private AnsiTestFactoryOptions ansiTest;
    private AcousticOptionsFactoryOptions acousticOptions;
    private AdaptiveTuningFactoryOptions adaptiveTuning;
    private AdvancedEnvironmentClassificationFactoryOptions advancedEnvironmentClassification;
    private AccessoriesFactoryOptions accessories;
    private AccessoriesLEAudioFactoryOptions accessoriesLEAudio;
    private AudioInputFeatureFactoryOptions audioInput;
    private CrosFeatureFactoryOptions cros;
    private DirectionalityFeatureFactoryOptions directionality;
    private EmergencyManagementFeatureFactoryOptions emergencyManagement;
    private EnvironmentsFactoryOptions environments;
    private ExpansionFactoryOptions expansion;
    private FeedbackCancellationFactoryOptions feedbackCancellation;
    private FittingConfigurationFactoryOptions fittingConfiguration;
    private FrequencyTranslationFactoryOptions frequencyTranslation;
    private MecoFeatureFactoryOptions meco;
    private MusicFeatureFactoryOptions music;
    private PatientInformationFactoryOptions patientInformation;

    /// <summary>
    /// Reads both Fitting and Patient, so it must be declared after them. It starts as a copy of
    /// Fitting, then takes Patient's instances for five sub-options. For example,
    /// AdaptiveTuning.SkipUpdatingAdaptiveTuningValues is true, while Accessories, Expansion and
    /// FrequencyTranslation keep Fitting's values. Music and AnsiTest are set to null, so reading
    /// either property of this preset yields null.
    /// </summary>
    public static FactoryOptions MobileDfu { get; } = Fitting with
    {
        AccessoriesLEAudio = Patient.AccessoriesLEAudio,
        AdaptiveTuning = Patient.AdaptiveTuning,
        AudioInput = Patient.AudioInput,
        EmergencyManagement = Patient.EmergencyManagement,
        FeedbackCancellation = Patient.FeedbackCancellation,
        Music = null,
        AnsiTest = null
    };

    /// <summary>
    /// AnsiTest is the same instance in Fitting and Patient, since Patient does not override it,
    /// and it is null in MobileDfu.
    /// </summary>
    public TinnitusFactoryOptions Tinnitus { get => tinnitus; init => tinnitus = value; }
    public AnsiTestFactoryOptions AnsiTest { get => ansiTest; init => ansiTest = value; }

    public AcousticOptionsFactoryOptions AcousticOptions { get => acousticOptions; init => acousticOptions = value; }
    public AdaptiveTuningFactoryOptions AdaptiveTuning { get => adaptiveTuning; init => adaptiveTuning = value; }
    /// <summary>
    /// The presets differ here: Patient's copy turns off four flags, while MobileDfu keeps
    /// Fitting's instance with all five flags true.
    /// </summary>
    public AdvancedEnvironmentClassificationFactoryOptions AdvancedEnvironmentClassification
    {
        get => advancedEnvironmentClassification;
        init => advancedEnvironmentClassification = value;
    }
    public AccessoriesFactoryOptions Accessories { get => accessories; init => accessories = value; }
    public AccessoriesLEAudioFactoryOptions AccessoriesLEAudio { get => accessoriesLEAudio; init => accessoriesLEAudio = value; }
    public AudioInputFeatureFactoryOptions AudioInput { get => audioInput; init => audioInput = value; }
    public CrosFeatureFactoryOptions Cros { get => cros; init => cros = value; }
    public DirectionalityFeatureFactoryOptions Directionality { get => directionality; init => directionality = value; }
    public EmergencyManagementFeatureFactoryOptions EmergencyManagement { get => emergencyManagement; init => emergencyManagement = value; }
    public EnvironmentsFactoryOptions Environments { get => environments; init => environments = value; }
    /// <summary>
    /// CreateFeature is true only in Patient; MobileDfu keeps Fitting's instance, where it is
    /// false.
    /// </summary>
    public ExpansionFactoryOptions Expansion { get => expansion; init => expansion = value; }
    public FeedbackCancellationFactoryOptions FeedbackCancellation { get => feedbackCancellation; init => feedbackCancellation = value; }
    public FittingConfigurationFactoryOptions FittingConfiguration { get => fittingConfiguration; init => fittingConfiguration = value; }
    public FrequencyTranslationFactoryOptions FrequencyTranslation { get => frequencyTranslation; init => frequencyTranslation = value; }
    public MecoFeatureFactoryOptions Meco { get => meco; init => meco = value; }
    /// <summary>
    /// Null in MobileDfu. Patient holds a copy with ForceSkipMusicRules true, while Fitting has it
    /// false.
    /// </summary>
    public MusicFeatureFactoryOptions Music { get => music; init => music = value; }
    /// <summary>
    /// Patient's copy sets OnlyIncludeAudiogramMembers to true; MobileDfu keeps Fitting's instance,
    /// where it is false.
    /// </summary>
    public PatientInformationFactoryOptions PatientInformation { get => patientInformation; init => patientInformation = value; }
}
