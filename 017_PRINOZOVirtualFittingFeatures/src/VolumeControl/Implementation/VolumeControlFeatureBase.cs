/*
 * Abstract base for the volume control feature of one side. It builds the gain, reserve gain, step
 * size, attenuation limit and related adjustments from optional position maps, and links them with
 * dependency rules so that the gain's headroom follows the reserve gain. The constructor creates
 * these adjustments and the gain rules. OnDependenciesResolved then wires this side's events: step
 * size, reserve gain, gestures, deserialization and target match. The binaural
 * OnDependenciesResolved adds rules that keep settings in step with the other side, and
 * OnBinauralDisconnectReferences disposes them. Whether anything can control volume is cached and
 * recomputed from rebindable components, user controls and connectivity flags, and that result
 * picks the default reserve gain and attenuation limit. Multi-adjustment updates go through
 * UpdateVolumeControlAdjustmentPositionsInATransaction, and the position-changed handlers skip the
 * completion event while TransactionInProgress is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.EAModel;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.TargetMatchNotifier;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl.Implementation.Rules;

namespace PRINOZO.VirtualFitting.Features.VolumeControl.Implementation {
    public abstract class VolumeControlFeatureBase : FeatureWithPresetsBase<IVolumeControlFeaturePreset>, IVolumeControlFeature {
        /// <summary>
        /// Attenuation limit returned by GetDefaultAttenuationLimit whenever something can control
        /// volume; otherwise the lowest enabled attenuation position is used instead.
        /// </summary>
        private const int DefaultAttenuationLimit = -8;
        /// <summary>
        /// Reserve gain returned by GetDefaultReserveGain when CanAnythingControlVolume is false;
        /// subclasses supply the value used in the other case.
        /// </summary>
        private const Int32 ReserveGainWhenNothingIsControllingVolume = 0;

        /// <summary>
        /// False until the first OnDependenciesResolved call completes; later calls see true and
        /// treat the call as a rebinding of rebindable dependencies.
        /// </summary>
        private bool _areDependenciesResolvedAtLeastOnce;
        /// <summary>
        /// Guards the one-time subscription to this side's step size, reserve gain, attenuation,
        /// gesture, target match and deserialization events.
        /// </summary>
        private bool _thisSideVolumeControlEventsSubscribed;
        /// <summary>
        /// Maps each adjustment to the parameter identifiers written by its position map entries;
        /// SerializeForTargetMatch pairs the i-th identifier with the i-th value of the current
        /// position's ParameterValues.
        /// </summary>
        private readonly Dictionary<IAdjustment<Int32>, IEnumerable<ParameterIdentifier>> _adjustmentParameterValues;

        /// <summary>
        /// Created even when ReserveGain is null, because ForceVolumeControlGainUpdate applies it
        /// directly to Gain.
        /// </summary>
        private GainDependsOnReserveGainPositionRule _gainDependsOnReserveGainPositionRule;
        /// <summary>
        /// Read-only provider; any change to its value raises ModelChanged with a global input
        /// source.
        /// </summary>
        private IParameterValueProvider<Int32> _volumeControlTableSet;
        private readonly IParameterValueProvider<List<Double>> _volumeControlTable;
        /// <summary>
        /// Backing value for VolumeControlIndex, refreshed from the gain parameter each time Gain
        /// moves.
        /// </summary>
        private Int32 _volumeControlIndex;

        protected readonly IHearingAidConfiguration HearingAidConfiguration;

        [NeedsBinauralDependency]
        private readonly IVolumeControlFeature _otherSide;

        [NeedsBinauralDependency]
        private readonly IVolumeControlTransactionAccess _otherSideVolumeControlTransactionAccess;

        [NeedsBinauralDependency]
        private readonly IHearingAidConfiguration _otherSideHearingAidConfiguration;

        [NeedsBinauralDependency(Required = false)]
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;

        [NeedsDependency(Required = false)]
        private readonly IMecoFeature _mecoFeature;

        /// <summary>
        /// Rebindable list; after a rebinding, OnDependenciesResolved subscribes to
        /// IsControllingVolumeChanged on every component then in the list.
        /// </summary>
        [NeedsDependency(Rebindable = true)]
        private List<ICanControlVolume> _componentsThatCanControlVolume = new List<ICanControlVolume>();

        [NeedsDependency]
        private readonly IDeserializationNotifier _deserializationNotifier;

        [NeedsDependency(Required = false)]
        protected readonly IUserControlsFeature _thisSideUserControlFeature;

        [NeedsDependency(Required = false)]
        protected readonly IAccessoriesLEAudioFeature _leAudioAccessoriesFeature;

        [NeedsDependency(Required = false)]
        protected readonly IAccessoriesFeature _nonLEAudioAccessoriesFeature;

        [NeedsDependency(Required = false)]
        protected readonly ITargetMatchNotifier _thisSideTargetMatchNotifier;

        [NeedsBinauralDependency(Required = false)]
        private readonly ITargetMatchNotifier _otherSideTargetMatchNotifier;

        [SubMembersNeedDependencies]
        private readonly IVolumeControlGainAccess _volumeControlGainAccess;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeature _environmentsFeature;

        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Set only by the binaural OnDependenciesResolved when the other side and the helper both
        /// exist, and reset to null on disconnect, so its callers use null-conditional calls.
        /// </summary>
        private SynchronizeVolumeControlSettingsForBinauralFittingRule _synchronizeVolumeControlSettingsForBinauralFittingRule;
        private ReserveGainAndAttenuationDependOnStepSizeRule _reserveGainAndAttenuationDependOnStepSizeRule;
        private VolumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule _volumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule;
        /// <summary>
        /// Created only when a maximum gain map is given; DynamicReserveGain is never created
        /// without it.
        /// </summary>
        protected IAdjustment<Int32> CurrentMaximumGain;
        protected IAdjustment<Int32> CurrentMinimumGain;

        /// <summary>
        /// Null until RecalculateCanAnythingControlVolume runs once; CanAnythingControlVolume reads
        /// null as false.
        /// </summary>
        private bool? _canAnythingControlVolume;

        private IReserveGainAndAttenuationLimitHelper _reserveGainAndAttenuationHelper;

        /// <summary>
        /// Keeps RegisterEnableIsResetVolumeOnPresetChangeEnabledRule from attaching its handlers
        /// more than once.
        /// </summary>
        private bool _enableIsResetVolumeOnPresetChangeEnabledRuleRegistered;

        /// <summary>
        /// Reserve gain GetDefaultReserveGain returns when something can control volume.
        /// </summary>
        protected abstract Int32 DefaultReserveGainWhenSomethingIsControllingVolume { get; }

        /// <summary>
        /// Called lazily through ReserveGainAndAttenuationHelper; a subclass may return null, which
        /// skips the step-size rules and the binaural synchronization.
        /// </summary>
        protected abstract IReserveGainAndAttenuationLimitHelper CreateReserveGainAndAttenuationHelper();

        /// <summary>
        /// Disposable subscriptions made during binaural resolution, released and cleared by
        /// OnBinauralDisconnectReferences.
        /// </summary>
        private IList<IDisposable> _binauralAdjustmentDependencies = new List<IDisposable>();

        #region Initialization

        /// <summary>
        /// Any position map may be null, and the matching adjustment is then not created. The
        /// exception is a dynamic reserve gain map, which also requires a maximum gain map. The
        /// order of steps matters: the adjustments must exist before the gain steps calculator
        /// receives this instance, and before the common rules link Gain, ReserveGain,
        /// DynamicReserveGain and CurrentMaximumGain.
        /// </summary>
        protected VolumeControlFeatureBase(
            IReadOnlyList<IAppliedMaximumLevelAccess> maxLevelAccessPerPreset,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            IVolumeControlGainAccess volumeControlGainAccess,
            IPositionMap<Int32> reserveGainPositionMap,
            IPositionMap<Int32> stepSizePositionMap,
            IPositionMap<Int32> digitalVolumeControlRangePositionMap,
            IPositionMap<Int32> attenuationLimitPositionMap,
            IPositionMap<Int32> maximumGainPositionMap,
            IPositionMap<Int32> minimumGainPositionMap,
            IPositionMap<Int32> dynamicReserveGainPositionMap,
            IPositionMap<Boolean> isResetVolumeOnPresetChangeEnabledPositionMap,
            IPositionMap<Boolean> functionsLikeDigitalRotaryPositionMap,
            ParameterIdentifier volumeControlTableParameterIdentifier,
            ParameterIdentifier volumeControlTableSetParameterIdentifier,
            Logger logger,
            Boolean allowsSevenVolumeControlGainPositions,
            IEnumerable<IVolumeControlFeaturePreset> volumeControlFeaturePresets,
            Func<IVolumeControlFeature, IGainStepsCalculator> getGainStepsCalculator,
            IHearingAidConfiguration hearingAidConfiguration) : base(volumeControlFeaturePresets) {

            // Stays null when no per-preset access list is given.
            MaximumLevelAccessPerPreset = maxLevelAccessPerPreset?.AsReadOnlyList();

            // Both factories are only checked here; they are used during construction and not
            // stored.
            _ = adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            _ = parameterValueProviderFactory.ThrowIfNull(nameof(parameterValueProviderFactory));
            _volumeControlGainAccess = volumeControlGainAccess.ThrowIfNull(nameof(volumeControlGainAccess));
            HearingAidConfiguration = hearingAidConfiguration.ThrowIfNull(nameof(hearingAidConfiguration));
            AllowsSevenVolumeControlGainPositions = allowsSevenVolumeControlGainPositions;
            var volumeControlFeatureBaseCategorizedLogger = logger.BindCategory("VolumeControlFeatureBase");

            // Create the table set
            CreateVolumeControlTableSet(parameterValueProviderFactory, volumeControlTableSetParameterIdentifier);

            // Create the table
            _volumeControlTable = parameterValueProviderFactory.CreateParameterValueProvider<List<Double>>(
                volumeControlTableParameterIdentifier, ParameterPermission.ReadOnly);

            // Create this sides gain
            IndexedGain = volumeControlGainAccess.Gain;
            // Keeps VolumeControlIndex tracking the gain parameter value for every gain position
            // change.
            Gain.PositionChanged += OnGainPositionChanged;

            // Must exist before CreateSupportedAdjustments, which records the step size and gain
            // limit parameter identifiers in it.
            _adjustmentParameterValues = new Dictionary<IAdjustment<Int32>, IEnumerable<ParameterIdentifier>>();
            CreateSupportedAdjustments(adjustmentFactory, reserveGainPositionMap, stepSizePositionMap, digitalVolumeControlRangePositionMap,
                attenuationLimitPositionMap, maximumGainPositionMap, minimumGainPositionMap, dynamicReserveGainPositionMap,
                isResetVolumeOnPresetChangeEnabledPositionMap, functionsLikeDigitalRotaryPositionMap, volumeControlFeatureBaseCategorizedLogger);
            // Runs after the adjustments are created, so the calculator receives a fully built
            // feature.
            GainStepsCalculator = getGainStepsCalculator(this);

            // Must run last because the rules it registers refer to ReserveGain,
            // DynamicReserveGain, CurrentMaximumGain and Gain.
            SubscribeToCommonAdjustmentInitializationRules();
        }

        /// <summary>
        /// Raised after step size, reserve gain or attenuation limit change outside a transaction,
        /// or once at the end of a transaction when requested; the other side listens to it to
        /// re-run its dependency rule.
        /// </summary>
        public event EventHandler<AdjustmentChangedEventArgs> VolumeControlPositionChangesComplete;

        public IAdjustment<Int32> Gain {
            get { return IndexedGain; }
        }
        public IIndexedAdjustment<Int32> IndexedGain { get; }

        public IAdjustment<Int32> ReserveGain { get; private set; }
        public IAdjustment<Int32> AttenuationLimit { get; private set; }
        public IAdjustment<Int32> StepSize { get; private set; }
        public IAdjustment<Int32> DigitalVolumeControlRange { get; private set; }
        public IAdjustment<bool> IsResetVolumeOnPresetChangeEnabled { get; private set; }
        public IAdjustment<Int32> DynamicReserveGain { get; private set; }
        public IAdjustment<bool> FunctionsLikeDigitalRotary { get; private set; }

        /// <summary>
        /// Headroom above the current gain plus any dynamic reserve gain. For example, with a top
        /// gain position of 12, a gain at 4 and a dynamic reserve gain of 2, the result is 8 + 2 =
        /// 10.
        /// </summary>
        public Int32 RemainingReserveGain {
            get {
                var remainingVolumeControlGain = Gain.PositionMap.OrderedPositions.Last() - Gain.Position;
                var dynamicRemainingGain = DynamicReserveGain?.Position ?? 0;
                return remainingVolumeControlGain + dynamicRemainingGain;
            }
        }

        public IReadOnlyList<Double> VolumeControlTable {
            get { return _volumeControlTable.ParameterValue; }
        }

        /// <summary>
        /// Throws when no Meco feature is present; otherwise passes the Meco feature's lowest
        /// remaining gain into GetMaximumReserveGainPositionNotAffectingResponse.
        /// </summary>
        public Int32 MaximumReserveGainPositionNotAffectingGlobalResponse {
            get {
                if (_mecoFeature == null) {
                    throw new InvalidOperationException("You cannot use the MaximumReserveGainPositionNotAffectingGlobalResponse property when running in LiteHac mode." +
                                                        "  MecoFeature is null.");
                }

                return GetMaximumReserveGainPositionNotAffectingResponse(_mecoFeature.LowestRemainingNoticeableGainFromMaximum);
            }
        }

        /// <inheritdoc />
        public Int32 GetMaximumReserveGainPositionNotAffectingResponse(Int32 remainingMecoGain) {
            // Headroom between the top gain position and the current gain, added to the remaining
            // Meco gain. For example, top 12, gain 8 and Meco gain 3 give 4 + 3 = 7. Without a
            // ReserveGain adjustment that total is returned as is; otherwise it is rounded down to
            // an enabled reserve gain position.
            Int32 lastGainSubtractedFromReserveGain = Gain.PositionMap.OrderedPositions.Last() - Gain.Position;
            Int32 totalAvailableReserveGain = remainingMecoGain + lastGainSubtractedFromReserveGain;

            if (ReserveGain == null) {
                return totalAvailableReserveGain;
            }

            return GetClosestEnabledReserveGainPosition(totalAvailableReserveGain);
        }

        /// <summary>
        /// Picks the largest enabled reserve gain position at or below the value. For example, with
        /// positions 0, 2, 4, 6 and 8, and 4 disabled, a value of 5 gives 2. If no enabled position
        /// is at or below the value, Last throws.
        /// </summary>
        private Int32 GetClosestEnabledReserveGainPosition(int totalRemainingReserveGain) {
            return ReserveGain.PositionMap.ToOrderedEnumerable().Where(x => x.Key <= totalRemainingReserveGain && x.Value.Enabled).Select(x => x.Key).Last();
        }

        /// <summary>
        /// Supplied by the constructor's factory delegate; the step size and step count properties
        /// below read from it.
        /// </summary>
        protected IGainStepsCalculator GainStepsCalculator { get; }
        public Int32 SmallestStepSize {
            get { return GainStepsCalculator.SmallestStepSize; }
        }

        public Int32 LargestStepSize {
            get { return GainStepsCalculator.LargestStepSize; }
        }

        public Int32 CurrentStepSize {
            get { return GainStepsCalculator.CurrentStepSize; }
        }

        public Int32 NumberOfUsableStepsUpward {
            get { return GainStepsCalculator.NumberOfUsableStepsUpward; }
        }

        public Int32 NumberOfUsableStepsDownward {
            get { return GainStepsCalculator.NumberOfUsableStepsDownward; }
        }

        public Boolean AllowsSevenVolumeControlGainPositions { get; }

        /// <summary>
        /// Subclasses return true when their range cannot be changed.
        /// </summary>
        public virtual bool HasFixedVolumeControlRange {
            get { return false; }
        }

        public Boolean AllowsReserveGainAdjustment {
            get { return ReserveGain != null; }
        }

        /// <summary>
        /// Reads the cached result of the last recalculation, null counting as false. Any of the
        /// three connectivity flags makes it true even before a recalculation.
        /// </summary>
        public Boolean CanAnythingControlVolume {
            get {
                return (_canAnythingControlVolume ?? false) ||
                       HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.LESari) ||
                       HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3) ||
                       HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3LE);
            }
        }

        public event EventHandler<IsControllingVolumeChangedEventArgs> CanAnythingControlVolumeChanged;

        /// <summary>
        /// Recomputes the flag from the controlling components, the other side's end-to-end volume
        /// function and the connectivity flags. CanAnythingControlVolumeChanged is raised only when
        /// the result differs from the cached value. The first run always raises it, because the
        /// cache starts as null.
        /// </summary>
        protected void RecalculateCanAnythingControlVolume(Boolean isDeserializing) {
            // _thisSideUserControlFeature is an optional dependency. When it is absent, the other
            // side end-to-end volume function counts as not enabled.
            var canAnythingControlVolume = _componentsThatCanControlVolume.Any(x => x.IsControllingVolume) ||
                                           _thisSideUserControlFeature?.IsOtherSideE2EFunctionEnabled(UserControlOtherSideE2EFunction.Volume) == true ||
                                           HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.LESari) ||
                                           HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3) ||
                                           HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3LE);

            if (canAnythingControlVolume != this._canAnythingControlVolume) {
                this._canAnythingControlVolume = canAnythingControlVolume;
                // Subscribers include the rule that adjusts the volume control adjustments, added
                // in OnDependenciesResolved, and they receive the deserialization flag.
                CanAnythingControlVolumeChanged?.Invoke(this, new IsControllingVolumeChangedEventArgs(isDeserializing));
            }
        }

        public event EventHandler<ModelChangedEventArgs> ModelChanged;

        public Int32 VolumeControlTableSet {
            get { return _volumeControlTableSet.ParameterValue; }
        }

        /// <summary>
        /// The setter raises ModelChanged only on an actual change, so setting the same index again
        /// is silent.
        /// </summary>
        public Int32 VolumeControlIndex {
            get { return _volumeControlIndex; }
            set {
                if (_volumeControlIndex != value) {
                    _volumeControlIndex = value;
                    ModelChanged?.Invoke(
                        this,
                        new ModelChangedEventArgs(MecoModelInputSource.Global));
                }
            }
        }
        [SubMembersNeedDependencies]
        public IReadOnlyList<IAppliedMaximumLevelAccess> MaximumLevelAccessPerPreset { get; }

        /// <summary>
        /// True only while ForceVolumeControlGainUpdate applies the gain rule; the finally block
        /// there resets it even if the rule throws.
        /// </summary>
        public Boolean ShouldUpdateGainForTargetMatch { get; private set; }

        /// <summary>
        /// True if either side's physical control is a digital rotary, or if the
        /// FunctionsLikeDigitalRotary adjustment is on; a missing adjustment or missing other-side
        /// configuration counts as false.
        /// </summary>
        public bool ShouldFollowDigitalRotaryRules {
            get {
                return HearingAidConfiguration.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary ||
                       FunctionsLikeDigitalRotary?.Position == true ||
                       _otherSideHearingAidConfiguration?.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.DigitalRotary;
            }
        }

        protected void OnGainPositionChanged(Object sender, PositionChangedEventArgs<Int32> e) {
            VolumeControlIndex = GetCurrentGainParameterValue();
        }

        protected Int32 GetCurrentGainParameterValue() {
            return _volumeControlGainAccess.GetCurrentGainParameterValue();
        }

        public Int32 GetGainParameterValueForPosition(Int32 position) {
            return _volumeControlGainAccess.GetGainParameterValueForPosition(position);
        }

        /// <summary>
        /// When nothing can control volume, the lowest enabled attenuation position is used, so
        /// AttenuationLimit must exist in that case. Otherwise the fixed default is returned.
        /// </summary>
        public Int32 GetDefaultAttenuationLimit() {
            if (!CanAnythingControlVolume) {
                return AttenuationLimit.PositionMap.FindMinEnabledPosition();
            }

            return DefaultAttenuationLimit;
        }

        /// <summary>
        /// Caps the default reserve gain at the largest position that does not affect the global
        /// response. For example, a default of 6 with a maximum of 4 gives 4. Reading that maximum
        /// throws when there is no Meco feature.
        /// </summary>
        public Int32 GetNewReserveGain() {
            var newReserveGain = GetDefaultReserveGain();
            if (newReserveGain > MaximumReserveGainPositionNotAffectingGlobalResponse) {
                newReserveGain = MaximumReserveGainPositionNotAffectingGlobalResponse;
            }

            return newReserveGain;
        }

        /// <summary>
        /// The largest enabled step size; StepSize must exist.
        /// </summary>
        public Int32 GetNewStepSize() {
            return StepSize.PositionMap.FindMaxEnabledPosition();
        }

        /// <summary>
        /// Creates one adjustment per non-null map. Only step size, minimum gain and maximum gain
        /// register their parameter identifiers for target match serialization.
        /// </summary>
        private void CreateSupportedAdjustments(
            IAdjustmentFactory adjustmentFactory,
            IPositionMap<Int32> reserveGainPositionMap,
            IPositionMap<Int32> stepSizePositionMap,
            IPositionMap<Int32> digitalVolumeControlRangePositionMap,
            IPositionMap<Int32> attenuationLimitPositionMap,
            IPositionMap<Int32> maximumGainPositionMap,
            IPositionMap<Int32> minimumGainPositionMap,
            IPositionMap<Int32> dynamicReserveGainPositionMap,
            IPositionMap<Boolean> isResetVolumeOnPresetChangeEnabledPositionMap,
            IPositionMap<Boolean> functionsLikeDigitalRotaryPositionMap,
            ICategorizedLogger categorizedLogger) {

            if (reserveGainPositionMap != null) {
                ReserveGain = adjustmentFactory.CreateAdjustment(reserveGainPositionMap, nameof(IVolumeControlFeature), nameof(ReserveGain), categorizedLogger);
            }

            if (stepSizePositionMap != null) {
                StepSize = adjustmentFactory.CreateAdjustment(stepSizePositionMap, nameof(IVolumeControlFeature), nameof(StepSize), categorizedLogger);
                _adjustmentParameterValues[StepSize] = stepSizePositionMap.ParameterIdentifiers;
            }

            if (digitalVolumeControlRangePositionMap != null) {
                DigitalVolumeControlRange = adjustmentFactory.CreateAdjustment(digitalVolumeControlRangePositionMap,
                                                                               nameof(IVolumeControlFeature),
                                                                               nameof(DigitalVolumeControlRange),
                                                                               categorizedLogger);
            }

            if (attenuationLimitPositionMap != null) {
                AttenuationLimit = adjustmentFactory.CreateAdjustment(attenuationLimitPositionMap, nameof(IVolumeControlFeature), nameof(AttenuationLimit), categorizedLogger);
            }

            if (minimumGainPositionMap != null) {
                CurrentMinimumGain = adjustmentFactory.CreateAdjustment(minimumGainPositionMap, nameof(IVolumeControlFeature), nameof(CurrentMinimumGain), categorizedLogger);
                _adjustmentParameterValues[CurrentMinimumGain] = minimumGainPositionMap.ParameterIdentifiers;
            }

            if (maximumGainPositionMap != null) {
                CurrentMaximumGain = adjustmentFactory.CreateAdjustment(maximumGainPositionMap, nameof(IVolumeControlFeature), nameof(CurrentMaximumGain), categorizedLogger);
                _adjustmentParameterValues[CurrentMaximumGain] = maximumGainPositionMap.ParameterIdentifiers;
            }

            if (dynamicReserveGainPositionMap != null) {
                // A dynamic reserve gain needs a maximum gain adjustment, because
                // SubscribeToCommonAdjustmentInitializationRules links the two.
                maximumGainPositionMap.ThrowIfNull(nameof(maximumGainPositionMap));
                DynamicReserveGain = adjustmentFactory.CreateAdjustment(dynamicReserveGainPositionMap,
                                                                        nameof(IVolumeControlFeature),
                                                                        nameof(DynamicReserveGain),
                                                                        categorizedLogger);
            }

            if (isResetVolumeOnPresetChangeEnabledPositionMap != null) {
                IsResetVolumeOnPresetChangeEnabled = adjustmentFactory.CreateAdjustment(isResetVolumeOnPresetChangeEnabledPositionMap,
                                                                                        nameof(IVolumeControlFeature),
                                                                                        nameof(IsResetVolumeOnPresetChangeEnabled),
                                                                                        categorizedLogger);
            }

            if (functionsLikeDigitalRotaryPositionMap != null) {
                FunctionsLikeDigitalRotary = adjustmentFactory.CreateAdjustment(functionsLikeDigitalRotaryPositionMap,
                                                                                nameof(IVolumeControlFeature),
                                                                                nameof(FunctionsLikeDigitalRotary),
                                                                                categorizedLogger);
            }
        }

        /// <summary>
        /// With no ReserveGain, only the gain rule object is created and nothing is linked.
        /// </summary>
        private void SubscribeToCommonAdjustmentInitializationRules() {
            _gainDependsOnReserveGainPositionRule = new GainDependsOnReserveGainPositionRule(DynamicReserveGain);
            if (ReserveGain == null) {
                return;
            }

            // Gain follows ReserveGain except during deserialization, when the restored positions
            // are kept.
            Gain.DependsOn(ReserveGain, _gainDependsOnReserveGainPositionRule.IgnoreWhenDeserializing());
            if (DynamicReserveGain != null) {
                // The two links run in opposite directions and are split by deserialization state.
                // While deserializing, the dynamic reserve gain is derived from the maximum gain;
                // at other times the maximum gain follows the dynamic reserve gain. This way only
                // one direction acts on a given change.
                DynamicReserveGain.DependsOn(CurrentMaximumGain,
                                             new InitialDynamicReserveGainDependsOnMaximumGainPositionRule(Gain)
                                                 .IgnoreWhenNotDeserializing());
                CurrentMaximumGain.DependsOn(DynamicReserveGain, new MaximumGainDependsOnDynamicReserveGainPositionRule(Gain).IgnoreWhenDeserializing());
            }
        }

        private void CreateVolumeControlTableSet(IParameterValueProviderFactory parameterValueProviderFactory, ParameterIdentifier volumeControlTableSetParameterIdentifier) {
            _volumeControlTableSet = parameterValueProviderFactory.CreateParameterValueProvider<Int32>(
                volumeControlTableSetParameterIdentifier, ParameterPermission.ReadOnly);
            // A table set change may alter the model, so listeners are told with a global input
            // source.
            _volumeControlTableSet.ParameterValueChanged += (sender, args) => {
                ModelChanged?.Invoke(this, new ModelChangedEventArgs(MecoModelInputSource.Global));
            };
        }

        /// <summary>
        /// Rounds the requested value down to an enabled reserve gain position when a ReserveGain
        /// adjustment exists, then sets it exactly. Returns whether anything changed.
        /// </summary>
        public Boolean SetReserveGain(Int32 newReserveGain) {
            if (ReserveGain != null) {
                newReserveGain = GetClosestEnabledReserveGainPosition(newReserveGain);
            }

            return SetExactReserveGainPositionAndForceGainToReEvaluate(newReserveGain);
        }

        /// <summary>
        /// Bypasses the ReserveGain's PositionMap.  Only user when setting from a response file.
        /// </summary>
        protected Boolean SetExactReserveGainPositionAndForceGainToReEvaluate(Int32 newReserveGain) {
            // When the gain headroom already equals the new value, nothing is done if there is no
            // ReserveGain or it already sits there. For example, top 12, gain 6 and a request of 6
            // return false.
            Int32 lastGainSubtractedFromReserveGain = Gain.PositionMap.OrderedPositions.Last() - Gain.Position;
            if (lastGainSubtractedFromReserveGain == newReserveGain) {
                if (ReserveGain == null || ReserveGain.Position == newReserveGain) {
                    return false;
                }
            }

            // Moves ReserveGain even to a disabled position by enabling the adjustment for the
            // call and then restoring its Enabled state. The Gain dependency registered at
            // construction then reacts to the change.
            if (ReserveGain != null && ReserveGain.Position != newReserveGain) {
                var reserveGainPositionMapInitialEnabledValue = ReserveGain.Enabled;
                ReserveGain.Enabled = true;
                SetPositionEvenIfDisabledInPositionMap(ReserveGain, newReserveGain);
                ReserveGain.Enabled = reserveGainPositionMapInitialEnabledValue;
                return true;
            }

            // Reached when ReserveGain is absent, or already holds the value while the headroom
            // differs. In both cases no position change event would update Gain, so the gain rule
            // is applied directly, using the current headroom as the old value.
            ForceVolumeControlGainUpdate(newReserveGain, lastGainSubtractedFromReserveGain);
            return true;
        }

        /// <summary>
        /// Returns the subclass default only when something can control volume, and 0 otherwise.
        /// </summary>
        public Int32 GetDefaultReserveGain() {
            if (!CanAnythingControlVolume) {
                return ReserveGainWhenNothingIsControllingVolume;
            }

            return DefaultReserveGainWhenSomethingIsControllingVolume;
        }

        /// <summary>
        /// Created on first access; if the subclass returns null, creation is tried again on each
        /// access.
        /// </summary>
        protected IReserveGainAndAttenuationLimitHelper ReserveGainAndAttenuationHelper {
            get {
                if (_reserveGainAndAttenuationHelper == null) {
                    _reserveGainAndAttenuationHelper = CreateReserveGainAndAttenuationHelper();
                }

                return _reserveGainAndAttenuationHelper;
            }
        }

        /// <summary>
        /// On the first call only the one-time subscriptions below can run. On later calls, which
        /// follow a rebinding, handlers are added to each current volume-controlling component. The
        /// reset-on-preset-change rule is then registered, and the gain adjustment's parameter
        /// identifiers are recorded for target match.
        /// </summary>
        public virtual void OnDependenciesResolved() {
            if (_areDependenciesResolvedAtLeastOnce) {
                //Rebindable dependencies changed so resubscribe
                foreach (var canControlVolume in _componentsThatCanControlVolume) {
                    // Each handler recomputes the cached flag, passing on the component's
                    // deserialization state.
                    canControlVolume.IsControllingVolumeChanged += (sender, e) => RecalculateCanAnythingControlVolume(e.IsDeserializing);
                }

                RegisterEnableIsResetVolumeOnPresetChangeEnabledRule();
                _adjustmentParameterValues[GetGainAdjustmentForSerialization()] = _volumeControlGainAccess.GainParameterIdentifiers;
            }

            // Subscriptions need a ReserveGain and a non-null helper; without the helper the flag
            // stays false, and the block is tried again on the next resolution.
            if (!_thisSideVolumeControlEventsSubscribed && ReserveGain != null) {
                _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;

                if (ReserveGainAndAttenuationHelper != null) {
                    // Created before StepSize.PositionChanged is subscribed, because the step size
                    // handler applies it. StepSize is assumed present whenever ReserveGain and the
                    // helper are.
                    _reserveGainAndAttenuationDependOnStepSizeRule = new ReserveGainAndAttenuationDependOnStepSizeRule(this, ReserveGainAndAttenuationHelper, this);
                    StepSize.PositionChanged += ThisSideStepSize_PositionChanged;
                    ReserveGain.PositionChanged += ThisSideReserveGainOrAttenuationLimit_PositionChanged;

                    if (AttenuationLimit != null) {
                        //Attenuation Limit might not be needed in non-hearing aid products
                        AttenuationLimit.PositionChanged += ThisSideReserveGainOrAttenuationLimit_PositionChanged;
                    }

                    var volumeControlAdjustmentsDependOnCanAnythingChangeVolumeControlRule =
                        new VolumeControlAdjustmentsDependOnIfAnythingCanControlVolumeRule(this, this);
                    // Every change in whether anything can control volume re-applies the
                    // adjustment rule with the event's deserialization flag.
                    CanAnythingControlVolumeChanged += (sender, e) => volumeControlAdjustmentsDependOnCanAnythingChangeVolumeControlRule.Apply(e.IsDeserializing);

                    if (_thisSideUserControlFeature != null) {
                        // Gesture changes may add or remove a volume control function, which
                        // affects CanAnythingControlVolume.
                        foreach (var gestureAdjustment in _thisSideUserControlFeature.Gestures.Values) {
                            gestureAdjustment.PositionChanged += ThisSideUserControlGesture_PositionChanged;
                        }

                        _thisSideUserControlFeature.OtherSideE2EFunctionChanged += ThisSideUserControlFeature_OtherSideE2EFunctionChanged;
                    }

                    if (_thisSideTargetMatchNotifier != null) {
                        _thisSideTargetMatchNotifier.TargetMatchInProgressChanged += TargetMatchNotifier_TargetMatchInProgressChanged;
                    }

                    _thisSideVolumeControlEventsSubscribed = true;
                }
            }

            // Set last, so the next call takes the rebinding branch.
            _areDependenciesResolvedAtLeastOnce = true;
        }

        /// <summary>
        /// Subclasses may return a different adjustment to record under the gain parameter
        /// identifiers.
        /// </summary>
        protected virtual IAdjustment<int> GetGainAdjustmentForSerialization() => Gain;

        /// <summary>
        /// Re-derives the reserve gain and attenuation limit positions for the new step size before
        /// announcing the change. Inside a transaction the announcement is left to the
        /// transaction's caller.
        /// </summary>
        private void ThisSideStepSize_PositionChanged(object sender, PositionChangedEventArgs<int> e) {
            _reserveGainAndAttenuationDependOnStepSizeRule.Apply(e);
            if (!TransactionInProgress) {
                VolumeControlPositionChangesComplete?.Invoke(this, new AdjustmentChangedEventArgs(e.IsDeserializing));
            }
        }

        private void ThisSideReserveGainOrAttenuationLimit_PositionChanged(object sender, PositionChangedEventArgs<int> e) {
            if (!TransactionInProgress) {
                VolumeControlPositionChangesComplete?.Invoke(this, new AdjustmentChangedEventArgs(e.IsDeserializing));
            }
        }

        /// <summary>
        /// Recomputes only when a volume control function is added or removed. It synchronizes
        /// binaurally only when volume control is newly placed on an ear-to-ear gesture.
        /// </summary>
        private void ThisSideUserControlGesture_PositionChanged(object sender, PositionChangedEventArgs<UserControlFunction> e) {
            if (e.OldPosition.IsVolumeControl() || e.NewPosition.IsVolumeControl()) {
                RecalculateCanAnythingControlVolume(e.IsDeserializing);
            }

            if (e.NewPosition.IsVolumeControl() && (sender as IGestureAdjustment).IsEarToEarSet()) {
                // Apply the binaural volume sync when the volume control is put on an Ear-to-Ear button.
                _synchronizeVolumeControlSettingsForBinauralFittingRule?.Apply(e.IsDeserializing);
            }
        }

        /// <summary>
        /// Only the volume end-to-end function matters here; the deserialization state comes from
        /// the notifier, because these event arguments do not carry it.
        /// </summary>
        private void ThisSideUserControlFeature_OtherSideE2EFunctionChanged(object sender, OtherSideE2EFunctionChangedEventArgs e) {
            if (e.ChangedFunction == UserControlOtherSideE2EFunction.Volume) {
                RecalculateCanAnythingControlVolume(_deserializationNotifier.IsDeserializing);
                _synchronizeVolumeControlSettingsForBinauralFittingRule?.Apply(_deserializationNotifier.IsDeserializing);
            }
        }

        /// <summary>
        /// Synchronizes once a target match has finished; the other states are ignored.
        /// </summary>
        private void TargetMatchNotifier_TargetMatchInProgressChanged(object sender, EventArgs e) {
            if ((sender as ITargetMatchNotifier)?.TargetMatchInProgress == false) {
                _synchronizeVolumeControlSettingsForBinauralFittingRule?.Apply(false);
            }
        }

        /// <summary>
        /// After deserialization, and when not in test mode, realigns ReserveGain to the actual
        /// headroom. For example, top 12, gain 6 and dynamic reserve gain 4 give 10; this is capped
        /// at the largest enabled position, say 8, and then set to the closest enabled position.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e) {
            // Every Volume Control must have a max gain
            if (ReserveGain.Enabled && (_fittingConfigurationFeature == null || !_fittingConfigurationFeature.IsInTestMode())) {
                var lastGainSubtractedFromReserveGain = Gain.PositionMap.OrderedPositions.Last() - Gain.Position;
                if (DynamicReserveGain != null) {
                    var totalAvailableReserveGain = lastGainSubtractedFromReserveGain + DynamicReserveGain.Position;
                    ReserveGain.SetClosestEnabledPosition(totalAvailableReserveGain.LimitByUpperBound(ReserveGain.PositionMap.FindMaxEnabledPosition()));
                } else {
                    ReserveGain.SetClosestEnabledPosition(lastGainSubtractedFromReserveGain);
                }
            }
        }

        /// <summary>
        /// Explicit binaural resolution; it does nothing without another side. It builds the
        /// synchronization rule, applies it at once, and re-applies it when either side's
        /// IsPatientBleBlocked changes. It also links this side's adjustments to
        /// FunctionsLikeDigitalRotary using the other side's adjustments.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved() {
            if (_otherSide == null) {
                return;
            }

            if (ReserveGainAndAttenuationHelper != null) {
                _synchronizeVolumeControlSettingsForBinauralFittingRule = new SynchronizeVolumeControlSettingsForBinauralFittingRule(
                    this, GetTheOtherSideVolumeControlFeature,
                    _thisSideUserControlFeature, _fittingConfigurationFeature, this, GetTheOtherSideVolumeControlTransactionAccess,
                    _thisSideTargetMatchNotifier, GetTheOtherSideTargetMatchNotifierFeature, CanControlBinauralVolumeWithBluetooth);

                _synchronizeVolumeControlSettingsForBinauralFittingRule.Apply(_deserializationNotifier.IsDeserializing);
                if (_fittingConfigurationFeature?.IsPatientBleBlocked != null) {
                    // The subscription is kept so that OnBinauralDisconnectReferences can dispose
                    // it.
                    _binauralAdjustmentDependencies.Add(_fittingConfigurationFeature.IsPatientBleBlocked.SubscribeToPositionChanged((_, _) =>
                        _synchronizeVolumeControlSettingsForBinauralFittingRule.Apply(_deserializationNotifier.IsDeserializing)));
                }

                if (_otherSideFittingConfigurationFeature?.IsPatientBleBlocked != null) {
                    _binauralAdjustmentDependencies.Add(_otherSideFittingConfigurationFeature.IsPatientBleBlocked.SubscribeToPositionChanged((_, _) =>
                        _synchronizeVolumeControlSettingsForBinauralFittingRule.Apply(_deserializationNotifier.IsDeserializing)));
                }

                _volumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule =
                    new VolumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule(this, _otherSide, _otherSideVolumeControlTransactionAccess,
                                                                                                _thisSideUserControlFeature, _thisSideTargetMatchNotifier, _otherSideTargetMatchNotifier, CanControlBinauralVolumeWithBluetooth);
                // The other side's completion event re-runs the dependency rule on this side.
                _otherSide.VolumeControlPositionChangesComplete += OtherSide_VolumeControlPositionChangesComplete;
            }

            // Each DependsOn link is added only for adjustments this side has, and the returned
            // disposables are kept for disconnecting.
            if (FunctionsLikeDigitalRotary != null) {
                if (DigitalVolumeControlRange != null) {
                    _binauralAdjustmentDependencies.Add(DigitalVolumeControlRange.DependsOn(FunctionsLikeDigitalRotary,
                        new DigitalVolumeControlRangeDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.DigitalVolumeControlRange)));
                }

                if (StepSize != null) {
                    _binauralAdjustmentDependencies.Add(StepSize.DependsOn(FunctionsLikeDigitalRotary,
                        new StepSizeDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.StepSize)));
                }

                if (ReserveGain != null) {
                    // The reserve gain rule reads
                    // MaximumReserveGainPositionNotAffectingGlobalResponse lazily, so the Meco
                    // check happens when the rule runs.
                    _binauralAdjustmentDependencies.Add(ReserveGain.DependsOn(FunctionsLikeDigitalRotary,
                        new ReserveGainDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.ReserveGain, () => MaximumReserveGainPositionNotAffectingGlobalResponse, 8)));
                }

                if (AttenuationLimit != null) {
                    _binauralAdjustmentDependencies.Add(AttenuationLimit.DependsOn(FunctionsLikeDigitalRotary,
                        new AttenuationLimitDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.AttenuationLimit)));
                }

                if (_otherSideHearingAidConfiguration != null) {
                    // Sets FunctionsLikeDigitalRotary from both sides' circuit configurations,
                    // which triggers the links registered above.
                    SetFunctionsLikeDigitalRotaryRule.Apply(FunctionsLikeDigitalRotary, HearingAidConfiguration.CircuitConfiguration,
                                                            _otherSideHearingAidConfiguration.CircuitConfiguration);
                }
            } else if (FunctionsLikeDigitalRotary == null && _otherSide != null &&
                       SetFunctionsLikeDigitalRotaryRule.OnlyOtherSideSideSupportsDigitalRotary(HearingAidConfiguration.CircuitConfiguration,
                                                                                                _otherSideHearingAidConfiguration.CircuitConfiguration)) {
                // This side has no FunctionsLikeDigitalRotary adjustment, but only the other side
                // supports a digital rotary. The digital rotary settings are therefore applied
                // once, directly, with no lasting dependency.
                new StepSizeDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.StepSize).ApplyShouldFunctionLikeDigitalRotary(true, StepSize);
                new ReserveGainDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.ReserveGain, () => MaximumReserveGainPositionNotAffectingGlobalResponse, 6)
                    .ApplyShouldFunctionLikeDigitalRotary(true, ReserveGain);

                if (AttenuationLimit != null) {
                    new AttenuationLimitDependsOnFunctionsLikeDigitalRotaryPositionRule(_otherSide.AttenuationLimit).ApplyShouldFunctionLikeDigitalRotary(true, AttenuationLimit);
                }
            }
        }

        /// <summary>
        /// Disposes every binaural link and drops the synchronization rule, so the handlers that
        /// use it with null-conditional calls do nothing afterwards.
        /// </summary>
        public void OnBinauralDisconnectReferences() {
            foreach (var adjustmentDependency in _binauralAdjustmentDependencies) {
                adjustmentDependency.Dispose();
            }

            _binauralAdjustmentDependencies.Clear();
            _synchronizeVolumeControlSettingsForBinauralFittingRule = null;
            if (_otherSide != null) {
                _otherSide.VolumeControlPositionChangesComplete -= OtherSide_VolumeControlPositionChangesComplete;
            }
        }

        /// <summary>
        /// Builds target match inputs from each recorded adjustment's current position entry. For
        /// example, an entry with values 3 and 5, and identifiers A and B, adds A=3 and B=5. There
        /// must be at least as many values as identifiers.
        /// </summary>
        public ReadOnlyModeledInstrumentValues SerializeForTargetMatch() {
            var valuesForTargetMatch = new ReadOnlyModeledInstrumentValues();
            foreach (var pair in _adjustmentParameterValues) {
                var adjustment = pair.Key;
                var parameterValues = adjustment.PositionMap[adjustment.Position].ParameterValues;
                var parameterIdentifiersList = pair.Value.AsList();

                for (int i = 0; i < parameterIdentifiersList.Count(); i++) {
                    var parameterIdentifier = parameterIdentifiersList[i];
                    valuesForTargetMatch.Add(parameterIdentifier, parameterValues[i]);
                }
            }

            return valuesForTargetMatch;
        }

        #endregion Initialization

        #region Private

        /// <summary>
        /// The flag is visible to code run by the rule and is cleared in finally even if the rule
        /// throws.
        /// </summary>
        private void ForceVolumeControlGainUpdate(int newReserveGain, int oldReserveGain) {
            ShouldUpdateGainForTargetMatch = true;
            var positionChangedEventArgs = new PositionChangedEventArgs<int>(oldReserveGain, newReserveGain, false);
            try {
                _gainDependsOnReserveGainPositionRule.Apply(ReserveGain, positionChangedEventArgs, Gain);
            } finally {
                ShouldUpdateGainForTargetMatch = false;
            }
        }

        /// <summary>
        /// True when both sides share the OtherSidesD3 flag or both share the OtherSidesD3LE flag,
        /// and neither side is BLE blocked. A missing fitting configuration or blocked adjustment
        /// counts as not blocked.
        /// </summary>
        public bool CanControlBinauralVolumeWithBluetooth() {
            if (_otherSide == null || _otherSideHearingAidConfiguration == null) {
                return false;
            }
            var thisSideCanHaveBinauralVolumeControlWithOtherSideBluetoothD3 =
                HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3) &&
                _otherSideHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3);
            var thisSideCanHaveBinauralVolumeControlWithOtherSideBluetoothLe =
                HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3LE) &&
                _otherSideHearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.OtherSidesD3LE);
            var isThisSideOrOtherSideNotBleBlocked =
                _fittingConfigurationFeature?.IsPatientBleBlocked?.Position != true &&
                _otherSideFittingConfigurationFeature?.IsPatientBleBlocked?.Position != true;
            return (thisSideCanHaveBinauralVolumeControlWithOtherSideBluetoothD3 ||
                    thisSideCanHaveBinauralVolumeControlWithOtherSideBluetoothLe)
                   && isThisSideOrOtherSideNotBleBlocked;
        }

        /// <summary>
        /// Passed as a delegate so that the synchronization rule reads the other side when it runs.
        /// </summary>
        protected IVolumeControlFeature GetTheOtherSideVolumeControlFeature() {
            return _otherSide;
        }

        protected IVolumeControlTransactionAccess GetTheOtherSideVolumeControlTransactionAccess() {
            return _otherSideVolumeControlTransactionAccess;
        }
        protected ITargetMatchNotifier GetTheOtherSideTargetMatchNotifierFeature() {
            return _otherSideTargetMatchNotifier;
        }

        /// <summary>
        /// The rule is built only when the helper exists, hence the null check.
        /// </summary>
        private void OtherSide_VolumeControlPositionChangesComplete(object sender, AdjustmentChangedEventArgs e) {
            _volumeControlAdjustmentDependsOnTheOtherSideVolumeControlAdjustmentRule?.Apply(e.IsDeserializing);
        }

        /// <summary>
        /// Registers at most once, and only when the reset adjustment, user controls and
        /// environments all exist and no BLE or LE Audio accessories are present. The rule is then
        /// re-applied on intent, touch tone remote and environment position changes.
        /// </summary>
        private void RegisterEnableIsResetVolumeOnPresetChangeEnabledRule() {
            if (_enableIsResetVolumeOnPresetChangeEnabledRuleRegistered ||
                IsResetVolumeOnPresetChangeEnabled == null ||
                _thisSideUserControlFeature == null ||
                _environmentsFeature == null ||
                _nonLEAudioAccessoriesFeature?.BleAccessories != null ||
                _leAudioAccessoriesFeature != null) {
                return;
            }

            var rule = new EnableIsResetVolumeOnPresetChangeEnabledRule(IsResetVolumeOnPresetChangeEnabled, _thisSideUserControlFeature, _environmentsFeature);
            _thisSideUserControlFeature.IntentChanged += (sender, args) => { rule.Apply(); };
            if (_thisSideUserControlFeature.IsTouchToneRemoteControlEnabled != null) {
                _thisSideUserControlFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) => { rule.Apply(); };
            }
            foreach (var environment in _environmentsFeature.FeaturePresets) {
                environment.Environment.PositionChanged += (sender, args) => { rule.Apply(); };
            }
            _enableIsResetVolumeOnPresetChangeEnabledRuleRegistered = true;
        }

        #endregion Private

        /// <summary>
        /// Reports whether the synchronization informer marks a side synchronization in progress;
        /// the position-changed handlers check it before raising
        /// VolumeControlPositionChangesComplete.
        /// </summary>
        public bool TransactionInProgress {
            get { return _volumeControlSynchronizationInformer?.SideSynchronizationInProgress ?? false; }
        }

        private IVolumeControlSynchronizationInformer _volumeControlSynchronizationInformer = new VolumeControlSynchronizationInformer();

        /// <summary>
        /// Each null argument leaves that adjustment unchanged. The reserve gain is snapped to a
        /// value valid for the target step size, or the current step size when none is given. The
        /// step size is set only if its map contains it. Returns whether the reserve gain step
        /// changed anything.
        /// </summary>
        public virtual bool UpdateVolumeControlAdjustmentPositionsInATransaction(int? stepSize, int? reserveGain, int? attenuationLimit, bool fireVolumeControlPositionChangesComplete = false) {
            var reserveGainWasChanged = false;
            // Initial positions are captured so that the optional completion event fires only if
            // something actually moved.
            var initialStepSize = StepSize?.Position;
            var initialReserveGain = ReserveGain?.Position;
            var initialAttenuationLimit = AttenuationLimit?.Position;
            using (_volumeControlSynchronizationInformer.BeginTransaction()) {
                // Reserve gain has to be set before step size.  Attenuation limit independent of step size and is set before step size so that only one update occurs.
                if (reserveGain != null) {
                    reserveGain = GetClosestValidReserveGainForStepSize(reserveGain.Value, stepSize);
                    reserveGainWasChanged = SetExactReserveGainPositionAndForceGainToReEvaluate(reserveGain.Value);
                }

                SetPositionEvenIfDisabledInPositionMap(AttenuationLimit, attenuationLimit);

                if (stepSize != null) {
                    if (StepSize?.PositionMap.ContainsPosition(stepSize.Value) == true) {
                        SetPositionEvenIfDisabledInPositionMap(StepSize, stepSize);
                    }
                }

                // Re-enables reserve gain and attenuation positions for the new step size after
                // all three values are set.
                EnableReserveGainAndAttenuationLimitPositionsBasedOnStepSize(stepSize);
            }

            // Fires once for the whole transaction, and only if at least one of the three
            // positions differs from its starting value.
            if (fireVolumeControlPositionChangesComplete) {
                if (initialStepSize != StepSize?.Position ||
                    initialReserveGain != ReserveGain?.Position ||
                    initialAttenuationLimit != AttenuationLimit?.Position) {
                    VolumeControlPositionChangesComplete?.Invoke(this, new AdjustmentChangedEventArgs(_deserializationNotifier.IsDeserializing));
                }
            }

            return reserveGainWasChanged;
        }

        /// <summary>
        /// Enables the target entry in the map permanently and does not restore it; it does nothing
        /// for a null adjustment, a null position or an unchanged position.
        /// </summary>
        private static void SetPositionEvenIfDisabledInPositionMap(IAdjustment<int> adjustment, int? position) {
            if (position != null && adjustment != null && adjustment.Position != position) {
                adjustment.PositionMap[position.Value].Enabled = true;
                adjustment.SetPositionEvenIfDisabled(position.Value);
            }
        }

        /// <summary>
        /// Needs both a requested step size and a StepSize adjustment; otherwise the maps are left
        /// as they are.
        /// </summary>
        private void EnableReserveGainAndAttenuationLimitPositionsBasedOnStepSize(int? stepSize) {
            if (stepSize == null || StepSize == null) {
                return;
            }

            ReserveGainAndAttenuationHelper.SetupPositionMapForReserveGainBasedOnStepSize(stepSize.Value);
            ReserveGainAndAttenuationHelper.SetupPositionMapForAttenuationLimitBasedOnStepSize(stepSize.Value);
        }

        /// <summary>
        /// Falls back to the current step size when none is requested, so StepSize must exist in
        /// that case. Subclasses may override the snapping.
        /// </summary>
        protected virtual int GetClosestValidReserveGainForStepSize(int reserveGain, int? desiredStepSize) {
            var stepSize = desiredStepSize ?? this.StepSize.Position;
            return ReserveGainAndAttenuationHelper.GetClosestValidReserveGainForStepSize(reserveGain, stepSize);
        }
    }
}
