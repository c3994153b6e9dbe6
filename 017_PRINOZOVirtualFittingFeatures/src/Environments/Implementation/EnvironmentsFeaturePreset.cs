/*
 * Keeps one preset's environment adjustment consistent with the other presets and, on devices with
 * ear-to-ear control, with the matching preset on the other ear. When the monaural dependencies
 * are resolved, one shared rule ties this environment to every other preset's environment. A
 * PositionChanged handler re-runs that rule on the preset's own change while one-way linking is
 * active. The same step also ties the environment to preset linking when that feature covers this
 * preset. When the binaural dependencies are resolved, a binaural rule links the environment to
 * the other side's. The dependency it returns is kept so that OnBinauralDisconnectReferences can
 * dispose it.
 */
using System.Collections.Generic;
using System.Linq;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Environments.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.PatientInfo;
using PRINOZO.VirtualFitting.Features.PresetLinking;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;

namespace PRINOZO.VirtualFitting.Features.Environments.Implementation
{
    /// <inheritdoc />
    public sealed class EnvironmentsFeaturePreset :
        IEnvironmentsFeaturePreset,
        IHasEnvironmentBinauralSyncStatus,
        IBinauralDependencyResolutionListener,
        IDependencyResolutionListener
    {
        /// <summary>
        /// Supplied from the other ear's side; it may stay null only when _allowOtherSideToBeNull
        /// lets the binaural step skip.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IEnvironmentsFeaturePreset _otherSide = null;

        /// <summary>
        /// Passed to the binaural rule so the rule can see whether the other side is syncing.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IHasEnvironmentBinauralSyncStatus _otherSideBinauralSyncStatusProvider = null;

        [NeedsDependency]
        private readonly IEnvironmentsFeature _environmentsFeature = null;

        [NeedsDependency(Required = false)]
        private readonly IPresetLinkingFeature _presetLinkingFeature = null;

        [NeedsDependency(Required = false)]
        private readonly IPresetConfiguration _presetConfiguration = null;

        [NeedsDependency]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature = null;

        [NeedsDependency(Required = false)]
        private readonly IPatientInformationFeature _patientInformationFeature = null;

        /// <summary>
        /// Read lazily by the binaural rule, through a lambda, to get the other aid's test-mode
        /// state.
        /// </summary>
        [NeedsBinauralDependency]
        private readonly IFittingConfigurationFeature _otherSideFittingConfigurationFeature = null;

        private readonly IIndexedAdjustment<EnvironmentName> _environment;
        /// <summary>
        /// When false, the binaural resolution step returns at once and no ear-to-ear pairing is
        /// made.
        /// </summary>
        private readonly bool _supportsEarToEarControl = default;
        private readonly CrosDeviceType _crosDeviceType = default;

        private readonly bool _allowOtherSideToBeNull;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// Handle returned by DependsOn for the binaural pairing; it is null until pairing and
        /// again after disconnect.
        /// </summary>
        private System.IDisposable _environmentsBinauralAdjustmentDependency = null;

        /// <summary>
        /// Filled on first read of OrderedAdjustments, so every later read returns the same
        /// one-element array.
        /// </summary>
        private IReadOnlyList<IIndexedAdjustment> _orderedAdjustments;

        /// <inheritdoc />
        public EnvironmentsFeaturePreset(
            int presetIndex,
            IPositionMap<EnvironmentName> environmentPositionMap,
            IAdjustmentFactory adjustmentFactory,
            bool supportsEarToEarControl,
            CrosDeviceType crosDeviceType,
            Logger logger,
            bool allowOtherSideToBeNull = false)
        {
            environmentPositionMap.ThrowIfNull(nameof(environmentPositionMap));
            adjustmentFactory.ThrowIfNull(nameof(adjustmentFactory));

            // ThrowIfNegative returns the value, so the check and the assignment happen in one
            // step.
            PresetIndex = presetIndex.ThrowIfNegative(nameof(presetIndex));
            _supportsEarToEarControl = supportsEarToEarControl;
            _crosDeviceType = crosDeviceType;

            _logger = logger.BindCategory(nameof(EnvironmentsFeaturePreset));

            _environment = adjustmentFactory.CreateAdjustment(environmentPositionMap,
                nameof(IEnvironmentsFeaturePreset), nameof(Environment), presetIndex, _logger);

            _allowOtherSideToBeNull = allowOtherSideToBeNull;
        }

        /// <inheritdoc />
        public IAdjustment<EnvironmentName> Environment => _environment;

        /// <inheritdoc />
        public bool IsBinauralSyncInProgress { get; private set; }

        /// <inheritdoc />
        public bool ForceSkipSynchronization { get; set; }

        /// <inheritdoc />
        public int PresetIndex { get; }

        /// <inheritdoc />
        public IReadOnlyList<IIndexedAdjustment> OrderedAdjustments =>
            _orderedAdjustments ?? (_orderedAdjustments = new IIndexedAdjustment[] { _environment });

        void IDependencyResolutionListener.OnDependenciesResolved()
        {
            // Only other presets are collected, compared by reference, so the environment is never
            // made to depend on itself.
            var allEnvironments = _environmentsFeature.FeaturePresets
                .Where(p => p != this)
                .Select(p => p.Environment).AsReadOnlyList();

            // One rule instance serves every dependency below and the PositionChanged handler, so
            // they all share the same settings.
            var rule = new MaintainValidEnvironmentsPositionMapRule(
                PresetIndex,
                allEnvironments,
                _presetLinkingFeature,
                _environmentsFeature,
                _patientInformationFeature,
                _crosDeviceType);

            foreach (var environment in allEnvironments)
            {
                _environment.DependsOn(environment, rule);
            }

            // The handler passes _environment as both the changing and the affected adjustment, so
            // the rule reacts to this preset's own change. It reads the linking state on each
            // event, not once at setup.
            _environment.PositionChanged += (sender, args) =>
            {
                //Only update the map if in one way syncing. 
                if (_presetLinkingFeature?.IsOneWayPresetLinkingActive.Position == true)
                {
                    rule.Apply(_environment, args, _environment);
                }
            };

            var features = _presetLinkingFeature?.FeaturePresets;
            // Linking dependencies are added only when the linking feature has presets and
            // includes this preset's index. Otherwise features[PresetIndex] would not be used.
            if (features != null && features.PresetIndexes.Contains(PresetIndex))
            {
                var rule2 = new EnvironmentDependsOnPresetLinkingRule(PresetIndex, _presetLinkingFeature,
                    _environmentsFeature, _presetConfiguration, _patientInformationFeature, _crosDeviceType);

                _environment.DependsOn(_presetLinkingFeature.IsOneWayPresetLinkingActive, rule2);
                _environment.DependsOn(features[PresetIndex].IsPresetLinked, rule2);
            }
        }

        /// <inheritdoc />
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            // Pairs the environment of this preset with the other side's, where the aid controls both ears.
            if (!_supportsEarToEarControl || (_otherSide == null && _allowOtherSideToBeNull))
            {
                // Returns without pairing when the device lacks ear-to-ear control, or when the
                // other side is missing and that is allowed.
                return;
            }

            // The first lambda lets the rule set IsBinauralSyncInProgress while it runs. The
            // test-mode lambdas are read each time the rule calls them, not at construction.
            var rule = new PairEnvironmentsBinaurallyRule(_environmentsFeature, isBeingApplied => IsBinauralSyncInProgress = isBeingApplied,
                _otherSideBinauralSyncStatusProvider, () => _fittingConfigurationFeature.IsAidInTestMode,
                () => _otherSideFittingConfigurationFeature.IsAidInTestMode);
            // The returned handle is stored so the pairing can be undone later without affecting
            // the monaural dependencies.
            _environmentsBinauralAdjustmentDependency = _environment.DependsOn(_otherSide.Environment, rule);
        }

        public void OnBinauralDisconnectReferences()
        {
            // Disposing and then clearing the handle makes repeated calls, or a call before
            // pairing, do nothing.
            _environmentsBinauralAdjustmentDependency?.Dispose();
            _environmentsBinauralAdjustmentDependency = null;
        }
    }
}
