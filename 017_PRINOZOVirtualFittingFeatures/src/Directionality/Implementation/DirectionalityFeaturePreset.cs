/*
 * Builds and wires the directionality adjustments of one preset: a required mode adjustment plus
 * optional adjustments, each created only when its position map is given. The constructor creates
 * the adjustments and ties the roll-off and plus adjustments to the mode. The per-side
 * OnDependenciesResolved hooks rules to the environment, motion-adaptation, CROS and
 * frequency-translation features. The binaural OnDependenciesResolved mirrors mode, DNN spatial
 * awareness and immersion settings with the partner preset, keeping those dependencies until
 * OnBinauralDisconnectReferences disposes them. DNN directionality and spatial awareness stay on
 * only while the mode is Adaptive and the other side or a CROS feature supports them; otherwise
 * they are forced off and disabled.
 */
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.CROS;
using PRINOZO.VirtualFitting.Features.Directionality.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation.Rules;
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Binaural.Framework;

namespace PRINOZO.VirtualFitting.Features.Directionality.Implementation
{
    /// <summary>
    /// Each optional adjustment field stays null when its position map was not supplied, so every
    /// consumer below null-checks them; only the mode adjustment is guaranteed to exist.
    /// </summary>
    public class DirectionalityFeaturePreset : IDirectionalityFeaturePresetInternalAccess, IDependencyResolutionListener, IBinauralDependencyResolutionListener, IHasAdjustmentAffectedByEnvironment
    {
        /// <summary>
        /// Required adjustment; either backed by parameter value providers from the handler or by
        /// the plain position map, depending on the constructor branch taken.
        /// </summary>
        private readonly IIndexedAdjustment<DirectionalityMode> _directionalityMode;
        private readonly IIndexedAdjustment<bool> _isDirectionalityPlusEnabled;
        private readonly IIndexedAdjustment<LowFrequencyRollOffMode> _lowFrequencyRollOffMode;
        private readonly IIndexedAdjustment<bool> _isImmersionDirectionalityEnabled;

        private readonly IIndexedAdjustment<bool> _motionAdaptationEnabled;
        private readonly IIndexedAdjustment<bool> _dnnBasedDirectionalityEnabled;
        private readonly IIndexedAdjustment<bool> _dnnBasedSpatialAwarenessEnabled;

        /// <summary>
        /// May be null; every use goes through a null-conditional call, so without it the mode and
        /// immersion changes simply update nothing here.
        /// </summary>
        private readonly IDirectionalityParameterValueProviderHandler _directionalityParameterValueProviderHandler;
        /// <summary>
        /// Lazily built cache for OrderedAdjustments; once filled it is never rebuilt.
        /// </summary>
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;
        /// <summary>
        /// Created in OnDependenciesResolved only when an environment preset exists, so it stays
        /// null in a fitting without environments.
        /// </summary>
        private DirectionalityModeDependsOnEnvironmentRule _directionalityModeDependsOnEnvironmentRule;

        /// <summary>
        /// Set only when the immersion adjustment is created, so it is false whenever there is no
        /// immersion position map.
        /// </summary>
        private readonly bool _isImmersionDirectionalitySupportedForOmniOnly;
        /// <summary>
        /// These rule instances are created in OnDependenciesResolved, so they remain null until
        /// that call and when their prerequisites are absent.
        /// </summary>
        private ImmersionDirectionalityDependsOnDirectionalityRule _immersionDirectionalityDependsOnDirectionalityRule;
        private DirectionalityMotionAdaptationDependsOnImuMotionAdaptationRule _directionalityMotionAdaptationRule;

        /// <summary>
        /// Readonly and never assigned here, so its value comes through the NeedsDependency
        /// mechanism; it is dereferenced without a null check in the binaural callback.
        /// </summary>
        [NeedsDependency]
        private readonly IDirectionalityFeature _directionalityFeature;

        [NeedsDependency]
        private readonly Framework.MirrorChangesSuppression.IMirrorChangesSuppressor _mirrorChangesSuppressor;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentsFeaturePreset _environmentFeaturePreset;

        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Absent frequency translation is treated as "not enabled" by the spatial awareness
        /// eligibility checks.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFrequencyTranslationFeaturePreset _frequencyTranslationPreset;

