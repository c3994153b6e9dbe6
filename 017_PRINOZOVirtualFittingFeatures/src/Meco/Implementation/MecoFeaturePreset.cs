/*
 * Builds the compression controls for one preset and keeps them consistent with each other, with
 * the other ear and with matrix changes. The constructor creates each optional adjustment only
 * when its position map is supplied, so any of them may stay null. Once the dependency fields are
 * filled, OnDependenciesResolved registers the rules that link expansion, private expansion,
 * environment, fast compressor gain and speech time constant, and it does so only on the first
 * call. The binaural listener mirrors fast compressor gain from the other side's preset and hands
 * that side's environment to the SSI expansion rule. A mask adjustment zeroes fast compressor
 * channels, and the equalizer slider gain is clamped to the headroom left above the prescribed
 * gain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Constants;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AudioInput;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;

namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    /// <summary>
    /// Adds preset-level expansion, fast compressor, speech time constant and equalizer handling on
    /// top of MecoControlsBase. Fields marked NeedsDependency or NeedsBinauralDependency are never
    /// assigned in the shown constructor. They are read only in later calls, so constructor code
    /// must not rely on them.
    /// </summary>
    public class MecoFeaturePreset : MecoControlsBase, IMecoFeaturePreset, IMecoFeaturePresetInternal, IModelInputEqualizerPreset, IMatrixChangeListener, IBinauralDependencyResolutionListener, IDependencyResolutionListener
    {
        /// <summary>
        /// Stays -1 unless the channel mask map is supplied, in which case the constructor fills it
        /// through an out argument. It is only read by FastCompressorChannelMask, which returns
        /// null first when the mask adjustment is null, so -1 is never used as an index.
        /// </summary>
        private readonly int _fastCompressorChannelMaskValuesParameterIndex = -1;

        /// <summary>
        /// Required. Supplies the Mandarin adaptation adjustment and the SSI rule input, and is
        /// cast to IEqualizerProvider and IMaximumMecoGainProvider when those capabilities are
        /// needed.
        /// </summary>
        [NeedsDependency]
        private readonly IMecoFeature _mecoFeature;

        [NeedsDependency(Required = false)]
        private readonly IMusicFeaturePreset _musicFeaturePreset;

        [NeedsDependency]
        private readonly IEnvironmentsFeaturePreset _environmentsFeaturePreset;

        /// <summary>
        /// Other-ear environment preset; it is passed to the SSI expansion rule when binaural
        /// dependencies resolve and cleared on disconnect.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentsFeaturePreset;

        /// <summary>
        /// Other-ear preset whose FastCompressorGain this preset mirrors when both maps have the
        /// same number of positions.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IMecoFeaturePreset _otherSideMecoFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly IAudioInputFeaturePreset _audioInputFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;


        [NeedsDependency(Required = false)]
        private readonly IMatrixDefiningParameterValuesProvider _matrixDefiningParameterValuesProvider;

        [NeedsDependency(Required = false)]
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;

        [NeedsDependency(Required = false)]
        private readonly IPresetConfiguration _presetConfiguration;

        [NeedsDependency(Required = false)]
        private readonly IModelInputVolumeControl _inputVolume;

        [NeedsDependency(Required = false)]
        private readonly IConstantSet _constantSet;

        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationFeature;

        private readonly IIndexedAdjustment<SpeechTimeConstant> _speechTimeConstant;
        /// <summary>
        /// Not readonly because it is assigned inside CreateExpansionAdjustment, and C# only allows
        /// readonly fields to be assigned in a constructor or initializer.
        /// </summary>
        private IIndexedAdjustment<int> _expansion;

        private readonly bool _setMaxExpansionForTelecoilLoop;
        private readonly IAdjustment<bool> _isFastCompressorChannelMaskActive;
        private readonly FastCompressorGainParameterForChannelMaskRule _fastCompressorGainParameterForChannelMaskRule;
        private readonly IIndexedAdjustment<int> _fastCompressorGain;
        private readonly IAdjustment<int> _privateFastCompressorGainAdjustment;
        private readonly IAdjustment<bool> _fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment;

        private readonly IParameterValueProvider<IReadOnlyList<double>> _equalizerSliderGainParameterValueProvider;

        private readonly IDigitalParameterValuesQuantizer _digitalParameterValuesQuantizer;
        /// <summary>
        /// Makes rule registration in OnDependenciesResolved happen once; without it, each repeated
        /// resolution would add duplicate DependsOn links and event handlers.
        /// </summary>
        private bool _areDependenciesResolvedAtLeastOnce;
        /// <summary>
        /// Guards against subscribing the speech time constant rule to the signal configuration
        /// mode's PositionChanged event more than once.
        /// </summary>
        private bool _isListeningToCoilEnabledPresetAdjustment;
        /// <summary>
        /// True for the music clone of a preset. It makes OnDependenciesResolved return before
        /// registering any rules, and the base class skips gain constraints for that clone.
        /// </summary>
        private readonly bool _skipConstraints;
        /// <summary>
        /// Kept as a field so that binaural connect and disconnect can set or clear the other
        /// side's environments preset on the same rule instance that Expansion depends on.
        /// </summary>
        private SSIExpansionDependsOnEnvironmentRule _ssiExpansionDependsOnEnvironmentChangeRule;
        private readonly IReadOnlyList<double> _mpoBoostCurrentLimits;
        private readonly double _mpoBoostOffsetInDecibels;

        private readonly IAdjustment<bool> _privateLowLevelNoiseReductionEnable;
        private readonly IIndexedAdjustment<int> _privateExpansionForNoiseReduction;
        private readonly IAdjustment<int> _privateExpansionWithUniqueTelecoilAdjustment;
        private readonly IParameterValueProvider<object> _privateExpansionWithUniqueTelecoilParameterValueProvider;
        /// <summary>
        /// Provider for the expansion ratio parameter inside the expansion adjustment's provider
        /// list. It stays null when the expansion map is absent or yields no providers.
        /// </summary>
        private IParameterValueProvider<object> _expansionParameterValueProvider;
        /// <summary>
        /// Handle returned by the mirror DependsOn call; disposing it in
        /// OnBinauralDisconnectReferences removes the binaural link.
        /// </summary>
        private IDisposable _fastCompressorBinauralSubscription;
        /// <summary>
        /// Cache for OrderedAdjustments, built on first access.
        /// </summary>
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;

        public MecoFeaturePreset(
            int presetIndex,
            IChannelConfiguration channelConfiguration,
            IModelInputCollection modelInputCollection,
            IReadOnlyList<double> mpoBoostCurrentLimitsValues,
            double mpoBoostOffsetInDecibels,
            int changeInDbPerGainPosition,
            double defaultMaximumCompressionRatio,
            IPositionMap<int> positionMapForGains,
            IReadOnlyList<double> maximumGainValues,
            IPositionMap<int> positionMapForMaxOutput,
            IReadOnlyList<double> minimumMaxOutputParameterValues,
            IReadOnlyList<double> maximumMaxOutputParameterValues,
            IReadOnlyList<double> maximumMaxOutputValues,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            IPositionMap<SpeechTimeConstant> speechTimeConstantPositionMap,
            IPositionMap<int> expansionPositionMap,
            IPositionMap<int> privateExpansionPositionMap,
            IPositionMap<int> privateExpansionWithUniqueTelecoilPositionMap,
            IPositionMap<bool> privateLowLevelNoiseReductionEnablePositionMap,
            IPositionMap<int> fastCompressorGainPositionMap,
            IPositionMap<int> privateFastCompressorGainPositionMap,
            IPositionMap<bool> fastCompressorSpeechPresenceProbabilityLimiterEnabledPositionMap,
            IPositionMap<bool> isFastCompressorChannelMaskEnabledPositionMap,
            IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
            IParameterAvailabilityProvider parameterAvailabilityProvider,
            IMecoControlsParameterIdentifierProvider parameterIdentifierProvider,
            bool isOutputReferredOclSupported,
            Logger logger,
            bool setMaxExpansionForTelecoilLoop,
            IMecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper mecoAdjustmentCreationHelper,
            bool isPiccolo,
            bool isMusicMecoClone = false)
            : base(
                presetIndex.ToMecoModelInputSource(),
                channelConfiguration,
                modelInputCollection,
                mpoBoostCurrentLimitsValues,
                mpoBoostOffsetInDecibels,
                changeInDbPerGainPosition,
                defaultMaximumCompressionRatio,
                positionMapForGains,
                maximumGainValues,
                positionMapForMaxOutput,
                minimumMaxOutputParameterValues,
                maximumMaxOutputParameterValues,
                maximumMaxOutputValues,
                parameterValueProviderFactory,
                adjustmentFactory,
                digitalParameterValuesQuantizer,
                parameterAvailabilityProvider,
                parameterIdentifierProvider,
                isOutputReferredOclSupported,
                logger,
                mecoAdjustmentCreationHelper,
                isPiccolo)
        {
            var categorizedLogger = logger.BindCategory(nameof(MecoFeaturePreset));
            // This quantizer is kept for requantizing maximum MaxOutput values whenever they are
            // updated after construction.
            _digitalParameterValuesQuantizer = digitalParameterValuesQuantizer.ThrowIfNull(nameof(digitalParameterValuesQuantizer));
            _mpoBoostCurrentLimits = mpoBoostCurrentLimitsValues;
            _mpoBoostOffsetInDecibels = mpoBoostOffsetInDecibels;
            // A music clone keeps the same construction path, but its constraints are skipped
            // later.
            _skipConstraints = isMusicMecoClone;
            _setMaxExpansionForTelecoilLoop = setMaxExpansionForTelecoilLoop;

            // Set up SpeechTimeConstant
            if (speechTimeConstantPositionMap != null)
            {
                // This adjustment is indexed by the raw presetIndex, while the expansion-related
                // adjustments below use ModelInputSource.ToOptionalPresetIndex().
                _speechTimeConstant = adjustmentFactory.CreateAdjustment(
                    speechTimeConstantPositionMap,
                    nameof(IMecoFeaturePreset),
                    nameof(_speechTimeConstant),
                    presetIndex,
                    categorizedLogger);
            }

            // Set up Expansion
            if (expansionPositionMap != null)
            {
                // Assigns both _expansion and _expansionParameterValueProvider.
                CreateExpansionAdjustment(adjustmentFactory, expansionPositionMap, categorizedLogger);
            }

            // Set up LowLevelNoiseReduction adjustments
            if (privateExpansionPositionMap != null)
            {
                _privateExpansionForNoiseReduction = adjustmentFactory.CreateAdjustment(
                    privateExpansionPositionMap,
                    nameof(IMecoFeaturePreset),
                    nameof(_privateExpansionForNoiseReduction),
                    ModelInputSource.ToOptionalPresetIndex(),
                    categorizedLogger);
            }

            // The adjustment is built from the same provider list that the expansion ratio
            // provider is taken from. ExpansionRatio therefore reads the value this adjustment
            // drives.
            if (privateExpansionWithUniqueTelecoilPositionMap != null)
            {
                var parameterValueProviders = adjustmentFactory
                    .CreateParameterValueProviderListFromPositionMap(privateExpansionWithUniqueTelecoilPositionMap);

                var expansionRatioParameterIndex = privateExpansionWithUniqueTelecoilPositionMap.GetParameterIndex(
                    ParameterIdentifierProvider.ExpansionRatioParameter.Name);

                // A map without the expansion ratio parameter is treated as invalid data rather
                // than silently leaving ExpansionRatio without a source.
                if (expansionRatioParameterIndex == -1)
                {
                    throw new InvalidDataException(
                        $"The expansion ratio parameter {ParameterIdentifierProvider.ExpansionRatioParameter.Name} was not found in Melverex Meco feature data.");
                }

                _privateExpansionWithUniqueTelecoilParameterValueProvider =
                    (IParameterValueProvider<object>)parameterValueProviders[expansionRatioParameterIndex];

                _privateExpansionWithUniqueTelecoilAdjustment = adjustmentFactory.CreateAdjustment(
                    parameterValueProviders,
                    privateExpansionWithUniqueTelecoilPositionMap,
                    nameof(IMecoFeaturePreset),
                    nameof(_privateExpansionWithUniqueTelecoilAdjustment),
                    ModelInputSource.ToOptionalPresetIndex(),
                    categorizedLogger);
            }

            if (privateLowLevelNoiseReductionEnablePositionMap != null)
            {
                _privateLowLevelNoiseReductionEnable = adjustmentFactory.CreateAdjustment(
                    privateLowLevelNoiseReductionEnablePositionMap,
                    nameof(IMecoFeaturePreset),
                    nameof(_privateLowLevelNoiseReductionEnable),
                    ModelInputSource.ToOptionalPresetIndex(),
                    categorizedLogger);
            }

            // Set up FCN Channel Masking
            if (isFastCompressorChannelMaskEnabledPositionMap != null)
            {
                // Must run before the fast compressor gain setup:
                // ConfigureFastCompressorGainAdjustment only subscribes to mask position changes
                // if _isFastCompressorChannelMaskActive is already non-null.
                _isFastCompressorChannelMaskActive = ConfigureFastCompressorChannelMaskAdjustment(
                    presetIndex,
                    adjustmentFactory,
                    positionMapFactory,
                    isFastCompressorChannelMaskEnabledPositionMap,
                    categorizedLogger,
                    out _fastCompressorChannelMaskValuesParameterIndex);
            }

            // Set up FastCompressor (FastCompressorGainAtThresholdKneePoint1/2)
            if (fastCompressorGainPositionMap != null)
            {
                // Also returns, through the out argument, the rule that converts between the
                // virtual masked gain adjustment and the real knee-point parameters;
                // GetGainProvidedByFastCompressor depends on it.
                _fastCompressorGain = ConfigureFastCompressorGainAdjustment(
                    presetIndex,
                    parameterValueProviderFactory,
                    adjustmentFactory,
                    positionMapFactory,
                    fastCompressorGainPositionMap,
                    parameterIdentifierProvider,
                    categorizedLogger,
                    out _fastCompressorGainParameterForChannelMaskRule);
            }

            // Set up private FastCompressor gain
            if (privateFastCompressorGainPositionMap != null)
            {
                _privateFastCompressorGainAdjustment = adjustmentFactory.CreateAdjustment(
                    privateFastCompressorGainPositionMap,
                    nameof(IMecoFeaturePreset),
                    nameof(_privateFastCompressorGainAdjustment),
                    presetIndex,
                    categorizedLogger);
            }

            // Set up FastCompressorSpeechPresenceProbabilityLimiterEnabled
            if (fastCompressorSpeechPresenceProbabilityLimiterEnabledPositionMap != null)
            {
                _fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment = adjustmentFactory.CreateAdjustment(
                    fastCompressorSpeechPresenceProbabilityLimiterEnabledPositionMap,
                    nameof(IMecoFeaturePreset),
                    nameof(_fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment),
                    presetIndex,
                    categorizedLogger);
            }

            // The equalizer provider exists only when the slider gain parameter has a name;
            // IsEqualizerSupported treats a null provider as no equalizer.
            if (!string.IsNullOrEmpty(ParameterIdentifierProvider.EqualizerSliderGainParameter.Name))
            {
                _equalizerSliderGainParameterValueProvider = parameterValueProviderFactory
                    .CreateParameterValueProvider<IReadOnlyList<double>>(
                        parameterIdentifierProvider.EqualizerSliderGainParameter,
                        ParameterPermission.AlwaysGetParameterValue);
            }
        }

        /// <summary>
        /// Expansion and fast compressor gain come first, followed by the base class adjustments,
        /// and unsupported (null) entries are filtered out. The list is cached, so it reflects the
        /// adjustments that exist at first access.
        /// </summary>
        public override IReadOnlyList<IIndexedAdjustment> OrderedAdjustments =>
            _orderedAdjustments ?? (_orderedAdjustments =
                new IIndexedAdjustment[] { _expansion, _fastCompressorGain }
                    .Concat(base.OrderedAdjustments)
                    .Where(a => a != null)
                    .AsReadOnlyList());

        public IAdjustment<int> FastCompressorGain => _fastCompressorGain;

        public IAdjustment<int> PrivateFastCompressorGain => _privateFastCompressorGainAdjustment;

        public IReadOnlyAdjustment<bool> FastCompressorSpeechPresenceProbabilityLimiterEnabled => _fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment;

        public IAdjustment<int> Expansion => _expansion;

        /// <summary>
        /// Prefers the unique-telecoil private expansion provider when it exists, otherwise uses
        /// the regular expansion provider. In either case the boxed parameter value is treated as a
        /// sequence of doubles.
        /// </summary>
        public override IReadOnlyList<double> ExpansionRatio =>
             ((IEnumerable<double>)(_privateExpansionWithUniqueTelecoilParameterValueProvider != null
                 ? _privateExpansionWithUniqueTelecoilParameterValueProvider.ParameterValue
                 : _expansionParameterValueProvider.ParameterValue)).AsReadOnlyList();

        public override bool GetIsDedicatedMusicEnabled()
        {
            // Without a music preset, dedicated music counts as disabled.
            return _musicFeaturePreset?.IsDedicatedMusicEnabled ?? false;
        }

        public override EnvironmentName GetCurrentEnvironment()
        {
            // Falls back to Normal when the environments preset or its Environment adjustment is
            // unavailable.
            return _environmentsFeaturePreset?.Environment?.Position ?? EnvironmentName.Normal;
        }

        public override FittingFormulaName GetCurrentFittingFormula()
        {
            return _fittingConfigurationFeature?.GetFittingFormulaForPreset(PresetIndex);
        }

        /// <summary>
        /// Runs only in the Music environment when the music preset reports music rules as
        /// unsupported. It then marks every disabled position item in the soft, moderate and loud
        /// gain maps as enabled, changing those items in place. Union removes adjustments that
        /// appear in more than one group.
        /// </summary>
        private void EnableAllPositionsForMusicConstraintAdjustmentsWhenMusicRulesCannotBeUsed()
        {
            // Handling this after deserialization prevents missing positions in the position map before deserialization completes for slower gain positions with musicrulesarenotsupported, resulting in missing updates.
            if (GetCurrentEnvironment() == EnvironmentName.Music)
            {
                if (_musicFeaturePreset?.MusicRulesAreUnsupported ?? false)
                {
                    var disabledPositionItems = GainSoft.Union(GainModerate).Union(GainLoud).SelectMany(x => x.PositionMap.OrderedPositionItems).Where(x => !x.Enabled).ToList();
                    foreach (var item in disabledPositionItems)
                    {
                        item.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the masked knee point 1 gain per channel, or null when no fast compressor gain
        /// map was configured. For example, masked values [3, 4, 5] become [0, 4, 5].
        /// </summary>
        public IReadOnlyList<double> GetGainProvidedByFastCompressor()
        {
            if (_fastCompressorGainParameterForChannelMaskRule != null)
            {
                var result = _fastCompressorGainParameterForChannelMaskRule.GetMaskedFastCompressorGainAtThresholdKneePoint1().ToList();
                result[0] = 0; // Assumes channel 1 is used for 16 band PRE and is not masked

                return result;
            }

            return null;
        }

        public override void OnDependenciesResolved()
        {
            // Base dependency handling runs first, even for the music clone.
            base.OnDependenciesResolved();

            if (_skipConstraints)
            {
                return;
            }

            // Every rule below is registered only on the first resolution, so repeated calls do
            // not stack dependencies.
            if (!_areDependenciesResolvedAtLeastOnce)
            {
                // FastCompressorSpeechPresenceProbabilityLimiterMustBeDisabled
                var fastCompressorAdjustment = FastCompressorGain ?? _privateFastCompressorGainAdjustment;
                if (_fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment != null && fastCompressorAdjustment != null)
                {
                    // The same rule instance is attached to both sources, so a change in either
                    // the fast compressor gain or frequency translation re-evaluates the limiter
                    // enable.
                    var rule = new FastCompressorSpeechPresenceProbabilityLimiterDependsOnFastCompressorAndFrequencyTranslationRule(
                        fastCompressorAdjustment,
                        _frequencyTranslationFeature?.IsFrequencyTranslationEnabled);

                    _fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment.DependsOn(fastCompressorAdjustment, rule);

                    if (_frequencyTranslationFeature != null)
                    {
                        _fastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustment.DependsOn(
                            _frequencyTranslationFeature.IsFrequencyTranslationEnabled,
                            rule);
                    }
                }

                // Links expansion, private expansion and environment; see
                // InitializeExpansionConstraints.
                InitializeExpansionConstraints();
            }

            //SetConstantSpeechTimeConstantInSpeechPresenceEnhancementInTelecoilLoopOrCoilOnlyRule
            if (!_areDependenciesResolvedAtLeastOnce && !IsPiccolo && _speechTimeConstant != null)
            {
                IAdjustment<bool> mandarinAdaptationEnabled = _mecoFeature.IsMandarinAdaptationEnabled;
                IReadOnlyAdjustment<SignalConfigurationMode> presetSignalConfigurationMode = _audioInputFeaturePreset?.SignalConfigurationMode;
                var speechTimeConstantRule = new SpeechTimeConstantDependsOnCoilEnabledRule(
                    mandarinAdaptationEnabled,
                    presetSignalConfigurationMode,
                    _speechTimeConstant);

                if (mandarinAdaptationEnabled != null)
                {
                    // The handler is attached once and never detached, so the rule keeps reacting
                    // for the lifetime of the adjustment.
                    mandarinAdaptationEnabled.PositionChanged += (_, __) => speechTimeConstantRule.Apply();
                }

                // Subscribes only when the signal configuration map can actually enable the coil,
                // since the rule concerns coil-enabled modes.
                if (presetSignalConfigurationMode != null &&
                    (presetSignalConfigurationMode.PositionMap.ContainsPosition(SignalConfigurationMode.MicrophoneEnabledAndCoilEnabled) ||
                     presetSignalConfigurationMode.PositionMap.ContainsPosition(SignalConfigurationMode.MicrophoneDisabledAndCoilEnabled)) &&
                    !_isListeningToCoilEnabledPresetAdjustment)
                {
                    presetSignalConfigurationMode.PositionChanged += (_, __) => speechTimeConstantRule.Apply();
                    _isListeningToCoilEnabledPresetAdjustment = true;
                }
            }

            // Set after both blocks, which keeps the first-call checks above true throughout the
            // first resolution.
            _areDependenciesResolvedAtLeastOnce = true;
        }

        /// <summary>
        /// Builds the providers from the position map and looks up the expansion ratio provider by
        /// parameter index. It then creates the adjustment over the same list, so
        /// _expansionParameterValueProvider is the provider the adjustment writes.
        /// </summary>
        private void CreateExpansionAdjustment(
            IAdjustmentFactory adjustmentFactory,
            IPositionMap<int> expansionPositionMap,
            ICategorizedLogger categorizedLogger)
        {
            var parameterValueProviders = adjustmentFactory.CreateParameterValueProviderListFromPositionMap(expansionPositionMap);
            // An empty provider list leaves _expansionParameterValueProvider null, but the
            // adjustment is still created from the empty list.
            if (parameterValueProviders.Count > 0)
            {
                var expansionParameterName = ParameterIdentifierProvider.ExpansionRatioParameter.Name;
                var expansionRatioParameterIndex = expansionPositionMap.GetParameterIndex(
                    expansionParameterName);

                if (expansionRatioParameterIndex == -1)
                {
                    throw new InvalidDataException("The expansion ratio parameter " + expansionParameterName + " was not found in Melverex Meco feature data.");
                }

                _expansionParameterValueProvider = (IParameterValueProvider<object>)parameterValueProviders[expansionRatioParameterIndex];
            }

            _expansion = adjustmentFactory.CreateAdjustment(
                parameterValueProviders,
                expansionPositionMap,
                nameof(IMecoFeaturePreset),
                nameof(_expansion),
                ModelInputSource.ToOptionalPresetIndex(),
                categorizedLogger);
        }

        /// <summary>
        /// Registers how expansion, the two private expansion adjustments and the environment drive
        /// each other; null private adjustments simply skip their links.
        /// </summary>
        private void InitializeExpansionConstraints()
        {
            // Private noise-reduction expansion follows both expansion changes and environment
            // changes; one rule type is created for each source's position type (int and
            // EnvironmentName).
            _privateExpansionForNoiseReduction?.DependsOn(
                _expansion,
                new PrivateExpansionDependsOnExpansionAndEnvironmentRule<int>(
                    _environmentsFeaturePreset.Environment,
                    _expansion));

            _privateExpansionForNoiseReduction?.DependsOn(
                _environmentsFeaturePreset.Environment,
                new PrivateExpansionDependsOnExpansionAndEnvironmentRule<EnvironmentName>(
                    _environmentsFeaturePreset.Environment,
                    _expansion));

            // These forward links from expansion and environment to the unique-telecoil private
            // expansion are ignored while deserializing.
            _privateExpansionWithUniqueTelecoilAdjustment?.DependsOn(Expansion,
                new UpdatePrivateExpansionWithUniqueTelecoilFromExpansionAdjustmentRule(
                    _environmentsFeaturePreset.Environment,
                    _privateLowLevelNoiseReductionEnable).IgnoreWhenDeserializing());

            _privateExpansionWithUniqueTelecoilAdjustment?.DependsOn(_environmentsFeaturePreset.Environment,
                new UpdatePrivateExpansionWithUniqueTelecoilFromEnvironmentAdjustmentRule(
                    _expansion,
                    _privateLowLevelNoiseReductionEnable).IgnoreWhenDeserializing());

            // The reverse link applies only while deserializing, so a loaded private value sets
            // Expansion. The two directions are never active at the same time, so a change cannot
            // bounce back and forth.
            if (_privateExpansionWithUniqueTelecoilAdjustment != null)
            {
                Expansion.DependsOn(_privateExpansionWithUniqueTelecoilAdjustment,
                   new UpdateExpansionFromPrivateExpansionWithUniqueTelecoilRule(
                       _environmentsFeaturePreset.Environment).IgnoreWhenNotDeserializing());
            }

            // The SSI environment rule needs the private noise-reduction expansion and is not used
            // on Piccolo; it is stored so binaural resolution can give it the other side's
            // environment.
            if (!IsPiccolo && _privateExpansionForNoiseReduction != null)
            {
                _ssiExpansionDependsOnEnvironmentChangeRule = new SSIExpansionDependsOnEnvironmentRule(
                _environmentsFeature,
                _mecoFeature,
                _setMaxExpansionForTelecoilLoop);

                Expansion.DependsOn(
                    _environmentsFeaturePreset.Environment,
                    _ssiExpansionDependsOnEnvironmentChangeRule.IgnoreWhenDeserializing());
            }
        }

        protected override void OnDeserializationCompleted(object sender, EventArgs eventArgs)
        {
            // Enabling the music gain positions runs before base handling, so the base completion
            // logic sees the full position maps.
            EnableAllPositionsForMusicConstraintAdjustmentsWhenMusicRulesCannotBeUsed();

            base.OnDeserializationCompleted(sender, eventArgs);
        }

        /// <summary>
        /// Runs each compression ratio rule action from the base class in list order.
        /// </summary>
        public void ApplyCompressionRatioRules()
        {
            foreach (var ruleAction in CompressionRatioRules)
            {
                ruleAction();
            }
        }

        public IAdjustment<bool> IsFastCompressorChannelMaskActive => _isFastCompressorChannelMaskActive;

        /// <summary>
        /// Reads the mask values stored at the current position of the mask adjustment and converts
        /// them to ints, one per channel. It returns null when no mask adjustment exists, which
        /// disables masking.
        /// </summary>
        private IReadOnlyList<int> FastCompressorChannelMask =>
            _isFastCompressorChannelMaskActive == null
                ? null
                : ((IList<object>)_isFastCompressorChannelMaskActive
                    .PositionMap[_isFastCompressorChannelMaskActive.Position]
                    .ParameterValues[_fastCompressorChannelMaskValuesParameterIndex])
                    .Cast<int>()
                    .ToArray();


        /// <summary>
        /// Used as the parameter value selector for best-position matching. It accepts either a
        /// double sequence or a sequence of boxed doubles, and throws ArgumentException for any
        /// other shape. Boxed values that are not doubles fail with InvalidCastException when the
        /// result is enumerated.
        /// </summary>
        private object CastAndMaskFastCompressorChannelValues(object parameterValue)
        {
            IEnumerable<double> parameterValues;
            switch (parameterValue)
            {
                case IEnumerable<double> list:
                    parameterValues = list;
                    break;

                case IEnumerable<object> objectList:
                    parameterValues = objectList.Cast<double>();
                    break;

                default:
                    throw new ArgumentException(
                        "Must have only one value per item all of which should be of type double",
                        nameof(parameterValue));
            }

            return MaskFastCompressorChannelValues(parameterValues).ToArray();
        }

        private IEnumerable<double> MaskFastCompressorChannelValues(IEnumerable<double> parameterValues)
        {
            var maskValues = FastCompressorChannelMask;

            // Multiplies each value by its channel's mask entry. For example, values [6, 6, 6]
            // with mask [1, 0, 1] give [6, 0, 6]. Zip stops at the shorter sequence.
            return maskValues == null
                ? parameterValues
                : parameterValues.Zip(maskValues, (value, mask) => value * mask);
        }

        public void ApplyInitialEnvironmentAdjustmentChange(
            bool isEnvironmentChangeToDedicatedMusic,
            bool useTargetOffsetsOnly)
        {
            if (_privateExpansionWithUniqueTelecoilAdjustment != null)
            {
                // Applies the environment rule once, as if the environment changed from Normal to
                // Normal, so the unique-telecoil private expansion is set from the current
                // expansion before any real environment change happens.
                new UpdatePrivateExpansionWithUniqueTelecoilFromEnvironmentAdjustmentRule(
                        Expansion,
                        _privateLowLevelNoiseReductionEnable).Apply(
                    _environmentsFeaturePreset.Environment,
                    new PositionChangedEventArgs<EnvironmentName>(EnvironmentName.Normal, EnvironmentName.Normal),
                    _privateExpansionWithUniqueTelecoilAdjustment);
            }
        }

        public void ApplyFinalEnvironmentAdjustmentChange(
            PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs,
            bool useTargetOffsetsOnly)
        {
            // Nothing yet
        }

        /// <summary>
        /// Only the preset reported as the star normal preset by the environments feature affects
        /// reserve gain.
        /// </summary>
        public override bool AffectsReserveGain => PresetIndex == _environmentsFeature.GetStarNormalPresetIndex();

        /// <summary>
        /// True only when an equalizer is supported and this preset index is listed among the
        /// mobile presets; a missing configuration yields false.
        /// </summary>
        public bool ApplyEqualizerSliderGain => IsEqualizerSupported() && _presetConfiguration?.MobilePresets?.Any(c => c == PresetIndex) == true;

        /// <summary>
        /// Computes the effective slider gain per firmware channel. Prescribed gain is slow knee
        /// point 1 gain plus fast compressor gain plus volume control gain, and headroom is max(0,
        /// maximum gain + 10 - prescribed). Each slider value is repeated over its channel group
        /// and clamped to that channel's headroom. For example, grouping [2, 1], slider values [5,
        /// 3] and headroom [4, 6, 2] give [4, 5, 2].
        /// </summary>
        public IReadOnlyList<double> EqualizerSliderGain
        {
            get
            {
                if (!IsEqualizerSupported())
                {
                    // Without equalizer support, the result is all zeros, one entry per
                    // GainMaximumValue channel.
                    return GainMaximumValue.Select(x => 0d).AsReadOnlyList();
                }

                // Looks up the volume control gain from the constant table by the input's table
                // set, used as taper type, and by its volume control index. The same value is
                // added to every channel.
                var volumeControlGain = _constantSet
                   .GetConstant<IVolumeControlGain>(ConstantTargets.VolumeControlGain)[
                       (VolumeControlGainTaperType)_inputVolume.VolumeControlTableSet,
                       _inputVolume.VolumeControlIndex];

                var gainAtThresholdKneepoint1 = GainAtThresholdKneepoint1;
                // Presets without a fast compressor contribute zero fast gain for each channel.
                var gainProvidedByFastCompressor = GetGainProvidedByFastCompressor() ?? Enumerable.Repeat(0d, gainAtThresholdKneepoint1.Count).ToList();

                var prescribedGain = gainAtThresholdKneepoint1.Zip(gainProvidedByFastCompressor, (slow, fast) => slow + fast + volumeControlGain).AsReadOnlyList();

                var maximumGainValues = GainMaximumValue.SelectToList(g => g + 10); // EqualizerSliderGain slider can have a value of 10dB along with the GainMaximumValues
                var maximumEqualizerSliderGainValues = maximumGainValues.Select((maxGain, i) => Math.Max(0, maxGain - prescribedGain[i])).AsReadOnlyList();
                var gainCompensationValues = _equalizerSliderGainParameterValueProvider.ParameterValue;
                // Each entry is the number of channels covered by one slider.
                var sliderCount = ((IEqualizerProvider)_mecoFeature).EqualizerChannelGrouping;

                // Requires exactly one slider value per channel group.
                if (sliderCount.Count != gainCompensationValues.Count)
                {
                    throw new InvalidOperationException($"The equalizer gain parameter value count {gainCompensationValues.Count} does not match the equalizer channel grouping parameter count {sliderCount.Count}");
                }

                var result = new List<double>();
                var mmEqualizerSliderGainIndex = 0;

                // mmEqualizerSliderGainIndex walks the flat channel list while i walks the slider
                // groups, so the groups are laid out in channel order.
                for (var i = 0; i < gainCompensationValues.Count; i++)
                {
                    for (var channel = 0; channel < sliderCount[i]; channel++)
                    {
                        result.Add(Math.Min(maximumEqualizerSliderGainValues[mmEqualizerSliderGainIndex], gainCompensationValues[i]));
                        mmEqualizerSliderGainIndex++;
                    }
                }

                // The channel groups must add up to the channel count, otherwise some channels
                // would have no slider value or the index would run past the headroom list.
                if (result.Count != maximumGainValues.Count)
                {
                    throw new InvalidOperationException($"The equalizer channel mapping total count of {result.Count} does meet the expected count of {maximumGainValues.Count}");
                }

                return result;
            }
        }

        /// <summary>
        /// Compression ratio 3 updates are skipped for mobile presets, when the music preset asks
        /// to skip compression ratio constraints, and while deserializing.
        /// </summary>
        protected override bool SkipCompressionRatio3Updates =>
            _presetConfiguration?.MobilePresets?.Any(c => c == PresetIndex) == true ||
            _musicFeaturePreset?.SkipCompressionRatioConstraints == true ||
            _deserializationNotifier?.IsDeserializing == true;

        protected override bool SkipGainConstraints => _skipConstraints;

        protected override IMusicFeaturePreset MusicFeaturePreset => _musicFeaturePreset;

        private bool IsEqualizerSupported()
        {
            return _equalizerSliderGainParameterValueProvider != null && _mecoFeature is IEqualizerProvider;
        }

        /// <summary>
        /// Runs when the other ear's dependencies are available. It gives the SSI rule the other
        /// side's environment and mirrors fast compressor gain across ears.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_ssiExpansionDependsOnEnvironmentChangeRule != null)
            {
                _ssiExpansionDependsOnEnvironmentChangeRule.OtherSideEnvironmentsFeaturePreset = _otherSideEnvironmentsFeaturePreset;
            }

            // When this side has no fast compressor gain, the nullable count is null and never
            // equals the other count, so no mirror is set up.
            if (_otherSideMecoFeaturePreset.FastCompressorGain != null)
            {
                var numberOfPositionsInfEq =
                    FastCompressorGain?.PositionMap.OrderedPositionItems.Count;
                var numberOfPositionsInOtherEq =
                    _otherSideMecoFeaturePreset.FastCompressorGain
                        .PositionMap.OrderedPositionItems.Count;
                var equalPositions = numberOfPositionsInfEq == numberOfPositionsInOtherEq;
                // Mirroring is set up only when both maps have the same number of positions,
                // because the mirror copies positions. It is ignored while deserializing, so a
                // loaded value is not overwritten by the other ear.
                if (equalPositions)
                {
                    _fastCompressorBinauralSubscription = FastCompressorGain.DependsOn(
                        _otherSideMecoFeaturePreset.FastCompressorGain,
                        MirrorPositionRule<int>.Common.IgnoreWhenDeserializing());
                }
            }
        }

        /// <summary>
        /// Undoes the binaural links. Setting the subscription to null allows a later binaural
        /// resolution to subscribe again.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            if (_ssiExpansionDependsOnEnvironmentChangeRule != null)
            {
                _ssiExpansionDependsOnEnvironmentChangeRule.OtherSideEnvironmentsFeaturePreset = null;
            }

            _fastCompressorBinauralSubscription?.Dispose();
            _fastCompressorBinauralSubscription = null;
        }

        /// <summary>
        /// Applies a new device matrix. The shift in maximum gain on channel 0 is converted into
        /// whole gain positions, and every unconstrained soft gain is shifted by that amount. The
        /// gain translators then receive the new maxima, and MaxOutput is repositioned against the
        /// new maximum output values.
        /// </summary>
        public void AfterMatrixChanged(
            IHearingAidConfiguration newHearingAidConfiguration,
            RicReceiverType newReceiver)
        {
            var currentMaxGain = GainMaximumValue[0];
            // The top position index is taken from the first soft gain map and is used as the
            // clamp bound for every soft gain adjustment.
            var maximumGainPosition = GainSoft[0].PositionMap.OrderedPositions.Count - 1;

            var gainMaximumValue = ((IMaximumMecoGainProvider) (object)_mecoFeature).GetMaximumMecoGainParameterValues(newHearingAidConfiguration);
            GainMaximumValue = gainMaximumValue;

            // For example, going from a maximum of 50 dB to 56 dB with 2 dB per position gives an
            // offset of +3. Convert.ToInt32 rounds fractional offsets to the nearest integer, and
            // exact halves go to the nearest even number.
            var positionOffset = Convert.ToInt32((gainMaximumValue[0] - currentMaxGain) / ChangeInDbPerGainPosition);

            foreach (var adjustment in UnconstrainedGainSoft)
            {
                // The new position is clamped to the valid range and then snapped to the closest
                // enabled position, so a disabled target is never selected.
                var newPosition = (adjustment.Position + positionOffset).LimitByBounds(0, maximumGainPosition);
                adjustment.SetClosestEnabledPosition(newPosition);
            }

            foreach (var translator in GainTranslators)
            {
                translator.AbsoluteMaximumValues = gainMaximumValue;
            }

            // Uses the matrix-defining provider together with the firmware configuration version
            // to get the new maximum output parameter values.
            var newOclThresholdMaximumValues = _matrixDefiningParameterValuesProvider.GetMaximumMaxOutputParameterValues(
                newHearingAidConfiguration,
                _firmwareConfigurationVersion);

            UpdateOclThresholdMaximumValuesInternal(newOclThresholdMaximumValues, true);
        }

        public void UpdateOclThresholdMaximumValues(IReadOnlyList<double> oclThresholdMaximumValues)
        {
            UpdateOclThresholdMaximumValuesInternal(oclThresholdMaximumValues, false);
        }

        /// <summary>
        /// Quantizes the new maximum output values and, if requested, shifts each MaxOutput
        /// adjustment by the average change over its firmware channels. It then updates the output
        /// translators and stores the quantized maxima.
        /// </summary>
        private void UpdateOclThresholdMaximumValuesInternal(
            IReadOnlyList<double> oclThresholdMaximumValues,
            bool shouldAdjustPositionsBasedOnUpdatedMaximumValues)
        {
            var quantizedMaximumValues = QuantizeMaximumValues(
                oclThresholdMaximumValues,
                ParameterIdentifierProvider.MaxOutputParameter,
                _digitalParameterValuesQuantizer);

            if (shouldAdjustPositionsBasedOnUpdatedMaximumValues)
            {
                // The current maxima are read before the translators and the stored quantized
                // maximum are updated below.
                var currentMaxOutputValues = OclThresholdMaximumValue;

                // Every MaxOutput adjustment is repositioned here.
                for (var i = 0; i < MaxOutput.Count; i++)
                {
                    var maxOutputAdjustment = MaxOutput[i];
                    var maximumPosition = maxOutputAdjustment.PositionMap.OrderedPositions.Count - 1;

                    double maximumValueChange = 0;
                    foreach (var firmwareChannelIndex in ChannelConfiguration.MecoProductChannels[i].FirmwareChannelIndexes)
                    {
                        // The change is measured as current minus new. For example, a current
                        // value of 100 dB and a new value of 96 dB on one firmware channel, at 2
                        // dB per position, give +2 positions.
                        maximumValueChange += currentMaxOutputValues[firmwareChannelIndex] - quantizedMaximumValues[firmwareChannelIndex];
                    }

                    // The summed change is averaged over the product channel's firmware channels
                    // before being converted into positions.
                    var positionOffset = Convert.ToInt32(
                        (maximumValueChange / Convert.ToDouble(ChannelConfiguration.MecoProductChannels[i].FirmwareChannelIndexes.Count) / ChangeInDbPerGainPosition));

                    var newPosition = (maxOutputAdjustment.Position + positionOffset).LimitByBounds(0, maximumPosition);
                    // Unlike the gain path, the clamped position is assigned directly rather than
                    // snapped to an enabled position.
                    maxOutputAdjustment.Position = newPosition;
                }
            }

            foreach (var translator in OutputTranslators)
            {
                translator.AbsoluteMaximumValues = quantizedMaximumValues;
            }

            QuantizedOclThresholdMaximumValue = quantizedMaximumValues;
        }

        /// <summary>
        /// Creates the mask enable adjustment and returns, through the out argument, the parameter
        /// index that holds the per-channel mask values. Best-position lookup compares only the
        /// enable flag parameter and matches string values exactly.
        /// </summary>
        private IAdjustment<bool> ConfigureFastCompressorChannelMaskAdjustment(
            int presetIndex,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            IPositionMap<bool> isFastCompressorChannelMaskEnabledPositionMap,
            ICategorizedLogger categorizedLogger,
            out int fastCompressorChannelMaskValuesParameterIndex)
        {
            fastCompressorChannelMaskValuesParameterIndex = isFastCompressorChannelMaskEnabledPositionMap.GetParameterIndex(
                ParameterIdentifierProvider.VirtualFastCompressorChannelMaskValueParameter);

            var isFastCompressorChannelMaskEnabledParameterIndex = isFastCompressorChannelMaskEnabledPositionMap.GetParameterIndex(
                ParameterIdentifierProvider.IsFastCompressorChannelMaskEnabledParameter);

            var isFastCompressorChannelMaskEnabledBestPositionFunction = new FindBestPositionFunctionBuilder<bool>()
                .WithStringMatchingOption(BestPositionStringMatchingOption.MatchingStringParameterValuesOnly)
                .AddParameterIndexComparisonFilter(isFastCompressorChannelMaskEnabledParameterIndex)
                .Build();

            var isFastCompressorChannelMaskEnabledOverrideFindBestPositionBehaviorPositionMap = positionMapFactory
                .OverrideFindBestPositionBehavior(
                    isFastCompressorChannelMaskEnabledPositionMap,
                    isFastCompressorChannelMaskEnabledBestPositionFunction.FindBestPosition);

            return adjustmentFactory.CreateAdjustment(
                isFastCompressorChannelMaskEnabledOverrideFindBestPositionBehaviorPositionMap,
                nameof(IMecoFeaturePreset),
                nameof(_isFastCompressorChannelMaskActive),
                presetIndex,
                categorizedLogger);
        }

        /// <summary>
        /// Creates the virtual fast compressor gain adjustment and the rule that keeps it in step
        /// with the real knee point 1 and 2 parameters. Both virtual knee-point parameters must
        /// exist in the map. Best-position lookup compares those two parameters after masking, so a
        /// position matches on the channels the mask leaves active.
        /// </summary>
        private IIndexedAdjustment<int> ConfigureFastCompressorGainAdjustment(
            int presetIndex,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            IPositionMap<int> fastCompressorGainPositionMap,
            IMecoControlsParameterIdentifierProvider parameterIdentifierProvider,
            ICategorizedLogger categorizedLogger,
            out FastCompressorGainParameterForChannelMaskRule fastCompressorGainParameterForChannelMaskRule)
        {
            var parameterIndexForVirtualGainAtThresholdKneePoint1 = fastCompressorGainPositionMap.GetParameterIndex(
                ParameterIdentifierProvider.VirtualFastCompressorGainAtThresholdKneePoint1Parameter);
            var parameterIndexForVirtualGainAtThresholdKneePoint2 = fastCompressorGainPositionMap.GetParameterIndex(
                ParameterIdentifierProvider.VirtualFastCompressorGainAtThresholdKneePoint2Parameter);

            if (parameterIndexForVirtualGainAtThresholdKneePoint1 == -1 || parameterIndexForVirtualGainAtThresholdKneePoint2 == -1)
            {
                throw new InvalidDataException(
                    $"The GTK parameters {ParameterIdentifierProvider.VirtualFastCompressorGainAtThresholdKneePoint1Parameter} and/or {ParameterIdentifierProvider.VirtualFastCompressorGainAtThresholdKneePoint2Parameter} were not found in Melverex Meco feature data.");
            }

            // CastAndMaskFastCompressorChannelValues reads the mask at lookup time, so the best
            // position always reflects the mask's current position.
            var bestPositionFunction = new FindBestPositionFunctionBuilder<int>()
                .WithStringMatchingOption(BestPositionStringMatchingOption.MatchingStringParameterValuesOnly)
                .AddParameterIndexComparisonFilter(parameterIndexForVirtualGainAtThresholdKneePoint1, parameterIndexForVirtualGainAtThresholdKneePoint2)
                .AddParameterValueSelector(
                    CastAndMaskFastCompressorChannelValues,
                    ParameterValueSelectorCardinalityFlags.MultipleValueFiltered,
                    parameterIndexForVirtualGainAtThresholdKneePoint1,
                    parameterIndexForVirtualGainAtThresholdKneePoint2)
                .Build();

            var overrideFindBestPositionBehaviorPositionMap = positionMapFactory.OverrideFindBestPositionBehavior(
                fastCompressorGainPositionMap,
                bestPositionFunction.FindBestPosition);

            var fastCompressorGainPresetAdjustment = adjustmentFactory.CreateAdjustment(
                overrideFindBestPositionBehaviorPositionMap,
                nameof(IMecoFeaturePreset),
                nameof(_fastCompressorGain),
                presetIndex,
                categorizedLogger);

            var fastCompressorGainAtThresholdKneePoint1ParameterIdentifier =
                parameterIdentifierProvider.FastCompressorGainAtThresholdKneePoint1Parameter;
            var fastCompressorGainAtThresholdKneePoint1Provider = parameterValueProviderFactory
                .CreateParameterValueProvider<IReadOnlyList<double>>(
                    fastCompressorGainAtThresholdKneePoint1ParameterIdentifier,
                    ParameterPermission.AlwaysGetParameterValue);

            var fastCompressorGainAtThresholdKneePoint2ParameterIdentifier =
                parameterIdentifierProvider.FastCompressorGainAtThresholdKneePoint2Parameter;
            var fastCompressorGainAtThresholdKneePoint2Provider = parameterValueProviderFactory
                .CreateParameterValueProvider<IReadOnlyList<double>>(
                    fastCompressorGainAtThresholdKneePoint2ParameterIdentifier,
                    ParameterPermission.AlwaysGetParameterValue);

            // A local copy is captured by the event lambdas below, because C# does not allow an
            // out parameter to be used inside a lambda.
            var localFastCompressorGainParameterForChannelMaskRule = new FastCompressorGainParameterForChannelMaskRule(
                fastCompressorGainPresetAdjustment,
                bestPositionFunction,
                MaskFastCompressorChannelValues,
                fastCompressorGainAtThresholdKneePoint1Provider,
                fastCompressorGainAtThresholdKneePoint2Provider,
                parameterIndexForVirtualGainAtThresholdKneePoint1,
                parameterIndexForVirtualGainAtThresholdKneePoint2);

            fastCompressorGainParameterForChannelMaskRule = localFastCompressorGainParameterForChannelMaskRule;

            // Changes to either real knee-point parameter move the virtual adjustment to the
            // matching position.
            fastCompressorGainAtThresholdKneePoint1Provider.ParameterValueChanged +=
                (_, __) => localFastCompressorGainParameterForChannelMaskRule.RefreshAdjustmentForParameter();
            fastCompressorGainAtThresholdKneePoint2Provider.ParameterValueChanged +=
                (_, __) => localFastCompressorGainParameterForChannelMaskRule.RefreshAdjustmentForParameter();
            // Changes to the virtual adjustment, or to the mask below, push the masked values back
            // to the real parameters.
            fastCompressorGainPresetAdjustment.PositionChanged +=
                (_, args) => localFastCompressorGainParameterForChannelMaskRule.RefreshParameterForAdjustment();

            // Depends on the constructor having created the mask adjustment first; if it is null
            // here, mask changes never refresh the parameters.
            if (_isFastCompressorChannelMaskActive != null)
            {
                _isFastCompressorChannelMaskActive.PositionChanged +=
                    (_, args) => localFastCompressorGainParameterForChannelMaskRule.RefreshParameterForAdjustment();
            }

            return fastCompressorGainPresetAdjustment;
        }
    }
}
