/*
 * Builds one preset's environment-classification adjustments from whichever position maps are
 * supplied, then keeps them consistent with the environment, MECO, frequency translation, CROS,
 * audio input, directionality and the other ear. The constructor creates the adjustments.
 * OnDependenciesResolved links them to each other and to other features through dependency rules.
 * The binaural OnDependenciesResolved adds rules that involve the other side and keeps their
 * handles so OnBinauralDisconnectReferences can dispose them. Deserialization completion, the
 * environment-change entry points and the preset-movement and session-connect transactions re-run
 * selected rules, with the transaction flags changing what those rules do.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.MirrorChangesSuppression;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Binaural.Framework;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
    /// <summary>
    /// The class is driven from outside through its listener interfaces: dependency resolution,
    /// binaural resolution and disconnect, matrix change, preset movement and session connect.
    /// Deserialization completion is also subscribed to when a notifier is available.
    /// </summary>
    public class AdvancedEnvironmentClassificationFeaturePreset :
        IAdvancedEnvironmentClassificationFeaturePresetInternal, IAdvancedEnvironmentClassificationFeaturePreset,
        IFeaturePreset, IHasPresetIndex, IPresetMovementListenerPreset, IHasAdjustmentAffectedByEnvironment,
        IBinauralDependencyResolutionListener, IDependencyResolutionListener, IAhlThresholdAccess,
        IMatrixChangeListener, ISessionConnectListener
    {
        #region Backing fields

        /// <summary>
        /// Holds the disposable handles returned by DependsOn for rules that read the other side's
        /// adjustments. OnBinauralDisconnectReferences disposes and clears them, so a later
        /// binaural resolution starts from an empty list.
        /// </summary>
        private IList<IDisposable> _binauralAdjustmentDependencies = new List<IDisposable>();

        /// <summary>
        /// Cleared by the first DeserializationCompleted. The binaural speech-in-noise
        /// initialization runs only on that first completion. The TNR patient-info refresh runs on
        /// that completion or whenever a session connect is in progress.
        /// </summary>
        private bool _isFirstDeserialization = true;

        private IIndexedAdjustment<int> _transientNoiseReductionLevel;
        private IIndexedAdjustment<int> _windGainReductionLevel;
        private IIndexedAdjustment<int> _musicAdaptationStrength;
        private IIndexedAdjustment<int> _machineGainReductionLevel;
        /// <summary>
        /// Cache for OrderedAdjustments, filled on first read.
        /// </summary>
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
        private IIndexedAdjustment<int> _speechInNoiseGainReductionLevel;

        /// <summary>
        /// These rules are kept in fields rather than only attached, because the binaural listener
        /// later hands them other-side references and OnBinauralDisconnectReferences sets those
        /// references back to null.
        /// </summary>
        private BinauralSpeechInNoiseGainReductionEnabledDependsOnSpeechInNoiseGainReductionAndEnvironmentRule _binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule;
        private SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule _speechInNoiseGainReductionLevelDependsOnEnvironmentRule;
        private BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule _binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule;
        /// <summary>
        /// Kept so the CROS-mode handler and the phone-streaming callback built in
        /// SetupTransientNoiseReductionLevelRules can call Apply on it directly.
        /// </summary>
        private TransientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule _transientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule;

        /// <summary>
        /// This is the second of the two noise-reduction-mode rule instances. It is kept so its
        /// binauralSpeechInNoiseGainReductionEnabledRuleExists flag can be switched from false to
        /// true once binaural support is confirmed.
        /// </summary>
        private NoiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule<int> _noiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule;

        /// <summary>
        /// Kept so the environment and frequency-translation handlers can apply it. The binaural
        /// listener also gives it the other side's adjustments.
        /// </summary>
        private PrivateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule _privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule;

        /// <summary>
        /// Age-based TNR default, used when the preset's own default is chosen. For example,
        /// Pediatric gives 3, and that value is used only if the position map contains 3. Looking
        /// up an age group that is not in the table makes the indexer throw KeyNotFoundException.
        /// </summary>
        static readonly IReadOnlyDictionary<PatientAgeGroup, int> _defaultTnrStrengthPerAgeGroup = new Dictionary<PatientAgeGroup, int>()
        {
            { PatientAgeGroup.Adult, 0},
            { PatientAgeGroup.GeriatricAdult, 1},
            { PatientAgeGroup.PediatricAdult, 1},
            { PatientAgeGroup.Pediatric, 3}
        };

        /// <summary>
        /// Receives the AHL threshold offset and slope values computed by UpdateAhlThresholds.
        /// </summary>
        private readonly IAdvancedEnvironmentClassificationPresetParameterProvider _aecParameterProvider;

        /// <summary>
        /// Exists only when its map was supplied. It has no public property and is kept in line
        /// with the gain adjustments by MaintainValidEnvironmentClassificationEnabledPositionRule.
        /// </summary>
        private readonly IIndexedAdjustment<bool> _privateEnvironmentClassificationEnabled;
        private readonly IIndexedAdjustment<NoiseReductionMode> _noiseReductionMode;
        private readonly IIndexedAdjustment<int> _privateSpeechInNoiseGainReductionLevel;
        private readonly IIndexedAdjustment<bool> _isBinauralSpeechInNoiseGainReductionEnabled;
        private readonly IIndexedAdjustment<bool> _privateIsMonauralNoiseReductionEnabled;
        /// <summary>
        /// When both this flag and SupportsMonauralNoiseReduction are false, UpdateAhlThresholds
        /// returns without writing anything.
        /// </summary>
        private readonly bool _supportsLowLevelNoiseReduction;
        /// <summary>
        /// Only forwarded to SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule.
        /// </summary>
        private readonly bool _isCustomDeviceWithMnr;
        private readonly IIndexedAdjustment<bool> _privateUseDamNoiseReduction;

        /// <summary>
        /// Of the attribute-marked fields, only _musicAdaptationApplier is assigned in the
        /// constructor. Constructor code must therefore not read the others; they are read from the
        /// resolution callbacks, the event handlers and the public methods.
        /// </summary>
        [NeedsDependency]
        private readonly IChannelConfiguration _channelConfiguration;

        [NeedsDependency(Required = false)]
        private readonly IMecoFeature _mecoFeature;

        [NeedsDependency(Required = false)]
        private readonly IMecoFeaturePreset _mecoFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency]
        private readonly IAdvancedEnvironmentClassificationFeature _aecFeature;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly ICrosFeature _crosFeature;

        /// <summary>
        /// Set only when a music adaptation map is given. The handlers that call it are attached
        /// only when the music strength adjustment exists, which needs that same map.
        /// </summary>
        [SubMembersNeedDependencies]
        private readonly IMusicAdaptationApplier _musicAdaptationApplier;

        [NeedsDependency]
        private readonly IHearingAidConfiguration _hearingAidConfiguration;

        /// <summary>
        /// Compared by Tier in IsBinauralSpeechInNoiseSupported; its CROS device type also decides
        /// binaural support.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IHearingAidConfiguration _otherSideHearingAidConfiguration;

        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationPreset;

        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency(Required = false)]
        private readonly IAudioInputFeaturePreset _audioInputFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly IDirectionalityFeaturePreset _directionalityFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly IPatientInformationFeature _patientInformationFeature;

        [NeedsBinauralDependency(Required = false)]
        private readonly IFrequencyTranslationFeaturePreset _otherSideFrequencyTranslationPreset;

        [NeedsBinauralDependency]
        private readonly IAdvancedEnvironmentClassificationFeaturePreset _otherSideAecPreset;

        [NeedsBinauralDependency]
        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentsFeaturePreset;

        [NeedsBinauralDependency]
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;

        [NeedsDependency]
        private readonly IMirrorChangesSuppressor _mirrorChangesSuppressor;

        #endregion


        /// <summary>
        /// An adjustment is created only when its map is non-null, so most adjustment fields and
        /// properties can be null. The int gain-reduction maps go through
        /// CreateAndAssignAdjustment, which validates each map and overrides its best-position
        /// search. The bool and enum maps are wrapped directly. The three optional flags are simply
        /// stored.
        /// </summary>
        public AdvancedEnvironmentClassificationFeaturePreset(
            int presetIndex,
            IPositionMap<bool> environmentClassificationEnabledPositionMap,
            IPositionMap<int> transientNoiseReductionPositionMap,
            IPositionMap<int> windGainReductionPositionMap,
            IPositionMap<int> machineGainReductionPositionMap,
            IPositionMap<int> speechInNoiseGainReductionPositionMap,
            IPositionMap<int> privateSpeechInNoiseGainReductionPositionMap,
            IPositionMap<int> musicAdaptationStrengthPositionMap,
            IPositionMap<bool> binauralSpeechInNoiseGainReductionEnabledPositionMap,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            IMusicAdaptationApplier musicAdaptationApplier,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdvancedEnvironmentClassificationPresetParameterProvider aecParameterProvider,
            Logger logger,
            IPositionMap<NoiseReductionMode> noiseReductionModePositionMap = null,
            IPositionMap<bool> privateIsMonauralNoiseReductionEnabledPositionMap = null,
            IPositionMap<bool> privateDamNoiseReductionEnabledPositionMap = null,
            bool supportsMonauralNoiseReduction = false,
            bool supportsLowLevelNoiseReduction = false,
            bool isCustomDeviceWithMnr = false)

        {
            _ = adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            _ = positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
            _aecParameterProvider = aecParameterProvider.ThrowIfNull(nameof(aecParameterProvider));

            // One categorized logger is shared by every adjustment created below.
            ICategorizedLogger categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory("AdvancedEnvironmentClassificationFeature");

            // The applier is required only together with a music strength map. Without that map a
            // null applier is accepted and the field stays null.
            if (musicAdaptationStrengthPositionMap != null)
            {
                _musicAdaptationApplier = musicAdaptationApplier.ThrowIfNull(nameof(musicAdaptationApplier));
            }

            // A negative preset index throws before any adjustment is built.
            this.PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));

            if (environmentClassificationEnabledPositionMap != null)
            {
                _privateEnvironmentClassificationEnabled = adjustmentFactory.CreateAdjustment(
                    environmentClassificationEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(_privateEnvironmentClassificationEnabled),
                    presetIndex, categorizedLogger);
            }

            if (privateDamNoiseReductionEnabledPositionMap != null)
            {
                _privateUseDamNoiseReduction = adjustmentFactory.CreateAdjustment(
                    privateDamNoiseReductionEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(_privateUseDamNoiseReduction),
                    presetIndex, categorizedLogger);
            }

            CreateAndAssignAdjustment(
                presetIndex,
                transientNoiseReductionPositionMap,
                adjustmentFactory,
                nameof(TransientNoiseReductionLevel),
                adj => { _transientNoiseReductionLevel = adj; },
                positionMapFactory,
                categorizedLogger
            );

            CreateAndAssignAdjustment(
                presetIndex,
                windGainReductionPositionMap,
                adjustmentFactory,
                nameof(WindGainReductionLevel),
                adj => { _windGainReductionLevel = adj; },
                positionMapFactory,
                categorizedLogger
            );

            CreateAndAssignAdjustment(
                presetIndex,
                machineGainReductionPositionMap,
                adjustmentFactory,
                nameof(MachineGainReductionLevel),
                adj => { _machineGainReductionLevel = adj; },
                positionMapFactory,
                categorizedLogger
            );

            CreateAndAssignAdjustment(
                presetIndex,
                musicAdaptationStrengthPositionMap,
                adjustmentFactory,
                nameof(MusicGainAdaptationStrength),
                adj => { _musicAdaptationStrength = adj; },
                positionMapFactory,
                categorizedLogger
            );
            
            // With a noise-reduction-mode map or a monaural NR map, the speech-in-noise adjustment
            // is built straight from its map. That path skips the two-position check and the
            // best-position override. Otherwise it takes the validated path and stays null when
            // its map is null.
            if (noiseReductionModePositionMap != null || privateIsMonauralNoiseReductionEnabledPositionMap != null)
            {
                _speechInNoiseGainReductionLevel = adjustmentFactory.CreateAdjustment(
                    speechInNoiseGainReductionPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(SpeechInNoiseGainReductionLevel),
                    presetIndex,
                    categorizedLogger);
            }
            else
            {
                CreateAndAssignAdjustment(
                    presetIndex,
                    speechInNoiseGainReductionPositionMap,
                    adjustmentFactory,
                    nameof(SpeechInNoiseGainReductionLevel),
                    adj => { _speechInNoiseGainReductionLevel = adj; },
                    positionMapFactory, categorizedLogger
                );
            }

            if (noiseReductionModePositionMap != null)
            {
                _noiseReductionMode = adjustmentFactory.CreateAdjustment(
                    noiseReductionModePositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(_noiseReductionMode),
                    presetIndex,
                    categorizedLogger);
            }

            if (privateIsMonauralNoiseReductionEnabledPositionMap != null)
            {
                _privateIsMonauralNoiseReductionEnabled = adjustmentFactory.CreateAdjustment(
                    privateIsMonauralNoiseReductionEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(_privateIsMonauralNoiseReductionEnabled),
                    presetIndex,
                    categorizedLogger);
            }

            if (binauralSpeechInNoiseGainReductionEnabledPositionMap != null)
            {
                _isBinauralSpeechInNoiseGainReductionEnabled = adjustmentFactory.CreateAdjustment(
                    binauralSpeechInNoiseGainReductionEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(IsBinauralSpeechInNoiseGainReductionEnabled),
                    presetIndex,
                    categorizedLogger);

                // Starts disabled. It becomes enabled only through
                // ConfigureIsBinauralSpeechInNoiseGainReductionEnabled or the first
                // deserialization completion, once the other side and the noise reduction mode can
                // be consulted.
                _isBinauralSpeechInNoiseGainReductionEnabled.Enabled = false;
            }
            

            // The private speech-in-noise copy needs both maps. OnDependenciesResolved wires it up
            // only if MECO also offers Mandarin adaptation.
            if (speechInNoiseGainReductionPositionMap != null && privateSpeechInNoiseGainReductionPositionMap != null)
            {
                _privateSpeechInNoiseGainReductionLevel = adjustmentFactory.CreateAdjustment(
                    privateSpeechInNoiseGainReductionPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                    nameof(_privateSpeechInNoiseGainReductionLevel),
                    presetIndex,
                    categorizedLogger);
            }

            SupportsMonauralNoiseReduction = supportsMonauralNoiseReduction;
            _supportsLowLevelNoiseReduction = supportsLowLevelNoiseReduction;
            _isCustomDeviceWithMnr = isCustomDeviceWithMnr;

            // This call must come after the music strength adjustment is created, or it finds a
            // null field and returns. Its handler reads _channelConfiguration and
            // _hearingAidConfiguration when it fires, so those fields only need to be filled by
            // then.
            SetUpMusicAdaptationOnStrengthChangeIfNeeded();
            if (_noiseReductionMode != null)
            {
                // Ties speech-in-noise to the noise reduction mode from construction on, before
                // any other dependency is known.
                _speechInNoiseGainReductionLevel?.DependsOn(_noiseReductionMode, SpeechInNoiseGainReductionDependsOnNoiseReductionModeRule.Common);
            }
        }

        /// <summary>
        /// A null map leaves the target field null. Otherwise the map needs at least two positions
        /// and must contain 0: {0, 1, 2} passes, while {1, 2} or {0} throws ArgumentException. The
        /// map is wrapped so that its best-position search uses
        /// CreateFindBestGainReductionPositionFunc. The setter lambda lets one helper fill
        /// different fields.
        /// </summary>
        private static void CreateAndAssignAdjustment(
            int presetIndex,
            IPositionMap<int> positionMap,
            IAdjustmentFactory adjustmentFactory,
            string adjustmentName,
            Action<IIndexedAdjustment<int>> assignToAdjustmentPropertyAction,
            IPositionMapFactory positionMapFactory,
            ICategorizedLogger categorizedLogger)
        {
            if (positionMap == null)
            {
                return;
            }

            if (positionMap.Count < 2 || !positionMap.ContainsPosition(0))
            {
                throw new ArgumentException("Must contain two positions, one of which should be the Off position", nameof(positionMap));
            }

            IPositionMap<int> overriddenPositionMap = positionMapFactory
                .OverrideFindBestPositionBehavior(positionMap, CreateFindBestGainReductionPositionFunc(positionMap));

            IIndexedAdjustment<int> adjustment = adjustmentFactory.CreateAdjustment(
                overriddenPositionMap,
                nameof(IAdvancedEnvironmentClassificationFeaturePreset),
                adjustmentName,
                presetIndex,
                categorizedLogger);

            assignToAdjustmentPropertyAction(adjustment);
        }

        private void SetUpMusicAdaptationOnStrengthChangeIfNeeded()
        {
            if (_musicAdaptationStrength == null)
            {
                return;
            }
            // Re-applies music adaptation on firmware channels 0 to MecoFirmwareChannelCount − 1;
            // for a count of 4, that is channels 0 to 3. There is no deserialization filter, so
            // loaded positions trigger it too.
            _musicAdaptationStrength.PositionChanged += (a, c) =>
            {
                for (int i = 0; i < _channelConfiguration.MecoFirmwareChannelCount; i++)
                {
                    _musicAdaptationApplier.ApplyMusicAdaptation(i, _hearingAidConfiguration);
                }
            };
        }

        public int PresetIndex { get; }

        /// <summary>
        /// The fixed order is TNR, wind, music, machine, speech-in-noise, then binaural
        /// speech-in-noise. Missing adjustments are dropped. The private adjustments, noise
        /// reduction mode and DAM are not listed. The list is built once, after construction has
        /// filled every field it reads.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments =>
            _orderedAdjustments ??= new IIndexedAdjustment[]
            {
                _transientNoiseReductionLevel,
                _windGainReductionLevel,
                _musicAdaptationStrength,
                _machineGainReductionLevel,
                _speechInNoiseGainReductionLevel,
                _isBinauralSpeechInNoiseGainReductionEnabled
            }.Where(a => a != null).AsReadOnlyList();

        public IAdjustment<int> TransientNoiseReductionLevel => _transientNoiseReductionLevel;

        /// <summary>
        /// Updates the Transient Noise Reduction adjustment based on several conditions.  If the environment is
        /// Disabled, Mute, Music or Streaming, or if the <see cref="AudioInput.PhoneStreamingMode"/> is not Off, or if the
        /// specified <see cref="CrosBiCrosMode"/> is present and isn't <see cref="CrosBiCrosMode.HearingAidOnly"/>,
        /// the Adjustment will be set to its "off" position as it is unsupported. Otherwise, the
        /// Adjustment will be set to the desired age-based default strength.
        /// </summary>
        /// <param name="presetIndex">If the preset is not the STAR/Normal preset, the STAR/Normal preset's TNR level
        /// has priority. Otherwise, the TNR position is updated based on the desired age-based strength.</param>
        /// <param name="transientNoiseReductionAdjustment">The Adjustment to update.</param>
        /// <param name="environmentName">The current environment.</param>
        /// <param name="phoneStreamingMode">The current <see cref="AudioInput.PhoneStreamingMode"/>.</param>
        /// <param name="patientAgeGroup">The current system wide <see cref="PatientAgeGroup"/>.</param>
        /// <param name="environmentsFeature">
        /// An <see cref="IEnvironmentsFeature"/> instance. Used only for the STAR/Normal environment index. Can be null.</param>
        /// <param name="aecFeature">An <see cref="IAdvancedEnvironmentClassificationFeature"/> instance. Used only for the
        /// STAR/Normal preset's TNR level. Can be null.</param>
        /// <param name="crosFeature">An <see cref="ICrosFeature"/> instance. Used only for the
        /// Cros BiCros Mode. Can be null.</param>
        /// <param name="updatePosition">Determines if the position of the adjustment should be updated or not.</param>
        public static void UpdateTransientNoiseReductionLevel(
            int presetIndex,
            IAdjustment<int> transientNoiseReductionAdjustment,
            EnvironmentName environmentName,
            PhoneStreamingMode phoneStreamingMode,
            PatientAgeGroup patientAgeGroup,
            IEnvironmentsFeature environmentsFeature,
            IAdvancedEnvironmentClassificationFeature aecFeature,
            ICrosFeature crosFeature,
            bool updatePosition = true)
        {
            // Enabling before the position write and disabling afterwards leaves the adjustment at
            // 0 and disabled, whatever its prior state. When setPosition is false, only the
            // disable happens and the current position stays.
            void SetTnrAdjustmentToZeroAndDisabled(IAdjustment<int> tnrAdjustment, bool setPosition)
            {
                if (setPosition)
                {
                    tnrAdjustment.Enabled = true;
                    tnrAdjustment.Position = 0;
                }
                tnrAdjustment.Enabled = false;
            }

            _ = transientNoiseReductionAdjustment.ThrowIfNull(nameof(transientNoiseReductionAdjustment));
            _ = environmentName.ThrowIfNull(nameof(environmentName));

            // This is null when there is no CROS feature or no preset at this index, and null
            // counts as a supported mode below.
            CrosBiCrosMode crosBiCrosMode = crosFeature?.FeaturePresets[presetIndex]?.CrosBiCrosMode.Position;

            // A null streaming mode counts as Off. All three conditions must hold. For example,
            // Music with streaming Off and no CROS is still unsupported.
            bool IsTransientNoiseReductionSupported(EnvironmentName environment, CrosBiCrosMode crosMode)
            {
                bool isPhoneStreamingModeValid = (phoneStreamingMode == null ||
                                                    phoneStreamingMode == PhoneStreamingMode.Off);
                bool IsSupported = !environment.IsAnyOf(
                                        EnvironmentName.Disabled, EnvironmentName.Music, EnvironmentName.Mute, EnvironmentName.Streaming);
                bool isSupportedCrosMode = (crosMode == null || crosMode == CrosBiCrosMode.HearingAidOnly);

                return IsSupported && isPhoneStreamingModeValid && isSupportedCrosMode;
            }

            // When setPosition is false, only Enabled changes. When no environments feature is
            // given, the adjustment is enabled but its position is left as it is.
            void SetTransientNoiseReductionAdjustmentToDefaultBasedOnPositionMapRange(int currentPresetIndex,
                IAdjustment<int> transientNoiseReductionLevelAdjustment,
                IEnvironmentsFeature environmentFeature,
                IAdvancedEnvironmentClassificationFeature advancedEnvironmentClassificationFeature,
                PatientAgeGroup ageGroup, bool setPosition)
            {
                transientNoiseReductionLevelAdjustment.Enabled = true;
                if (!setPosition)
                {
                    return;
                }

                if (environmentFeature == null)
                {
                    return;
                }
                int starNormalPresetIndex = environmentFeature.GetStarNormalPresetIndex();
                int defaultStrength = _defaultTnrStrengthPerAgeGroup[ageGroup];

                // A preset other than star/normal copies the star/normal preset's TNR position.
                // The exception is when this preset is HearingAidOnly but star/normal is not: then
                // the default becomes 0. For example, preset 2 in HearingAidOnly with a
                // star/normal BiCros preset gives 0.
                if (currentPresetIndex != starNormalPresetIndex)
                {
                    CrosBiCrosMode starNormalPresetCrosBiCrosMode = crosFeature?.FeaturePresets[starNormalPresetIndex]?.CrosBiCrosMode.Position;
                    if ((crosBiCrosMode == CrosBiCrosMode.HearingAidOnly) &&
                        (starNormalPresetCrosBiCrosMode != CrosBiCrosMode.HearingAidOnly))
                    {
                        defaultStrength = 0;
                    }
                    else
                    {
                        // environmentFeature is already known to be non-null here. Only a null AEC
                        // feature keeps the age-based default.
                        if ((environmentFeature != null) && (advancedEnvironmentClassificationFeature != null))
                        {
                            defaultStrength = advancedEnvironmentClassificationFeature.FeaturePresets[starNormalPresetIndex].TransientNoiseReductionLevel.Position;
                        }
                    }
                }
                // A default that is missing from the map falls back to the highest enabled
                // position. For example, a Pediatric default of 3 on a map {0, 1, 2} whose
                // positions are all enabled gives 2.
                transientNoiseReductionLevelAdjustment.Position = transientNoiseReductionLevelAdjustment.PositionMap.ContainsPosition(defaultStrength) ? defaultStrength
                 : transientNoiseReductionLevelAdjustment.PositionMap.FindMaxEnabledPosition();
            }

            if (!IsTransientNoiseReductionSupported(environmentName, crosBiCrosMode))
            {
                SetTnrAdjustmentToZeroAndDisabled(transientNoiseReductionAdjustment, updatePosition);
            }
            else
            {
                SetTransientNoiseReductionAdjustmentToDefaultBasedOnPositionMapRange(presetIndex, transientNoiseReductionAdjustment, environmentsFeature, aecFeature, patientAgeGroup, updatePosition);
            }
        }

        public IAdjustment<int> WindGainReductionLevel => _windGainReductionLevel;

        public IAdjustment<int> MachineGainReductionLevel => _machineGainReductionLevel;

        public IAdjustment<int> SpeechInNoiseGainReductionLevel => _speechInNoiseGainReductionLevel;

        public IAdjustment<bool> IsBinauralSpeechInNoiseGainReductionEnabled => _isBinauralSpeechInNoiseGainReductionEnabled;

        public IAdjustment<bool> UseDamNoiseReduction
            => _privateUseDamNoiseReduction;

        public bool SupportsMonauralNoiseReduction { get; }

        public IAdjustment<int> MusicGainAdaptationStrength => _musicAdaptationStrength;

        public IReadOnlyAdjustment<NoiseReductionMode> NoiseReductionModeAdjustment => _noiseReductionMode;

        /// <summary>
        /// The returned function works on the map it is given, but asks the original map for the
        /// raw answer. When the parameters hold exactly one bool and it is false, it returns the
        /// first ordered position. When that bool is true and the raw answer is the first ordered
        /// position, it returns the second. For example, with ordered positions [0, 1, 2], a true
        /// flag and a raw answer of 0 give 1. The two-position check at creation keeps index 1
        /// present.
        /// </summary>
        private static Func<IPositionMap<int>, IEnumerable<object>, int> CreateFindBestGainReductionPositionFunc(IReadOnlyPositionMap<int> originalPositionMap)
        {
            return (positionMap, parameterValues) =>
            {
                _ = parameterValues.ThrowIfNull(nameof(parameterValues));
                int defaultEnabledPosition = positionMap.OrderedPositions[0];

                IReadOnlyList<object> parameterValueList = parameterValues.AsReadOnlyList();
                bool[] possibleBooleans = parameterValueList.OfType<bool>().ToArray();
                bool isPositionMapBooleanBased = possibleBooleans.Length == 1;
                if (isPositionMapBooleanBased && !possibleBooleans.Single())
                {
                    return defaultEnabledPosition;
                }

                int unsetPosition = originalPositionMap.FindBestPositionForValues(parameterValueList);
                if (isPositionMapBooleanBased && (unsetPosition == defaultEnabledPosition))
                {
                    return positionMap.OrderedPositions[1];
                }
                return unsetPosition;
            };
        }

        /// <summary>
        /// Runs once the non-binaural dependencies are filled. Most steps are guarded by null
        /// checks, so a preset that lacks an adjustment or feature gets fewer rules rather than an
        /// error.
        /// </summary>
        public void OnDependenciesResolved()
        {
            SetupTransientNoiseReductionLevelRules();

            // The private speech-in-noise mirror is used only when MECO offers Mandarin
            // adaptation.
            IAdjustment<bool> mandarinAdaptationEnabled = _mecoFeature?.IsMandarinAdaptationEnabled;
            if (_privateSpeechInNoiseGainReductionLevel != null && mandarinAdaptationEnabled != null)
            {
                var updatePrivateSpeechInNoiseRule = new UpdatePrivateSpeechInNoiseGainReductionLevelRule(
                    mandarinAdaptationEnabled, SpeechInNoiseGainReductionLevel, _privateSpeechInNoiseGainReductionLevel);

                // Deserialization filtering is done by the listener wrapper, not here, so calling
                // this directly applies the rule unconditionally.
                void ApplyPrivateSpeechInNoiseRuleIfNotDeserializing()
                {
                    updatePrivateSpeechInNoiseRule.Apply();
                }

                mandarinAdaptationEnabled.PositionChanged += CreatePostDeserializationListenerForRule<bool>(ApplyPrivateSpeechInNoiseRuleIfNotDeserializing);
                SpeechInNoiseGainReductionLevel.PositionChanged += CreatePostDeserializationListenerForRule<int>(ApplyPrivateSpeechInNoiseRuleIfNotDeserializing);

                // While deserializing, values flow from the private adjustment to the public one.
                // After loading, the listeners above push public and Mandarin changes back through
                // UpdatePrivateSpeechInNoiseGainReductionLevelRule.
                SpeechInNoiseGainReductionLevel.DependsOn(_privateSpeechInNoiseGainReductionLevel,
                    new UpdateSpeechInNoiseGainReductionLevelFromPrivateAdjustmentRule(mandarinAdaptationEnabled).IgnoreWhenNotDeserializing());
            }

            
            // Music strength follows the environment only while deserializing. The
            // initial-environment entry point applies the same rule explicitly.
            if (_musicAdaptationStrength != null && _environmentsFeaturePreset != null)
            {
                var environmentAdjustment = _environmentsFeaturePreset.Environment;
                _musicAdaptationStrength.DependsOn(environmentAdjustment, MusicAdaptationStrengthDependsOnEnvironmentRule.Common.IgnoreWhenNotDeserializing());

                if (_mecoFeaturePreset != null)
                {
                    // Index i pairs a MECO product channel with the i-th soft, moderate and loud
                    // gain adjustments. A change to any of the three re-applies music adaptation
                    // on that channel's firmware channels.
                    for (int i = 0; i < _channelConfiguration.MecoProductChannels.Count; i++)
                    {
                        IProductChannel mecoProductChannel = _channelConfiguration.MecoProductChannels[i];

                        SetUpMusicAdaptationOnMecoChange(mecoProductChannel, _mecoFeaturePreset.GainSoft[i]);
                        SetUpMusicAdaptationOnMecoChange(mecoProductChannel, _mecoFeaturePreset.GainModerate[i]);
                        SetUpMusicAdaptationOnMecoChange(mecoProductChannel, _mecoFeaturePreset.GainLoud[i]);
                    }
                }
            }

            // Two separate rule instances watch Expansion and speech-in-noise, so a change in
            // either re-evaluates the private monaural enable. Both are skipped during
            // deserialization.
            if (_privateIsMonauralNoiseReductionEnabled != null && _mecoFeaturePreset != null)
            {
                _privateIsMonauralNoiseReductionEnabled.DependsOn(_mecoFeaturePreset.Expansion,
                        new PrivateIsMonauralNoiseReductionEnabledDependsOnExpansionAndSpeechInNoiseGainReductionRule(_mecoFeaturePreset.Expansion,
                        SpeechInNoiseGainReductionLevel).IgnoreWhenDeserializing());

                _privateIsMonauralNoiseReductionEnabled.DependsOn(SpeechInNoiseGainReductionLevel,
                        new PrivateIsMonauralNoiseReductionEnabledDependsOnExpansionAndSpeechInNoiseGainReductionRule(_mecoFeaturePreset.Expansion,
                        SpeechInNoiseGainReductionLevel).IgnoreWhenDeserializing());
            }

            // This dependency is added even without MECO, as long as the monaural adjustment
            // exists.
            if (_privateIsMonauralNoiseReductionEnabled != null)
            {
                _speechInNoiseGainReductionLevel.DependsOn(_privateIsMonauralNoiseReductionEnabled,
                        SpeechInNoiseGainReductionDependsOnSpeechInNoiseGainReductionEnabledRule.Common);
            }

            // The deserialization handler is subscribed only inside this block. A preset without a
            // noise reduction mode therefore never runs
            // DeserializationNotifier_DeserializationCompleted.
            if (_noiseReductionMode != null)
            {
                if (_mecoFeaturePreset != null)
                {
                    // The instance attached to Expansion is not stored, so its binaural flag is
                    // never changed. Only the field instance attached to speech-in-noise is later
                    // switched to true.
                    _noiseReductionMode.DependsOn(_mecoFeaturePreset.Expansion, 
                        new NoiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule<int>(_mecoFeaturePreset.Expansion,
                            SpeechInNoiseGainReductionLevel, IsBinauralSpeechInNoiseGainReductionEnabled).IgnoreWhenDeserializing());
                    _noiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule = new NoiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule<int>(_mecoFeaturePreset.Expansion, SpeechInNoiseGainReductionLevel, IsBinauralSpeechInNoiseGainReductionEnabled);
                    _noiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule.binauralSpeechInNoiseGainReductionEnabledRuleExists = false;
                    _noiseReductionMode.DependsOn(SpeechInNoiseGainReductionLevel, (IAdjustmentPositionDependencyRule<int, NoiseReductionMode>)_noiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule.IgnoreWhenDeserializing());
                }

                if (_isBinauralSpeechInNoiseGainReductionEnabled != null)
                {
                    #region set up BinauralSpeechInNoiseGainReductionEnabled
                    // The environment adjustment may be null here. The other-side preset and
                    // fitting configuration are supplied later by the binaural listener.
                    _binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule =
                        new BinauralSpeechInNoiseGainReductionEnabledDependsOnSpeechInNoiseGainReductionAndEnvironmentRule(
                            _environmentsFeaturePreset?.Environment,
                            this,
                            _fittingConfigurationFeature);

                    this.IsBinauralSpeechInNoiseGainReductionEnabled.DependsOn(
                        this.SpeechInNoiseGainReductionLevel,
                        _binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule);

                    if (_frequencyTranslationPreset != null)
                    {
                        if (_environmentsFeature != null)
                        {
                            // This rule is created only when both frequency translation and
                            // environments are available. It is not attached as a dependency;
                            // ApplyFinalEnvironmentAdjustmentChange applies it.
                            _binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule =
                                new BinauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule(
                                    _frequencyTranslationPreset.IsFrequencyTranslationEnabled,
                                    this.SpeechInNoiseGainReductionLevel,
                                    _fittingConfigurationFeature,
                                    _patientInformationFeature);
                        }
                        // Whenever frequency translation is toggled outside deserialization,
                        // binaural speech-in-noise is re-evaluated from the speech-in-noise level
                        // and the noise reduction mode.
                        var bisnDependsFrequencyTranslationRule = new BinauralSpeechInNoiseGainReductionEnabledDependsOnFrequencyTranslationRule(this._speechInNoiseGainReductionLevel, this._noiseReductionMode).IgnoreWhenDeserializing();

                        this.IsBinauralSpeechInNoiseGainReductionEnabled.DependsOn(
                            _frequencyTranslationPreset.IsFrequencyTranslationEnabled,
                            bisnDependsFrequencyTranslationRule);
                    }
                    #endregion set up BinauralSpeechInNoiseGainReductionEnabled
                }

                if (this._deserializationNotifier != null)
                {
                    this._deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
                }
            }

            // This rule is also not attached as a dependency. It is driven through
            // UpdateEnabledState and Apply from deserialization, binaural resolution and the final
            // environment change.
            if (_speechInNoiseGainReductionLevel != null && _environmentsFeature != null)
            {
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule =
                    new SpeechInNoiseGainReductionLevelDependsOnEnvironmentRule(
                        _environmentsFeature,
                        _aecFeature,
                        this,
                        this._fittingConfigurationFeature,
                        _isCustomDeviceWithMnr);
            }

            SetupDisableForTelecoilEnvironmentRules();

            // One shared rule instance is attached to each listed adjustment, including MECO
            // Expansion, so a change to any of them makes the private classification-enabled flag
            // re-evaluate against the whole set.
            if (_privateEnvironmentClassificationEnabled != null)
            {
                IAdjustment<int>[] adjustments = new[] 
                {
                    this.TransientNoiseReductionLevel,
                    this.WindGainReductionLevel,
                    this.MachineGainReductionLevel,
                    this.SpeechInNoiseGainReductionLevel,
                    this.MusicGainAdaptationStrength,
                    _mecoFeaturePreset?.Expansion
                }.Where(adjustment => adjustment != null).ToArray();

                if (adjustments.Any())
                {
                    var maintainRule = new MaintainValidEnvironmentClassificationEnabledPositionRule(adjustments);
                    foreach (var adjustment in adjustments)
                    {
                        _privateEnvironmentClassificationEnabled.DependsOn(adjustment, maintainRule);
                    }
                }
            }

            // Environment or frequency-translation changes re-apply the DAM rule, forwarding each
            // event's IsDeserializing flag so the rule can treat loaded values differently.
            if(_privateUseDamNoiseReduction != null)
            {
                _privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule =
                new PrivateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule(
                _privateUseDamNoiseReduction,
                    _environmentsFeature.FeaturePresets[this.PresetIndex].Environment,
                    _frequencyTranslationPreset.IsFrequencyTranslationEnabled, _patientInformationFeature);

                _environmentsFeature.FeaturePresets[this.PresetIndex].Environment.PositionChanged += (sender, e) =>
                {
                    this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule
                        .Apply(e.IsDeserializing);
                };

                _frequencyTranslationPreset.IsFrequencyTranslationEnabled.PositionChanged += (sender, e) =>
                {
                    this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule
                        .Apply(e.IsDeserializing);
                };
            }

            // The AHL thresholds depend on the directionality mode and immersion, so either change
            // recomputes them.
            if (_directionalityFeaturePreset != null)
            {
                _directionalityFeaturePreset.DirectionalityMode.PositionChanged += (sender, args) => UpdateAhlThresholds();

                if (_directionalityFeaturePreset.IsImmersionDirectionalityEnabled != null)
                {
                    _directionalityFeaturePreset.IsImmersionDirectionalityEnabled.PositionChanged += (sender, args) => UpdateAhlThresholds();
                }
            }
        }

        /// <summary>
        /// Handles the end of a deserialization. It first does the one-time binaural setup, then
        /// refreshes TNR enablement, then the speech-in-noise enabled state, and finally
        /// reconfigures binaural speech-in-noise during a preset movement.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            // Computed before _isFirstDeserialization is cleared, so the first completion still
            // counts.
            bool needsPatientInfoUpdate = TransientNoiseReductionLevel != null &&
                (_isFirstDeserialization || this.IsSessionConnectInProgress);

            if (_isFirstDeserialization)
            {
                _isFirstDeserialization = false;

                if (this._isBinauralSpeechInNoiseGainReductionEnabled != null)
                {
                    if (_fittingConfigurationFeature == null)
                    {
                        throw new InvalidOperationException($"The {nameof(this.IsBinauralSpeechInNoiseGainReductionEnabled)} " +
                                                            $"Adjustment requires the {nameof(IFittingConfigurationFeature)} dependency to be supplied.");
                    }

                    // The adjustment is briefly enabled so that true can be written, then disabled
                    // again, leaving true locked. This happens when the aid is paired and the mode
                    // is AutoSwitching.
                    if (_fittingConfigurationFeature.WirelessConfiguration.IsAidPaired() && 
                        (_noiseReductionMode.Position == NoiseReductionMode.AutoSwitching))
                    {
                        _isBinauralSpeechInNoiseGainReductionEnabled.Enabled = true;
                        _isBinauralSpeechInNoiseGainReductionEnabled.Position = true;
                        _isBinauralSpeechInNoiseGainReductionEnabled.Enabled = false;
                    }
                    else
                    {
                        // Otherwise false is forced and the true position is disabled, so true
                        // cannot be selected until
                        // ConfigureIsBinauralSpeechInNoiseGainReductionEnabled re-enables it.
                        _isBinauralSpeechInNoiseGainReductionEnabled.SetPositionEvenIfDisabled(false);
                        _isBinauralSpeechInNoiseGainReductionEnabled.PositionMap[true].Enabled = false;
                    }
                }
            }
            // With updatePosition false, only enablement follows the environment, streaming, CROS
            // and age, so the deserialized TNR position is kept.
            if (needsPatientInfoUpdate && _patientInformationFeature != null)
            {
                UpdateTransientNoiseReductionLevel(
                    this.PresetIndex,
                    this.TransientNoiseReductionLevel,
                    _environmentsFeature?.FeaturePresets[this.PresetIndex].Environment.Position,
                    _audioInputFeaturePreset?.Ear2EarPhoneStreamingMode?.Position,
                    _patientInformationFeature.PatientAgeGroup,
                    _environmentsFeature,
                    _aecFeature,
                    _crosFeature,
                    false);
            }

            // Re-evaluated after every deserialization, so loaded speech-in-noise values get the
            // enabled state their environment allows.
            _speechInNoiseGainReductionLevelDependsOnEnvironmentRule?.UpdateEnabledState(
                _environmentsFeature.FeaturePresets[this.PresetIndex].Environment,
                this.SpeechInNoiseGainReductionLevel);

            // During a preset movement, binaural speech-in-noise is recomputed from the moved
            // values once the other side's environments preset is known.
            if (this.IsPresetMovementInProgress && _otherSideEnvironmentsFeaturePreset != null)
            {
                ConfigureIsBinauralSpeechInNoiseGainReductionEnabled();
            }

        }

        #region Special rules
        /// <summary>
        /// These rules need the environments feature, the environments preset and patient
        /// information; without any one of them, TNR gets no environment, CROS or streaming rules.
        /// </summary>
        private void SetupTransientNoiseReductionLevelRules()
        {
            if (_transientNoiseReductionLevel == null)
            {
                return;
            }

            if (_environmentsFeature != null && _environmentsFeaturePreset != null && _patientInformationFeature != null)
            {
                _transientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule =
                    new TransientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule(PresetIndex, _environmentsFeature,
                        _aecFeature, _audioInputFeaturePreset, _crosFeature, this, _patientInformationFeature);

                // A CROS mode change re-applies the TNR rule with an event whose old and new
                // environment are both the value read when this handler was set up. The CROS
                // event's IsDeserializing flag is passed along.
                ICrosFeaturePreset preset = _crosFeature?.FeaturePresets[PresetIndex];
                if (preset != null)
                {
                    EnvironmentName currentEnvironment = _environmentsFeaturePreset.Environment.Position;
                    preset.CrosBiCrosMode.PositionChanged += (sender, args) =>
                        _transientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule.Apply(
                            _environmentsFeaturePreset.Environment,
                            new PositionChangedEventArgs<EnvironmentName>(currentEnvironment, currentEnvironment, args.IsDeserializing),
                            _transientNoiseReductionLevel);
                }

                // The phone-streaming rule receives a callback that reads the environment at call
                // time and re-applies the TNR environment and CROS rule. It is skipped during
                // deserialization.
                AudioInput.IAudioInputFeaturePreset inputFeaturePreset = _audioInputFeaturePreset;
                if (inputFeaturePreset?.Ear2EarPhoneStreamingMode != null)
                {
                    void ApplyTnrDependsOnEnvironmentAndCrosBiCrosModeRule(bool isDeserializing)
                    {
                        EnvironmentName currentEnvironment = _environmentsFeaturePreset.Environment.Position;
                        _transientNoiseReductionDependsOnEnvironmentAndCrosBiCrosModeRule.Apply(
                            _environmentsFeaturePreset.Environment,
                            new PositionChangedEventArgs<EnvironmentName>(currentEnvironment, currentEnvironment, isDeserializing),
                            _transientNoiseReductionLevel);
                    }

                    _transientNoiseReductionLevel.DependsOn(
                        inputFeaturePreset.Ear2EarPhoneStreamingMode,
                        new TransientNoiseReductionDependsOnE2EPhoneStreamingModeRule(ApplyTnrDependsOnEnvironmentAndCrosBiCrosModeRule).IgnoreWhenDeserializing());
                }
            }
        }

        /// <summary>
        /// Wind and machine gain reduction react to telecoil environments through the shared Common
        /// rule.
        /// </summary>
        private void SetupDisableForTelecoilEnvironmentRules()
        {
            if (_environmentsFeaturePreset != null)
            {
                WindGainReductionLevel?.DependsOn(_environmentsFeaturePreset.Environment, DisableForTelecoilEnvironmentRule.Common);
                MachineGainReductionLevel?.DependsOn(_environmentsFeaturePreset.Environment, DisableForTelecoilEnvironmentRule.Common);
            }
        }


        /// <summary>
        /// All conditions must hold: both adjustments exist, the other side has frequency
        /// translation, the tiers match and are non-null, and the other side is not part of a CROS
        /// system.
        /// </summary>
        private bool IsBinauralSpeechInNoiseSupported()
        {
            return IsBinauralSpeechInNoiseGainReductionEnabled != null &&
                _noiseReductionMode != null &&
                _otherSideFrequencyTranslationPreset != null &&
                this._hearingAidConfiguration.Tier != null &&
                this._hearingAidConfiguration.Tier == this._otherSideHearingAidConfiguration.Tier &&
                !_otherSideHearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem();
        }

        #endregion

        #region Binaural dependency resolution
        /// <summary>
        /// Hands other-side references to the stored rules first, even when binaural
        /// speech-in-noise is unsupported. Only after the support check does it add the other-side
        /// dependencies. Each handle goes into _binauralAdjustmentDependencies.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule != null)
            {
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.OtherSideEnvironmentsFeaturePreset =
                    this._otherSideEnvironmentsFeaturePreset;
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.OtherSideSpeechInNoiseAdjustment =
                    this._otherSideAecPreset.SpeechInNoiseGainReductionLevel;
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.OtherSideFittingConfigurationFeature =
                    this._otherSideFittingConfigurationFeature;
                if (_environmentsFeature != null)
                {
                    this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.UpdateEnabledState(
                        _environmentsFeature.FeaturePresets[this.PresetIndex].Environment,
                        this.SpeechInNoiseGainReductionLevel);
                }
            }

            // When binaural speech-in-noise is unsupported, no mirroring or binaural
            // speech-in-noise rule is attached. Only the speech-in-noise environment rule keeps
            // its other-side references.
            if (!IsBinauralSpeechInNoiseSupported())
            {
                return;
            }

            ConfigureIsBinauralSpeechInNoiseGainReductionEnabled();

            if (this._mecoFeaturePreset != null)
            {
                this._binauralAdjustmentDependencies.Add(
                    this._noiseReductionMode.DependsOn(IsBinauralSpeechInNoiseGainReductionEnabled,
                        new NoiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule<bool>(
                            _mecoFeaturePreset.Expansion, SpeechInNoiseGainReductionLevel,
                            IsBinauralSpeechInNoiseGainReductionEnabled).IgnoreWhenDeserializing()));
            }

            // This tells the stored noise-reduction-mode rule that a binaural speech-in-noise rule
            // is now attached.
            if (this._noiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule != null)
            {
                this._noiseReductionModeDependsOnExpansionAndSpeechInNoiseGainReductionRule.binauralSpeechInNoiseGainReductionEnabledRuleExists = true;
            }

            if (this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule != null)
            {
                this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.OtherSideIsFrequencyTranslationEnabled =
                    this._otherSideFrequencyTranslationPreset.IsFrequencyTranslationEnabled;
                this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.OtherSideFittingConfigurationFeature =
                    this._otherSideFittingConfigurationFeature;
            }

            if (this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule != null)
            {
                this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule.OtherSideIsFrequencyTranslationEnabled =
                    this._otherSideFrequencyTranslationPreset.IsFrequencyTranslationEnabled;
                this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule.OtherSideEnvironmentAdjustment =
                    this._otherSideEnvironmentsFeaturePreset.Environment;

                this._binauralAdjustmentDependencies.Add(
                    this.UseDamNoiseReduction.DependsOn(
                        this._otherSideAecPreset.UseDamNoiseReduction,
                        this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule));
            }

            // Binaural enable and speech-in-noise level mirror the other side through rules that
            // consult the shared changes suppressor and both fitting configurations. Only the
            // enable mirror is skipped during deserialization.
            this._binauralAdjustmentDependencies.Add(
                this.IsBinauralSpeechInNoiseGainReductionEnabled.DependsOn(
                    this._otherSideAecPreset.IsBinauralSpeechInNoiseGainReductionEnabled,
                    new MirrorBinauralSpeechInNoiseRule(
                        this._mirrorChangesSuppressor,
                        this._fittingConfigurationFeature,
                        this._otherSideFittingConfigurationFeature).IgnoreWhenDeserializing()));

            this._binauralAdjustmentDependencies.Add(
                this.SpeechInNoiseGainReductionLevel.DependsOn(
                    this._otherSideAecPreset.SpeechInNoiseGainReductionLevel,
                    new MirrorSpeechInNoiseGainReductionLevelRule(
                        this._mirrorChangesSuppressor,
                        this.IsBinauralSpeechInNoiseGainReductionEnabled,
                        this._fittingConfigurationFeature,
                        this._otherSideFittingConfigurationFeature)));

            // Speech-in-noise follows the other side's binaural enable. This is skipped during
            // deserialization and while this side's speech-in-noise is disabled.
            this._binauralAdjustmentDependencies.Add(
                this.SpeechInNoiseGainReductionLevel.DependsOn(
                    this._otherSideAecPreset.IsBinauralSpeechInNoiseGainReductionEnabled,
                    new SpeechInNoiseGainReductionDependsOnOtherBinauralSpeechInNoiseGainReductionRule(
                        this._otherSideAecPreset.SpeechInNoiseGainReductionLevel)
                        .IgnoreWhenDeserializing()
                        .IgnoreWhenAffectedAdjustmentDisabled()));

            if (this._binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule != null)
            {
                this._binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule.OtherSideAdvancedEnvironmentClassificationFeaturePreset =
                    this._otherSideAecPreset;
                this._binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule.OtherSideFittingConfigurationFeature =
                    this._otherSideFittingConfigurationFeature;
            }

            // The null-conditional never yields null here, because the support check above already
            // requires the binaural adjustment.
            this._binauralAdjustmentDependencies.Add(
                _isBinauralSpeechInNoiseGainReductionEnabled?.DependsOn(
                   _noiseReductionMode,
                    new BinauralSpeechInNoiseGainReductionEnabledDependsOnNoiseReductionModeRule(
                        _speechInNoiseGainReductionLevel,
                        _environmentsFeaturePreset.Environment,
                        this)));
        }

        /// <summary>
        /// When there is no environments preset, the environment counts as supporting binaural
        /// speech-in-noise. For example, a supporting environment with speech-in-noise at 0 leaves
        /// the adjustment disabled, and during a preset movement both sides are set to false.
        /// </summary>
        private void ConfigureIsBinauralSpeechInNoiseGainReductionEnabled()
        {
            if (IsBinauralSpeechInNoiseGainReductionEnabled == null)
            {
                return;
            }

            bool didEnvironmentSupportBinauralSpeechInNoise =
                _environmentsFeaturePreset?.Environment.Position
                .CanBinauralSpeechInNoiseBeEnabledInEnvironment() ?? true;

            this.IsBinauralSpeechInNoiseGainReductionEnabled.Enabled =
                didEnvironmentSupportBinauralSpeechInNoise &&
                this.SpeechInNoiseGainReductionLevel.Position > 0;

            // The position is forced to false before the true position is disabled, so the
            // adjustment does not sit on a disabled true.
            if (!didEnvironmentSupportBinauralSpeechInNoise &&
                this.IsBinauralSpeechInNoiseGainReductionEnabled.PositionMap[true].Enabled)
            {
                this.IsBinauralSpeechInNoiseGainReductionEnabled.SetPositionEvenIfDisabled(didEnvironmentSupportBinauralSpeechInNoise);
            }

            this.IsBinauralSpeechInNoiseGainReductionEnabled.PositionMap[true].Enabled = didEnvironmentSupportBinauralSpeechInNoise;

            // Enabled together with AutoSwitching switches binaural on. Otherwise, only a preset
            // movement in a supporting environment resets both sides to false.
            if ((this.IsBinauralSpeechInNoiseGainReductionEnabled.Enabled) &&
                _noiseReductionMode.Position == NoiseReductionMode.AutoSwitching)
            {
                this.IsBinauralSpeechInNoiseGainReductionEnabled.Position = true;
            }
            else if (this.IsPresetMovementInProgress && didEnvironmentSupportBinauralSpeechInNoise)
            {
                this.IsBinauralSpeechInNoiseGainReductionEnabled.SetPositionEvenIfDisabled(false);
                _otherSideAecPreset?.IsBinauralSpeechInNoiseGainReductionEnabled?.SetPositionEvenIfDisabled(false);
            }
        }

        /// <summary>
        /// Disposing the stored handles removes each other-side dependency. The rules' other-side
        /// references are then cleared so no rule reads a disconnected device.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (IDisposable dependency in this._binauralAdjustmentDependencies)
            {
                dependency.Dispose();
            }
            this._binauralAdjustmentDependencies.Clear();

            if (this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule != null)
            {
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.OtherSideEnvironmentsFeaturePreset = null;
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.OtherSideSpeechInNoiseAdjustment = null;
            }

            if (this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule != null)
            {
                this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.OtherSideIsFrequencyTranslationEnabled = null;
                this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.OtherSideFittingConfigurationFeature = null;
            }

            if (this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule != null)
            {
                this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule.OtherSideIsFrequencyTranslationEnabled = null;
                this._privateUseDamNoiseReductionDependsOnEnvironmentAndFrequencyTranslationRule.OtherSideEnvironmentAdjustment = null;
            }

            if (this._binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule != null)
            {
                this._binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule.OtherSideAdvancedEnvironmentClassificationFeaturePreset = null;
                this._binauralSpeechInNoiseDependsOnSpeechInNoiseAndEnvironmentRule.OtherSideFittingConfigurationFeature = null;
            }
        }
        #endregion

        /// <summary>
        /// The wrapped rule runs only for changes made outside deserialization; loaded positions
        /// pass through without triggering it.
        /// </summary>
        private static EventHandler<PositionChangedEventArgs<TPosition>> CreatePostDeserializationListenerForRule<TPosition>(Action applyRuleAction)
        {
            return (EventHandler<PositionChangedEventArgs<TPosition>>)((object sender, PositionChangedEventArgs<TPosition> args) =>
            {
                if (args.IsDeserializing)
                {
                    return;
                }

                applyRuleAction();
            });
        }

        /// <summary>
        /// The product channel is captured, so each gain change re-applies music adaptation only on
        /// that channel's firmware channel indexes.
        /// </summary>
        private void SetUpMusicAdaptationOnMecoChange(IProductChannel channel, IReadOnlyAdjustment<int> gainAdjustment)
        {
            gainAdjustment.PositionChanged += (a, c) =>
            {
                foreach (int fwChannel in channel.FirmwareChannelIndexes)
                {
                    _musicAdaptationApplier.ApplyMusicAdaptation(fwChannel, _hearingAidConfiguration);
                }
            };
        }

        /// <summary>
        /// Applies the Common rule directly with old and new set to the current environment and no
        /// deserialization flag. This bypasses the deserialization-only filter used on the
        /// dependency. Nothing happens when target offsets alone are in use.
        /// </summary>
        public void ApplyInitialEnvironmentAdjustmentChange(bool isEnvironmentChangeToDedicatedMusic, bool useTargetOffsetsOnly)
        {
            if (_musicAdaptationStrength != null && _environmentsFeaturePreset != null && !useTargetOffsetsOnly)
            {
                var environment = _environmentsFeaturePreset.Environment;
                MusicAdaptationStrengthDependsOnEnvironmentRule.Common.Apply(
                    environment,
                    new PositionChangedEventArgs<EnvironmentName>(environment.Position, environment.Position, false),
                    _musicAdaptationStrength);
            }
        }

        /// <summary>
        /// Re-runs the environment-driven rules for the current environment. The TNR position is
        /// updated, then speech-in-noise, then binaural speech-in-noise. Each uses synthesized
        /// events whose old and new environment are equal and which are not marked as
        /// deserializing.
        /// </summary>
        public void ApplyFinalEnvironmentAdjustmentChange(
            PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs,
            bool useTargetOffsetsOnly)
        {
            if (_environmentsFeature == null || useTargetOffsetsOnly)
            {
                return;
            }

            if (this.TransientNoiseReductionLevel != null && _patientInformationFeature != null)
            {
                UpdateTransientNoiseReductionLevel(
                    this.PresetIndex,
                    this.TransientNoiseReductionLevel,
                    this._environmentsFeaturePreset.Environment.Position,
                    _audioInputFeaturePreset?.Ear2EarPhoneStreamingMode?.Position,
                    _patientInformationFeature.PatientAgeGroup,
                    _environmentsFeature,
                    _aecFeature,
                    _crosFeature,
                    true);
            }

            var environment = _environmentsFeaturePreset.Environment.Position;

            if (this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule != null && this.SpeechInNoiseGainReductionLevel != null)
            {
                this._speechInNoiseGainReductionLevelDependsOnEnvironmentRule.Apply(
                    this._environmentsFeaturePreset.Environment,
                    new PositionChangedEventArgs<EnvironmentName>(environment, environment, false),
                    this.SpeechInNoiseGainReductionLevel);
            }

            if (this.IsBinauralSpeechInNoiseGainReductionEnabled != null && this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule != null)
            {
                this._binauralSpeechInNoiseGainReductionEnabledDependsOnEnvironmentRule.Apply(
                    this._environmentsFeaturePreset.Environment,
                    new PositionChangedEventArgs<EnvironmentName>(environment, environment, false),
                    this.IsBinauralSpeechInNoiseGainReductionEnabled);
            }
        }

        /// <summary>
        /// Telecoil gives offset 0 and slope 5. Directional mode or immersion on a BTE gives offset
        /// 3 and slope 0, and on other shells offset 0 and slope 0. Without directionality, both
        /// values are 0.
        /// </summary>
        public void UpdateAhlThresholds()
        {
            if (!_supportsLowLevelNoiseReduction && !SupportsMonauralNoiseReduction)
            {
                return;
            }

            if (!_aecParameterProvider.HasAhlThresholdParameters)
            {
                return;
            }

            double ahlThresholdOffsetParameterValue;
            int ahlThresholdSlopeParameterValue;

            if (_environmentsFeaturePreset?.Environment.Position.IsTelecoilEnvironment ?? false)
            {
                ahlThresholdOffsetParameterValue = 0;
                ahlThresholdSlopeParameterValue = 5;
            }
            else
            {
                bool isBte = _hearingAidConfiguration.ShellCode == ShellCode.BTE;
                bool isDirectionalMode = _directionalityFeaturePreset?.DirectionalityMode.Position == DirectionalityMode.Directional;
                bool isImmersionDirectionalityEnabled = _directionalityFeaturePreset?.IsImmersionDirectionalityEnabled?.Position ?? false;
                bool shouldApplyOffset = isDirectionalMode || isImmersionDirectionalityEnabled;

                if (shouldApplyOffset)
                {
                    ahlThresholdOffsetParameterValue = isBte ? 3 : 0;
                    ahlThresholdSlopeParameterValue = 0;
                }
                else
                {
                    ahlThresholdOffsetParameterValue = 0;
                    ahlThresholdSlopeParameterValue = 0;
                }
            }

            _aecParameterProvider.AhlThresholdOffsetParameterValue = ahlThresholdOffsetParameterValue;
            _aecParameterProvider.AhlThresholdSlopeParameterValue = ahlThresholdSlopeParameterValue;
        }

        /// <summary>
        /// Uses the new configuration passed in rather than the stored one, across every firmware
        /// channel of each MECO product channel.
        /// </summary>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            foreach (IProductChannel channel in _channelConfiguration.MecoProductChannels)
            {
                foreach (int fwChannel in channel.FirmwareChannelIndexes)
                {
                    _musicAdaptationApplier?.ApplyMusicAdaptation(fwChannel, newHearingAidConfiguration);
                }
            }
        }

        /// <summary>
        /// The previous value is saved and restored on dispose, so nested transactions unwind
        /// correctly. An outer transaction sets true, an inner one restores true, and the outer one
        /// restores false.
        /// </summary>
        public IDisposable BeginPresetMovementTransaction()
        {
            bool current = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;

            return new DisposableTransaction(() => IsPresetMovementInProgress = current);
        }

        public bool IsPresetMovementInProgress { get; private set; }

        /// <summary>
        /// Uses the same save-and-restore pattern as the preset-movement transaction. The flag
        /// makes the next deserialization completion refresh TNR enablement.
        /// </summary>
        public IDisposable BeginSessionConnectTransaction()
        {
            bool currentValue = this.IsSessionConnectInProgress;
            this.IsSessionConnectInProgress = true;

            return new DisposableTransaction(() => this.IsSessionConnectInProgress = currentValue);
        }

        public bool IsSessionConnectInProgress { get; private set; }
    }
}
