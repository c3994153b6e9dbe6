/*
 * Builds this feature's adjustable settings from optional position maps and its read-only
 * parameter value providers from optional parameter identifiers, then links the settings with
 * dependency rules. The constructor creates the adjustments. OnDependenciesResolved runs once the
 * optional fields are injected; it subscribes to deserialization and makes motion-detection sync
 * follow the IMU motion setting. The binaural OnDependenciesResolved links this side to the other
 * ear's feature, and OnBinauralDisconnectReferences undoes that link. Pairing state from the
 * fitting configuration decides whether ear-to-ear settings mirror, are forced off or stay
 * untouched. Preset movement transactions set two flags and restore them when the transaction
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.Binaural.Framework;
using PRINOZO.VirtualFitting.Features.AEC.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.Serialization;

namespace PRINOZO.VirtualFitting.Features.AEC.Implementation
{
    public class AdvancedEnvironmentClassificationFeature :
        FeatureWithPresetsBase<IAdvancedEnvironmentClassificationFeaturePreset>,
        IAdvancedEnvironmentClassificationFeature, IAdvancedEnvironmentClassificationFeatureServiceAccess,
        IDependencyResolutionListener, IBinauralDependencyResolutionListener, IPresetMovementListener
    {
        /// <summary>
        /// Every position map is optional: a null map leaves its property or field null, and the
        /// rest of the class checks for null before touching an adjustment.
        /// </summary>
        public AdvancedEnvironmentClassificationFeature(
            IEnumerable<IAdvancedEnvironmentClassificationFeaturePreset> featurePresets,
            IPositionMap<NoiseAdaptationSwitchingSpeed> windSwitchingSpeedPositionMap,
            IPositionMap<NoiseAdaptationSwitchingSpeed> machineSwitchingSpeedPositionMap,
            IPositionMap<bool> isWindEarToEarEnabledPositionMap,
            IPositionMap<bool> isMachineEarToEarEnabledPositionMap,
            IPositionMap<bool> isMusicEarToEarEnabledPositionMap,
            IPositionMap<bool> isAdvancedEnvironmentClassificationEarToEarEnabledPositionMap,
            IPositionMap<bool> privateIsBinauralNoiseReductionSyncEarToEarEnabledPositionMap,
            IPositionMap<bool> imuMotionAdaptationsEnabledPositionMap,
            IPositionMap<bool> isMotionDetectionEarToEarSyncEnabledPositionMap,
            IEnvironmentalDetectionParameterIdentifierProvider environmentalDetectionParameterIdentifierProvider,
            IAdjustmentFactory adjustmentFactory,
            IParameterValueProviderFactory parameterValueProviderFactory,
            Logger logger) : base(featurePresets)
        {
            // The factory is checked before any map is looked at, so a null factory throws even
            // when every map is null.
            if (adjustmentFactory is null)
            {
                throw new ArgumentNullException(nameof(adjustmentFactory));
            }

            // One category-bound logger is shared by every adjustment created below.
            var log = logger.BindCategory(nameof(AdvancedEnvironmentClassificationFeature));

            // Generated code by Feature With Presets Adjustment Template. Do not modify.
            if (windSwitchingSpeedPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(NoiseAdaptationSwitchingSpeed), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "WindSwitchingSpeed")
                WindSwitchingSpeed = adjustmentFactory.CreateAdjustment(
                    windSwitchingSpeedPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "WindSwitchingSpeed", log);
            }
            if (machineSwitchingSpeedPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(NoiseAdaptationSwitchingSpeed), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "MachineSwitchingSpeed")
                MachineSwitchingSpeed = adjustmentFactory.CreateAdjustment(
                    machineSwitchingSpeedPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "MachineSwitchingSpeed", log);
            }
            if (isWindEarToEarEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "IsWindEarToEarEnabled")
                IsWindEarToEarEnabled = adjustmentFactory.CreateAdjustment(
                    isWindEarToEarEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "IsWindEarToEarEnabled", log);
            }
            if (isMachineEarToEarEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "IsMachineEarToEarEnabled")
                IsMachineEarToEarEnabled = adjustmentFactory.CreateAdjustment(
                    isMachineEarToEarEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "IsMachineEarToEarEnabled", log);
            }
            if (isMusicEarToEarEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "IsMusicEarToEarEnabled")
                IsMusicEarToEarEnabled = adjustmentFactory.CreateAdjustment(
                    isMusicEarToEarEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "IsMusicEarToEarEnabled", log);
            }
            if (isAdvancedEnvironmentClassificationEarToEarEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "IsAdvancedEnvironmentClassificationEarToEarEnabled")
                IsAdvancedEnvironmentClassificationEarToEarEnabled = adjustmentFactory.CreateAdjustment(
                    isAdvancedEnvironmentClassificationEarToEarEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "IsAdvancedEnvironmentClassificationEarToEarEnabled", log);
            }
            if (privateIsBinauralNoiseReductionSyncEarToEarEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "_privateIsBinauralNoiseReductionSyncEarToEarEnabled")
                _privateIsBinauralNoiseReductionSyncEarToEarEnabled = adjustmentFactory.CreateAdjustment(
                    privateIsBinauralNoiseReductionSyncEarToEarEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "_privateIsBinauralNoiseReductionSyncEarToEarEnabled", log);
                // This must follow the assignment above, because setup calls DependsOn on the new
                // adjustment. When the map is null, setup is skipped, the rule stays null and
                // UpdatePrivateIsBinauralNoiseReductionSyncEarToEarEnabled does nothing.
                SetupPrivateIsBinauralNoiseReductionSyncEarToEarEnabled();
            }
            if (imuMotionAdaptationsEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "ImuMotionAdaptationEnabled")
                ImuMotionAdaptationEnabled = adjustmentFactory.CreateAdjustment(
                    imuMotionAdaptationsEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "ImuMotionAdaptationEnabled", log);
            }
            if (isMotionDetectionEarToEarSyncEnabledPositionMap != null)
            {
                // @PositionMapping(FromType = typeof(bool), ForType = typeof(IAdvancedEnvironmentClassificationFeature), ForProperty = "IsMotionDetectionSyncEarToEarEnabled")
                IsMotionDetectionSyncEarToEarEnabled = adjustmentFactory.CreateAdjustment(
                    isMotionDetectionEarToEarSyncEnabledPositionMap,
                    nameof(IAdvancedEnvironmentClassificationFeature), "IsMotionDetectionSyncEarToEarEnabled", log);
            }

            var parameterIdentifierProvider = environmentalDetectionParameterIdentifierProvider;
            // Without an identifier provider, all seven parameter value provider fields stay null.
            if (parameterIdentifierProvider != null)
            {
                _envDetectionMaxOmniWindNoise = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    parameterIdentifierProvider.MaximumWindNoiseOmniGainReductionLevel, ParameterPermission.ReadOnly, false);
                _envDetectionMinOmniWindNoise = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    parameterIdentifierProvider.MinimumWindNoiseOmniGainReductionLevel, ParameterPermission.ReadOnly, false);
                _envDetectionMaxDirectionalWindNoise = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    parameterIdentifierProvider.MaximumWindNoiseDirectionalGainReductionLevel, ParameterPermission.ReadOnly, false);
                _envDetectionMinDirectionalWindNoise = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    parameterIdentifierProvider.MinimumWindNoiseDirectionalGainReductionLevel, ParameterPermission.ReadOnly, false);
                _envDetectionMaxMachineNoise = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    parameterIdentifierProvider.MaximumMachineNoiseGainReductionLevel, ParameterPermission.ReadOnly, false);
                _envDetectionMinMachineNoise = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                    parameterIdentifierProvider.MinimumMachineNoiseGainReductionLevel, ParameterPermission.ReadOnly, false);
                // The DTMF identifier is nullable, so this provider is created only when an
                // identifier is supplied, independently of the six gain-reduction providers.
                if (parameterIdentifierProvider.DtmfMinimumWolaMagnitude.HasValue)
                {
                    _dtmfMinimumWolaMagnitude = parameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(
                        parameterIdentifierProvider.DtmfMinimumWolaMagnitude.Value, ParameterPermission.ReadOnly, false);
                }
            }
        }

        /// <summary>
        /// The adjustment properties are get-only and set in the constructor only; each is null
        /// when its position map was not supplied.
        /// </summary>
        public IAdjustment<NoiseAdaptationSwitchingSpeed> WindSwitchingSpeed { get; }

        public IAdjustment<NoiseAdaptationSwitchingSpeed> MachineSwitchingSpeed { get; }

        public IAdjustment<bool> IsWindEarToEarEnabled { get; }

        public IAdjustment<bool> IsMachineEarToEarEnabled { get; }

        public IAdjustment<bool> IsMusicEarToEarEnabled { get; }

        public IAdjustment<bool> IsAdvancedEnvironmentClassificationEarToEarEnabled { get; }

        public IAdjustment<bool> ImuMotionAdaptationEnabled { get; }

        public IAdjustment<bool> IsMotionDetectionSyncEarToEarEnabled { get; }

        /// <summary>
        /// Finds the first preset that listens for movement and has a matching index, and starts
        /// its transaction; if none matches, only the two flags below change. The previous flag
        /// values are captured, so nested transactions unwind correctly. Example: the outer call
        /// has isExternal true and the inner call has false. Ending the inner transaction restores
        /// true/true, and ending the outer one restores false/false.
        /// </summary>
        public IDisposable BeginPresetMovementTransaction(int presetIndex, bool isExternal)
        {
            var presetTransaction = FeaturePresets.OfType<IPresetMovementListenerPreset>()
                .FirstOrDefault(p => p.PresetIndex == presetIndex)?.BeginPresetMovementTransaction();

            var wasPresetMovementInProgress = IsPresetMovementInProgress;
            IsPresetMovementInProgress = true;

            var wasExternal = IsCopyFromExternal;
            IsCopyFromExternal = isExternal;

            // The restore closure ends the preset's own transaction and puts back both saved flags
            // rather than clearing them, so an enclosing transaction keeps its state.
            return new DisposableTransaction(() =>
            {
                presetTransaction?.Dispose();
                IsPresetMovementInProgress = wasPresetMovementInProgress;
                IsCopyFromExternal = wasExternal;
            });
        }

        /// <summary>
        /// Both flags are set only through BeginPresetMovementTransaction and its restore closure.
        /// </summary>
        public bool IsPresetMovementInProgress { get; private set; }
        public bool IsCopyFromExternal { get; private set; }

        /// <summary>
        /// Collects every non-null NoiseReductionModeAdjustment from presets that expose the
        /// internal interface. One shared rule instance is built over all of them, and the private
        /// sync adjustment is made to depend on each one. With no sources, no rule is created.
        /// </summary>
        private void SetupPrivateIsBinauralNoiseReductionSyncEarToEarEnabled()
        {
            var sources = FeaturePresets.OfType<IAdvancedEnvironmentClassificationFeaturePresetInternal>()
                .Select(x => x.NoiseReductionModeAdjustment).Where(x => x != null).ToArray();

            if (sources.Any())
            {
                _privateIsBinauralNoiseReductionSyncE2EEnabledRule =
                    new PrivateIsBinauralNoiseReductionSyncE2EEnabledDependsOnNoiseReductionModeRule(sources);

                foreach (var source in sources)
                {
                    // The subscription returned by DependsOn is discarded here, unlike the
                    // binaural subscriptions, which are kept so they can be disposed.
                    _ = _privateIsBinauralNoiseReductionSyncEarToEarEnabled.DependsOn(source,
                        _privateIsBinauralNoiseReductionSyncE2EEnabledRule);
                }
            }
        }

        /// <summary>
        /// Reapplies the shared rule directly to the private adjustment with no source or event
        /// arguments. It does nothing when setup found no sources or the map was null.
        /// </summary>
        public void UpdatePrivateIsBinauralNoiseReductionSyncEarToEarEnabled()
        {
            _privateIsBinauralNoiseReductionSyncE2EEnabledRule?.Apply(null, null,
                _privateIsBinauralNoiseReductionSyncEarToEarEnabled);
        }

        /// <summary>
        /// Returns false to block mirroring only when IMU motion adaptation becomes true and
        /// pairing is known to be false. If the fitting configuration or its wireless configuration
        /// is missing, the null-conditional yields null. Since null == false is false, mirroring
        /// proceeds. Example: new position true with IsAidPaired false blocks; true with the
        /// configuration missing mirrors; false always mirrors.
        /// </summary>
        private bool InhibitMirroringWhenImuMotionAdaptationEnabledChangesToTrueAndDeviceIsUnpaired(
            IReadOnlyAdjustment<bool> imuMotionAdaptationEnabled,
            PositionChangedEventArgs<bool> newPositionOfImuMotionAdaptationEnabled,
            IAdjustment<bool> isMotionDetectionSyncEarToEarEnabled)
        {
            // The name of the rule "InhibitMirroringWhenImuMotionAdaptationEnabledChangesToTrueAndDeviceIsUnpaired" means that it will inibit
            // if the setting in imuMotionAdaptationEnabled is 1 and the device is unpaired, otherwise it will mirror.
            // This is taffy building: The instance is not paired during this time frame, but we don't want to
            // change the motion detection sync e2e since it already was changed manually. After the fittings
            // are synced, this fitting will be also paired and we want to have a mirroring experience.
            if (newPositionOfImuMotionAdaptationEnabled.NewPosition &&
                (_fittingConfigurationFeature?.WirelessConfiguration?.IsAidPaired() == false))
            {
                return false;
            }

            // mirroring is allowed
            return true;
        }

        /// <summary>
        /// Runs after the optional dependencies are injected. Without a deserialization notifier,
        /// no post-load adjustment happens.
        /// </summary>
        public void OnDependenciesResolved()
        {
            if (_deserializationNotifier is not null)
            {
                _deserializationNotifier.DeserializationCompleted += DeserializationNotifier_DeserializationCompleted;
            }

            // Motion-detection sync mirrors the IMU setting through a conditional rule, and the
            // predicate above can veto an individual change.
            if (IsMotionDetectionSyncEarToEarEnabled is not null && ImuMotionAdaptationEnabled is not null)
            {
                IsMotionDetectionSyncEarToEarEnabled.DependsOn(ImuMotionAdaptationEnabled,
                    ConditionallyAppliedAdjustmentPositionDependencyRule<bool, bool>.Create(
                        MirrorPositionRule<bool>.Common, InhibitMirroringWhenImuMotionAdaptationEnabledChangesToTrueAndDeviceIsUnpaired));
            }
        }

        /// <summary>
        /// After a load, a paired device with AEC ear-to-ear on has that adjustment disabled while
        /// its position stays true. The motion-detection sync is then brought in line with the same
        /// pairing value.
        /// </summary>
        private void DeserializationNotifier_DeserializationCompleted(object sender, EventArgs e)
        {
            bool? isPaired = _fittingConfigurationFeature?.WirelessConfiguration?.IsAidPaired();

            if (IsAdvancedEnvironmentClassificationEarToEarEnabled?.Position == true && isPaired == true)
            {
                IsAdvancedEnvironmentClassificationEarToEarEnabled.Enabled = false;
            }

            SetMotionDetectionSyncEarToEarEnabledPositionIfNeeded(isPaired);
        }

        /// <summary>
        /// Pairing is three-valued. True copies this side's IMU position, but only when the other
        /// side also has an IMU adjustment. False forces sync off. Null, when no configuration is
        /// available, leaves the position untouched.
        /// </summary>
        private void SetMotionDetectionSyncEarToEarEnabledPositionIfNeeded(bool? isPaired)
        {
            if (IsMotionDetectionSyncEarToEarEnabled is not null)
            {
                if (isPaired == true)
                {
                    if (_otherSide?.ImuMotionAdaptationEnabled is not null && ImuMotionAdaptationEnabled is not null)
                    {
                        // e2e + paired will be mirrored
                        IsMotionDetectionSyncEarToEarEnabled.Position = ImuMotionAdaptationEnabled.Position;
                    }
                }
                else if (isPaired == false)
                {
                    // always e2e disabled when unpaired
                    IsMotionDetectionSyncEarToEarEnabled.Position = false;
                }
            }
        }

        /// <summary>
        /// Called once the other ear's feature is injected; with no other side, only the
        /// motion-sync step at the end runs.
        /// </summary>
        void IBinauralDependencyResolutionListener.OnDependenciesResolved()
        {
            if (_otherSide is not null)
            {
                if (_otherSide.IsAdvancedEnvironmentClassificationEarToEarEnabled is not null
                    && IsAdvancedEnvironmentClassificationEarToEarEnabled is not null)
                {
                    // The position is forced to true even though the adjustment may already be
                    // disabled, then it is disabled so the value stays fixed while both sides are
                    // present.
                    IsAdvancedEnvironmentClassificationEarToEarEnabled.SetPositionEvenIfDisabled(true);
                    IsAdvancedEnvironmentClassificationEarToEarEnabled.Enabled = false;
                }

                if (ImuMotionAdaptationEnabled is not null && _otherSide.ImuMotionAdaptationEnabled is not null)
                {
                    // This side's IMU setting mirrors the other side's. The subscription is stored
                    // so that OnBinauralDisconnectReferences can undo it.
                    _binauralSubscriptions.Add(
                        ImuMotionAdaptationEnabled.DependsOn(_otherSide.ImuMotionAdaptationEnabled,
                            MirrorPositionRule<bool>.Common));
                }
            }

            // Runs whether or not the other side was found, using the current pairing state.
            SetMotionDetectionSyncEarToEarEnabledPositionIfNeeded(
                _fittingConfigurationFeature?.WirelessConfiguration?.IsAidPaired());
        }

        /// <summary>
        /// Ends every mirroring link made during binaural resolution. Clearing the list afterwards
        /// keeps a later disconnect from disposing the same subscriptions twice and lets a new
        /// resolution start with an empty list.
        /// </summary>
        public void OnBinauralDisconnectReferences()
        {
            foreach (var disposable in _binauralSubscriptions)
            {
                disposable.Dispose();
            }

            _binauralSubscriptions.Clear();
        }

        /// <summary>
        /// Null when its position map was not supplied; otherwise it is driven by the
        /// noise-reduction-mode rule built in setup.
        /// </summary>
        private readonly IAdjustment<bool> _privateIsBinauralNoiseReductionSyncEarToEarEnabled;
        /// <summary>
        /// Set only when setup finds at least one noise-reduction-mode source, and shared by all of
        /// those dependencies.
        /// </summary>
        private PrivateIsBinauralNoiseReductionSyncE2EEnabledDependsOnNoiseReductionModeRule _privateIsBinauralNoiseReductionSyncE2EEnabledRule;
        /// <summary>
        /// The gain-reduction providers are created read-only in the constructor and are null when
        /// no identifier provider was given.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<double>> _envDetectionMaxOmniWindNoise;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _envDetectionMinOmniWindNoise;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _envDetectionMaxDirectionalWindNoise;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _envDetectionMinDirectionalWindNoise;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _envDetectionMaxMachineNoise;
        private readonly IParameterValueProvider<IReadOnlyList<double>> _envDetectionMinMachineNoise;
        /// <summary>
        /// Null when no identifier provider was given or it had no DTMF identifier.
        /// </summary>
        private readonly IParameterValueProvider<IReadOnlyList<double>> _dtmfMinimumWolaMagnitude;

        /// <summary>
        /// Optional; when absent, every IsAidPaired check yields null, so mirroring is not blocked
        /// and motion sync is left unchanged.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IFittingConfigurationFeature _fittingConfigurationFeature;

        /// <summary>
        /// Filled only during binaural resolution and emptied on disconnect.
        /// </summary>
        private IList<IDisposable> _binauralSubscriptions = new List<IDisposable>();
        /// <summary>
        /// The other ear's instance of this feature; null when no binaural partner is injected.
        /// </summary>
        [NeedsBinauralDependency(Required = false)]
        private readonly IAdvancedEnvironmentClassificationFeature _otherSide;
        
        /// <summary>
        /// Optional; when absent, the post-deserialization step is never subscribed and never runs.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IDeserializationNotifier _deserializationNotifier;
    }
}