        [NeedsDependency(Required = false)]
        private readonly ICrosFeature _crosFeature;

        [NeedsDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _advancedEnvironmentClassificationFeature;

        /// <summary>
        /// The partner preset on the other side; null means no partner, which together with a
        /// missing CROS feature forces the DNN adjustments off.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IDirectionalityFeaturePresetInternalAccess _otherSide;

        [NeedsBinauralDependency(Required = false)]
        private readonly IDirectionalityFeature _otherSideDirectionalityFeature;

        [NeedsBinauralDependency(Required = false)]
        private readonly IEnvironmentsFeaturePreset _otherSideEnvironmentFeaturePreset;

        /// <summary>
        /// A null value is read as a fitting without a second aid: the DNN support checks then rely
        /// on this side alone.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature;

        private ICategorizedLogger _categorizedLogger;

        public DirectionalityFeaturePreset(
            int presetIndex,
            IPositionMap<DirectionalityMode> directionalityModePositionMap,
            IPositionMap<bool> directionalityPlusPositionMap,
            IPositionMap<LowFrequencyRollOffMode> lowFrequencyRollOffPositionMap,
            IPositionMap<bool> immersionDirectionalityPositionMap,
            IPositionMap<bool> motionAdaptationEnabledPositionMap,
            IPositionMap<bool> dnnBasedDirectionalityEnabledPositionMap,
            IPositionMap<bool> dnnBasedSpatialAwarenessEnabledPositionMap,
            IDirectionalityParameterValueProviderHandler directionalityParameterValueProviderHandler,
            IAdjustmentFactory adjustmentFactory,
            IPositionMapFactory positionMapFactory,
            bool isImmersionDirectionalitySupportedForOmniOnly,
            Logger logger
            )
        {
            // Only the factories, the index, the mode map and the logger are validated; the
            // handler and all other position maps may be null and select which adjustments exist.
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));
            positionMapFactory.ThrowIfNull(nameof(positionMapFactory));
            // The validated index is returned and stored, so a negative index throws before any
            // adjustment is created.
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            _directionalityParameterValueProviderHandler =
                directionalityParameterValueProviderHandler;
            directionalityModePositionMap.ThrowIfNull(nameof(directionalityModePositionMap));
            // The bound logger is created first because every adjustment created below receives
            // it.
            _categorizedLogger = logger.ThrowIfNull(nameof(logger)).BindCategory(nameof(DirectionalityFeaturePreset));

