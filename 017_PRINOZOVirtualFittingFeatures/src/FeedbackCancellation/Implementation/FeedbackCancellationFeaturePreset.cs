/*
 * Keeps one preset's feedback cancellation adjustments (mode, plus optional sensitivity,
 * mid-frequency management and motion adaptation) and ties them to rule objects that react to
 * environment, directionality, tinnitus microphone mute, CROS mode, earpiece and microphone
 * attenuation changes. The constructor builds the adjustments from position maps and, when
 * isPiccolo is set, replaces the mode map's best-position search. OnDependenciesResolved must run
 * after the injected fields are filled; it creates the rules and subscribes to events. The
 * binaural callback then links the other side's preset into the sensitivity-by-environment rule,
 * and OnBinauralDisconnectReferences unlinks it. Rules get default modes by calling back into
 * GetDefaultFeedbackCancellationMode through a delegate.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.EventSuppression;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation
{
    /// <summary>
    /// Also serves as the sensitivity calculator that the sensitivity-by-environment rule receives
    /// as this, so that rule can call back into the preset.
    /// </summary>
    public class FeedbackCancellationFeaturePreset : IFeedbackCancellationFeaturePreset, IFeaturePreset, IHasPresetIndex, IDependencyResolutionListener, IBinauralDependencyResolutionListener, IFeedbackCancellationSensitivityCalculator
    {
        /// <summary>
        /// Fields marked NeedsDependency are filled in by the component framework before
        /// OnDependenciesResolved runs; those with Required = false may stay null, and this class
        /// either null-checks them or passes them on to rules unchanged.
        /// </summary>
        [NeedsDependency]
        private readonly IFeedbackCancellationFeature _feedbackCancellationFeature;
        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature;
        /// <summary>
        /// Used only in the binaural callback, cast to IPresetMovementListener; the cast yields
        /// null when the feature does not implement that interface.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IFeedbackCancellationFeature _otherSideFeedbackCancellationFeature;
        [NeedsDependency(Required = false)]
        private readonly IDirectionalityFeaturePreset _directionalityFeaturePreset;
        [NeedsDependency]
        private readonly IEnvironmentsFeaturePreset _environmentFeaturePreset;
        [NeedsDependency(Required = false)]
        private readonly ITinnitusFeaturePreset _tinnitusFeaturePreset;
        [NeedsDependency]
        private readonly IMecoFeaturePreset _mecoFeaturePreset;
        [NeedsDependency(Required = false)]
        private readonly IAudioInputFeaturePreset _audioInputFeaturePreset;
        [NeedsDependency(Required = false)]
        private readonly IPotentialFeedbackService _potentialFeedbackService;
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationFeaturePreset;
        [NeedsDependency(Required = false)]
        private readonly ICrosFeaturePreset _crosFeaturePreset;
        [NeedsDependency(Required = false)]
        private readonly IModelChangedEventSuppressor _modelChangedEventSuppressor;
        [NeedsDependency]
        private readonly IAcousticOptionsFeature _acousticOptionsFeature;
        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency]
        private readonly IPatientInformationFeature _patientInformationFeature;
        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;
        /// <summary>
        /// Marked required, yet the binaural callback still reads it with a null-conditional before
        /// linking it into the sensitivity rule.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IFeedbackCancellationFeaturePreset _otherSideFeedbackCancellationFeaturePreset;
        /// <summary>
        /// Marked required and read directly by UpdateFeedbackCancellationMode, though
        /// OnDependenciesResolved null-checks it before subscribing.
        /// </summary>
        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;

        private readonly IHearingAidConfiguration _hearingAidConfiguration;
        /// <summary>
        /// Only the mode adjustment always exists; the other three stay null when the constructor
        /// receives a null position map for them, and every later use checks for that.
        /// </summary>
        private readonly IIndexedAdjustment<FeedbackCancellationMode> _feedbackCancellationMode;
        private readonly IIndexedAdjustment<FeedbackCancellationSensitivity> _feedbackCancellationSensitivity;
        private readonly IIndexedAdjustment<bool> _midFrequencyManagementEnabled;
        private readonly IIndexedAdjustment<bool> _motionAdaptationEnabled;
        /// <summary>
        /// Passed unchanged to the sensitivity-by-environment rule.
        /// </summary>
        private readonly bool _canSetLowSensitivityForNonMusic;
        /// <summary>
        /// Chooses both the replaced best-position search in the constructor and the
        /// audiogram-based branch in GetDefaultFeedbackCancellationMode.
        /// </summary>
        private readonly bool _isPiccolo;

        /// <summary>
        /// Built on first read of OrderedAdjustments and cached afterwards.
        /// </summary>
        private List<IIndexedAdjustment> _orderedAdjustments;
        /// <summary>
        /// Rule objects are created in OnDependenciesResolved; any rule whose prerequisite
        /// adjustment or dependency is absent stays null, so callers use null-conditional calls.
        /// </summary>
        private FeedbackCancellationModeResetToDefaultRule _feedbackCancellationModeResetToDefaultRule;
        private FeedbackCancellationModeDependsOnDirectionalityRule _feedbackCancellationModeDependsOnDirectionalityRule;
        private FeedbackCancellationSensitivityDependsOnEnvironmentRule _feedbackCancellationSensitivityDependsOnEnvironmentRule;
        private FeedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule _feedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule;
        private FeedbackCancellationDependsOnMicrophoneAttenuationLevelRule _feedbackCancellationDependsOnMicrophoneAttenuationLevelRule;
        private MidFrequencyManagementEnabledDependsOnFbcModeRule _midFrequencyManagementEnabledRule;
        private FeedbackCancellationAdaptationDependsOnImuMotionAdaptationRule _feedbackAdaptationDependsOnImuMotionAdaptationRule;

        /// <summary>
        /// Position of the FBC-enable parameter inside each mode position's parameter value list;
        /// the best-position override reads values at this index.
        /// </summary>
        private readonly int _feedbackCancellationMode_FbcEnableIndex;

        public FeedbackCancellationFeaturePreset(
            int presetIndex,
            IPositionMap<FeedbackCancellationMode> feedbackCancellationModePositionMap,
            IPositionMap<FeedbackCancellationSensitivity> feedbackCancellationSensitivityPositionMap,
            IPositionMap<bool> midFrequencyManagementEnabledPositionMap,
            IPositionMap<bool> motionAdaptationEnabledPositionMap,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            IHearingAidConfiguration hearingAidConfiguration,
            ParameterIdentifier fbcEnableParameterIdentifier,
            bool canSetLowSensitivityForNonMusic,
            bool isPiccolo,
            Logger logger)
        {
            // Only adjustmentFactory is null-checked here; a negative presetIndex throws on the
            // next line.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            var loggerForCategory = logger.BindCategory(nameof(FeedbackCancellationFeaturePreset));

            // Set before the override closure is built; the closure reads this field each time it
            // runs rather than copying it.
            _feedbackCancellationMode_FbcEnableIndex = feedbackCancellationModePositionMap.GetParameterIndex(fbcEnableParameterIdentifier);

            // The replaced map exists only when isPiccolo is true; otherwise the given map is used
            // unchanged on the next statement.
            var updatedFeedbackCancellationModePositionMap = isPiccolo
                ? positionMapFactory.OverrideFindBestPositionBehavior(feedbackCancellationModePositionMap, CreateFeedbackCancellationModeFindBestPositionOverride(feedbackCancellationModePositionMap))
                : null;

            _feedbackCancellationMode = adjustmentFactory.CreateAdjustment(
                updatedFeedbackCancellationModePositionMap ?? feedbackCancellationModePositionMap,
                nameof(IFeedbackCancellationFeaturePreset),
                nameof(FeedbackCancellationMode),
                presetIndex,
                loggerForCategory);

            // Sensitivity, mid-frequency and motion adaptation are each optional; a null map
            // leaves the matching field null and keeps it out of OrderedAdjustments.
            if (feedbackCancellationSensitivityPositionMap != null)
            {
                _feedbackCancellationSensitivity = adjustmentFactory.CreateAdjustment(
                    feedbackCancellationSensitivityPositionMap,
                    nameof(IFeedbackCancellationFeaturePreset),
                    nameof(FeedbackCancellationSensitivity),
                    presetIndex,
                    loggerForCategory);
            }

            if (midFrequencyManagementEnabledPositionMap != null)
            {
                _midFrequencyManagementEnabled = adjustmentFactory.CreateAdjustment(
                    midFrequencyManagementEnabledPositionMap,
                    nameof(IFeedbackCancellationFeaturePreset), 
                    "MidFrequencyManagementEnabled",
                    presetIndex, 
                    loggerForCategory);
            }

            if (motionAdaptationEnabledPositionMap != null)
            {
                _motionAdaptationEnabled = adjustmentFactory.CreateAdjustment(
                    motionAdaptationEnabledPositionMap,
                    nameof(IFeedbackCancellationFeaturePreset),
                    "MotionAdaptationEnabled",
                    presetIndex,
                    loggerForCategory);
            }

            _hearingAidConfiguration = hearingAidConfiguration;
            _canSetLowSensitivityForNonMusic = canSetLowSensitivityForNonMusic;
            _isPiccolo = isPiccolo;
        }

        /// <summary>
        /// Maps raw parameter values to a mode. When the FBC-enable value is false, the result must
        /// be the single position whose own enable value is false; zero or several such positions
        /// throw. When it is true, the original map's search decides, except that an Off result is
        /// replaced by the first enabled position in OrderedPositions order. Example: values with
        /// enable true for which the original search returns Off yield the first position whose
        /// enable value is true.
        /// </summary>
        private Func<IPositionMap<FeedbackCancellationMode>, IEnumerable<object>, FeedbackCancellationMode> CreateFeedbackCancellationModeFindBestPositionOverride(IPositionMap<FeedbackCancellationMode> originalPositionMap)
        {
            return (map, parameterValues) =>
            {
                // Materialised once because the values are indexed and also passed to the original
                // search.
                var parameterValuesList = parameterValues.ToList();

                // Convert.ToBoolean with the invariant culture accepts bool values, numbers
                // (nonzero is true) and the strings "True" and "False".
                var isFbcEnabled = Convert.ToBoolean(parameterValuesList[_feedbackCancellationMode_FbcEnableIndex], CultureInfo.InvariantCulture);
                // Groups each position by its own stored enable value; a lookup returns an empty
                // sequence for a missing key, so a map with no disabled position gives a count of
                // 0 below and throws.
                var positionsGroupedByFbcEnabled = map.OrderedPositions.ToLookup(position => Convert.ToBoolean(map[position].ParameterValues.ElementAt(_feedbackCancellationMode_FbcEnableIndex), CultureInfo.InvariantCulture));

                if (!isFbcEnabled)
                {
                    var fbcDisabledPositions = positionsGroupedByFbcEnabled[false].ToList();
                    if (fbcDisabledPositions.Count != 1)
                    {
                        throw new InvalidOperationException($"There should be exactly one Feedback Cancellation Mode position with FBC disabled, but found {fbcDisabledPositions.Count}.");
                    }

                    return fbcDisabledPositions[0];
                }

                // The search runs on the map passed to the constructor, not on the replaced one,
                // so this closure is not entered again.
                var bestPosition = originalPositionMap.FindBestPositionForValues(parameterValuesList);
                if (bestPosition == VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.Off)
                {
                    // FirstOrDefault yields null when no position has FBC enabled, and that
                    // throws.
                    bestPosition = positionsGroupedByFbcEnabled[true].FirstOrDefault() ?? throw new InvalidOperationException("There should be Feedback Cancellation Mode with FBC Enabled");
                }

                return bestPosition;
            };
        }

        public IAdjustment<FeedbackCancellationMode> FeedbackCancellationMode => _feedbackCancellationMode;
        /// <summary>
        /// Null when no sensitivity map was given; rules built from it receive that null as well.
        /// </summary>
        public IAdjustment<FeedbackCancellationSensitivity> FeedbackCancellationSensitivity => _feedbackCancellationSensitivity;
        public IAdjustment<bool> MidFrequencyManagementEnabled => _midFrequencyManagementEnabled;

        /// <summary>
        /// Reads false when the preset has no motion adaptation adjustment; HasMotionAdaptation
        /// tells the two cases apart.
        /// </summary>
        public bool MotionAdaptationEnabled => _motionAdaptationEnabled?.Position ?? false;
        public bool HasMotionAdaptation => _motionAdaptationEnabled != null;

        public int PresetIndex { get; }

        /// <summary>
        /// Delegates to the environment preset, so this reflects the environment's current position
        /// at each read.
        /// </summary>
        public bool PresetIsDisabled => _environmentFeaturePreset.Environment.Position.IsDisabledEnvironment;

        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments
        {
            get
            {
                // Order is fixed: mode first, then sensitivity, mid-frequency management and
                // motion adaptation, each only if it exists. The backing fields are readonly, so
                // the cached list stays valid.
                if (_orderedAdjustments == null)
                {
                    _orderedAdjustments = new List<IIndexedAdjustment>
                    {
                        _feedbackCancellationMode
                    };

                    if (_feedbackCancellationSensitivity != null)
                    {
                        _orderedAdjustments.Add(_feedbackCancellationSensitivity);
                    }

                    if (_midFrequencyManagementEnabled != null)
                    {
                        _orderedAdjustments.Add(_midFrequencyManagementEnabled);
                    }

                    if (_motionAdaptationEnabled != null)
                    {
                        _orderedAdjustments.Add(_motionAdaptationEnabled);
                    }
                }

                return _orderedAdjustments;
            }
        }

        /// <summary>
        /// Order matters here: the can-be-enabled rule and the reset rule are created before any
        /// handler that uses them, and the directionality rule is always created because the
        /// deserialization and initialization handlers call it even when no directionality preset
        /// exists.
        /// </summary>
        public void OnDependenciesResolved()
        {
            _feedbackCancellationFeature.FeedbackCancellationInitializationStateChanged += FeedbackCancellationInitializationStateChanged;

            // This single rule instance is shared by the reset rule, the attenuation rule, the
            // tinnitus rule and the CROS rule.
            var feedbackCancellationModeCanBeEnabledRule = new FeedbackCancellationModeCanBeEnabledRule(_feedbackCancellationFeature, this, _environmentsFeature, _audioInputFeaturePreset, _tinnitusFeaturePreset, _crosFeaturePreset);
            _feedbackCancellationModeResetToDefaultRule = new FeedbackCancellationModeResetToDefaultRule(GetDefaultFeedbackCancellationMode, feedbackCancellationModeCanBeEnabledRule, _audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation);
            // Only a real earpiece change triggers the mode update; events whose old and new
            // positions are equal are ignored.
            if (_acousticOptionsFeature?.Earpiece != null)
            {
                _acousticOptionsFeature.Earpiece.PositionChanged += (sender, args) =>
                {
                    if (args.OldPosition != args.NewPosition)
                    {
                        UpdateFeedbackCancellationMode();
                    }
                };
            }

            // The mid-frequency rule exists only together with its adjustment, so the mode handler
            // below calls it with a null-conditional.
            if (MidFrequencyManagementEnabled != null)
            {
                _midFrequencyManagementEnabledRule = new MidFrequencyManagementEnabledDependsOnFbcModeRule(MidFrequencyManagementEnabled, FeedbackCancellationMode);
            }

            // The handler reads the motion adaptation rule field when it runs, so it also covers
            // that rule even though it is created further down.
            FeedbackCancellationMode.PositionChanged += FeedbackCancellationModeOnPositionChanged;

            // Sensitivity depends on both the environment and the mode, through two separate rules
            // registered on the same adjustment.
            if (FeedbackCancellationSensitivity != null)
            {
                _feedbackCancellationSensitivityDependsOnEnvironmentRule = new FeedbackCancellationSensitivityDependsOnEnvironmentRule(
                    _mecoFeaturePreset,
                    this,
                    _potentialFeedbackService,
                    _modelChangedEventSuppressor,
                    _canSetLowSensitivityForNonMusic,
                    _feedbackCancellationFeature as IPresetMovementListener,
                    _audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation,
                    _frequencyTranslationFeaturePreset);
                FeedbackCancellationSensitivity.DependsOn(_environmentFeaturePreset.Environment, _feedbackCancellationSensitivityDependsOnEnvironmentRule);
                _feedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule = new FeedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule(_environmentFeaturePreset);
                FeedbackCancellationSensitivity.DependsOn(_feedbackCancellationMode, _feedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule);
            }

            if (_audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation != null)
            {
                _feedbackCancellationDependsOnMicrophoneAttenuationLevelRule = new FeedbackCancellationDependsOnMicrophoneAttenuationLevelRule(
                    _environmentsFeature,
                    _feedbackCancellationFeature,
                    this,
                    feedbackCancellationModeCanBeEnabledRule
                );
                // The attenuation event arguments are forwarded unchanged to the rule.
                _audioInputFeaturePreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.PositionChanged += (sender, args) => _feedbackCancellationDependsOnMicrophoneAttenuationLevelRule.Apply(args);
            }

            _feedbackCancellationModeDependsOnDirectionalityRule = new FeedbackCancellationModeDependsOnDirectionalityRule(
                _feedbackCancellationFeature,
                GetDefaultFeedbackCancellationMode);

            // Without a directionality preset no dependency is registered; the deserialization
            // handler then applies the directionality rule directly with a null directionality
            // adjustment.
            if (_directionalityFeaturePreset != null)
            {
                FeedbackCancellationMode.DependsOn(_directionalityFeaturePreset.DirectionalityMode, _feedbackCancellationModeDependsOnDirectionalityRule);
            }

            if (_deserializationNotifier != null)
            {
                _deserializationNotifier.DeserializationCompleted += DeserializationNotifierOnDeserializationCompleted;
            }

            if (_tinnitusFeaturePreset != null)
            {
                // FeedbackCancellationSensitivity may be null here; it is passed on as it is.
                FeedbackCancellationMode.DependsOn(_tinnitusFeaturePreset.IsMicrophoneMuted, new FeedbackCancellationModeDependsOnTinnitusMicRule(FeedbackCancellationSensitivity, feedbackCancellationModeCanBeEnabledRule, GetDefaultFeedbackCancellationMode));
            }

            if (_crosFeaturePreset != null)
            {
                FeedbackCancellationMode.DependsOn(_crosFeaturePreset.CrosBiCrosMode, new FeedbackCancellationModeDependsOnCrosRule(FeedbackCancellationSensitivity, feedbackCancellationModeCanBeEnabledRule, GetDefaultFeedbackCancellationMode));
            }

            // Motion adaptation is reapplied on an IMU setting change, an environment change, an
            // attenuation change, and on mode changes through
            // FeedbackCancellationModeOnPositionChanged.
            if (_motionAdaptationEnabled != null && _advancedEnvironmentClassificationFeature != null)
            {
                _feedbackAdaptationDependsOnImuMotionAdaptationRule = new FeedbackCancellationAdaptationDependsOnImuMotionAdaptationRule(_feedbackCancellationMode, _motionAdaptationEnabled, _advancedEnvironmentClassificationFeature.ImuMotionAdaptationEnabled, _environmentFeaturePreset.Environment, _audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation);

                _advancedEnvironmentClassificationFeature.ImuMotionAdaptationEnabled.PositionChanged += (sender, args) => _feedbackAdaptationDependsOnImuMotionAdaptationRule.Apply();
                _environmentFeaturePreset.Environment.PositionChanged += (sender, args) => _feedbackAdaptationDependsOnImuMotionAdaptationRule.Apply();

                if (_audioInputFeaturePreset?.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation != null)
                {
                    _audioInputFeaturePreset.Ear2EarCoilAndPhoneStreamingMicrophoneAttenuation.PositionChanged += (sender, args) => _feedbackAdaptationDependsOnImuMotionAdaptationRule.Apply();
                }
            }
        }

        private void FeedbackCancellationModeOnPositionChanged(object sender, PositionChangedEventArgs<FeedbackCancellationMode> e)
        {
            // Either rule may be null, in which case nothing happens for it.
            _midFrequencyManagementEnabledRule?.Apply();
            _feedbackAdaptationDependsOnImuMotionAdaptationRule?.Apply();
        }

        /// <summary>
        /// Runs once deserialization has finished. The directionality rule is applied here only
        /// when no directionality preset exists, because otherwise the registered dependency
        /// already covers it; mid-frequency management is then reapplied.
        /// </summary>
        private void DeserializationNotifierOnDeserializationCompleted(object sender, EventArgs e)
        {
            if (_directionalityFeaturePreset == null)
            {
                _feedbackCancellationModeDependsOnDirectionalityRule.SetFeedbackCancellationMode(null, FeedbackCancellationMode, true);
            }

            _midFrequencyManagementEnabledRule?.Apply();
        }

        /// <summary>
        /// Re-derives the mode from the current environment through the reset rule, passing whether
        /// deserialization is still in progress. This needs OnDependenciesResolved to have created
        /// that rule first.
        /// </summary>
        public void UpdateFeedbackCancellationMode()
        {
            _feedbackCancellationModeResetToDefaultRule.SetFeedbackCancellationMode(_environmentFeaturePreset.Environment, FeedbackCancellationMode, _deserializationNotifier.IsDeserializing);
        }

        /// <summary>
        /// With _isPiccolo set, Music gives SubtleAdaptation and any other environment uses the
        /// audiogram for the fitted side together with the shell code and earpiece. Without it,
        /// Music with dedicated music off gives Static if the Static position is enabled in the map
        /// and Adaptive otherwise; every other case gives Adaptive.
        /// </summary>
        private FeedbackCancellationMode GetDefaultFeedbackCancellationMode()
        {
            var environment = _environmentFeaturePreset.Environment.Position;
            if (_isPiccolo)
            {
                if (environment == EnvironmentName.Music)
                {
                    return VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.SubtleAdaptation;
                }
                else
                {
                    var shellCode = _hearingAidConfiguration.ShellCode;
                    var earpiece = _acousticOptionsFeature.Earpiece?.Position;
                    // The earpiece may be null here; GetDefaultFbcModeBasedOnAudiogram throws for
                    // that only when the shell code is RIC.
                    return GetDefaultFbcModeBasedOnAudiogram(_patientInformationFeature.GetAudiogramForSide(_fittingConfigurationFeature.Side.Position.AsEnum()), shellCode, earpiece);
                }
            }
            else
            {
                if (environment == EnvironmentName.Music && !_mecoFeaturePreset.GetIsDedicatedMusicEnabled())
                {
                    return FeedbackCancellationMode.PositionMap[VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.Static].Enabled
                        ? VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.Static
                        : VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.Adaptive;
                }
                else
                {
                    return VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.Adaptive;
                }
            }
        }

        /// <summary>
        /// Links the other side only when this side has a sensitivity rule and the other side has a
        /// sensitivity adjustment; otherwise both properties keep their previous values.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_feedbackCancellationSensitivityDependsOnEnvironmentRule != null)
            {
                if (_otherSideFeedbackCancellationFeaturePreset?.FeedbackCancellationSensitivity != null)
                {
                    _feedbackCancellationSensitivityDependsOnEnvironmentRule.OtherSideFeedbackCancellationFeaturePreset = _otherSideFeedbackCancellationFeaturePreset;
                    _feedbackCancellationSensitivityDependsOnEnvironmentRule.OtherSidePresetMovementListener = _otherSideFeedbackCancellationFeature as IPresetMovementListener;
                }
            }
        }

        /// <summary>
        /// Clears both other-side references set by the binaural callback.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            if (_feedbackCancellationSensitivityDependsOnEnvironmentRule != null)
            {
                _feedbackCancellationSensitivityDependsOnEnvironmentRule.OtherSideFeedbackCancellationFeaturePreset = null;
                _feedbackCancellationSensitivityDependsOnEnvironmentRule.OtherSidePresetMovementListener = null;
            }
        }

        /// <summary>
        /// The directionality rule runs on every state change, with false passed as its flag. The
        /// reset to default and the two sensitivity updates run only once the canceller reports
        /// Initialized: first the mode, then sensitivity from mode, then sensitivity from
        /// environment.
        /// </summary>
        private void FeedbackCancellationInitializationStateChanged(object sender, EventArgs e)
        {
            _feedbackCancellationModeDependsOnDirectionalityRule.SetFeedbackCancellationMode(_directionalityFeaturePreset?.DirectionalityMode, _feedbackCancellationMode, false);

            if ((sender as IFeedbackCancellationFeature).FeedbackCancellerInitializationState != FeedbackCancellerInitializationState.Initialized)
            {
                return;
            }
            _feedbackCancellationModeResetToDefaultRule.SetFeedbackCancellationMode(_environmentFeaturePreset.Environment, _feedbackCancellationMode, false);
            // Uses the mode as the reset step has just set it, so this must stay after that step.
            _feedbackCancellationSensitivityDependsOnFeedbackCancellationModeRule?.SetFeedbackCancellationSensitivity(FeedbackCancellationMode, _feedbackCancellationSensitivity);
            _feedbackCancellationSensitivityDependsOnEnvironmentRule?.SetFeedbackCancellationSensitivity(_environmentFeaturePreset.Environment.Position, false);
        }

        /// <summary>
        /// Falls back to false when there is no sensitivity adjustment and so no rule.
        /// </summary>
        public bool DoesPresetQualifyForLowSensitivity() => _feedbackCancellationSensitivityDependsOnEnvironmentRule?.DoesPresetQualifyForLowSensitivity() ?? false;

        /// <summary>
        /// Does nothing when no sensitivity adjustment exists.
        /// </summary>
        public void UpdateFeedbackCancellationSensitivity()
        {
            _feedbackCancellationSensitivityDependsOnEnvironmentRule?.UpdateFeedbackCancellationSensitivity(_environmentFeaturePreset.Environment.Position);
        }

        /// <summary>
        /// The RIC earpiece check runs before the audiogram check, so RIC with no earpiece throws
        /// even without an audiogram. A missing audiogram gives StrongAdaptation; otherwise the
        /// default earbud and vent are derived from the audiogram.
        /// </summary>
        private static FeedbackCancellationMode GetDefaultFbcModeBasedOnAudiogram(IAudiogram audiogram, ShellCode shellCode, Earpiece earpiece)
        {
            if (shellCode == ShellCode.RIC && earpiece == null)
            {
                throw new ArgumentNullException(nameof(earpiece), "Earpiece cannot be null when shell code is RIC.");
            }

            if (audiogram == null)
            {
                return VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.StrongAdaptation;
            }

            var earbud = Earbud.GetDefaultEarbudFromAudiogram(audiogram);
            var vent = ModelingVent.GetDefaultVent(audiogram);

            // The conditional operator binds more loosely than &&, so this reads ((RIC or ITC) and
            // Earbud) ? closed dome : vent not Large. Example: ITC with an Earbud earpiece and an
            // open-dome default earbud gives false and returns SubtleAdaptation; any other
            // combination with a non-Large vent gives StrongAdaptation.
            if ((shellCode == ShellCode.RIC || shellCode == ShellCode.ITC) && earpiece == Earpiece.Earbud
                ? !earbud.IsOpenDome
                : vent != ModelingVent.Large)
            {
                return VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.StrongAdaptation;
            }

            return VirtualFitting.Features.FeedbackCancellation.FeedbackCancellationMode.SubtleAdaptation;
        }
    }
}
