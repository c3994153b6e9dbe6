namespace PRINOZO.VirtualFitting.Features.Tinnitus.Implementation
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.ComponentFramework;
    using PRINOZO.Common.ComponentFramework.Utils;
    using PRINOZO.Common.EAModel;
    using PRINOZO.Common.Parameters;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.Binaural.Framework;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using PRINOZO.VirtualFitting.Features.Framework.Serialization;
    using PRINOZO.VirtualFitting.Features.PatientInfo;
    using PRINOZO.VirtualFitting.Features.Tinnitus.Implementation.Rules;
    using PRINOZO.VirtualFitting.Features.UserControls;
    using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules;

    using PRINOZO.Common.Logging;
    using PRINOZO.VirtualFitting.Features.FittingConfiguration;

    /// <summary>
    /// Represents feature that processes tinnitus settings.
    /// </summary>
    public class TinnitusFeature : FeatureWithPresetsBase<ITinnitusFeaturePreset>, ITinnitusFeature, IPresetMovementListener, IBinauralDependencyResolutionListener, IDependencyResolutionListener, ITinnitusTransactionAccess, ITinnitusFeatureServiceAccess
    {
        #region private members

        /// <summary>
        /// The tinnitus feature of the other side
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly ITinnitusFeature _otherSide;

        /// <summary>
        /// The user controls feature of this side
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IUserControlsFeature _thisSideUserControlFeature;

        /// <summary>
        /// The hearing aid configuration of this side
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IHearingAidConfiguration _thisSideHearingAidConfiguration;

        /// <summary>
        /// The hearing aid configuration of the other side
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IHearingAidConfiguration _otherSideHearingAidConfiguration;

        /// <summary>
        /// Notifies about deserialization
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;

        /// <summary>
        /// The patient information feature
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IPatientInformationFeature _patientInformationFeature;

        /// <summary>
        /// The fitting configuration feature
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Rule for enabling and disabling of tinnitus bands
        /// </summary>
        private EnableTinnitusBandsBasedOnTinnitusStimulusModeRule _enableBandRule;

        /// <summary>
        /// Collection of binaural adjustment dependency registrations
        /// </summary>
        private readonly IList<IDisposable> _binauralAdjustmentDependencies = new List<IDisposable>();

        /// <summary>
        /// Dependency of tinnitus stimuli on audiogram
        /// </summary>
        private AvailableTinnitusStimulusModesDependOnAudiogramPresenceRule _audiogramDependentModeRule;

        /// <summary>
        /// Rule to update the other side's tinnitus stimuli when sequenced.
        /// </summary>
        private TinnitusAdjustmentsDependOnOtherSideRule _adjustmentDependsOnOtherSideRule;

        /// <summary>
        /// Rule to sync tinnitus adjustments based on the E2E sync state
        /// </summary>
        private SyncTinnitusAdjustmentsBasedOnE2ESyncRule _syncTinnitusAdjustmentsBasedOnE2ERule;

        /// <summary>
        /// Rule to determine whether the tinnitus volume control functionality should be available
        /// </summary>
        private TinnitusVolumeControlAdjustmentsEnableRule _volumeControlAdjustmentEnableRule;

        /// <summary>
        /// Backing variable to coordinate tinnitus events
        /// </summary>
        private readonly SuppressableEvent<AdjustmentChangedEventArgs> _tinnitusAdjustmentChangeSuppressibleEvent;

        private readonly bool _tinnitusVolumeCanBeControlledByPhoneApp;

        /// <summary>
        /// The tinnitus minimum masking levels data parameter values.
        /// </summary>
        private readonly IParameterValueProvider<List<int>> _tinnitusMinimumMaskingLevels;

        /// <summary>
        /// The tinnitus minimum detection levels data parameter values.
        /// </summary>
        private readonly IParameterValueProvider<List<int>> _tinnitusMinimumDetectionLevels;

        /// <summary>
        /// Isolated because they are agnostic by nature, and if they were members of CustomStimulusSubFeature, it would
        /// just be a big string of AndRules with no <see cref="WhenRule"/> value to it.
        /// </summary>
        private readonly IReadOnlyList<EnableCustomTinnitusStimulusModeDependsOnCustomStimulusValuesRule>
            _customTinnitusStimulusModeRules;

        /// <summary>
        /// Indicates whether this side is currently synchronizing with the other side
        /// </summary>
        private bool _synchronizingWithOtherSide;

        /// <summary>
        /// Gets the maximum reserve output position the allows this feature to have no effect on the global response
        /// for preset features that allow it.
        /// </summary>
        protected int? MaximumReserveOutputPositionNotAffectingGlobalResponse =>
            GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel();

        #endregion

        #region constructors and destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TinnitusFeature"/> class.
        /// </summary>
        /// <param name="featurePresets">The feature presets.</param>
        /// <param name="adjustmentFactory">The adjustment factory.</param>
        /// <param name="attenuationLimitPositionMap">The fixed position for the attenuation limit.</param>
        /// <param name="stepSizePositionMap">The fixed position for the step size.</param>
        /// <param name="reserveOutputPositionMap">The fixed position for the reserve output.</param>
        /// <param name="functionsLikeDigitalRotaryPositionMap">Configuration flag that this hardware acts like the one with a digital rotary.</param>
        /// <param name="tinnitusReserveOutputProvider">The object that provides tinnitus parameters with access to the values of the reserve output adjustment.</param>
        /// <param name="isTinnitusEnabledInAnyMemoryProvider">The provider used for determining if tinnitus is enabled in any memory.</param>
        /// <param name="tinnitusStimulusTablePvp">The tinnitus parameter for the stimulus table</param>
        /// <param name="tinnitusCustomStimulusSubFeature">The custom stimulus sub feature.</param>
        /// <exception cref="System.ArgumentException">If the presets can't be casted to IModelInputTinnitusPresetStimulus.</exception>
        public TinnitusFeature(
            IEnumerable<ITinnitusFeaturePreset> featurePresets,
            IAdjustmentFactory adjustmentFactory,
            IPositionMap<int> attenuationLimitPositionMap,
            IPositionMap<int> stepSizePositionMap,
            IPositionMap<int> reserveOutputPositionMap,
            IPositionMap<bool> functionsLikeDigitalRotaryPositionMap,
            ITinnitusReserveOutputProvider tinnitusReserveOutputProvider,
            IParameterValueProvider<bool> isTinnitusEnabledInAnyMemoryProvider,
            IParameterValueProvider<List<int>> tinnitusStimulusTablePvp,
            ITinnitusCustomStimulusSubFeature tinnitusCustomStimulusSubFeature,
            bool tinnitusVolumeCanBeControlledByPhoneApp)
            : base(featurePresets)
        {
            this._tinnitusVolumeCanBeControlledByPhoneApp = tinnitusVolumeCanBeControlledByPhoneApp;

            // The suppressable event wraps the private TinnitusAdjustmentChangeInternal event by
            // name through reflection, so renaming that event or making it static breaks this
            // lookup at run time. Changes raised inside a transaction are batched and delivered
            // once through WrappedObjectEvent when the outermost transaction ends.
            this._tinnitusAdjustmentChangeSuppressibleEvent = new SuppressableEvent<AdjustmentChangedEventArgs>(this, nameof(this.TinnitusAdjustmentChangeInternal), BindingFlags.Instance | BindingFlags.NonPublic);
            // This handler turns each batched delivery into a single
            // TinnitusAdjustmentChangeComplete event, so listeners on the other side see one
            // notification per transaction rather than one per adjustment.
            this._tinnitusAdjustmentChangeSuppressibleEvent.WrappedObjectEvent += this.TinnitusAdjustmentChangeSuppressibleEvent_WrappedObjectEvent;

            this.CustomStimulusSubFeature = tinnitusCustomStimulusSubFeature;
            var customTinnitusStimulusModeRules = new List<EnableCustomTinnitusStimulusModeDependsOnCustomStimulusValuesRule>();
            // One custom stimulus mode rule is created per preset, and only when a custom stimulus
            // sub feature exists. Otherwise the list stays empty and the loop after
            // deserialization does nothing.
            if (this.CustomStimulusSubFeature != null)
            {
                foreach (var preset in featurePresets)
                {
                    customTinnitusStimulusModeRules.Add(new EnableCustomTinnitusStimulusModeDependsOnCustomStimulusValuesRule(this.CustomStimulusSubFeature, preset.TinnitusStimulusMode));
                }
            }

            this._customTinnitusStimulusModeRules = customTinnitusStimulusModeRules;

            // The rule is shared across all presets and registered as a self-dependency on each
            // stimulus mode, so any preset's mode change re-evaluates the "enabled in any memory"
            // value.
            if (isTinnitusEnabledInAnyMemoryProvider != null)
            {
                var isTinnitusEnabledInAnyMemoryRule = new IsTinnitusEnabledInAnyMemoryDependsOnTinnitusStimulusModeRule(isTinnitusEnabledInAnyMemoryProvider, this);
                foreach (var preset in featurePresets)
                {
                    preset.TinnitusStimulusMode.DependsOn(preset.TinnitusStimulusMode, isTinnitusEnabledInAnyMemoryRule);
                }
            }

            // Every preset must also be an IModelInputTinnitusPresetStimulus, because the cast
            // into TinnitusPresets below would otherwise fail. The check runs first so the error
            // names the argument instead of surfacing as an InvalidCastException.
            if (this.FeaturePresets.Any(p => !(p is IModelInputTinnitusPresetStimulus)))
            {
                throw new ArgumentException(
                    "The Presets passed into TinnitusFeature must be able to be casted to IModelInputTinnitusPresetStimulus for modeling purposes.",
                    nameof(featurePresets));
            }

            // ToDictionary throws if two presets share a PresetIndex, so preset indices are
            // expected to be unique.
            this.TinnitusPresets = this.FeaturePresets.ToDictionary(
                k => k.PresetIndex,
                k => (IModelInputTinnitusPresetStimulus)k);

            foreach (var tinnitusPreset in this.TinnitusPresets.Values)
            {
                tinnitusPreset.ModelChanged += this.TinnitusPresetModelChanged;
            }

            // Each adjustment is optional and stays null when its position map is null. Code that
            // touches them without a null check relies on the hardware configuration always
            // supplying the map.
            if (attenuationLimitPositionMap != null)
            {
                this.AttenuationLimit = AdjustmentFactoryExtensions.CreateAdjustment(
                    adjustmentFactory,
                    attenuationLimitPositionMap,
                    "ITinnitusFeature",          
                    nameof(AttenuationLimit));
                this.AttenuationLimit.PositionChanged += this.TinnitusAdjustment_PositionChanged;
            }

            if (stepSizePositionMap != null)
            {
                this.StepSize = AdjustmentFactoryExtensions.CreateAdjustment(
                    adjustmentFactory,
                    stepSizePositionMap,
                    "ITinnitusFeature",
                    nameof(StepSize));
                this.StepSize.PositionChanged += this.StepSize_PositionChanged;
            }

            if (reserveOutputPositionMap != null)
            {
                this.ReserveOutput = AdjustmentFactoryExtensions.CreateAdjustment(
                    adjustmentFactory,
                    reserveOutputPositionMap,
                    "ITinnitusFeature",
                    nameof(ReserveOutput));

                // The provider gets the same adjustment instance, so tinnitus parameters read the
                // live reserve output position. This assumes tinnitusReserveOutputProvider is not
                // null whenever a reserve output map is given.
                tinnitusReserveOutputProvider.ReserveOutput = this.ReserveOutput;
                this.ReserveOutput.PositionChanged += this.TinnitusAdjustment_PositionChanged;
            }

            if (functionsLikeDigitalRotaryPositionMap != null)
            {
                this.FunctionsLikeDigitalRotary = AdjustmentFactoryExtensions.CreateAdjustment(
                    adjustmentFactory,
                    functionsLikeDigitalRotaryPositionMap,
                    "ITinnitusFeature",
                    nameof(FunctionsLikeDigitalRotary));
            }

            // This block subscribes to StepSize, ReserveOutput and AttenuationLimit without null
            // checks, so a stimulus table parameter requires all three position maps to have been
            // supplied.
            if (tinnitusStimulusTablePvp != null)
            {
                // if the tinnitus table is calculated, create an instance of the rule that sets the pvp
                var rule = new TinnitusTableParameterForVolumeControlRule(this.StepSize, this.ReserveOutput, this.AttenuationLimit, tinnitusStimulusTablePvp);
                // the parameter is updated when the adjustments have been changed
                this.StepSize.PositionChanged += (sender, args) => rule.RefreshParameterFromAdjustments();
                // These handlers are added after the feature's own PositionChanged handlers, so
                // the table is rebuilt after the step size rules have adjusted reserve output and
                // attenuation limit.
                this.ReserveOutput.PositionChanged += (sender, args) => rule.RefreshParameterFromAdjustments();
                this.AttenuationLimit.PositionChanged += (sender, args) => rule.RefreshParameterFromAdjustments();
                // the adjustments are updated when the parameter has been changed externally
                tinnitusStimulusTablePvp.ParameterValueChanged += (sender, args) => rule.RefreshAdjustmentsFromParameter();
            }
        }

        #endregion

        #region public events

        /// <summary>
        /// Event to indicate that one or more adjustments in this feature has been changed.
        /// A handler for this event SHOULD only exist in the binaural feature for this feature.
        /// </summary>
        public event EventHandler<AdjustmentChangedEventArgs> TinnitusAdjustmentChangeComplete;

        #endregion
        
        #region private events

        /// <summary>
        /// Raised for each individual adjustment change. Consumers see it only through the
        /// suppressable event, which collapses a transaction's changes into one completion event.
        /// </summary>
        private event EventHandler<AdjustmentChangedEventArgs> TinnitusAdjustmentChangeInternal;

        #endregion
        
        #region interface implementation

        #region ITinnitusFeature implementation

        /// <summary>
        /// Gets the tinnitus presets.
        /// </summary>
        /// <value>
        /// The tinnitus presets.
        /// </value>
        public IReadOnlyDictionary<int, IModelInputTinnitusPresetStimulus> TinnitusPresets { get; }

        #endregion

        #region IModelInputTinnitus implementation

        #region IModelInputTinnitusStimulus implementation

        /// <summary>
        /// Notifies calling object when any model related parameters have been added, changed or removed.
        /// </summary>
        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        #endregion

        #endregion

        #region ITinnitusAdjustmentProvider implementation

        /// <summary>
        /// Gets the reserve output control.
        /// </summary>
        /// <value>
        /// The reserve output control.
        /// </value>
        public IAdjustment<int> ReserveOutput { get; }

        /// <summary>
        /// Gets the attenuation level control.
        /// </summary>
        /// <value>
        /// The attenuation level control.
        /// </value>
        public IAdjustment<int> AttenuationLimit { get; }

        /// <summary>
        /// Gets the step size control.
        /// </summary>
        /// <value>
        /// The step size control.
        /// </value>
        public IAdjustment<int> StepSize { get; }

        /// <summary>
        /// Gets the back panel configuration flag for _thisSide_.
        /// </summary>
        /// <value>
        /// The back panel configuration flag.
        /// </value>
        public IAdjustment<bool> FunctionsLikeDigitalRotary { get; }

        /// <summary>
        /// Does _thisSide_ have #if defined(VFT_BACKPANEL_POT) or #if defined(VFT_BACKPANEL_DIGITAL_POT)?
        /// </summary>
        public bool ShouldFollowDigitalRotaryRules
        {
            // _thisSideHearingAidConfiguration is dereferenced without a null check here, although
            // the dependency is declared optional.
            get
            {
                var hasDefinedBackPanel = _thisSideHearingAidConfiguration.CircuitConfiguration.PhysicalVolumeControlType
                                          == PhysicalVolumeControlType.DigitalRotary;

                // The digital rotary rules apply if this side has a differential encoder, or if it
                // is configured to act like one. Otherwise they apply only when the other side has
                // a differential encoder.
                if (hasDefinedBackPanel ||
                    this.FunctionsLikeDigitalRotary?.Position == true)
                {
                    return true;
                }

                // we only want to show the back panel UI if one of the sides has it
                return _otherSideHearingAidConfiguration?.CircuitConfiguration.PhysicalVolumeControlType
                       == PhysicalVolumeControlType.DigitalRotary;
            }
        }

        /// <summary>
        /// Gets the maximum gain of the Reserve Output control that will not affect the tinnitus stimulus level.
        /// </summary>
        public int? GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel()
        {
            // Only presets with an enabled stimulus count. The most restrictive of them, the
            // smallest maximum, decides the overall value, and the result is null when no stimulus
            // is enabled.
            var stimulusEnabledPresets = this.FeaturePresets.Where(x => x.IsStimulusEnabled()).ToList();

            if (stimulusEnabledPresets.Count == 0)
            {
                return null;
            }

            return stimulusEnabledPresets.Min(x => x.GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel());
        }

        /// <summary>
        /// Gets a collection of presets where the responses would be affected by the current tinnitus settings if the Reserve Output
        /// control were set to a certain position. This means that the preset-specific Reserve Volume has to be less than this
        /// position for the current Reserve Output control setting to affect the stimulus level of this preset.
        /// </summary>
        /// <param name="position">The position of the Reserve Output control.</param>
        public IReadOnlyList<int> GetPresetsWhereResponseWouldBeAffectedIfReserveOutputWereSetToASpecificPosition(int position)
        {
            var output = new List<int>();
            var stimulusEnabledPresets = this.FeaturePresets.Where(x => x.IsStimulusEnabled()).ToList();
            foreach (var preset in stimulusEnabledPresets)
            {
                // A preset is listed when its own maximum is below the requested position. For
                // example, maxima of 4 and 7 with a position of 5 list only the first preset.
                if (preset.GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel() < position)
                {
                    output.Add(preset.PresetIndex);
                }
            }

            return output;
        }

        /// <summary>
        /// Gets the default position for the Reserve Output (typically where the response will not be affected).
        /// </summary>
        /// <returns>The default position for Reserve Output.</returns>
        public int GetDefaultReserveOutputPosition()
        {
            // With no stimulus-enabled preset, the default starts from the highest reserve output
            // position. Otherwise it is the smallest per-preset maximum, and either way it is
            // capped at 6. For example, maxima of 8 and 5 give 5, and a top position of 10 with no
            // enabled presets gives 6.
            var reserveOutputPosition = this.ReserveOutput.PositionMap.OrderedPositions.Max();

            var stimulusEnabledPresets = this.FeaturePresets.Where(x => x.IsStimulusEnabled()).ToArray();
            if (stimulusEnabledPresets.Any())
            {
                reserveOutputPosition = stimulusEnabledPresets.Min(x => x.GetMaximumReserveOutputPositionNotAffectingTinnitusStimulusLevel());
            }

            return Math.Min(6, reserveOutputPosition);
        }

        /// <summary>
        /// Gets the minimum detection levels.
        /// </summary>
        public IReadOnlyList<int> GetMinimumDetectionLevels()
        {
            // The two level providers are never assigned here, so these getters return null and
            // the update methods below return early unless the providers are set elsewhere.
            return this._tinnitusMinimumDetectionLevels?.ParameterValue;
        }

        /// <summary>
        /// Gets the minimum masking levels.
        /// </summary>
        public IReadOnlyList<int> GetMinimumMaskingLevels()
        {
            return this._tinnitusMinimumMaskingLevels?.ParameterValue;
        }

        /// <summary>
        /// Updates the minimum detection levels.
        /// </summary>
        /// <param name="tinnitusMinimumDetectionLevels">The tinnitus minimum detection levels.</param>
        public void UpdateMinimumDetectionLevels(IReadOnlyList<int> tinnitusMinimumDetectionLevels)
        {
            if (this._tinnitusMinimumDetectionLevels == null)
            {
                return;
            }

            // The value is stored as a List<int> because the parameter provider's type is
            // List<int>.
            this._tinnitusMinimumDetectionLevels.ParameterValue =
                EnumerableExtensions.AsList(tinnitusMinimumDetectionLevels);
        }

        /// <summary>
        /// Updates the minimum masking levels.
        /// </summary>
        /// <param name="tinnitusMinimumMaskingLevels">The tinnitus minimum masking levels.</param>
        public void UpdateMinimumMaskingLevels(IReadOnlyList<int> tinnitusMinimumMaskingLevels)
        {
            if (this._tinnitusMinimumMaskingLevels == null)
            {
                return;
            }

            this._tinnitusMinimumMaskingLevels.ParameterValue =
                EnumerableExtensions.AsList(tinnitusMinimumMaskingLevels);
        }

        #endregion

        #region IDependencyResolutionListener implementation

        /// <summary>
        /// Method called when all dependencies are resolved. Use this instead of the constructor
        /// to access any dependency.
        /// Any uncaught exception will cause Dependency Injection to fail.
        /// <para>Any class encountering composition cycles should attempt to resolve the dependency by using
        /// a Lazy wrapper around the dependency (e.g. <code>Lazy<DependencyType></code>).
        /// This will fail if the dependency is performing work inside the constructor.</para>
        /// </summary>
        public void OnDependenciesResolved()
        {
            // This runs here rather than in the constructor, because dependencies such as the
            // patient information feature are only available once resolution is complete.
            this._enableBandRule = new EnableTinnitusBandsBasedOnTinnitusStimulusModeRule(this);

            var tinnitusStimulusAdjustmentCollection = this.FeaturePresets.Select(p => p.TinnitusStimulusMode).ToList();

            // The audiogram rule also reads _fittingConfigurationFeature.Side without a check, so
            // it needs the fitting configuration whenever patient information is present.
            if (tinnitusStimulusAdjustmentCollection.Count > 0
                && this._patientInformationFeature != null)
            {
                this._audiogramDependentModeRule = new AvailableTinnitusStimulusModesDependOnAudiogramPresenceRule(
                    tinnitusStimulusAdjustmentCollection,
                    this._fittingConfigurationFeature.Side,
                    this._patientInformationFeature);
                this._patientInformationFeature.AudiogramChanged += this.PatientInformationFeature_AudiogramChanged;

                foreach (var preset in this.FeaturePresets)
                {
                    if (preset.TinnitusStimulusMode != null)
                    {
                        preset.TinnitusStimulusMode.PositionChanged += this.AnyFeaturePresetTinnitusStimulusMode_PositionChanged;
                    }
                }
            }

            if (this.ReserveOutput != null)
            {
                // Telecoil: We DO NOT bypass volume control in telecoil mode.
                // PTT: We DO bypass any volume control in PTT mode.
                this._volumeControlAdjustmentEnableRule = new TinnitusVolumeControlAdjustmentsEnableRule(
                    this,
                    this._thisSideUserControlFeature,
                    this,
                    this._tinnitusVolumeCanBeControlledByPhoneApp);

                if (this._thisSideUserControlFeature != null)
                {
                    // NOTE that Bluetooth HA model volume control keeps the last total HA output when inactive to prevent
                    // the user from having to reset it when the phone reconnects. Therefore, the bypass logic for these
                    // events are basically unnecessary for now (when connection status has to do something)
                    foreach (var gestureAdjustment in this._thisSideUserControlFeature.Gestures.Values)
                    {
                        // Only gestures that move to or from a tinnitus level function change
                        // whether the volume adjustments are available, so other gesture changes
                        // are ignored.
                        gestureAdjustment.PositionChanged += (sender, e) =>
                        {
                            // Enable or disable the volume adjustments based on this change
                            if (e.NewPosition.IsTinnitusLevelControl() || e.OldPosition.IsTinnitusLevelControl())
                            {
                                this._volumeControlAdjustmentEnableRule.Apply(e.IsDeserializing);
                            }
                        };
                    }

                    if (this._thisSideUserControlFeature.OtherSideE2EFunctionEnableAdjustments.ContainsKey(UserControlOtherSideE2EFunction.TinnitusLevel))
                    {
                        this._thisSideUserControlFeature.OtherSideE2EFunctionEnableAdjustments[UserControlOtherSideE2EFunction.TinnitusLevel].PositionChanged += (sender, e) =>
                        {
                            // The transaction batches the enable changes and any sync changes, so
                            // the other side gets one completion event for the whole change.
                            using (this.BeginTinnitusTransaction())
                            {
                                // Enable or disable the volume adjustments based on this change
                                this._volumeControlAdjustmentEnableRule.Apply(e.IsDeserializing);

                                // Sync the tinnitus adjustments if sync was turned on
                                this._syncTinnitusAdjustmentsBasedOnE2ERule?.Apply(e.IsDeserializing);
                            }
                        };
                    }

                    if (this._thisSideUserControlFeature.IsTouchToneRemoteControlEnabled != null)
                    {
                        this._thisSideUserControlFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, e) =>
                        {
                            this._volumeControlAdjustmentEnableRule.Apply(e.IsDeserializing);
                        };
                    }
                }
            }

            if (this._deserializationNotifier != null)
            {
                this._deserializationNotifier.DeserializationCompleted += this.DeserializationNotifier_DeserializationCompleted;
            }
        }

        #endregion

        #region IBinauralDependencyResolutionListener implementation

        /// <summary>
        /// Method called when the binaural feature instance has been connected to this feature instance
        /// via the binaural framework.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // The other side rules need both the other side and this side's user controls. Without
            // either, no sync takes place, and the final Apply at the end of this method is
            // skipped through the null-conditional.
            if (this._otherSide != null
                && this._thisSideUserControlFeature != null)
            {
                this._adjustmentDependsOnOtherSideRule = new TinnitusAdjustmentsDependOnOtherSideRule(
                    this,
                    this._otherSide,
                    this._thisSideUserControlFeature,
                    this);

                // Disconnect the event in case we are already connected
                this._otherSide.TinnitusAdjustmentChangeComplete -= this.OtherSideTinnitusFeatureAdjustmentChange;
                this._otherSide.TinnitusAdjustmentChangeComplete += this.OtherSideTinnitusFeatureAdjustmentChange;

                this._syncTinnitusAdjustmentsBasedOnE2ERule = new SyncTinnitusAdjustmentsBasedOnE2ESyncRule(
                    this,
                    this._otherSide,
                    this._thisSideUserControlFeature,
                    this);

                this._thisSideUserControlFeature.EarToEarAdjustmentChanged += this.EarToEarPositionChanged;
            }

            // The returned registrations are stored so they can be disposed when the binaural
            // connection is removed. The 6 passed to the reserve gain rule matches the cap in
            // GetDefaultReserveOutputPosition.
            if (this.FunctionsLikeDigitalRotary != null
                && this._otherSide != null)
            {
                this._binauralAdjustmentDependencies.Add(this.StepSize.DependsOn(
                    this.FunctionsLikeDigitalRotary,
                    new StepSizeDependsOnFunctionsLikeDigitalRotaryPositionRule(this._otherSide.StepSize)));

                this._binauralAdjustmentDependencies.Add(this.ReserveOutput.DependsOn(
                    this.FunctionsLikeDigitalRotary,
                    new ReserveGainDependsOnFunctionsLikeDigitalRotaryPositionRule(
                        this._otherSide.ReserveOutput,
                        () => this.MaximumReserveOutputPositionNotAffectingGlobalResponse,
                        6)));

                this._binauralAdjustmentDependencies.Add(this.AttenuationLimit.DependsOn(
                    this.FunctionsLikeDigitalRotary,
                    new AttenuationLimitDependsOnFunctionsLikeDigitalRotaryPositionRule(this._otherSide.AttenuationLimit)));

                if (this._otherSideHearingAidConfiguration != null)
                {
                    SetFunctionsLikeDigitalRotaryRule.Apply(
                        this.FunctionsLikeDigitalRotary,
                        this._thisSideHearingAidConfiguration.CircuitConfiguration,
                        this._otherSideHearingAidConfiguration.CircuitConfiguration);
                }
            }
            else if (this.FunctionsLikeDigitalRotary == null
                     && this._otherSide != null)
            {
                // If this is MCD, MCE, MCP, MCT, HPS, MCS or W and CIC ONLY then we need to look at what data is behind the other side
                // In the case that the other side is using one of the following instruments then this side needs to adhere to 
                // those instruments setups.
                if (SetFunctionsLikeDigitalRotaryRule.OnlyOtherSideSideSupportsDigitalRotary(this._thisSideHearingAidConfiguration.CircuitConfiguration, this._otherSideHearingAidConfiguration?.CircuitConfiguration))
                {
                    var stepSizeRule = new StepSizeDependsOnFunctionsLikeDigitalRotaryPositionRule(this._otherSide.StepSize);
                    stepSizeRule.ApplyShouldFunctionLikeDigitalRotary(true, this.StepSize);

                    var reserveGainRule = new ReserveGainDependsOnFunctionsLikeDigitalRotaryPositionRule(
                        this._otherSide.ReserveOutput,
                        () => this.MaximumReserveOutputPositionNotAffectingGlobalResponse,
                        6);
                    reserveGainRule.ApplyShouldFunctionLikeDigitalRotary(true, this.ReserveOutput);

                    var attenuationLimitRule = new AttenuationLimitDependsOnFunctionsLikeDigitalRotaryPositionRule(this._otherSide.AttenuationLimit);
                    attenuationLimitRule.ApplyShouldFunctionLikeDigitalRotary(true, this.AttenuationLimit);
                }
            }

            // An initial sync runs after connection, not as deserialization, so both sides start
            // out aligned when end-to-end sync is on.
            this._syncTinnitusAdjustmentsBasedOnE2ERule?.Apply(false);
        }
        
        /// <summary>
        /// Method called when the binaural feature has been disconnected from this feature. This could be the
        /// result of a disabled feature or a breaking change occurring in a dependency elsewhere in the app.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            if (this._otherSide != null)
            {
                this._otherSide.TinnitusAdjustmentChangeComplete -= this.OtherSideTinnitusFeatureAdjustmentChange;
            }

            if (this._thisSideUserControlFeature != null)
            {
                this._thisSideUserControlFeature.EarToEarAdjustmentChanged -= this.EarToEarPositionChanged;
            }

            // The rules hold references to the other side, so they are dropped here together with
            // the event subscriptions.
            this._adjustmentDependsOnOtherSideRule = null;
            this._syncTinnitusAdjustmentsBasedOnE2ERule = null;

            foreach (var dependency in this._binauralAdjustmentDependencies)
            {
                dependency.Dispose();
            }

            this._binauralAdjustmentDependencies.Clear();
        }

        #endregion

        #region ITinnitusTransactionAccess Members

        public IDisposable BeginTinnitusTransaction()
        {
            return this._tinnitusAdjustmentChangeSuppressibleEvent.BeginTransaction();
        }

        #endregion

        #endregion

        #region private methods

        private void TinnitusPresetModelChanged(object sender, ModelChangedEventArgs e)
        {
            this.ModelChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Handles changes from the E2E adjustments
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="E2EAdjustmentChangedEventArgs"/> instance containing the event data.</param>
        private void EarToEarPositionChanged(object sender, E2EAdjustmentChangedEventArgs e)
        {
            // Sequencing does not need to rebuild the stimulus tone levels in the fitting section.
            // The Other Side TinnitusFeature will do it for us since sequencing is on
            if (e.ChangedAdjustment.Position.ToUserControlFunctionType() == UserControlFunctionType.Sequencing)
            {
                using (this.BeginTinnitusTransaction())
                {
                    // Enable or disable the volume adjustments based on the last opup.  Sequencing requires that we keep the tinnitus stimuli on the same levels.  So
                    // this is needed for two reasons:
                    //   1. PTT and Telecoil volume control enable/disable needs to be sycned for the two sides during Sequencing, so we can't use the sequencing logic from the adjust rule
                    //   2. PTT and Telecoil still need to be synced even when sync is off
                    this._volumeControlAdjustmentEnableRule?.Apply(e.IsDeserializing);

                    // Sync the tinnitus adjustments if sync was turned on
                    this._syncTinnitusAdjustmentsBasedOnE2ERule?.Apply(e.IsDeserializing);
                }
            }
        }

        /// <summary>
        /// Handles the tinnitus adjustments change for the binaural connection with the other side.
        /// </summary>
        /// <param name="sender">The <see cref="ITinnitusFeature"/> raising this event.</param>
        /// <param name="e">The adjustment position change event args.</param>
        /// <exception cref="RuleResolutionException">Thrown if an adjustment value cannot be determined.</exception>
        private void OtherSideTinnitusFeatureAdjustmentChange(object sender, AdjustmentChangedEventArgs e)
        {
            // This re-entrancy guard stops a ping-pong loop. Applying the other side's values
            // raises this side's completion event, which would otherwise make the other side apply
            // them back. Changes made inside an open local transaction are ignored as well.
            if (this._synchronizingWithOtherSide
                || this._tinnitusAdjustmentChangeSuppressibleEvent.CurrentlySuppressing)
            {
                return;
            }

            this._synchronizingWithOtherSide = true;

            try
            {
                this._adjustmentDependsOnOtherSideRule?.Apply(e.IsDeserializing);
            }
            finally
            {
                this._synchronizingWithOtherSide = false;
            }
        }

        /// <summary>
        /// Handles the <see cref="IAdjustment{T}.PositionChanged"/> event of the <see cref="IAdjustment{TPosition}" />
        /// that represents the step size.
        /// </summary>
        /// <param name="sender">The <see cref="IAdjustment{TPosition}" /> for the step size.</param>
        /// <param name="e">The <see cref="PositionChangedEventArgs{TPosition}" /> instance containing the event data.</param>
        private void StepSize_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            // Inside one transaction, reserve output and attenuation limit follow the new step
            // size. Their own change events are batched with this one into a single completion
            // event.
            using (this._tinnitusAdjustmentChangeSuppressibleEvent.BeginTransaction())
            {
                TinnitusReserveOutputDependsOnStepSizeRule.Common.Apply(this.StepSize, e, this.ReserveOutput);
                AttenuationLimitDependsOnStepSizePositionRule.Common.Apply(this.StepSize, e, this.AttenuationLimit);
                this.OnTinnitusAdjustmentChangeInternal(e.IsDeserializing);
            }
        }


        private void TinnitusAdjustment_PositionChanged(object sender, PositionChangedEventArgs<int> e)
        {
            using (this._tinnitusAdjustmentChangeSuppressibleEvent.BeginTransaction())
            {
                this.OnTinnitusAdjustmentChangeInternal(e.IsDeserializing);
            }
        }

        /// <summary>
        /// Handles the <see cref="SuppressableEvent{TEventArgs}.WrappedObjectEvent"/> event of the
        /// <see cref="_tinnitusAdjustmentChangeSuppressibleEvent"/>.
        /// </summary>
        /// <remarks>
        /// This method will fire the
        /// <see cref="TinnitusAdjustmentChangeComplete"/> event and indicate to it's consumers
        /// that all of the one or more adjustments have completed.
        /// </remarks>
        private void TinnitusAdjustmentChangeSuppressibleEvent_WrappedObjectEvent(
            object sender,
            SuppressableEventArgs<AdjustmentChangedEventArgs> e)
        {
            this.OnTinnitusAdjustmentChangeComplete(e.AllEventArgs.Any(arg => arg.IsDeserializing));
        }

        private void OnTinnitusAdjustmentChangeComplete(bool isDeserializing) 
        {
            // The flag is set while this side notifies the other side, so any changes echoed back
            // synchronously are not re-applied here.
            this._synchronizingWithOtherSide = true;

            try
            {
                this.TinnitusAdjustmentChangeComplete?.Invoke(this, new AdjustmentChangedEventArgs(isDeserializing));
            }
            finally
            {
                this._synchronizingWithOtherSide = false;
            }
        }

        private void OnTinnitusAdjustmentChangeInternal(bool isDeserializing)
        {
            this.TinnitusAdjustmentChangeInternal?.Invoke(this, new AdjustmentChangedEventArgs(isDeserializing));
        }

        #endregion

        #region IPresetMovementListener implementation

        public IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            var presetTransaction = base.FeaturePresets
                .OfType<IPresetMovementListenerPreset>()
                .FirstOrDefault(p => p.PresetIndex == presetIndex)
                ?.BeginPresetMovementTransaction();

            // The previous flag values are saved and restored on dispose, so nested movement
            // transactions leave the outer state as they found it.
            var currentIsPresetMovementInProgress = this.IsPresetMovementInProgress;
            this.IsPresetMovementInProgress = true;
            var currentIsCopyFromExternal = this.IsCopyFromExternal;
            this.IsCopyFromExternal = isExternal;

            return new DisposableTransaction(
                () =>
                {
                    presetTransaction?.Dispose();
                    this.IsPresetMovementInProgress = currentIsPresetMovementInProgress;
                    this.IsCopyFromExternal = currentIsCopyFromExternal;
                });
        }

        public bool IsPresetMovementInProgress { get; private set; }

        public bool IsCopyFromExternal { get; private set; }

        #endregion

        #region Event handlers

        /// <summary>
        /// Audiogram has been changed
        /// </summary>
        private void PatientInformationFeature_AudiogramChanged(object sender, AudiogramChangedEventArgs e)
        {
            // only send for left->left channel changes
            if (e.Side == this._fittingConfigurationFeature.Side.Position.AsEnum())
            {
                // The audiogram event carries no deserialization flag, so it is taken from the
                // notifier, and treated as false when there is no notifier.
                var isDeserializing = this._deserializationNotifier?.IsDeserializing == true;
                this._audiogramDependentModeRule.Apply(isDeserializing);
            }
        }

        /// <summary>
        /// Event handler for all stimulus modes associated with tinnitus presets always adjustable to
        /// trigger re-enabling of effected adjustments positions. Will ignore if during deserialization.
        /// </summary>
        /// <param name="sender">Sending adjustment.</param>
        /// <param name="e">Event args</param>
        private void AnyFeaturePresetTinnitusStimulusMode_PositionChanged(object sender, PositionChangedEventArgs<TinnitusStimulusMode> e)
        {
            this._audiogramDependentModeRule?.Apply(e.IsDeserializing);
        }

        #endregion

        #region ITinnitusFeatureServiceAccess implementation

        /// <summary>
        /// Gets an object that provides access to tinnitus custom stimulus objects.
        /// </summary>
        public ITinnitusCustomStimulusSubFeature CustomStimulusSubFeature { get; }

        /// <summary>
        /// Finish initializing outputs after deserialization.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            // The custom stimulus and audiogram rules are re-applied after loading, because
            // position changes during deserialization do not reliably re-evaluate which stimulus
            // modes are available.
            foreach (var rule in this._customTinnitusStimulusModeRules)
            {
                rule.Apply();
            }

            this._audiogramDependentModeRule?.Apply(false);
        }

        /// <summary>
        /// Enables the band adjustments.
        /// </summary>
        public void EnableTinnitusBands()
        {
            this._enableBandRule?.Apply();
        }

        /// <summary>
        /// Enables the volume control adjustments.
        /// </summary>
        /// <param name="isDeserializing">if set to <c>true</c> [is deserializing].</param>
        public void EnableTinnitusVolumeControl(bool isDeserializing)
        {
            this._volumeControlAdjustmentEnableRule?.Apply(isDeserializing);
        }

        #endregion
    }
}
