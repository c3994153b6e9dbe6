/*
 * Exposes a hearing-aid compression and equalizer feature to fitting models, made from a set of
 * presets plus global Mandarin-adaptation and MPO-boost switches. The constructor checks that
 * every preset is also a model-input compression and equalizer preset, indexes the presets by
 * model input source, and creates read-only parameter providers for full-on-gain shaping,
 * directional gain limit and, when their identifiers have names, equalizer grouping and
 * output-referred OCL enable. ModelChanged events come from preset changes, MPO-boost position
 * changes and BTE connector parameter-set changes. Target matching calls the pre hook, which saves
 * and clears MPO boost, and then the post hook, which may restore it.
 */
namespace PRINOZO.VirtualFitting.Features.Meco.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.EAModel.Inputs;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.TeldeLia.DataAccess;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.TeldeLia.EAModel.Inputs.Factory;
    using PRINOZO.VirtualFitting.ComponentFramework.Data;
    using PRINOZO.VirtualFitting.Features.AcousticOptions;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using PRINOZO.VirtualFitting.Features.Meco.Implementation.Rules;
    using PRINOZO.VirtualFitting.Features.PresetEnabled;

    /// <summary>
    /// Optional dependencies marked with NeedsDependency may stay null, so members that use them
    /// check for null or are reached only where the dependency is present.
    /// </summary>
    public class MecoFeature :
        FeatureWithPresetsBase<IMecoFeaturePreset>,
        IMecoFeature,
        IModelInputMeco,
        IModelInputEqualizer,
        IHasAdjustmentAffectedByTargetMatch,
        IMaximumMecoGainProvider,
        IOclProvider,
        IMatrixChangeListener,
        IEqualizerProvider,
        IDependencyResolutionListener
    {
        /// <summary>
        /// Raw full-on-gain shaping values as read from and written to the device parameter, before
        /// any sign change by the cached list provider.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<double>> _fullOnGainShapingOffset;
        /// <summary>
        /// Cached view over the full-on-gain shaping offset that FullOnGainShaping returns, with
        /// values negated on the Piccolo platform.
        /// </summary>
        private readonly ICachedReadOnlyListProvider _fullOnGainShapingListProvider;
        private readonly IModelInputCollection _modelInputCollection;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _directionalityGainLimit;
        /// <summary>
        /// Created only when MPO boost can be adjusted and maximum voice indicator outputs are
        /// given; null otherwise, which turns off the threshold sync in
        /// IsMpoBoostEnabledPositionChanged.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<double>> _voiOclMaxThresholdParameterValues;
        /// <summary>
        /// Null when the equalizer grouping identifier has an empty name, and then
        /// EqualizerChannelGrouping returns null.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<int>> _equalizerSliderGainChannelMappingParameterValueProvider;
        /// <summary>
        /// Null when the output-referred OCL identifier has an empty name; every reader and writer
        /// checks for this.
        /// </summary>
        private readonly IParameterValueProvider<bool> _outputReferredOclEnableParameterValueProvider;
        private readonly FirmwareConfigurationVersion _firmwareConfigurationVersion;
        /// <summary>
        /// Thresholds in decibels before any MPO-boost offset;
        /// GetQuantizedVoiceIndicatorOCLThresholdValues lowers them by the offset when boost is on.
        /// </summary>
        private readonly IReadOnlyList<double> _maximumVoiceIndicatorMaxOutputValues;
        private readonly double _mpoBoostOffsetInDecibels;
        /// <summary>
        /// Set by ApplyPreTargetMatchAdjustmentChange and read back by
        /// ApplyPostTargetMatchAdjustmentChange, so the two must be called as a pair with pre
        /// first.
        /// </summary>
        private bool _isMpoBoostEnabledBeforeTargetMatch;
        private readonly IDigitalParameterValuesQuantizer _digitalParameterValuesQuantizer;
        private readonly IMecoFeatureParameterIdentifierProvider _parameterIdentifierProvider;
        /// <summary>
        /// Guards the one-time subscription to the BTE connector event in OnDependenciesResolved.
        /// </summary>
        private bool _areDependenciesResolvedAtLeastOnce;
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;
        [NeedsDependency(Required = false)]
        private readonly IPresetEnabledFeature _presetEnabledFeature;
        [NeedsDependency(Required = false)]
        private readonly IMatrixDefiningParameterValuesProvider _matrixDefiningParameterValuesProvider;
        [NeedsDependency(Required = false)]
        private readonly IBteConnectorParameterSetProvider _bteConnectorParameterSetProvider;
        /// <summary>
        /// Together with the next field, a single-entry cache keyed by hearing-aid configuration
        /// id, filled by GetMaximumMecoGainParameterValues.
        /// </summary>
        private IHearingAidConfiguration _cachedHearingAidConfiguration;
        private IReadOnlyList<double> _cachedMaximumMecoGains;


        /// <summary>
        /// Raised with MecoModelInputSource.Global when MPO boost changes or the BTE parameter set
        /// changes, and relayed with the preset's own arguments when a preset's model changes.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;


        /// <summary>
        /// Called when the referenced component has resolved its dependencies.
        /// </summary>
        public virtual void OnDependenciesResolved()
        {
            // The handler is attached only on the first call, so later resolutions do not attach
            // it again.
            if (!this._areDependenciesResolvedAtLeastOnce && this._bteConnectorParameterSetProvider != null)
            {
                this._bteConnectorParameterSetProvider.BteConnectorParameterSetChanged += this._bteConnectorParameterSetProvider_BteConnectorParameterSetChanged;
            }

            this._areDependenciesResolvedAtLeastOnce = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MecoFeature"/> class.
        /// </summary>
        /// <param name="modelInputCollection">A collection of model inputs.</param>
        /// <param name="isMandarinAdaptationEnabledPosMap">The position map for turning Mandarin Adaptation on and off.</param>
        /// <param name="isMpoBoostEnabledPosMap">The position map for turning Max Power Output Boost on or off</param>
        /// <param name="maximumVoiceIndicatorMaxOutputValues">A list of the maximum values the voice indicator OCL thresholds can be.</param>
        /// <param name="mpoBoostOffsetInDecibels">How many decibels the Mpoboost offsets the Maximum Power output</param>
        /// <param name="changeInDbPerGainPosition">The change in decibels per gain position.</param>
        /// <param name="defaultMaximumCompressionRatio">The default maximum compression ratio.</param>
        /// <param name="featurePresets">The collection of preset input types.</param>
        /// <param name="parameterValueProviderFactory">A factory used to create parameter value providers.</param>
        /// <param name="adjustmentFactory">A factory to be used to create the adjustments for this feature.</param>
        /// <param name="firmwareConfigurationVersion">Associates the firmware configuration with the baseline for the data being used.</param>
        /// <param name="logicalParameterInterfaceVersion">The logical parameter interface for this product.</param>
        /// <param name="digitalParameterValuesQuantizer">A utility to support quantization of supported parameter values.</param>
        /// <param name="logger">A logger.</param>
        /// <param name="fogShapingCachedReadOnlyListProvider">Injected value of FOG Shaping cache for unit testing.</param>
        /// <param name="parameterIdentifierProvider">A provider of parameter identifiers for our parameter value providers and a few others.</param>
        /// <param name="fastCompressorLabel">A flag to indicate what value to display for the Fast Compressor label</param>
        public MecoFeature(
            IModelInputCollection modelInputCollection,
            IPositionMap<bool> isMandarinAdaptationEnabledPosMap,
            IPositionMap<bool> isMpoBoostEnabledPosMap,
            IReadOnlyList<double> maximumVoiceIndicatorMaxOutputValues,
            double mpoBoostOffsetInDecibels,
            int changeInDbPerGainPosition,
            double defaultMaximumCompressionRatio,
            IEnumerable<IMecoFeaturePreset> featurePresets,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IAdjustmentFactory adjustmentFactory,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion,
            IDigitalParameterValuesQuantizer digitalParameterValuesQuantizer,
            IMecoFeatureParameterIdentifierProvider parameterIdentifierProvider,
            MecoFastCompressorLabelOption fastCompressorLabel,
            Logger logger,
            ICachedReadOnlyListProvider fogShapingCachedReadOnlyListProvider = null)
            : base(featurePresets)
        {
            // These starting values are replaced from the constructor arguments a few lines below.
            this.ChangeInDbPerGainPosition = 2;
            this.DefaultMaximumCompressionRatio = 3d;

            this._modelInputCollection = modelInputCollection;

            if (adjustmentFactory == null)
            {
                throw new ArgumentNullException(nameof(adjustmentFactory));
            }

            if (parameterValueProviderFactory == null)
            {
                throw new ArgumentNullException(nameof(parameterValueProviderFactory));
            }

            this.ChangeInDbPerGainPosition = changeInDbPerGainPosition;
            this.DefaultMaximumCompressionRatio = defaultMaximumCompressionRatio;
            this._firmwareConfigurationVersion = firmwareConfigurationVersion.ThrowIfNull(nameof(firmwareConfigurationVersion));
            this._maximumVoiceIndicatorMaxOutputValues = maximumVoiceIndicatorMaxOutputValues;
            this._mpoBoostOffsetInDecibels = mpoBoostOffsetInDecibels;
            this._digitalParameterValuesQuantizer = digitalParameterValuesQuantizer.ThrowIfNull(nameof(digitalParameterValuesQuantizer));
            this._parameterIdentifierProvider = parameterIdentifierProvider.ThrowIfNull(nameof(parameterIdentifierProvider));
            this.FastCompressorLabel = fastCompressorLabel;

            // One category-bound logger serves both adjustments created below.
            var logger1 = logger.BindCategory(nameof(MecoFeature));

            if (isMandarinAdaptationEnabledPosMap != null)
            {
                this.IsMandarinAdaptationEnabled =
                    adjustmentFactory.CreateAdjustment(isMandarinAdaptationEnabledPosMap, nameof(IMecoFeature), nameof(this.IsMandarinAdaptationEnabled), logger: logger1);
                // The adjustment is registered as dependent on itself, so the common rule runs
                // whenever its own position changes.
                this.IsMandarinAdaptationEnabled.DependsOn(this.IsMandarinAdaptationEnabled, IsMandarinAdaptationEnabledDependsOnItselfRule.Common);
            }

            if (isMpoBoostEnabledPosMap != null)
            {
                this.IsMpoBoostEnabled =
                    adjustmentFactory.CreateAdjustment(isMpoBoostEnabledPosMap, nameof(IMecoFeature), nameof(this.IsMpoBoostEnabled), logger: logger1);
                // Subscribing here lets each boost toggle raise ModelChanged and resync the voice
                // indicator OCL thresholds.
                this.IsMpoBoostEnabled.PositionChanged += this.IsMpoBoostEnabledPositionChanged;
            }

            // This check runs before the cast in the ToDictionary call, so that cast cannot fail;
            // one preset of the wrong kind rejects the whole set.
            if (
              this.FeaturePresets.Any(p => !(p is IModelInputMecoPreset)))
            {
                throw new ArgumentException("The Presets passed into MecoFeatureFourSegment must be able to be casted to IModelInputMecoPresetFourSegment for modeling purposes.", nameof(featurePresets));
            }

            // ToDictionary throws when two presets share a ModelInputSource, so each source must
            // appear once.
            this.MecoPresets = this.FeaturePresets.ToDictionary(k => k.ModelInputSource, k => (IModelInputMecoPreset)k);

            if (this.FeaturePresets.Any(p => !(p is IModelInputEqualizerPreset)))
            {
                throw new ArgumentException("The Presets passed into MecoFeatureFourSegment must be able to be casted to IModelInputEqualizerPreset for modeling purposes.", nameof(featurePresets));
            }

            this.EqualizerPresets = this.FeaturePresets.ToDictionary(k => k.ModelInputSource, k => (IModelInputEqualizerPreset)k);

            this._fullOnGainShapingOffset =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    this._parameterIdentifierProvider.FOGShapingParameter, ParameterPermission.ReadOnly, true);

            // An injected provider wins; otherwise Piccolo firmware negates each value, so a
            // device offset of [3, -2] reads as [-3, 2], while other platforms pass values through
            // unchanged.
            this._fullOnGainShapingListProvider = fogShapingCachedReadOnlyListProvider ??
                (firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                    ? (ICachedReadOnlyListProvider)new CachedReadOnlyListProvider<double>(
                        this._fullOnGainShapingOffset,
                        v => v * -1)
                    : new CachedReadOnlyListProvider<double>(
                        this._fullOnGainShapingOffset,
                        v => v));

            this._directionalityGainLimit =
                parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    this._parameterIdentifierProvider.DirectionalityGainLimitParameter, ParameterPermission.ReadOnly, true);

            // Optional parameter: the provider exists only when the identifier has a non-empty
            // name, and its created with false for the last argument, unlike the shaping and
            // gain-limit providers.
            if (!string.IsNullOrEmpty(this._parameterIdentifierProvider.EqualizerSliderChannelGroupingParameter.Name))
            {
                this._equalizerSliderGainChannelMappingParameterValueProvider =
                    parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(parameterIdentifierProvider.EqualizerSliderChannelGroupingParameter, ParameterPermission.ReadOnly, false);
            }

            // Relays each preset's model changes through this feature's ModelChanged event.
            foreach (var preset in this.MecoPresets.Values)
            {
                preset.ModelChanged += this.MecoPreset_ModelChanged;
            }

            if (!string.IsNullOrEmpty(this._parameterIdentifierProvider.OutputReferredOclEnableParameter.Name))
            {
                this._outputReferredOclEnableParameterValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(
                    this._parameterIdentifierProvider.OutputReferredOclEnableParameter,
                    ParameterPermission.ReadOnly,
                    false);
            }

            // The boost rule and the voice indicator threshold provider are only needed when MPO
            // boost can be toggled.
            if (this.IsMpoBoostEnabled != null)
            {
                var maxOclPlusPosList = new List<IReadOnlyList<int>>();
                var maxOutputPosList = new List<IAdjustmentCollection<int>>();
                var presetIndexList = new List<int>();

                // The three lists are filled in the same preset order, so index i in each list
                // refers to the same preset.
                foreach (var preset in this.FeaturePresets)
                {
                    maxOclPlusPosList.Add(preset.MaxOCLPLusPositions);
                    maxOutputPosList.Add(preset.MaxOutput);
                    presetIndexList.Add(preset.PresetIndex);
                }

                // The rule gets every preset's max output adjustments, max OCL-plus positions and
                // preset index, and a reference back to this feature.
                var maxOutputDependsOnMpoBoostEnabled = new MaxOutputDependsOnMpoBoostEnabledRule(maxOutputPosList, maxOclPlusPosList, presetIndexList, this);

                this.IsMpoBoostEnabled.DependsOn(this.IsMpoBoostEnabled, maxOutputDependsOnMpoBoostEnabled);

                if (maximumVoiceIndicatorMaxOutputValues != null)
                {
                    this._voiOclMaxThresholdParameterValues =
                        parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                            this._parameterIdentifierProvider.VoiceIndicatorOCLThreshold, ParameterPermission.ReadOnly, true);
                }
            }
        }

        private void IsMpoBoostEnabledPositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            // ModelChanged is raised before the thresholds below are rewritten.
            this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));

            // OCL Max Value Of VOI Preset Controls are changing along with MPO boost.
            if (this._voiOclMaxThresholdParameterValues != null)
            {
                bool isUpdateNeeded = false;
                var quantizedOCLThresholds = new List<double>();
                // Only the first quantum step is used for every threshold.
                var quantumValue = this._voiOclMaxThresholdParameterValues.QuantumValue[0];
                // The expected list is indexed by the same position as each current threshold, so
                // it must hold at least as many values as the parameter.
                var quantizedExpectedOCLThresholds = this.GetQuantizedVoiceIndicatorOCLThresholdValues(e.NewPosition, quantumValue);

                // Builds a full replacement list that keeps values already close enough and takes
                // the expected value where they differ, e.g. current 105.49999 against expected
                // 105.5 is kept, while 110 against 105.5 is replaced.
                for (int i = 0; i < this._voiOclMaxThresholdParameterValues.ParameterValue.Count; i++)
                {
                    var currentThreshold = this._voiOclMaxThresholdParameterValues.ParameterValue[i];

                    // Numbers like x.1 and x.9 may round incorrectly due to floating point rounding.
                    // We will compare a tenth of a dB rather than against expected to be safe.
                    if (Math.Abs(currentThreshold - quantizedExpectedOCLThresholds[i]) > 0.01)
                    {
                        currentThreshold = quantizedExpectedOCLThresholds[i];
                        isUpdateNeeded = true;
                    }

                    quantizedOCLThresholds.Add(currentThreshold);
                }

                // The parameter is written only when at least one threshold changed, avoiding a
                // write when boost toggles but values already match.
                if (isUpdateNeeded)
                {
                    this._voiOclMaxThresholdParameterValues.ParameterValue = quantizedOCLThresholds;
                }
            }
        }

        private IReadOnlyList<double> GetQuantizedVoiceIndicatorOCLThresholdValues(bool isMpoBoostEnabled, double quantumValue)
        {
            // With boost on, every maximum is lowered by the boost offset; with boost off, the
            // maximums are used as given.
            var offset = isMpoBoostEnabled ? this._mpoBoostOffsetInDecibels : 0;

            // Each value is snapped to the nearest multiple of the quantum, e.g. 110.3 with offset
            // 5 and quantum 0.5 gives (105.3 / 0.5) = 210.6, rounded to 211, times 0.5 = 105.5;
            // Math.Round sends exact midpoints to the even neighbour.
            return this._maximumVoiceIndicatorMaxOutputValues
                .Select(v => Math.Round((v - offset) / quantumValue) * quantumValue)
                .AsReadOnlyList<double>();
        }

        private void MecoPreset_ModelChanged(object sender, ModelChangedEventArgs e)
        {
            // The preset's arguments are forwarded unchanged, with this feature as sender.
            this.ModelChanged?.Invoke(this, e);
        }

        public bool SupportsDualCompression => true;
        public int ChangeInDbPerGainPosition { get; }
        public double DefaultMaximumCompressionRatio { get; }
        public IAdjustment<bool> IsMandarinAdaptationEnabled { get; }
        public IAdjustment<bool> IsMpoBoostEnabled { get; }
        public MecoFastCompressorLabelOption FastCompressorLabel { get; }

        protected bool IsPresetRelevantToRemainingNoticeableGainFromMaximum(IMecoFeaturePreset mecoFeaturePreset)
        {
            // True only when the preset-enabled feature exists, has a preset with the same index
            // and that preset is switched on; a missing feature or index gives false, and
            // SingleOrDefault throws if two presets share the index.
            return this._presetEnabledFeature?.FeaturePresets
                .SingleOrDefault(p => p.PresetIndex == mecoFeaturePreset.PresetIndex)?.IsPresetEnabled.Position == true;
        }

        public IReadOnlyDictionary<MecoModelInputSource, IModelInputMecoPreset> MecoPresets { get; }
        /// <summary>
        /// Reads through the cached list provider, so the Piccolo sign change is already applied.
        /// </summary>
        public IReadOnlyList<double> FullOnGainShaping => this._fullOnGainShapingListProvider.ReadOnlyList;

        /// <summary>
        /// ToArray gives a new array on each read, so callers cannot change the provider's list
        /// through it.
        /// </summary>
        public IReadOnlyList<double> DirectionalGainLimit => this._directionalityGainLimit.ParameterValue.ToArray();

        /// <summary>
        /// Reads the current boost state through GetIsMpoBoostEnabled.
        /// </summary>
        public bool ShouldApplyMpoBoost => this.GetIsMpoBoostEnabled();

        /// <summary>
        /// Takes the minimum over presets that are enabled by the preset-enabled feature; Min on an
        /// empty sequence throws, which happens when no preset qualifies, including when that
        /// feature is absent.
        /// </summary>
        public int LowestRemainingNoticeableGainFromMaximumForEnabledPresets =>
            this.FeaturePresets.Where(this.IsPresetRelevantToRemainingNoticeableGainFromMaximum).Select(x => x.RemainingNoticeableGainFromMaximum).Min();

        /// <summary>
        /// Same minimum but over presets that affect reserve gain; throws when none do.
        /// </summary>
        public int LowestRemainingNoticeableGainFromMaximum =>
            this.FeaturePresets.Where(a => a.AffectsReserveGain).Select(x => x.RemainingNoticeableGainFromMaximum).Min();

        /// <summary>
        /// Null means the device has no output-referred OCL parameter, as distinct from false.
        /// </summary>
        public bool? IsOutputReferredOclEnabled => this._outputReferredOclEnableParameterValueProvider?.ParameterValue;

        /// <summary>
        /// Does nothing when the parameter is absent.
        /// </summary>
        public void UpdateOutputReferredOclEnable(bool turnOn)
        {
            if (this._outputReferredOclEnableParameterValueProvider != null)
            {
                this._outputReferredOclEnableParameterValueProvider.ParameterValue = turnOn;
            }
        }

        public IReadOnlyDictionary<MecoModelInputSource, IModelInputEqualizerPreset> EqualizerPresets { get; }

        public IReadOnlyList<int> EqualizerChannelGrouping => this._equalizerSliderGainChannelMappingParameterValueProvider?.ParameterValue;

        private void _bteConnectorParameterSetProvider_BteConnectorParameterSetChanged(object sender, EventArgs e)
        {
            // Only parameters present in the BTE set are copied into their providers; absent ones
            // keep their current values.
            if (this._bteConnectorParameterSetProvider.BteConnectorParameterSet.ContainsKey(this._parameterIdentifierProvider.FOGShapingParameter))
            {
                SetPvpFromParameterSetValue(this._bteConnectorParameterSetProvider.BteConnectorParameterSet, this._fullOnGainShapingOffset, this._parameterIdentifierProvider.FOGShapingParameter);
            }

            if (this._bteConnectorParameterSetProvider.BteConnectorParameterSet.ContainsKey(this._parameterIdentifierProvider.DirectionalityGainLimitParameter))
            {
                SetPvpFromParameterSetValue(this._bteConnectorParameterSetProvider.BteConnectorParameterSet, this._directionalityGainLimit, this._parameterIdentifierProvider.DirectionalityGainLimitParameter);
            }

            // Raised even when neither parameter was in the set.
            this.ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
        }

        protected static void SetPvpFromParameterSetValue(AnchoredInstrumentValues bteConnectorParameterSet, IParameterValueProvider<IReadOnlyList<double>> pvp, ParameterIdentifier parameterIdentifier)
        {
            // A null set leaves the provider unchanged.
            if (bteConnectorParameterSet == null)
            {
                return;
            }

            var value = bteConnectorParameterSet[parameterIdentifier];

            // Any value that is not a list of objects leaves the provider unchanged.
            if (!(value is IReadOnlyList<object> readOnlyList))
            {
                return;
            }

            // OfType keeps only elements that are boxed doubles, so [1.0, "x", 2] gives [1.0],
            // because a boxed int 2 is not a double.
            var convertedValue = readOnlyList.OfType<double>().ToList();
            pvp.ParameterValue = convertedValue;
        }

        /// <summary>
        /// Saves the current boost position and then forces boost off for target matching;
        /// ApplyPostTargetMatchAdjustmentChange may put it back.
        /// </summary>
        public void ApplyPreTargetMatchAdjustmentChange(int presetIndex)
        {
            if (this.IsMpoBoostEnabled != null)
            {
                this._isMpoBoostEnabledBeforeTargetMatch = this.IsMpoBoostEnabled.Position;
                this.IsMpoBoostEnabled.Position = false;
            }

            // Outside test mode, output-referred OCL is turned on before target matching when the
            // device has that parameter.
            if (this._outputReferredOclEnableParameterValueProvider != null
                && !this._fittingConfigurationFeature.IsInTestMode())
            {
                this._outputReferredOclEnableParameterValueProvider.ParameterValue = true;
            }
        }

        public void ApplyPostTargetMatchAdjustmentChange(int presetIndex, bool isTargetMatchDuringMemoryChange)
        {
            // Boost is restored only for target matches during a memory change; otherwise it stays
            // off after the match.
            if (isTargetMatchDuringMemoryChange)
            {
                if (this.IsMpoBoostEnabled != null)
                {
                    this.IsMpoBoostEnabled.Position = this._isMpoBoostEnabledBeforeTargetMatch;
                }
            }
        }

        public IReadOnlyList<double> GetMaximumMecoGainParameterValues(IHearingAidConfiguration hearingAidConfiguration)
        {
            // The cache is refilled when empty or when the configuration id differs; a call with
            // the same id returns the earlier quantized list without querying the provider again.
            if (this._cachedHearingAidConfiguration == null ||
                this._cachedHearingAidConfiguration.HearingAidConfigurationId != hearingAidConfiguration.HearingAidConfigurationId)
            {
                this._cachedHearingAidConfiguration = hearingAidConfiguration;
                var maximumMecoGains = this._matrixDefiningParameterValuesProvider.GetMaximumMecoGainParameterValues(hearingAidConfiguration, this._firmwareConfigurationVersion);
                var parameterIdentifier = this._parameterIdentifierProvider.GainAtThresholdKneepoint1Parameter;
                // Maximum gains are quantized using the kneepoint-1 gain parameter's identifier
                // before caching.
                this._cachedMaximumMecoGains = MecoControlsBase.QuantizeMaximumValues(maximumMecoGains, parameterIdentifier, this._digitalParameterValuesQuantizer);
            }

            return this._cachedMaximumMecoGains;
        }

        /// <summary>
        /// Performs any processing the needs to be done after a new matrix has been applied.
        /// </summary>
        /// <param name="newHearingAidConfiguration">The new hearing aid configuration.</param>
        /// <param name="newReceiver">The new receiver type for the hearing aid.</param>
        public void AfterMatrixChanged(IHearingAidConfiguration newHearingAidConfiguration, RicReceiverType newReceiver)
        {
            // Replaces the raw shaping offset with the new matrix's values, which
            // FullOnGainShaping then reads through the cached list provider.
            this._fullOnGainShapingOffset.ParameterValue = this._matrixDefiningParameterValuesProvider.GetFullOnGainShapingParameterValues(newHearingAidConfiguration, this._firmwareConfigurationVersion);
        }
    }
}
