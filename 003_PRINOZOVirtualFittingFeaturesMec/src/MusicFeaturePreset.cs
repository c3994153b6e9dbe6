/*
 * Keeps one preset's dedicated-music state and, while it is on, builds and applies gain rules for
 * every product channel. These rules tie soft and moderate gain together, link soft and loud gain,
 * and constrain each channel against its neighbours. The state lives in a bool adjustment when a
 * position map was supplied, and otherwise in a backing field derived from whether the environment
 * preset is set to Music. OnDependenciesResolved must run before the state changes, because it
 * wires deserialization and sets up the accessor for the cloned hearing aid. Turning the state on
 * creates the rules once, applies them and subscribes to target changes; turning it off
 * unsubscribes, re-enables all gain positions and reapplies the compression ratio rules. Preset
 * movement, undo deserialization and environment switches force the state off for their duration
 * and then recompute it from the environment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.AcousticTranslations;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
using PRINOZO.VirtualFitting.Services;
using PRINOZO.VirtualFitting.Services.RealEarModeling.ModeledOutput;
using PRINOZO.VirtualFitting.Services.TargetGeneration;
using PRINOZO.VirtualFitting.HearingAid;


namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    public class MusicFeaturePreset :
        IMusicFeaturePreset, IFeaturePreset, IHasPresetIndex, IHasAdjustmentAffectedByEnvironment, IDependencyResolutionListener, IPresetMovementListenerPreset, IUndoSerializerListener
    {
        /// <summary>
        /// Created lazily by the properties further down, so these stay null until first read.
        /// </summary>
        private IModeledResponseProvider _softMusicModeledResponseProvider;
        private IModeledResponseProvider _loudMusicModeledResponseProvider;
        private ITargetGainProvider _targetGainProvider;
        /// <summary>
        /// The dependency fields are never assigned in this class, so they must be supplied from
        /// outside before the members that read them run.
        /// </summary>
        [NeedsDependency]
        private readonly IMusicFeature _musicFeature;
        [NeedsDependency]
        private readonly IMecoFeaturePreset _mecoFeaturePreset;
        [NeedsDependency]
        private readonly IModelInputMecoPreset _mecoPresetParameterValueProvider;
        /// <summary>
        /// Optional dependencies may be absent; only the null checks written in this class protect
        /// against that.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly ITargetGenerationService _targetGenerationService;
        [NeedsDependency(Required = false)]
        private readonly IElectroAcousticModel _electroAcousticModel;
        [NeedsDependency(Required = false)]
        private readonly IModelingResponseService _modelingResponseService;
        [NeedsDependency(Required = false)]
        private readonly ISerializationOrchestrator _serializationOrchestrator;
        [NeedsDependency(Required = false)]
        private readonly INotifyingPatientData _notifyingPatientData;
        [NeedsDependency(Required = false)]
        private readonly INotifyingTargetPreferences _notifyingTargetPreferences;
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeaturePreset _environmentFeaturePreset;
        /// <summary>
        /// Exists only when the constructor received a position map; otherwise
        /// _isDedicatedMusicEnabled holds the state.
        /// </summary>
        private readonly IAdjustment<bool> _isDedicatedMusic;
        /// <summary>
        /// Backing state used only when there is no adjustment; the getter reads null here as
        /// false.
        /// </summary>
        private bool? _isDedicatedMusicEnabled;
        /// <summary>
        /// Assigned once in OnDependenciesResolved; the lambda reads ClonedVHA again on each call
        /// instead of capturing one instance.
        /// </summary>
        private Func<IVirtualHearingAid> _clonedVHA;
        /// <summary>
        /// Filled once by CreateAndSubscribeMusicRules, two entries per valid neighbour of each
        /// channel, and run by ApplyMusicRules after the mirror rules.
        /// </summary>
        private readonly IList<Action> _adjacentChannelMusicRules = new List<Action>();
        /// <summary>
        /// One action per product channel that reapplies the soft/moderate tie rule.
        /// </summary>
        private readonly IList<Action> _mirrorPositionToModerateRules = new List<Action>();
        private readonly IMusicRuleFactory _musicRuleFactory;
        private readonly ICategorizedLogger _categorizedLogger;
        /// <summary>
        /// Rules are created and subscribed via DependsOn only once; creating them again would add
        /// a second set of dependencies and actions.
        /// </summary>
        private bool _areMusicRulesCreated;
        /// <summary>
        /// Tracks the Changed subscription so the handler is added and removed at most once per
        /// on/off cycle.
        /// </summary>
        private bool _isListeningToTargetServiceChange;
        private bool _areDependenciesResolvedAtLeastOnce;
        /// <summary>
        /// These dirty flags start true so the first clone sync copies model, target preferences
        /// and patient data; event handlers set them and
        /// SyncCloneWithSourceVirtualHearingAidUpdatesAction clears them.
        /// </summary>
        private bool _modelChanged = true;
        private bool _patientDataChanged = true;
        private bool _targetPreferencesChanged = true;
        /// <summary>
        /// True only between the initial and final environment-change calls when switching to
        /// dedicated music.
        /// </summary>
        private bool _skipCompressionRatioConstraints;
        private readonly IChannelConfiguration _channelConfiguration;
        /// <summary>
        /// Only these two categories are looked up, by the soft and loud modeled response
        /// providers: moderate gives 65 and loud gives 80.
        /// </summary>
        private readonly IReadOnlyDictionary<InputLevelCategory, int> _musicInputLevel = new Dictionary<InputLevelCategory, int>
        {
            [InputLevelCategory.SpeechModerate] = 65,
            [InputLevelCategory.SpeechLoud] = 80,
        };
        /// <summary>
        /// Overwritten per channel, so after creation both hold rules of the last channel only;
        /// with three channels, index 2 has only neighbour 1 (offset +1 is out of range), so first
        /// and last are the same rule. With one channel both stay null.
        /// </summary>
        private Action _lastSoftMusicRule;
        private Action _firstSoftMusicRule;

        /// <summary>
        /// The dedicated-music position map is optional; the other references are checked for null,
        /// and the preset index must not be negative.
        /// </summary>
        public MusicFeaturePreset(int presetIndex, IChannelConfiguration channelConfiguration, IParameterValueProviderFactory parameterValueProviderFactory, IAdjustmentFactory adjustmentFactory, IPositionMap<bool> dedicatedMusicEnablePositionMap, IMusicRuleFactory musicRuleFactory, Logger logger, bool musicRulesUnsupported)
        {
            _categorizedLogger = logger.BindCategory("MecoFeaturePreset");
            MusicRulesAreUnsupported = musicRulesUnsupported;
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));

            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            _musicRuleFactory = musicRuleFactory.ThrowIfNull(nameof(musicRuleFactory));
            _channelConfiguration = channelConfiguration.ThrowIfNull(nameof(channelConfiguration));
            // Without a position map no adjustment is created, and the state falls back to the
            // field synced from the environment.
            if (dedicatedMusicEnablePositionMap != null)
            {
                _isDedicatedMusic = adjustmentFactory.CreateAdjustment<bool>(dedicatedMusicEnablePositionMap, nameof(IMecoFeaturePreset), nameof(_isDedicatedMusic), presetIndex, _categorizedLogger);
            }
        }

        /// <summary>
        /// Public view that turns an unknown state into false.
        /// </summary>
        public bool IsDedicatedMusicEnabled => IsDedicatedMusicEnabledInternal ?? false;

        private bool? IsDedicatedMusicEnabledInternal
        {
            // The adjustment position wins when it exists; otherwise a factory reset in progress
            // forces false, and the stored field is used after that.
            get => _isDedicatedMusic?.Position ?? ((_fittingConfigurationFeature?.IsResetToFactorySettingsInProgress == true) ? false : _isDedicatedMusicEnabled ?? false);

            set
            {
                // A null value is ignored and raises no change handling.
                if (!value.HasValue)
                {
                    return;
                }
                if (_isDedicatedMusic != null)
                {
                    _isDedicatedMusic.Position = value.Value;
                }
                else
                {
                    _isDedicatedMusicEnabled = value.Value;
                    _categorizedLogger.Debug($"dedicated music explicitly set to {_isDedicatedMusicEnabled} for preset {PresetIndex}");
                }
                // Runs on every non-null assignment, even when the value is the same, so setting
                // false again repeats the off path.
                OnIsDedicatedMusicStateChanged();
            }
        }

        /// <summary>
        /// The modeled average gain for the two music levels comes from providers built at input
        /// levels 65 and 80.
        /// </summary>
        public double AverageGainForSoftMusic(int productChannelIndex) => SoftMusicModeledResponseProvider.GetModeled2ccAverageGainLevel(PresetIndex, productChannelIndex);

        public double AverageGainForLoudMusic(int productChannelIndex) => LoudMusicModeledResponseProvider.GetModeled2ccAverageGainLevel(PresetIndex, productChannelIndex);

        /// <summary>
        /// Targets use the same categories as the modeled providers, so each modeled value can be
        /// compared with its target.
        /// </summary>
        public double GainTargetForSoftMusic(int productChannelIndex) => TargetGainProvider.GetTargetAverage2ccGainLevel(InputLevelCategory.SpeechModerate, productChannelIndex);

        public double GainTargetForLoudMusic(int productChannelIndex) => TargetGainProvider.GetTargetAverage2ccGainLevel(InputLevelCategory.SpeechLoud, productChannelIndex);

        /// <summary>
        /// LazyInit builds the provider on first access and keeps it.
        /// </summary>
        private IModeledResponseProvider SoftMusicModeledResponseProvider => ThreadSafe.LazyInit(ref _softMusicModeledResponseProvider, () => GetMusicModeledResponseProvider(InputLevelCategory.SpeechModerate));

        private IModeledResponseProvider GetMusicModeledResponseProvider(InputLevelCategory inputLevel)
        {
            var provider = new ModeledResponseProvider(_modelingResponseService, _channelConfiguration.MecoProductChannels, _musicInputLevel[inputLevel]);
            // Model changes are forwarded as MusicModelChanged only while dedicated music is on,
            // checked when the event fires.
            provider.ModelChanged += (sender, args) =>
            {
                if (IsDedicatedMusicEnabled)
                {
                    FireMusicModelChangedEvent(args);
                }
            };

            return provider;
        }

        private IModeledResponseProvider LoudMusicModeledResponseProvider => ThreadSafe.LazyInit(ref _loudMusicModeledResponseProvider, () => GetMusicModeledResponseProvider(InputLevelCategory.SpeechLoud));

        /// <summary>
        /// The target provider is shared by the gain-target methods and by every music rule passed
        /// into the factory.
        /// </summary>
        private ITargetGainProvider TargetGainProvider => ThreadSafe.LazyInit(ref _targetGainProvider, () => (ITargetGainProvider)new TargetGainProvider(_targetGenerationService, _channelConfiguration.MecoProductChannels, _channelConfiguration.MecoFirmwareChannels, _mecoFeaturePreset, PresetIndex));

        /// <summary>
        /// The first block runs only on the first call; the dirty-flag subscriptions run on every
        /// call where the modeling service exists, and they also dereference patient data and
        /// target preferences.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (!_areDependenciesResolvedAtLeastOnce)
            {
                _deserializationNotifier.DeserializationCompleted += OnDeserializationCompleted;
                // Sets the field directly, not through the property, so no rules run during this
                // initial sync.
                SyncIsDedicatedMusicEnabledFromEnvironment();
                _clonedVHA = () => _musicFeature.ClonedVHA;
            }
            if (_modelingResponseService != null)
            {
                _modelingResponseService.ModelChanged += (sender, args) => { _modelChanged = true; };
                _notifyingPatientData.Changed += (sender, args) => { _patientDataChanged = true; };
                _notifyingTargetPreferences.Changed += (sender, args) => { _targetPreferencesChanged = true; };
            }
            _areDependenciesResolvedAtLeastOnce = true;
        }

        private void OnDeserializationCompleted(object sender, EventArgs e)
        {
            RefreshIsDedicatedMusicEnabled();
        }

        private void SyncIsDedicatedMusicEnabledFromEnvironment()
        {
            // With an adjustment the stored position is the source of truth, so the environment is
            // not read here.
            if (_isDedicatedMusic == null)
            {
                _isDedicatedMusicEnabled = _environmentFeaturePreset.Environment.Position == EnvironmentName.Music;
                _categorizedLogger.Debug($"Dedicated music synced to {_isDedicatedMusicEnabled} for preset {PresetIndex}");
            }
        }

        /// <summary>
        /// With music rules unsupported the state still changes, but nothing is applied or
        /// subscribed.
        /// </summary>
        private void OnIsDedicatedMusicStateChanged()
        {
            if (MusicRulesAreUnsupported)
            {
                return;
            }

            if (IsDedicatedMusicEnabled)
            {
                CreateAndApplyMusicRule();
                // After all rules are applied, the stored first and last adjacent soft rules run
                // once more.
                _firstSoftMusicRule?.Invoke();
                _lastSoftMusicRule?.Invoke();
                if (!_isListeningToTargetServiceChange)
                {
                    _targetGenerationService.Changed += OnTargetGenerationServiceChanged;
                    _isListeningToTargetServiceChange = true;
                }
            }
            else
            {
                // The off path unsubscribes, then re-enables every gain position and lets the meco
                // preset reapply its compression ratio rules.
                if (_isListeningToTargetServiceChange)
                {
                    _targetGenerationService.Changed -= OnTargetGenerationServiceChanged;
                    _isListeningToTargetServiceChange = false;
                }

                EnableAdjustmentPositions();
                _mecoFeaturePreset.ApplyCompressionRatioRules();
            }
        }

        private void EnableAdjustmentPositions()
        {
            // Covers all seven gain collections for each product channel index.
            for (int i = 0; i < _channelConfiguration.MecoProductChannels.Count; ++i)
            {
                EnableAllPositions(_mecoFeaturePreset.UnconstrainedGainSoft[i]);
                EnableAllPositions(_mecoFeaturePreset.UnconstrainedGainModerate[i]);
                EnableAllPositions(_mecoFeaturePreset.UnconstrainedGainLoud[i]);

                EnableAllPositions(_mecoFeaturePreset.GainSoft[i]);
                EnableAllPositions(_mecoFeaturePreset.GainModerate[i]);
                EnableAllPositions(_mecoFeaturePreset.GainLoud[i]);

                EnableAllPositions(_mecoFeaturePreset.AllGains[i]);
            }
        }

        private static void EnableAllPositions(IAdjustment<int> adjustment)
        {
            // Marks every position in the adjustment's map as enabled, whatever its earlier state.
            foreach (var positionItem in adjustment.PositionMap.OrderedPositionItems)
            {
                positionItem.Enabled = true;
            }
        }

        private void CreateAndApplyMusicRule()
        {
            // The rules are built on the first turn-on only; later turn-ons just reapply them.
            if (!_areMusicRulesCreated)
            {
                CreateAndSubscribeMusicRules();
                _areMusicRulesCreated = true;
            }
            ApplyMusicRules();
        }

        private void OnTargetGenerationServiceChanged(object sender, TargetChangedEventArgs e)
        {
            // A null preset index counts as a change for every preset, so the rules are reapplied
            // here too.
            if (e.PresetIndex == PresetIndex || e.PresetIndex == null)
            {
                ApplyMusicRules();
            }
        }

        private void CreateAndSubscribeMusicRules()
        {
            var adjustacousticOutputLevelValueGenerator = _electroAcousticModel.GetComponent<IAcousticValuePairGenerator>();
            // The OCL threshold is converted to acoustic value pairs; CreateMusicRule reads this
            // sequence by product channel position.
            var acousticPair = adjustacousticOutputLevelValueGenerator.GenerateAcousticValuePairFromDigital(_electroAcousticModel, _mecoFeaturePreset.MaxOutputParameterIdentifier, ((IModelInputMecoPreset) _mecoFeaturePreset).OCLThreshold) as IEnumerable<AcousticValuePair<double>>;
            var volumeControl = _electroAcousticModel.GetComponent<IModelInputVolumeControl>();

            for (int productChannelIndex = 0; productChannelIndex < _channelConfiguration.MecoProductChannels.Count; ++productChannelIndex)
            {
                var softConstrained = _mecoFeaturePreset.GainSoft[productChannelIndex];
                var moderateConstrained = _mecoFeaturePreset.GainModerate[productChannelIndex];
                var loudConstrained = _mecoFeaturePreset.GainLoud[productChannelIndex];
                var unconstrainedSoft = _mecoFeaturePreset.UnconstrainedGainSoft[productChannelIndex];
                var unconstrainedModerate = _mecoFeaturePreset.UnconstrainedGainModerate[productChannelIndex];
                var unconstrainedLoud = _mecoFeaturePreset.UnconstrainedGainLoud[productChannelIndex];
                var allGain = _mecoFeaturePreset.AllGains[productChannelIndex];
                // Shared placeholder event arguments for rules invoked directly instead of through
                // a position change.
                var emptyPositionChanged = new PositionChangedEventArgs<int>(0, 0, false);

                // The same tie rule is registered in both directions, and its gate lambda reads
                // the dedicated-music state when the rule fires.
                var tiePositionRule = new TieAveragePositionToSoftPositionRule(() => IsDedicatedMusicEnabled);
                softConstrained.DependsOn(moderateConstrained, tiePositionRule);
                moderateConstrained.DependsOn(softConstrained, tiePositionRule);

                _mirrorPositionToModerateRules.Add(() => tiePositionRule.Apply(softConstrained, emptyPositionChanged, moderateConstrained));

                // Same-channel rules linking soft and loud gain; they are registered with
                // DependsOn only after the neighbour loop.
                var softMusicRuleDependOnLoud = CreateMusicRule(productChannelIndex, InputLevelCategory.SpeechSoft, unconstrainedSoft, false, acousticPair, loudConstrained, unconstrainedLoud, moderateConstrained, unconstrainedModerate, allGain);
                var loudMusicRuleDependOnSoft = CreateMusicRule(productChannelIndex, InputLevelCategory.SpeechLoud, unconstrainedLoud, false, acousticPair, softConstrained, unconstrainedSoft, moderateConstrained, unconstrainedModerate, allGain);

                const int RadiusOfAdjacentChannels = 1;
                var isSet = false;
                // With radius 1 the offsets are -1, 0 and 1; offset 0 and indexes outside the
                // channel range are skipped, so channel 0 of 4 gets only neighbour 1.
                for (int offset = -RadiusOfAdjacentChannels; offset < RadiusOfAdjacentChannels + 1; offset++)
                {
                    var adjacentIndex = productChannelIndex + offset;
                    if (offset != 0 /* Don't want to do anything with this one */ && adjacentIndex >= 0 && adjacentIndex < _channelConfiguration.MecoProductChannels.Count)
                    {
                        var softAdjacentMusicRule = CreateMusicRule(productChannelIndex, InputLevelCategory.SpeechSoft, unconstrainedSoft, true, acousticPair, loudConstrained, unconstrainedLoud, moderateConstrained, unconstrainedModerate, allGain, adjacentIndex, _mecoFeaturePreset.UnconstrainedGainSoft[adjacentIndex], volumeControl);
                        var loudAdjacentMusicRule = CreateMusicRule(productChannelIndex, InputLevelCategory.SpeechLoud, unconstrainedLoud, true, acousticPair, softConstrained, unconstrainedSoft, moderateConstrained, unconstrainedModerate, allGain, adjacentIndex, _mecoFeaturePreset.UnconstrainedGainLoud[adjacentIndex], volumeControl);
                        var adjacentSoft = _mecoFeaturePreset.GainSoft[adjacentIndex];
                        var adjacentLoud = _mecoFeaturePreset.GainLoud[adjacentIndex];

                        // With radius 1 every nonzero offset has magnitude 1, so each valid
                        // neighbour gets its rules stored.
                        var lastRadiusAdjacentChannel = Math.Abs(offset) == RadiusOfAdjacentChannels;
                        if (lastRadiusAdjacentChannel)
                        {
                            _adjacentChannelMusicRules.Add(() => softAdjacentMusicRule.Apply(adjacentSoft, emptyPositionChanged, softConstrained));
                            _adjacentChannelMusicRules.Add(() => loudAdjacentMusicRule.Apply(adjacentLoud, emptyPositionChanged, loudConstrained));
                        }

                        // isSet is reset per channel, so the first valid neighbour of each channel
                        // overwrites _firstSoftMusicRule.
                        if (!isSet)
                        {
                            _firstSoftMusicRule = () => softAdjacentMusicRule.Apply(adjacentSoft, emptyPositionChanged, softConstrained);
                            isSet = true;
                        }

                        _lastSoftMusicRule = () => softAdjacentMusicRule.Apply(adjacentSoft, emptyPositionChanged, softConstrained);

                        // The neighbour's constrained gain now drives this channel's constrained
                        // gain at the same level.
                        softConstrained.DependsOn(adjacentSoft, softAdjacentMusicRule);
                        loudConstrained.DependsOn(adjacentLoud, loudAdjacentMusicRule);

                        // When an adjacent rule reports the original unconstrained position as
                        // disabled, the same-channel rule for the other level is reapplied with
                        // null event arguments.
                        loudAdjacentMusicRule.UnconstrainedAdjustmentOriginalPositionDisabled += (sender, args) =>
                        {
                            softMusicRuleDependOnLoud.Apply(loudConstrained, null, softConstrained);
                        };

                        softAdjacentMusicRule.UnconstrainedAdjustmentOriginalPositionDisabled += (sender, args) =>
                        {
                            loudMusicRuleDependOnSoft.Apply(softConstrained, null, loudConstrained);
                        };
                    }
                }

                // Soft and loud constrain each other within the channel, in both directions.
                softConstrained.DependsOn(loudConstrained, softMusicRuleDependOnLoud);
                loudConstrained.DependsOn(softConstrained, loudMusicRuleDependOnSoft);
            }
        }

        private ILimitPositionDedicatedMusicRule CreateMusicRule(int productChannelIndex, InputLevelCategory inputLevelCategory, IAdjustment<int> unconstrainedAdjustment, bool adjacentChannel, IEnumerable<AcousticValuePair<double>> acousticPair, IAdjustment<int> theOtherAdjustment, IAdjustment<int> theOtherUnconstrainedAdjustment, IAdjustment<int> moderateAdjustment, IAdjustment<int> unconstrainedModerateAdjustment, IAdjustment<int> allGainAdjustment, int adjacentChannelIndex = 0, IAdjustment<int> unconstrainedAdjacentAdjustment = null, IModelInputVolumeControl volumeControl = null)
        {
            // Picks the digital OCL value by the channel's position in the acoustic pair sequence.
            var digitalOcl = acousticPair.ElementAt(productChannelIndex).DigitalValue;

            // Thresholds, OCL and the enabled state are passed as lambdas, so the rule reads
            // current values when it runs, not values from creation time.
            return _musicRuleFactory.CreateMusicRule(() => _mecoPresetParameterValueProvider.ThresholdKneepoint2, () => _mecoPresetParameterValueProvider.ThresholdKneepoint3, _channelConfiguration.MecoProductChannels[productChannelIndex].FirmwareChannelIndexes, TargetGainProvider, _musicFeature, SyncCloneWithSourceVirtualHearingAidUpdatesAction, inputLevelCategory, PresetIndex, productChannelIndex, _channelConfiguration.MecoProductChannels, () => IsDedicatedMusicEnabled, unconstrainedAdjustment, adjacentChannel, () => _mecoPresetParameterValueProvider.OCLThreshold, theOtherAdjustment, theOtherUnconstrainedAdjustment, moderateAdjustment, unconstrainedModerateAdjustment, allGainAdjustment, adjacentChannelIndex, unconstrainedAdjacentAdjustment, volumeControl);
        }

        public IDisposable BeginPresetMovementTransaction()
        {
            // The previous flag is saved so nested transactions restore the outer state; setting
            // false runs the off path at once.
            var oldIsPresetMovementInProgress = IsPresetMovementInProgress;
            IsDedicatedMusicEnabledInternal = false;
            IsPresetMovementInProgress = true;
            return new DisposableTransaction(() =>
            {
                IsPresetMovementInProgress = oldIsPresetMovementInProgress;
                // On dispose the state is recomputed from the environment rather than restored to
                // its old value.
                RefreshIsDedicatedMusicEnabled();
            });
        }

        public bool IsPresetMovementInProgress { get; private set; }

        private void SyncCloneWithSourceVirtualHearingAidUpdatesAction(IVirtualHearingAid virtualHearingAidClone)
        {
            // Each part is copied to the clone only when its dirty flag is set, and the flag is
            // then cleared; the model goes through a serialize/deserialize round trip converted to
            // the clone's model.
            if (_modelChanged)
            {
                var instrumentValues = _serializationOrchestrator.Serialize(false);

                virtualHearingAidClone.SerializationOrchestrator.Deserialize(instrumentValues.ToModeledValues(virtualHearingAidClone.ElectroAcousticModel));
                _modelChanged = false;
            }
            if (_targetPreferencesChanged)
            {
                virtualHearingAidClone.SetTargetPreferences(GetTargetPreferencesClone());
                _targetPreferencesChanged = false;
            }
            if (_patientDataChanged)
            {
                virtualHearingAidClone.SetPatientData(GetPatientDataClone());
                _patientDataChanged = false;
            }
        }

        /// <summary>
        /// The copy is built from birthdate and gender only.
        /// </summary>
        private PatientData GetPatientDataClone() => new PatientData(_notifyingPatientData.Birthdate, _notifyingPatientData.Gender);

        private TargetPreferences GetTargetPreferencesClone() => new TargetPreferences(_notifyingTargetPreferences.BinauralCorrection, _notifyingTargetPreferences.AirBoneGapCorrectionPercentage);

        private void ApplyMusicRules()
        {
            // Both the dedicated-music state and a Music environment are required; the tie rules
            // run before the neighbour rules.
            if (!IsDedicatedMusicEnabled || _environmentFeaturePreset.Environment.Position != EnvironmentName.Music)
            {
                return;
            }

            foreach (var rule in _mirrorPositionToModerateRules)
            {
                rule();
            }
            foreach (var rule in _adjacentChannelMusicRules)
            {
                rule();
            }
        }

        private void FireMusicModelChangedEvent(ModelChangedEventArgs args)
        {
            MusicModelChanged?.Invoke(this, args);
        }

        public void ApplyInitialEnvironmentAdjustmentChange(bool isEnvironmentChangeToDedicatedMusic, bool useTargetOffsetsOnly)
        {
            if (_environmentFeaturePreset != null)
            {
                // Switching environments first forces the state off, running the off path; the
                // skip flag is set only when the target is dedicated music.
                IsDedicatedMusicEnabledInternal = false;
                _skipCompressionRatioConstraints = isEnvironmentChangeToDedicatedMusic;
            }
            if (isEnvironmentChangeToDedicatedMusic)
            {
                // All positions are enabled before the switch so no earlier constraint blocks the
                // new gains.
                EnableAdjustmentPositions();
            }
        }

        public void ApplyFinalEnvironmentAdjustmentChange(PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs, bool useTargetOffsetsOnly)
        {
            if (_environmentFeaturePreset != null)
            {
                // The state is recomputed from the new environment, and the skip flag is then
                // always cleared.
                RefreshIsDedicatedMusicEnabled();
            }
            _skipCompressionRatioConstraints = false;
        }

        public bool MusicRulesAreUnsupported { get; }

        public int PresetIndex { get; }

        private void RefreshIsDedicatedMusicEnabled()
        {
            // The environment preset is dereferenced without a check, so it must be present here.
            var musicModeOn = _environmentFeaturePreset.Environment.Position == EnvironmentName.Music;
            if (musicModeOn && !MusicRulesAreUnsupported)
            {
                // Current gain positions are copied into the clone before the state is set, so the
                // clone has them when the on path runs the rules.
                CopyPositionsToClonedVha();
            }
            IsDedicatedMusicEnabledInternal = musicModeOn;
        }

        private void CopyPositionsToClonedVha()
        {
            // Uses the preset with the same index inside the clone's meco feature.
            var mecoFeaturePreset = _clonedVHA().GetComponent<IMecoFeature>().FeaturePresets[PresetIndex];
            for (int index = 0; index < _channelConfiguration.MecoProductChannels.Count; ++index)
            {
                CopyPositions(index, mecoFeaturePreset.GainSoft, _mecoFeaturePreset.GainSoft);
                CopyPositions(index, mecoFeaturePreset.GainModerate, _mecoFeaturePreset.GainModerate);
                CopyPositions(index, mecoFeaturePreset.GainLoud, _mecoFeaturePreset.GainLoud);
            }
        }

        /// <summary>
        /// This preset exposes no indexed adjustments.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments { get; } = new IIndexedAdjustment[] { };

        public IAdjustment<bool> IsDedicatedMusic => _isDedicatedMusic;

        public event EventHandler<ModelChangedEventArgs> MusicModelChanged;

        public bool SkipCompressionRatioConstraints => _skipCompressionRatioConstraints;

        private EnvironmentName GetEnvironmentName() => _environmentFeaturePreset?.Environment?.Position ?? EnvironmentName.Normal;

        public IDisposable BeginUndoDeserializationTransaction()
        {
            // Same pattern as the preset-movement transaction: the state is forced off during undo
            // and recomputed from the environment on dispose.
            var oldIsUndoInProgress = IsUndoDeserializeInProgress;
            IsDedicatedMusicEnabledInternal = false;
            IsUndoDeserializeInProgress = true;
            return new DisposableTransaction(() =>
            {
                IsUndoDeserializeInProgress = oldIsUndoInProgress;
                RefreshIsDedicatedMusicEnabled();
            });
        }

        public bool IsUndoDeserializeInProgress { get; private set; }

        internal static void CopyPositions<T>(int index, IAdjustmentCollection<T> destination, IAdjustmentCollection<T> origin)
        {
            // The target position is enabled before it is assigned; if origin[2] is at position 5,
            // position 5 of destination[2] is enabled and then selected.
            destination[index].PositionMap[origin[index].Position].Enabled = true;
            destination[index].Position = origin[index].Position;
        }
    }
}