            // The provider-backed mode adjustment needs both an immersion map and a handler; with
            // either one missing the mode adjustment uses the plain position map instead.
            if (immersionDirectionalityPositionMap != null &&
                directionalityParameterValueProviderHandler != null)
            {
                var overriddenDirectionalityModePositionMap =
                    directionalityParameterValueProviderHandler
                        .GetOverriddenDirectionalityModePositionMap(
                        directionalityModePositionMap,
                        positionMapFactory,
                        DirectionalityMode);

                // The same provider list is handed to the handler and to the adjustment, so the
                // handler can later push values into the providers the adjustment reads.
                var providers = adjustmentFactory.CreateParameterValueProviderListFromPositionMap(overriddenDirectionalityModePositionMap);
                directionalityParameterValueProviderHandler.SetDirectionalityParameterProviders(providers);

                _directionalityMode = adjustmentFactory.CreateAdjustment(
                    parameterValueProviders: providers,
                    positionMap: overriddenDirectionalityModePositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(DirectionalityMode),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
            }
            else
            {
                _directionalityMode = adjustmentFactory.CreateAdjustment(
                    positionMap: directionalityModePositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(DirectionalityMode),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
            }

            // Subscribed here rather than in OnDependenciesResolved, so the handler and motion
            // adaptation updates are attached from construction on.
            _directionalityMode.PositionChanged += DirectionalityMode_PositionChanged;

            if (directionalityPlusPositionMap != null)
            {
                _isDirectionalityPlusEnabled = adjustmentFactory.CreateAdjustment(
                    positionMap: directionalityPlusPositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(IsDirectionalityPlusEnabled),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);

                // Plus and roll-off follow the mode through shared Common rules, so they are wired
                // at construction and need no injected dependencies.
                IsDirectionalityPlusEnabled
                    .DependsOn(
                        independentAdjustment: DirectionalityMode,
                        positionDependencyRule: DirectionalityPlusDependsOnDirectionalityRule.Common);
            }

            if (lowFrequencyRollOffPositionMap != null)
            {
                _lowFrequencyRollOffMode = adjustmentFactory.CreateAdjustment(
                    positionMap: lowFrequencyRollOffPositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(LowFrequencyRollOffMode),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
                LowFrequencyRollOffMode
                    .DependsOn(
                        independentAdjustment: DirectionalityMode,
                        positionDependencyRule: LowFrequencyRollOffDependsOnDirectionalityRule.Common);
            }

            if (immersionDirectionalityPositionMap != null)
            {
                _isImmersionDirectionalityEnabled = adjustmentFactory.CreateAdjustment(
                    positionMap: immersionDirectionalityPositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(IsImmersionDirectionalityEnabled),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
                // Immersion changes also refresh the handler's directionality parameter value,
                // mirroring what mode changes do.
                _isImmersionDirectionalityEnabled.PositionChanged += IsImmersionDirectionalityEnabled_PositionChanged;
                _isImmersionDirectionalitySupportedForOmniOnly = isImmersionDirectionalitySupportedForOmniOnly;
            }

            if (motionAdaptationEnabledPositionMap != null)
            {
                _motionAdaptationEnabled = adjustmentFactory.CreateAdjustment(
                    positionMap: motionAdaptationEnabledPositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(MotionAdaptationEnabled),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
            }

            if (dnnBasedDirectionalityEnabledPositionMap != null)
            {
                _dnnBasedDirectionalityEnabled = adjustmentFactory.CreateAdjustment(
                    positionMap: dnnBasedDirectionalityEnabledPositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(DnnBasedDirectionalityEnabled),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
                // This handler reacts only during deserialization, re-evaluating the loaded DNN
                // value against current eligibility.
                _dnnBasedDirectionalityEnabled.PositionChanged += IsDnnBasedDirectionalityEnabled_PositionChanged;
            }

            if (dnnBasedSpatialAwarenessEnabledPositionMap != null)
            {
                _dnnBasedSpatialAwarenessEnabled = adjustmentFactory.CreateAdjustment(
                    positionMap: dnnBasedSpatialAwarenessEnabledPositionMap,
                    interfaceName: nameof(IDirectionalityFeaturePreset),
                    adjustmentName: nameof(IsDnnBasedSpatialAwarenessEnabled),
                    presetIndex: presetIndex,
                    logger: _categorizedLogger);
            }

            // IsImmersionDirectionalityEnabled is passed even when it is null, since no immersion
            // map may have been supplied.
            if (directionalityParameterValueProviderHandler != null)
            {
                directionalityParameterValueProviderHandler
                    .SubscribeToParameterValueChange(
                        IsImmersionDirectionalityEnabled,
                        DirectionalityMode);
            }
        }

        public int PresetIndex { get; }

        /// <summary>
        /// Lists only the mode, plus, roll-off and immersion adjustments in that fixed order,
        /// skipping any that are null; motion adaptation and the DNN adjustments are never
        /// included.
        /// </summary>
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments
        {
            get
            {
                // Built on first access; since all four fields are readonly and set in the
                // constructor, the cached list cannot go stale.
                if (_orderedAdjustments == null)
                {
                    _orderedAdjustments = new IIndexedAdjustment[]
                        {
                            _directionalityMode,
                            _isDirectionalityPlusEnabled,
                            _lowFrequencyRollOffMode,
                            _isImmersionDirectionalityEnabled
                        }
                        .Where(a => a != null)
                        .AsReadOnlyList<IIndexedAdjustment>();
                }

                return _orderedAdjustments;
            }
        }
#pragma warning disable S4158 // Empty collections.. Confirmed not an issue as its readonly to allow other arrays to be passed

        public IAdjustment<DirectionalityMode> DirectionalityMode => _directionalityMode;

        public IAdjustment<bool> IsDirectionalityPlusEnabled => _isDirectionalityPlusEnabled;

        public IAdjustment<LowFrequencyRollOffMode> LowFrequencyRollOffMode => _lowFrequencyRollOffMode;

        public IAdjustment<bool> IsImmersionDirectionalityEnabled => _isImmersionDirectionalityEnabled;
        public IReadOnlyAdjustment<bool> DnnBasedDirectionalityEnabled => _dnnBasedDirectionalityEnabled;
        public IAdjustment<bool> IsDnnBasedSpatialAwarenessEnabled => _dnnBasedSpatialAwarenessEnabled;

        /// <summary>
        /// Forces the position to false and disables the adjustment; does nothing when the DNN
        /// directionality adjustment does not exist.
        /// </summary>
        public void DisableDnnDirectionality()
        {
            _dnnBasedDirectionalityEnabled?.ForcePositionAndDisable(false);
        }
        /// <summary>
        /// Does not change the Enabled flag, so a previously disabled adjustment is only asked to
        /// take the computed default position.
        /// </summary>
        public void ResetDnnDirectionalityToDefaultPosition()
        {
            _dnnBasedDirectionalityEnabled?.TrySetPosition(GetDefaultDnnBasedDirectionalityPosition());
        }

        /// <summary>
        /// Reads false both when the adjustment is absent and when it is at false;
        /// HasMotionAdaptation distinguishes the two cases.
        /// </summary>
        public bool MotionAdaptationEnabled => _motionAdaptationEnabled?.Position ?? false;
        public bool HasMotionAdaptation => _motionAdaptationEnabled != null;

        /// <summary>
        /// True only while the immersion rule is applying a change; false before
        /// OnDependenciesResolved or without an immersion adjustment.
        /// </summary>
        public bool IsImmersionDirectionalityEnabledChanging => _immersionDirectionalityDependsOnDirectionalityRule?.IsRunning ?? false;
        public bool IsDirectionalityModeChanging => _directionalityModeDependsOnEnvironmentRule?.IsRunning ?? false;

        /// <summary>
        /// Collects the disposables returned by binaural DependsOn calls so they can be undone on
        /// disconnect.
        /// </summary>
        private readonly IList<IDisposable> _binauralDependencies = new List<IDisposable>();

        /// <summary>
        /// Adds to the ignoring variant the requirement that frequency translation is off; a
        /// missing frequency translation preset counts as off. Example: Adaptive mode, DNN
        /// directionality true, translation true gives false.
        /// </summary>
        public bool IsEligibleForDnnSa => IsEligibleForDnnSaIgnoringFrequencyTranslation && !(_frequencyTranslationPreset?.IsFrequencyTranslationEnabled?.Position ?? false);

        /// <summary>
        /// All three conditions must hold: the spatial awareness adjustment exists, the mode is
        /// Adaptive, and DNN directionality exists and is at true.
        /// </summary>
        public bool IsEligibleForDnnSaIgnoringFrequencyTranslation =>
            _dnnBasedSpatialAwarenessEnabled != null &&
            DirectionalityMode.Position == Directionality.DirectionalityMode.Adaptive &&
            (DnnBasedDirectionalityEnabled?.Position ?? false);

        /// <summary>
        /// Unlike the spatial awareness checks, this ignores the current DNN position and only
        /// needs the adjustment to exist and the mode to be Adaptive.
        /// </summary>
        public bool IsThisPresetEligibleForDnnDirectionality =>
            _dnnBasedDirectionalityEnabled != null &&
            DirectionalityMode.Position == Directionality.DirectionalityMode.Adaptive;

        /// <summary>
        /// Runs after the NeedsDependency fields are filled, so rules that need the environment,
        /// motion, CROS or frequency translation features are wired here instead of in the
        /// constructor.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (IsImmersionDirectionalityEnabled != null)
            {
                // The environment adjustment is passed as null when there is no environment
                // preset; the rule is stored so its IsRunning flag can gate the binaural immersion
                // mirror.
                _immersionDirectionalityDependsOnDirectionalityRule = new ImmersionDirectionalityDependsOnDirectionalityRule(_isImmersionDirectionalitySupportedForOmniOnly,
                    _environmentFeaturePreset?.Environment);
                IsImmersionDirectionalityEnabled
                    .DependsOn(
                        independentAdjustment: DirectionalityMode,
                        positionDependencyRule: _immersionDirectionalityDependsOnDirectionalityRule);
            }

            if (_environmentFeaturePreset != null)
            {
                // The environment rules below are wrapped with IgnoreWhenNotDeserializing, so they
                // act only while loading; live environment changes go through
                // ApplyInitial/ApplyFinalEnvironmentAdjustmentChange instead.
                _directionalityModeDependsOnEnvironmentRule = new DirectionalityModeDependsOnEnvironmentRule(_categorizedLogger);

                DirectionalityMode
                    .DependsOn(
                        independentAdjustment: _environmentFeaturePreset.Environment,
                        positionDependencyRule: _directionalityModeDependsOnEnvironmentRule.IgnoreWhenNotDeserializing()
                        );

                IsImmersionDirectionalityEnabled
                    ?.DependsOn(
                        independentAdjustment: _environmentFeaturePreset.Environment,
                        positionDependencyRule: ImmersionDirectionalityDependsOnEnvironmentRule.Common.IgnoreWhenNotDeserializing());
            }

            if (_motionAdaptationEnabled != null)
            {
                // The motion rule needs both this side's motion adjustment and the classification
                // feature's IMU adjustment; without either, no rule exists and
                // DirectionalityMode_PositionChanged skips it.
                if(_advancedEnvironmentClassificationFeature?.ImuMotionAdaptationEnabled != null)
                {
                    _directionalityMotionAdaptationRule = new DirectionalityMotionAdaptationDependsOnImuMotionAdaptationRule(_directionalityMode, _motionAdaptationEnabled, _advancedEnvironmentClassificationFeature.ImuMotionAdaptationEnabled);
                    // The same rule is also applied on non-deserializing mode changes, so it
                    // reacts to both of its inputs.
                    _advancedEnvironmentClassificationFeature.ImuMotionAdaptationEnabled.PositionChanged += (sender, args) =>
                    {
                        _directionalityMotionAdaptationRule.Apply();
                    };
                }
            }

            if (_dnnBasedDirectionalityEnabled != null)
            {
                // Keeps DNN directionality in step with the mode: leaving Adaptive sets it false,
                // entering Adaptive sets it true when all aids support it.
                DirectionalityMode.PositionChanged += (sender, args) => UpdateDnnBasedDirectionality();
            }

            if (_dnnBasedSpatialAwarenessEnabled != null)
            {
                if (_crosFeature != null)
                {
                    // A new CROS rule instance is built on each spatial awareness change and
                    // applied at once, so it holds no state between changes.
                    _dnnBasedSpatialAwarenessEnabled.PositionChanged += (sender, args) =>
                    {
                        new DnnBasedSpatialAwarenessEnabledDependsOnCrosModeRule(_dnnBasedSpatialAwarenessEnabled, _crosFeature).Apply();
                    };
                }

                // The partner's eligibility is read through a delegate at apply time, because the
                // partner preset is only linked later by the binaural callback; it yields null
                // with no partner.
                DnnBasedSpatialAwarenessEnabledDependsOnDirectionalityAndFrequencyTranslationPositionsRule
                    dnnSpatialAwarenessRule =
                    new DnnBasedSpatialAwarenessEnabledDependsOnDirectionalityAndFrequencyTranslationPositionsRule(
                        _dnnBasedSpatialAwarenessEnabled,
                        _directionalityMode,
                        _frequencyTranslationPreset?.IsFrequencyTranslationEnabled,
                        _dnnBasedDirectionalityEnabled,
                        () => _otherSide?.IsEligibleForDnnSa);

                // Each input to the rule triggers it and forwards IsDeserializing, so the rule
                // itself decides how to treat loaded values.
                if (_directionalityMode != null)
                {
                    DirectionalityMode.PositionChanged += (sender, args) => dnnSpatialAwarenessRule.Apply(args.IsDeserializing);
                }

                if (_dnnBasedDirectionalityEnabled != null)
                {
                    _dnnBasedDirectionalityEnabled.PositionChanged += (sender, args) => dnnSpatialAwarenessRule.Apply(args.IsDeserializing);
                }

                if (_frequencyTranslationPreset?.IsFrequencyTranslationEnabled != null)
                {
                    _frequencyTranslationPreset.IsFrequencyTranslationEnabled.PositionChanged += (sender, args) => dnnSpatialAwarenessRule.Apply(args.IsDeserializing);
                }
            }
        }

        /// <summary>
        /// Binaural wiring; every dependency created here is added to _binauralDependencies so
        /// OnBinauralDisconnectReferences can remove it.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // With neither a partner preset nor a CROS feature, no DNN feature can be symmetric,
            // so both adjustments are forced off and disabled before any other check.
            if (_otherSide == null && _crosFeature == null)
            {
                _dnnBasedSpatialAwarenessEnabled?.ForcePositionAndDisable(false);
                _dnnBasedDirectionalityEnabled?.ForcePositionAndDisable(false);
                return;
            }

            // If either side lacks sync support, or the partner's feature is missing, nothing is
            // mirrored and the DNN adjustments keep their current state.
            if (!_directionalityFeature.SupportsSyncOfDirectionalityAdjustments ||
                _otherSideDirectionalityFeature?.SupportsSyncOfDirectionalityAdjustments != true)
            {
                return;
            }

            // The earlier return lets a null partner through when a CROS feature exists, so the
            // mode mirror is wired only when a partner preset with a mode adjustment is present.
            if (_otherSide?.DirectionalityMode != null)
            {
                // Environment presets that do not implement IHasEnvironmentBinauralSyncStatus are
                // passed as null to the mirror rule.
                var directionalityModeMirrorRule = new DirectionalityModeMirrorRule(
                    this, _otherSide,
                    _environmentFeaturePreset as IHasEnvironmentBinauralSyncStatus,
                    _otherSideEnvironmentFeaturePreset as IHasEnvironmentBinauralSyncStatus,
                    _fittingConfigurationFeature, _otherSideFittingConfigurationFeature,
                    _mirrorChangesSuppressor);

                _binauralDependencies.Add(DirectionalityMode
                    .DependsOn(
                        _otherSide.DirectionalityMode,
                        directionalityModeMirrorRule));
            }

            // Example: a CROS fitting without partner reaches this branch, but the partner has no
            // DNN adjustment, so this side is forced to false and disabled; with a partner DNN
            // adjustment it is enabled and set true only in Adaptive.
            if ((_otherSide?.DirectionalityMode != null || _crosFeature != null) && _dnnBasedDirectionalityEnabled != null)
            {
                if (_otherSide?.DnnBasedDirectionalityEnabled != null)
                {
                    _dnnBasedDirectionalityEnabled.Enabled = true;
                    _dnnBasedDirectionalityEnabled.TrySetPosition(IsThisPresetEligibleForDnnDirectionality);
                }
                else
                {
                    _dnnBasedDirectionalityEnabled.ForcePositionAndDisable(false);
                }
            }

            if (_dnnBasedSpatialAwarenessEnabled != null)
            {
                // If SA is possible for this device's preset, we need to enable
                // and set the position based on the other device's SA since SA must be symmetric.
                // If not possible for this preset, the adjustment remains disabled and at off.

                if (_otherSide?.IsDnnBasedSpatialAwarenessEnabled != null)
                {
                    _binauralDependencies.Add(IsDnnBasedSpatialAwarenessEnabled.DependsOn(
                        _otherSide.IsDnnBasedSpatialAwarenessEnabled, new DnnBasedSpatialAwarenessEnabledMirrorRule(
                            _fittingConfigurationFeature,
                            _otherSideFittingConfigurationFeature,
                            _mirrorChangesSuppressor).IgnoreWhenDeserializing()));

                    // Set position to sync up when other side SA is true, ignoring any
                    // frequency translation settings, since it will be checked elsewhere
                    // after the whole sync process has completed.

                    if (_otherSide.IsDnnBasedSpatialAwarenessEnabled.Position)
                    {
                        if (DirectionalityMode.Position == Directionality.DirectionalityMode.Adaptive)
                        {
                            if(DnnBasedDirectionalityEnabled?.Position ?? false)
                            {
                                _dnnBasedSpatialAwarenessEnabled.Enabled = true;
                                _dnnBasedSpatialAwarenessEnabled.TrySetPosition(true);
                            }
                        }
                    }
                }
                else
                {
                    _dnnBasedSpatialAwarenessEnabled.ForcePositionAndDisable(false);
                }
            }

            // Immersion is mirrored only when both sides have the adjustment.
            if (_otherSide?.IsImmersionDirectionalityEnabled != null && IsImmersionDirectionalityEnabled != null)
            {
                // The mirror applies only while this side's immersion adjustment is enabled and
                // neither side's directionality-driven immersion rule is running, so rule-driven
                // changes in progress are not copied across.
                var isInactiveRule = ConditionallyAppliedAdjustmentPositionDependencyRule<bool, bool>.Create(
                    MirrorPositionRule<bool>.Common,
                    () => IsImmersionDirectionalityEnabled.Enabled &&
                          !IsImmersionDirectionalityEnabledChanging &&
                          !(_otherSide?.IsImmersionDirectionalityEnabledChanging ?? false));

                _binauralDependencies.Add(IsImmersionDirectionalityEnabled
                    ?.DependsOn(
                        _otherSide.IsImmersionDirectionalityEnabled,
                        isInactiveRule));
            }
        }

        /// <summary>
        /// Disposing and then clearing lets a later reconnection start from an empty list and makes
        /// a second call do nothing.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (var dependency in _binauralDependencies)
            {
                dependency.Dispose();
            }
            _binauralDependencies.Clear();
        }

        /// <summary>
        /// Example: adjustment present, partner has DNN, mode Adaptive gives true; any other mode,
        /// or a partner without DNN in a two-aid fitting, gives false.
        /// </summary>
        public bool GetDefaultDnnBasedDirectionalityPosition()
        {
            if (DnnBasedDirectionalityEnabled == null)
                return false;

            if (AllAidsInFittingSupportDnnBasedDirectionality() &&
                IsThisPresetEligibleForDnnDirectionality)

                return true;

            return false;
        }

        /// <summary>
        /// The flag selects whether frequency translation counts; with true, an enabled translation
        /// no longer blocks the default.
        /// </summary>
        public bool GetDefaultDnnBasedSpatialAwarenessPosition(bool ignoreFrequencyTranslation = false)
        {
            if (IsDnnBasedSpatialAwarenessEnabled == null)
                return false;

            if (AllAidsInFittingSupportDnnBasedSpatialAwarenessForThisPreset(ignoreFrequencyTranslation))
                return true;

            return false;
        }

        /// <summary>
        /// Only reached when the DNN directionality adjustment exists, since both callers are
        /// hooked up only in that case; the TrySetPosition path leaves the Enabled flag untouched.
        /// </summary>
        private void UpdateDnnBasedDirectionality()
        {
            if (AllAidsInFittingSupportDnnBasedDirectionality())
            {
                _dnnBasedDirectionalityEnabled.TrySetPosition(IsThisPresetEligibleForDnnDirectionality);
            }
            else
            {
                _dnnBasedDirectionalityEnabled.ForcePositionAndDisable(false);
            }
        }


        /// <summary>
        /// Loaded immersion values are skipped; only live changes push the combined immersion and
        /// mode state to the handler.
        /// </summary>
        private void IsImmersionDirectionalityEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            if (e.IsDeserializing)
                return;
            _directionalityParameterValueProviderHandler?.UpdateDirectionalityParameterValue(
                IsImmersionDirectionalityEnabled,
                DirectionalityMode);
        }

        /// <summary>
        /// Spatial awareness additionally requires eligibility and DNN support; then a CROS feature
        /// or a fitting without a second aid settles it, otherwise the partner's SA adjustment must
        /// exist and be enabled.
        /// </summary>
        private bool AllAidsInFittingSupportDnnBasedSpatialAwarenessForThisPreset(bool ignoreFrequencyTranslation = false)
        {
            if ((ignoreFrequencyTranslation ? IsEligibleForDnnSaIgnoringFrequencyTranslation : IsEligibleForDnnSa) && AllAidsInFittingSupportDnnBasedDirectionality())
            {
                if (_crosFeature != null)
                {
                    return true;
                }

                if (_otherSideFittingConfigurationFeature == null)
                {
                    return true;
                }

                return _otherSide?.IsDnnBasedSpatialAwarenessEnabled?.Enabled ?? false;
            }

            return false;
        }

        /// <summary>
        /// This is in case the preset for the other side does not exist and then
        /// disable the adjustment on this side.
        /// </summary>
        private bool AllAidsInFittingSupportDnnBasedDirectionality()
        {
            // A CROS feature or a missing other-side fitting configuration means only this side is
            // checked.
            if (_crosFeature != null)
            {
                return DnnBasedDirectionalityEnabled != null;
            }

            if (_otherSideFittingConfigurationFeature == null)
            {
                return DnnBasedDirectionalityEnabled != null;
            }

            // In a two-aid fitting both sides must have the DNN adjustment; a missing partner
            // preset returns false.
            if (_otherSide == null ||
                _otherSide.DnnBasedDirectionalityEnabled == null)
                return false;

            return DnnBasedDirectionalityEnabled != null;
        }

        /// <summary>
        /// Live changes are ignored here; only a deserialized value is re-checked and possibly
        /// overwritten by UpdateDnnBasedDirectionality.
        /// </summary>
        private void IsDnnBasedDirectionalityEnabled_PositionChanged(object sender, PositionChangedEventArgs<bool> e)
        {
            if (e.IsDeserializing)
            {
                UpdateDnnBasedDirectionality();
            }
        }

        /// <summary>
        /// Loaded mode values are skipped; live changes refresh the handler's parameter value and
        /// reapply the motion adaptation rule when it exists.
        /// </summary>
        private void DirectionalityMode_PositionChanged(object sender, PositionChangedEventArgs<DirectionalityMode> e)
        {
            if (e.IsDeserializing)
                return;

            _directionalityParameterValueProviderHandler?.UpdateDirectionalityParameterValue(
                IsImmersionDirectionalityEnabled,
                DirectionalityMode);

            _directionalityMotionAdaptationRule?.Apply();
        }

        /// <summary>
        /// Enabling is done here and disabling in ApplyFinalEnvironmentAdjustmentChange, so the
        /// pair brackets an environment change; both are skipped without an environment preset or
        /// when only target offsets are used.
        /// </summary>
        public void ApplyInitialEnvironmentAdjustmentChange(bool isEnvironmentChangeToDedicatedMusic, bool useTargetOffsetsOnly)
        {
            if (_environmentFeaturePreset != null && !useTargetOffsetsOnly)
            {
                DirectionalityModeDependsOnEnvironmentRule.EnableDirectionalityModeAdjustmentIfNeeded(DirectionalityMode, _environmentFeaturePreset.Environment.Position);
                // The instance rule is null-checked because it exists only after
                // OnDependenciesResolved has run with an environment preset.
                _directionalityModeDependsOnEnvironmentRule?.EnableAdaptiveAndDynamicModesIfNeeded(DirectionalityMode, _environmentFeaturePreset.Environment.Position);
            }
        }

#pragma warning disable S927 // parameter names should match base declaration and other partial definitions
        public void ApplyFinalEnvironmentAdjustmentChange(PositionChangedEventArgs<EnvironmentName> positionChangedEventArgs, bool useTargetOffsetsOnly) // NOSONAR Enhanced readability
#pragma warning restore S927
        {
            if (_environmentFeaturePreset != null && !useTargetOffsetsOnly)
            {
                DirectionalityModeDependsOnEnvironmentRule.DisableDirectionalityModeAdjustmentIfNeeded(DirectionalityMode, _environmentFeaturePreset.Environment.Position);
                _directionalityModeDependsOnEnvironmentRule?.DisableAdaptiveAndDynamicModesIfNeeded(DirectionalityMode, _environmentFeaturePreset.Environment.Position);

                // When the environment check does not disable immersion, the directionality rule
                // is reapplied with synthetic arguments whose old and new mode are both the
                // current mode and IsDeserializing is false, so immersion is re-evaluated for the
                // new environment without a real mode change.
                if (IsImmersionDirectionalityEnabled != null &&
                    !ImmersionDirectionalityDependsOnEnvironmentRule.DisableImmersionDirectionalityIfNeeded(
                        IsImmersionDirectionalityEnabled,
                        _environmentFeaturePreset.Environment.Position))
                {
                    _immersionDirectionalityDependsOnDirectionalityRule
                        ?.Apply(DirectionalityMode, new PositionChangedEventArgs<DirectionalityMode>(DirectionalityMode.Position, DirectionalityMode.Position, false), IsImmersionDirectionalityEnabled);
                }
            }
        }
    }
}
