/*
 * Keeps a hearing-aid indicators model consistent by wiring change handlers between public
 * indicators, hidden private volume-control and transmitter indicators, phrase parameters,
 * cue-level tones, user controls and the other ear's feature. The constructor only stores its
 * inputs and re-raises phrase-name parameter changes. Everything else is registered when
 * dependencies resolve: OnDependenciesResolvedInBase first checks that a volume-control feature
 * exists when VC indicators do, then attaches rules in a fixed order.
 * OnBinauralDependenciesResolvedInBase and RegisterBinauralSyncRules add the cross-ear links.
 * Handlers share state through a few fields read at call time: the per-indicator frequency-refresh
 * actions, the collected VC rules, the per-preset environment phrase rules, the restoring-phrases
 * flag and the factory-reset flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;

using CommonData = PRINOZO.Common.ComponentFramework.Data;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    /// <summary>
    /// Extends IndicatorsFeatureBase with rules specific to this indicator set. It also supplies
    /// per-preset phrase names through IIndicatorPhraseNameProvider and exposes a factory-reset
    /// transaction whose flag the memory-change style handler reads.
    /// </summary>
    public class PostNapaIndicatorsFeature : IndicatorsFeatureBase, IIndicatorPhraseNameProvider, IResetToFactorySettingsListener
    {
        /// <summary>
        /// Fixed at true for this variant; no configuration input changes it.
        /// </summary>
        public override bool SupportsInputReferredSpeechIndicators { get => true; }

        /// <summary>
        /// Volume-control scheme selector; may be null. Every registration that depends on it
        /// checks for null first, and SetVolumeControlSchemeAdjustmentState returns early without
        /// it.
        /// </summary>
        public override IAdjustment<IndicatorVolumeControlScheme> VolumeControlSchemeAdjustment { get; }

        /// <summary>
        /// Hidden VC indicators looked up by the string keys "PrivateVCIncrease",
        /// "PrivateVCDecrease", "PrivateVCMax" and "PrivateVCMin"; when null,
        /// RegisterHiddenVcIndicatorsRules registers nothing.
        /// </summary>
        private readonly IReadOnlyDictionary<string, IIndicator> _privateVcIndicators;
        /// <summary>
        /// Hidden transmitter indicators looked up by "PrivateTransmitterMute",
        /// "PrivateTransmitterLowBattery" and "PrivateTransmitterPowerOff"; the constructor
        /// argument defaults to null, which skips transmitter mirroring.
        /// </summary>
        private readonly IReadOnlyDictionary<string, IIndicator> _privateTransmitterIndicators;
        /// <summary>
        /// Pairs of a main VC indicator type and a contextual copy;
        /// RegisterContextualVcIndicatorsRules keeps each copy in step with its main indicator.
        /// </summary>
        private readonly IList<ContextualVolumeControlIndicatorData> _contextualVcIndicators;
        private readonly GlobalPhrasePvps _globalPhrasePvps;
        private readonly CueLevelData _cueLevelData;
        /// <summary>
        /// Built once from the per-indicator tone parameter providers and queried by
        /// GetMaxToneLevel.
        /// </summary>
        private readonly PostNapaMaxToneLevelCalculator _maxToneCalculator;
        /// <summary>
        /// One environment phrase rule per preset index, filled by
        /// RegisterUpdatePhraseByEnvironmentRules. It is read later by RegisterBinauralSyncRules to
        /// link the rule with the other ear and by SettingDefaultIndicatorPhrase.
        /// </summary>
        private readonly IDictionary<int, UpdatePhraseByEnvironmentRule> _updatePhraseByEnvironmentRules = new Dictionary<int, UpdatePhraseByEnvironmentRule>();
        /// <summary>
        /// Stays null unless RegisterEnableMemoryChangeIndicatorsRule finds all of its required
        /// features; the other-side handlers call it afterwards.
        /// </summary>
        private EnableMemoryChangeIndicatorsRule _enableMemoryChangeIndicatorsRule;
        private readonly bool _hasRotaryVolumeControl;
        /// <summary>
        /// When true, and a VCSteps indicator exists, VCSteps is overwritten from PrivateVCIncrease
        /// after each deserialization completes.
        /// </summary>
        private readonly bool _updateStepsIndicatorAfterDeserialization;

        /// <summary>
        /// VC indicator rules collected while registering; the whole list is handed to the
        /// enable-and-default rule built at the end of RegisterVolumeControlIndicatorRules.
        /// </summary>
        private readonly IList<IVolumeControlIndicatorDependsOnVolumeControlFeatureRule> _vcIndicatorDependsOnVcFeatureRules = new List<IVolumeControlIndicatorDependsOnVolumeControlFeatureRule>();
        /// <summary>
        /// Per-indicator frequency refresh actions; AddActionToUpdateFrequencyForPrivateIndicators
        /// chains several actions under one key, and UpdatePrivateIndicatorFrequency runs them.
        /// </summary>
        private readonly IDictionary<IIndicator, Action> _updateFrequencyForPrivateIndicators = new Dictionary<IIndicator, Action>();
        /// <summary>
        /// Built in RegisterUserControlRules, which runs before
        /// RegisterVolumeControlIndicatorRules. The VC rules therefore receive this instance, or
        /// null when user controls or volume control are missing.
        /// </summary>
        private EnableUserControlIndicatorsRule _enableUserControlIndicatorsRule;
        /// <summary>
        /// Built only when RegisterVolumeControlIndicatorRules runs, so RunIndicatorsRules calls it
        /// through a null check.
        /// </summary>
        private VolumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule _volumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule;

        /// <summary>
        /// Each optional dependency is null when absent, and the registration that needs it then
        /// skips itself. The exception is the volume-control feature, whose absence throws when VC
        /// indicators exist.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorSpeechLanguageDataProvider _indicatorSpeechLanguageDataProvider;
        [NeedsDependency(Required = false)]
        private readonly IVoiceLanguageDataProvider _voiceLanguageDataProvider;
        [NeedsDependency(Required = false)]
        private readonly IPresetEnabledFeature _presetEnabledFeature;
        [NeedsDependency(Required = false)]
        private readonly IEmergencyManagementFeature _emergencyManagementFeature;
        [NeedsDependency(Required = false)]
        private readonly ComponentFramework.Data.IPresetConfiguration _presetConfiguration;
        [NeedsDependency(Required = false)]
        private readonly IVolumeControlFeature _volumeControlFeature;
        [NeedsDependency(Required = false)]
        private readonly IDynamicReserveGainAccess _dynamicReserveGainAccess;
        /// <summary>
        /// Not injected: set in the constructor from the logger argument, so it is null when no
        /// logger is passed and every log call uses a null check.
        /// </summary>
        private readonly ICategorizedLogger _logger;
        [NeedsDependency(Required = false)]
        private readonly IEnvironmentNameTranslatorService _environmentNameTranslatorService;

        /// <summary>
        /// The Scheme1 frequency mirror from VCSteps to PrivateVCDecrease. It is kept so the
        /// binaural VCSteps rule can receive it as its rule to ignore; it stays null when either
        /// frequency adjustment is missing.
        /// </summary>
        private MirrorPositionForSpecificSchemeRule<int> _mirrorVcStepsToPrivateVcDecreaseRule;

        /// <summary>
        /// True only while RestoreDisabledIndicatorVoicePhrases runs; phrase handlers pass it to
        /// the phrase parameter rule.
        /// </summary>
        private bool _restoringPhrases;
        private bool _isPiccolo;

        /// <summary>
        /// Stores inputs only; no rule that reads injected dependency fields is attached here,
        /// because those are registered in OnDependenciesResolvedInBase.
        /// </summary>
        public PostNapaIndicatorsFeature(IReadOnlyDictionary<IndicatorEvent, IIndicator> indicators, IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment, IReadOnlyDictionary<string, IIndicator> privateVcIndicators, IList<ContextualVolumeControlIndicatorData> contextualVcIndicators, IAdjustment<IndicatorVolumeControlScheme> volumeControlSchemeAdjustment, IFeaturePresetCollection<IIndicatorsFeaturePreset> featurePresets, GlobalPhrasePvps globalPhrasePvps, CueLevelData cueLevelData, IAdjustment<bool> enableAutomaticLevelChangeAdjustment, IDictionary<IndicatorKey, IList<IParameterValueProvider<CommonData.IAcousticValuePair<CommonData.MultiTone>>>> tonePvps, bool hasRotaryVolumeControl, bool updateStepsIndicatorAfterDeserialization, Logger logger, FirmwareConfigurationVersion firmwareConfigurationVersion, IReadOnlyDictionary<string, IIndicator> privateTransmitterIndicators = null)
            : base(indicators, speechLanguageAdjustment, featurePresets, enableAutomaticLevelChangeAdjustment, firmwareConfigurationVersion)
        {
            _privateVcIndicators = privateVcIndicators;
            _contextualVcIndicators = contextualVcIndicators;
            _globalPhrasePvps = globalPhrasePvps;
            VolumeControlSchemeAdjustment = volumeControlSchemeAdjustment;
            _cueLevelData = cueLevelData;
            _maxToneCalculator = new PostNapaMaxToneLevelCalculator(tonePvps);
            _privateTransmitterIndicators = privateTransmitterIndicators;
            _hasRotaryVolumeControl = hasRotaryVolumeControl;
            _updateStepsIndicatorAfterDeserialization = updateStepsIndicatorAfterDeserialization;
            _logger = logger?.BindCategory(nameof(PostNapaIndicatorsFeature));
            if (_globalPhrasePvps?.PhraseNamePvps != null)
            {
                // The preset index and provider are captured per iteration, so each handler
                // reports its own preset together with that provider's value at the moment it
                // changes.
                foreach (var presetIndex in _globalPhrasePvps.PhraseNamePvps.Keys)
                {
                    var currentPvp = _globalPhrasePvps.PhraseNamePvps[presetIndex];
                    currentPvp.ParameterValueChanged += (sender, args) =>
                    {
                        IndicatorPhraseNameChanged?.Invoke(this, new IndicatorPhraseNameChangedEventArgs(presetIndex, currentPvp.ParameterValue));
                    };
                }
            }
        }

        /// <summary>
        /// The order matters. The dependency check must run first because the hidden and VC
        /// registrations dereference the volume-control feature. User control rules must exist
        /// before RegisterVolumeControlIndicatorRules, which passes
        /// _enableUserControlIndicatorsRule into each VC rule.
        /// </summary>
        protected override void OnDependenciesResolvedInBase()
        {
            ThrowExceptionIfOptionalDependenciesAreMissing();
            RegisterHiddenVcIndicatorsRules();
            RegisterContextualVcIndicatorsRules();
            RegisterPhraseRules();
            RegisterCueLevelRule();
            RegisterEnableStyleBySpeechLanguageRule();
            RegisterUserControlRules();
            RegisterEnableMemoryChangeIndicatorsRule();
            RegisterHiddenTransmitterIndicatorsRules();
            RegisterUpdateDtmfLockLevelRule();
            RegisterUpdateAvailableLanguagesRule();
            if (Indicators.Keys.ContainsAnyVolumeControlIndicators())
            {
                // Because the Scheme Adjustment dependants are not yet available, we must manually disable the Scheme Adjustment
                // Otherwise, the correct behavior is not applied if the scheme adjustment is disabled when deserializing obj2
                // In such a scenario private vc increase and private vc decrease indicator adjustments would not be updated
                // This leads to the hearing aid not starting in this scenario
                SetVolumeControlSchemeAdjustmentState(useOtherSide: false);

                RegisterVolumeControlIndicatorRules();
            }
        }

        /// <summary>
        /// Subscribes to the other ear's user-control events so memory-change and user-control
        /// indicators can react to gesture changes on either side; OnBinauralDisconnectReferences
        /// detaches the same handlers.
        /// </summary>
        protected override void OnBinauralDependenciesResolvedInBase()
        {
            if (OtherSideUserControlsFeature != null)
            {
                OtherSideUserControlsFeature.IntentChanged += OtherSideUserControlIntentChanged;
                OtherSideUserControlsFeature.EarToEarAdjustmentChanged += OtherSideUserControlEarToEarAdjustmentChanged;
            }
        }

        /// <summary>
        /// Runs the base disconnect first, then removes the two handlers added in
        /// OnBinauralDependenciesResolvedInBase.
        /// </summary>
        public override void OnBinauralDisconnectReferences()
        {
            base.OnBinauralDisconnectReferences();
            OtherSideUserControlsFeature.IntentChanged -= OtherSideUserControlIntentChanged;
            OtherSideUserControlsFeature.EarToEarAdjustmentChanged -= OtherSideUserControlEarToEarAdjustmentChanged;
        }

        /// <summary>
        /// Enforces the rule that any VC indicator requires IVolumeControlFeature; the later VC
        /// registrations use it without checking for null.
        /// </summary>
        private void ThrowExceptionIfOptionalDependenciesAreMissing()
        {
            if (Indicators.Keys.ContainsAnyVolumeControlIndicators() && _volumeControlFeature == null)
            {
                throw new InvalidOperationException($"Since VC indicators are in use, {nameof(PostNapaIndicatorsFeature)} is missing a dependency for {nameof(IVolumeControlFeature)}.");
            }
        }

        /// <summary>
        /// Links public VC indicators to their private copies. Max and min are handled first
        /// because they need only their own keys. The rest requires a scheme adjustment plus both
        /// private increase and decrease. Under Scheme2 the increase and decrease indicators mirror
        /// one to one; under Scheme1 VCSteps drives both private indicators.
        /// </summary>
        private void RegisterHiddenVcIndicatorsRules()
        {
            if (_privateVcIndicators == null)
            {
                return;
            }

            RegisterHiddenVcMaxIndicatorsRules();
            RegisterHiddenVcMinIndicatorsRules();

            // Returns early, still after the max and min rules, when scheme-dependent mirroring
            // cannot be set up.
            if (VolumeControlSchemeAdjustment == null
                || !_privateVcIndicators.TryGetValue("PrivateVCIncrease", out var privateVCIncrease)
                || !_privateVcIndicators.TryGetValue("PrivateVCDecrease", out var privateVCDecrease))
            {
                return;
            }

            if (Indicators.TryGetValue(IndicatorEvent.VCIncrease, out var vcIncrease))
            {
                // The discard out parameter drops the returned frequency rule; only the
                // VCSteps-to-decrease rule is kept.
                MirrorIndicatorPositionsForSpecificScheme(vcIncrease, privateVCIncrease, IndicatorVolumeControlScheme.Scheme2, out var _);
            }

            if (Indicators.TryGetValue(IndicatorEvent.VCDecrease, out var vcDecrease))
            {
                MirrorIndicatorPositionsForSpecificScheme(vcDecrease, privateVCDecrease, IndicatorVolumeControlScheme.Scheme2, out var _);
            }

            if (Indicators.TryGetValue(IndicatorEvent.VCSteps, out var vcSteps))
            {
                MirrorIndicatorPositionsForSpecificScheme(vcSteps, privateVCIncrease, IndicatorVolumeControlScheme.Scheme1, out var _);
                // Stored so RegisterBinauralVolumeControlIndicatorRulesForDifferentSchemes can
                // pass it as the rule to ignore for VCSteps.
                MirrorIndicatorPositionsForSpecificScheme(vcSteps, privateVCDecrease, IndicatorVolumeControlScheme.Scheme1, out _mirrorVcStepsToPrivateVcDecreaseRule);

                // Subscribed only when VCSteps exists, because the handler copies into VCSteps.
                if (_updateStepsIndicatorAfterDeserialization)
                {
                    _deserializationNotifier.DeserializationCompleted += DeserializationCompleted_SyncPublicVcStepsWithPrivateIndicators;
                }
            }

            // A scheme change re-applies the scheme rule to both private indicators, passing along
            // whether the change comes from deserialization.
            VolumeControlSchemeAdjustment.PositionChanged += (sender, args) =>
                VolumeControlSchemeRule.Apply(args.IsDeserializing, this, privateVCIncrease, privateVCDecrease, _volumeControlFeature);

            // Feeds the reverse direction: a style change on PrivateVCIncrease hands the new style
            // and the deserialization flag to the rule that may set the scheme adjustment.
            privateVCIncrease.IndicatorStyle.PositionChanged += (sender, args) =>
                SetVolumeControlSchemeOnDeserializationRule.Apply(args.IsDeserializing, args.NewPosition, VolumeControlSchemeAdjustment);
        }

        /// <summary>
        /// Keeps PrivateVCMax derived from VCMax, VCIncrease (optional, passed as null when
        /// absent), reserve gain, step size and scheme. The rule's Apply takes the deserialization
        /// flag and three flags choosing integral, non-integral and level properties. Feature-wide
        /// changes recompute all three; each indicator property recomputes only its own group.
        /// </summary>
        private void RegisterHiddenVcMaxIndicatorsRules()
        {
            if (!_privateVcIndicators.TryGetValue("PrivateVCMax", out var privateVCMax)
                || !Indicators.TryGetValue(IndicatorEvent.VCMax, out var vcMax))
            {
                return;
            }

            // The result is deliberately not checked; a missing VCIncrease leaves vcIncrease null,
            // and the handlers below are skipped.
            Indicators.TryGetValue(IndicatorEvent.VCIncrease, out var vcIncrease);

            var rule = new SetPrivateVcMaxIndicatorRule(privateVCMax, _volumeControlFeature, vcMax, vcIncrease, this);

            if (_volumeControlFeature.ReserveGain != null)
            {
                _volumeControlFeature.ReserveGain.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, true, true, true);
            }

            if (_volumeControlFeature.StepSize != null)
            {
                _volumeControlFeature.StepSize.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, true, true, true);
            }

            if (VolumeControlSchemeAdjustment != null)
            {
                VolumeControlSchemeAdjustment.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, true, true, true);
            }

            vcMax.Enabled.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, integralProperties: true, nonIntegralProperties: false, levelProperty: false);

            vcMax.Frequency.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: true, levelProperty: false);

            vcMax.Level.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: false, levelProperty: true);

            // A style change recomputes none of the three property groups and only passes the
            // deserialization flag to the rule.
            vcMax.IndicatorStyle.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, false, false, false);

            // Refresh action outside deserialization that recomputes only non-integral properties;
            // registered under VCMax and run by UpdatePrivateIndicatorFrequency.
            AddActionToUpdateFrequencyForPrivateIndicators(vcMax, () => rule.Apply(false, false, true, false));

            if (vcIncrease != null)
            {
                vcIncrease.Enabled.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, integralProperties: true, nonIntegralProperties: false, levelProperty: false);

                vcIncrease.Frequency.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: true, levelProperty: false);

                vcIncrease.Level.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: false, levelProperty: true);
            }

            // Once deserialization completes, the rule writes back to the public indicators,
            // because changes during deserialization only reached the rule with the deserializing
            // flag set.
            _deserializationNotifier.DeserializationCompleted += (sender, args) => rule.UpdatePublicIndicators();
        }

        /// <summary>
        /// Same pattern as the max registration, with VCMin, the optional VCDecrease and the
        /// attenuation limit taking the places of VCMax, VCIncrease and reserve gain.
        /// </summary>
        private void RegisterHiddenVcMinIndicatorsRules()
        {
            if (!_privateVcIndicators.TryGetValue("PrivateVCMin", out var privateVCMin)
                || !Indicators.TryGetValue(IndicatorEvent.VCMin, out var vcMin))
            {
                return;
            }

            Indicators.TryGetValue(IndicatorEvent.VCDecrease, out var vcDecrease);

            var rule = new SetPrivateVcMinIndicatorRule(privateVCMin, _volumeControlFeature, vcMin, vcDecrease, this);

            if (_volumeControlFeature.AttenuationLimit != null)
            {
                _volumeControlFeature.AttenuationLimit.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, true, true, true);
            }

            if (_volumeControlFeature.StepSize != null)
            {
                _volumeControlFeature.StepSize.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, true, true, true);
            }

            if (VolumeControlSchemeAdjustment != null)
            {
                VolumeControlSchemeAdjustment.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, true, true, true);
            }

            vcMin.Enabled.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, integralProperties: true, nonIntegralProperties: false, levelProperty: false);

            vcMin.Frequency.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: true, levelProperty: false);

            vcMin.Level.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: false, levelProperty: true);

            vcMin.IndicatorStyle.PositionChanged += (sender, args) =>
                rule.Apply(args.IsDeserializing, false, false, false);

            // The refresh action is keyed on VCMin and chained after any action already stored for
            // it.
            AddActionToUpdateFrequencyForPrivateIndicators(vcMin, () => rule.Apply(false, false, true, false));

            if (vcDecrease != null)
            {
                vcDecrease.Enabled.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, integralProperties: true, nonIntegralProperties: false, levelProperty: false);

                vcDecrease.Frequency.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: true, levelProperty: false);

                vcDecrease.Level.PositionChanged += (sender, args) =>
                    rule.Apply(args.IsDeserializing, integralProperties: false, nonIntegralProperties: false, levelProperty: true);
            }

            _deserializationNotifier.DeserializationCompleted += (sender, args) => rule.UpdatePublicIndicators();
        }

        /// <summary>
        /// For each contextual entry whose main indicator exists, any change of Enabled, Frequency
        /// or Level re-runs the full mirror rule. A property pair gets a subscription only when
        /// both sides have it; entries with a missing main indicator are skipped.
        /// </summary>
        private void RegisterContextualVcIndicatorsRules()
        {
            if (_contextualVcIndicators == null)
            {
                return;
            }

            foreach (var contextualVcIndicatorData in _contextualVcIndicators)
            {
                var indicatorType = contextualVcIndicatorData.MainVolumeControlIndicatorType;
                var contextualVcIndicator = contextualVcIndicatorData.ContextualVolumeControlIndicator;

                if (Indicators.TryGetValue(indicatorType, out var mainVcIndicator))
                {
                    if ((mainVcIndicator.Enabled != null) && (contextualVcIndicator.Enabled != null))
                    {
                        mainVcIndicator.Enabled.PositionChanged += (sender, args) =>
                            ContextualVolumeControlIndicatorMirrorRule.Apply(mainVcIndicator, contextualVcIndicator);
                    }
                    if ((mainVcIndicator.Frequency != null) && (contextualVcIndicator.Frequency != null))
                    {
                        mainVcIndicator.Frequency.PositionChanged += (sender, args) =>
                            ContextualVolumeControlIndicatorMirrorRule.Apply(mainVcIndicator, contextualVcIndicator);
                    }
                    if ((mainVcIndicator.Level != null) && (contextualVcIndicator.Level != null))
                    {
                        mainVcIndicator.Level.PositionChanged += (sender, args) =>
                            ContextualVolumeControlIndicatorMirrorRule.Apply(mainVcIndicator, contextualVcIndicator);
                    }
                }
            }
        }

        /// <summary>
        /// Copies PrivateVCIncrease onto VCSteps after deserialization. Enabling comes first and
        /// disabling comes last, so the four value copies happen while VCSteps is enabled or before
        /// it is disabled. Example: private Enabled false and Frequency 3 sets VCSteps' frequency
        /// to 3 first and only then disables it. When the private Enabled is null, neither enable
        /// step runs.
        /// </summary>
        private void DeserializationCompleted_SyncPublicVcStepsWithPrivateIndicators(object sender, EventArgs e)
        {
            if (!Indicators.TryGetValue(IndicatorEvent.VCSteps, out var vcSteps)
                || !_privateVcIndicators.TryGetValue("PrivateVCIncrease", out var privateVcIncrease))
            {
                return;
            }

            // Copying the enabled state up front applies only when the private indicator is
            // enabled; a null or false Enabled skips it.
            if (privateVcIncrease.Enabled?.Position ?? false)
            {
                vcSteps.Enabled?.TrySetPosition(privateVcIncrease.Enabled.Position);
            }
            if (privateVcIncrease.Frequency != null)
            {
                vcSteps.Frequency?.TrySetPosition(privateVcIncrease.Frequency.Position);
            }
            if (privateVcIncrease.IndicatorStyle != null)
            {
                vcSteps.IndicatorStyle?.TrySetPosition(privateVcIncrease.IndicatorStyle.Position);
            }
            if (privateVcIncrease.Level != null)
            {
                vcSteps.Level?.TrySetPosition(privateVcIncrease.Level.Position);
            }
            if (privateVcIncrease.PreCueEnabled != null)
            {
                vcSteps.PreCueEnabled?.TrySetPosition(privateVcIncrease.PreCueEnabled.Position);
            }
            // The disabled case is copied after all other properties.
            if (privateVcIncrease.Enabled?.Position == false)
            {
                vcSteps.Enabled?.TrySetPosition(privateVcIncrease.Enabled.Position);
            }
        }

        /// <summary>
        /// Maps the three transmitter events to their private indicators by name and returns null
        /// for any other event or a missing key.
        /// </summary>
        public override IIndicator GetTransmitterIndicator(IndicatorEvent indicator)
        {
            if (indicator == IndicatorEvent.Mute)
            {
                _privateTransmitterIndicators.TryGetValue("PrivateTransmitterMute", out var indicatorForEvent);
                return indicatorForEvent;
            }

            if (indicator == IndicatorEvent.LowBattery)
            {
                _privateTransmitterIndicators.TryGetValue("PrivateTransmitterLowBattery", out var indicatorForAfh);
                return indicatorForAfh;
            }

            if (indicator == IndicatorEvent.PowerOff)
            {
                _privateTransmitterIndicators.TryGetValue("PrivateTransmitterPowerOff", out var indicatorForAfh);
                return indicatorForAfh;
            }

            return null;
        }

        /// <summary>
        /// Mirrors low-battery, power-off and mute from the public indicators into the private
        /// transmitter indicators. Each pair is linked only when both entries exist.
        /// </summary>
        private void RegisterHiddenTransmitterIndicatorsRules()
        {
            if (_privateTransmitterIndicators == null)
            {
                return;
            }

            if (_privateTransmitterIndicators.TryGetValue("PrivateTransmitterLowBattery", out var privateTransmitterLowBatteryIndicator)
                && Indicators.TryGetValue(IndicatorEvent.LowBattery, out var lowBatteryIndicator))
            {
                MirrorIndicatorPositions(lowBatteryIndicator, privateTransmitterLowBatteryIndicator);
            }

            if (_privateTransmitterIndicators.TryGetValue("PrivateTransmitterPowerOff", out var privateTransmitterPowerOffIndicator)
                && Indicators.TryGetValue(IndicatorEvent.PowerOff, out var powerOffIndicator))
            {
                MirrorIndicatorPositions(powerOffIndicator, privateTransmitterPowerOffIndicator);
            }

            if (_privateTransmitterIndicators.TryGetValue("PrivateTransmitterMute", out var privateTransmitterMuteIndicator)
                && Indicators.TryGetValue(IndicatorEvent.Mute, out var muteIndicator))
            {
                MirrorIndicatorPositions(muteIndicator, privateTransmitterMuteIndicator);
            }
        }

        /// <summary>
        /// Makes each property of the affected indicator follow the same property on the changing
        /// one. A property missing on either side is skipped. Values that arrive during
        /// deserialization are ignored, so each side keeps its own stored value.
        /// </summary>
        private static void MirrorIndicatorPositions(IIndicator changingIndicator, IIndicator affectedIndicator)
        {
            if (changingIndicator.Frequency != null)
            {
                affectedIndicator.Frequency?.DependsOn(changingIndicator.Frequency, MirrorPositionRule<int>.Common.IgnoreWhenDeserializing());
            }
            if (changingIndicator.Enabled != null)
            {
                affectedIndicator.Enabled?.DependsOn(changingIndicator.Enabled, MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing());
            }
            if (changingIndicator.IndicatorStyle != null)
            {
                affectedIndicator.IndicatorStyle?.DependsOn(changingIndicator.IndicatorStyle, MirrorPositionRule<IndicatorStyle>.Common.IgnoreWhenDeserializing());
            }
            if (changingIndicator.Level != null)
            {
                affectedIndicator.Level?.DependsOn(changingIndicator.Level, MirrorPositionRule<int>.Common.IgnoreWhenDeserializing());
            }
            if (changingIndicator.PreCueEnabled != null)
            {
                affectedIndicator.PreCueEnabled?.DependsOn(changingIndicator.PreCueEnabled, MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing());
            }
        }

        /// <summary>
        /// Like MirrorIndicatorPositions, but each link copies only while the scheme adjustment is
        /// at the given scheme. Frequency gets extra handling: it needs both sides, registers a
        /// refresh action and is returned through the out parameter, which is otherwise null.
        /// </summary>
        private void MirrorIndicatorPositionsForSpecificScheme(IIndicator changingIndicator, IIndicator affectedIndicator, IndicatorVolumeControlScheme scheme, out MirrorPositionForSpecificSchemeRule<int> mirrorFrequencyRule)
        {
            mirrorFrequencyRule = null;

            if (changingIndicator.Frequency != null && affectedIndicator.Frequency != null)
            {
                var rule = new MirrorPositionForSpecificSchemeRule<int>(VolumeControlSchemeAdjustment, scheme);
                affectedIndicator.Frequency.DependsOn(changingIndicator.Frequency, rule);
                AddActionToUpdateFrequencyForPrivateIndicators(changingIndicator, () =>
                {
                    var position = changingIndicator.Frequency.Position;
                    // Replays the current frequency as a non-deserializing change from the value
                    // to itself. Example: a changing frequency of 5 applies the rule with old 5
                    // and new 5 to the affected frequency, so a scheme switch can be caught up
                    // without an actual value change.
                    rule.Apply(changingIndicator.Frequency, new PositionChangedEventArgs<int>(position, position, false), affectedIndicator.Frequency);
                });
                mirrorFrequencyRule = rule;
            }
            // Only the changing side is checked here; the affected side's Enabled is checked by
            // the null-conditional call.
            if (changingIndicator.Enabled != null)
            {
                affectedIndicator.Enabled?.DependsOn(
                    changingIndicator.Enabled,
                    new MirrorPositionForSpecificSchemeRule<bool>(VolumeControlSchemeAdjustment, scheme));
            }
            if (changingIndicator.IndicatorStyle != null)
            {
                affectedIndicator.IndicatorStyle?.DependsOn(
                    changingIndicator.IndicatorStyle,
                    new MirrorPositionForSpecificSchemeRule<IndicatorStyle>(VolumeControlSchemeAdjustment, scheme));
            }
            if (changingIndicator.Level != null)
            {
                affectedIndicator.Level?.DependsOn(
                    changingIndicator.Level,
                    new MirrorPositionForSpecificSchemeRule<int>(VolumeControlSchemeAdjustment, scheme));
            }
            if (changingIndicator.PreCueEnabled != null)
            {
                affectedIndicator.PreCueEnabled?.DependsOn(
                    changingIndicator.PreCueEnabled,
                    new MirrorPositionForSpecificSchemeRule<bool>(VolumeControlSchemeAdjustment, scheme));
            }
        }

        /// <summary>
        /// Phrase rules need the speech language data provider, the phrase id parameter and the
        /// environments feature. A missing one logs its own message, so several messages can appear
        /// for one early return. One UpdatePhraseParametersRule instance serves every preset; each
        /// preset with a memory-change phrase gets handlers for phrase, style, environment and end
        /// of deserialization.
        /// </summary>
        private void RegisterPhraseRules()
        {
            if (_indicatorSpeechLanguageDataProvider == null
                || _globalPhrasePvps?.PhraseIdPvp == null
                || _environmentsFeature == null)
            {
                if (_indicatorSpeechLanguageDataProvider == null)
                {
                    _logger?.Info("Voice language data provider does not exist. Phrase rules are not registered");
                }

                if (_globalPhrasePvps?.PhraseIdPvp == null)
                {
                    _logger?.Info("Phrase Id parameter does not exist. Phrase rules are not registered");
                }

                if (_environmentsFeature == null)
                {
                    _logger?.Info("Environments feature does not exist. Phrase rules are not registered");
                }
                return;
            }

            // Registered before the per-preset handlers so phrase id changes are routed from the
            // start.
            RegisterPhraseDeserializationRule();
            var updatePvpsRule = new UpdatePhraseParametersRule(_indicatorSpeechLanguageDataProvider, _voiceLanguageDataProvider, _globalPhrasePvps, _environmentsFeature, _environmentNameTranslatorService, SpeechLanguageAdjustment, _presetConfiguration);

            foreach (var preset in FeaturePresets)
            {
                // Presets without a memory-change indicator, or whose indicator has no phrase
                // adjustment, get no phrase handlers.
                if (preset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var memoryChangeIndicator)
                    && memoryChangeIndicator.IndicatorPhrase != null)
                {
                    memoryChangeIndicator.IndicatorPhrase.PositionChanged += (sender, args) =>
                        updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, preset.PresetIndex, args.IsDeserializing, IsPresetMovementInProgress, _restoringPhrases);

                    // Chooses the tone or speech parameter update from the style's position after
                    // the change.
                    memoryChangeIndicator.IndicatorStyle.PositionChanged += (sender, args) =>
                    {
                        if (memoryChangeIndicator.IndicatorStyle.Position == IndicatorStyle.Tone)
                        {
                            updatePvpsRule.ApplyForToneIndicators(memoryChangeIndicator, preset.PresetIndex, args.IsDeserializing, IsPresetMovementInProgress, false);
                        }
                        else
                        {
                            // Unlike the phrase handler, which passes _restoringPhrases, this
                            // passes true except while a factory-reset transaction is open.
                            updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, preset.PresetIndex, args.IsDeserializing, IsPresetMovementInProgress, !IsResetToFactorySettingsInProgress);
                        }
                    };
                    RegisterUpdatePhraseByEnvironmentRules(memoryChangeIndicator, preset.PresetIndex, updatePvpsRule);

                    // After deserialization the speech update is re-run with the deserializing
                    // flag false, because updates made during deserialization carried it set.
                    _deserializationNotifier.DeserializationCompleted += (sender, args) =>
                        updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, preset.PresetIndex, false, IsPresetMovementInProgress, _restoringPhrases);
                }
            }
            // Attached after the per-preset speech-language handlers. It updates indicators
            // outside memory change and reports whether an emergency management feature is
            // present.
            SpeechLanguageAdjustment.PositionChanged += (sender, args) =>
                updatePvpsRule.ApplyForNonMemoryIndicators(this, _emergencyManagementFeature != null, args.IsDeserializing, IsPresetMovementInProgress, _isPiccolo);
        }

        /// <summary>
        /// Any change of the phrase id parameter is passed, with its event arguments, to the
        /// deserialization phrase rule.
        /// </summary>
        private void RegisterPhraseDeserializationRule()
        {
            var deserializeRule = new UpdatePhraseOnDeserializationRule(_indicatorSpeechLanguageDataProvider, this, _globalPhrasePvps.PhraseIdPvp, _logger);
            _globalPhrasePvps.PhraseIdPvp.ParameterValueChanged += (properPhraseVm, args) => deserializeRule.Apply(args);
        }

        /// <summary>
        /// Builds one environment phrase rule for a preset from that preset's environment
        /// adjustment and stores it, replacing any earlier rule for the same index. Environment and
        /// speech-language changes run this rule and then refresh the phrase parameters. The
        /// memory-change style also depends on the environment.
        /// </summary>
        private void RegisterUpdatePhraseByEnvironmentRules(IIndicator memoryChangeIndicator, int presetIndex, UpdatePhraseParametersRule updatePvpsRule)
        {
            var environmentAdjustment = _environmentsFeature.FeaturePresets[presetIndex].Environment;
            var environmentRule = new UpdatePhraseByEnvironmentRule(presetIndex,
                                                                    _indicatorSpeechLanguageDataProvider, memoryChangeIndicator,
                                                                    environmentAdjustment, SpeechLanguageAdjustment,
                                                                    _globalPhrasePvps.PhraseNamePvps, _isPiccolo);
            environmentAdjustment.PositionChanged += (sender, args) =>
            {
                // The first argument is true for a preset move or any change outside
                // deserialization. Example: a plain deserialization with no preset move passes
                // false. The second argument reports whether the previous environment was
                // telephone-related.
                environmentRule.Apply(IsPresetMovementInProgress || !args.IsDeserializing, args.OldPosition.IsTelephoneRelatedEnvironment);
                updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, presetIndex, args.IsDeserializing, IsPresetMovementInProgress, _restoringPhrases);
            };
            SpeechLanguageAdjustment.PositionChanged += (sender, args) =>
            {
                // The first argument is true only when the language changes away from None; the
                // second is always false here.
                environmentRule.Apply(args.OldPosition == IndicatorSpeechLanguage.None, false);
                if (memoryChangeIndicator.IndicatorStyle.Position == IndicatorStyle.Tone)
                {
                    updatePvpsRule.ApplyForToneIndicators(memoryChangeIndicator, presetIndex, args.IsDeserializing, IsPresetMovementInProgress, false);
                }
                else
                {
                    // Unlike the environment handler, this speech update always passes true as the
                    // last argument.
                    updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, presetIndex, args.IsDeserializing, IsPresetMovementInProgress, true);
                }
            };

            _updatePhraseByEnvironmentRules[presetIndex] = environmentRule;
            memoryChangeIndicator.IndicatorStyle.DependsOn(environmentAdjustment, EnablePhraseStyleByEnvironmentRule.Common);
        }

        /// <summary>
        /// Nothing is registered without cue level data; otherwise each speech-capable indicator
        /// event is tried with its own tone parameter providers.
        /// </summary>
        private void RegisterCueLevelRule()
        {
            if (_cueLevelData == null)
            {
                return;
            }

            foreach (var indicator in IndicatorEvent.IndicatorsWithSpeechStyle)
            {
                TryRegisteringCueLevelRules(indicator, _cueLevelData.GetCueLevelTonePvps(indicator));
            }
        }

        /// <summary>
        /// Memory change is handled per preset, using the preset's tone list instead of the pvps
        /// argument, and presets with an empty list are skipped. For any other event, the global
        /// indicator's Level and PreCueEnabled changes both run the cue level rule. Events without
        /// a matching indicator are skipped.
        /// </summary>
        private void TryRegisteringCueLevelRules(IndicatorEvent indicatorEvent, IReadOnlyList<IParameterValueProvider<CommonData.IAcousticValuePair<CommonData.MultiTone>>> pvps)
        {
            if (indicatorEvent == IndicatorEvent.MemoryChange)
            {
                foreach (var kvp in _cueLevelData.PerPresetMemoryChangeTonePvps)
                {
                    if (kvp.Value.Count == 0)
                    {
                        continue;
                    }

                    if (FeaturePresets[kvp.Key].Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var memoryChangeIndicator))
                    {
                        // The tone list is looked up by preset key each time the handler runs, not
                        // captured, so it reflects the dictionary contents at that moment.
                        memoryChangeIndicator.Level.PositionChanged += (sender, args) => UpdateCueLevelRule
                            .Apply(args.IsDeserializing, this, memoryChangeIndicator, _cueLevelData.PerPresetMemoryChangeTonePvps[kvp.Key], _cueLevelData, memoryChangeIndicator.Level, memoryChangeIndicator.PreCueEnabled);

                        memoryChangeIndicator.PreCueEnabled.PositionChanged += (sender, args) => UpdateCueLevelRule
                            .Apply(args.IsDeserializing, this, memoryChangeIndicator, _cueLevelData.PerPresetMemoryChangeTonePvps[kvp.Key], _cueLevelData, memoryChangeIndicator.Level, memoryChangeIndicator.PreCueEnabled);
                    }
                }
            }
            else if (Indicators.TryGetValue(indicatorEvent, out var indicatorWithPreCue))
            {
                indicatorWithPreCue.Level.PositionChanged += (sender, args) => UpdateCueLevelRule
                    .Apply(args.IsDeserializing, this, indicatorWithPreCue, pvps, _cueLevelData, indicatorWithPreCue.Level, indicatorWithPreCue.PreCueEnabled);

                indicatorWithPreCue.PreCueEnabled.PositionChanged += (sender, args) => UpdateCueLevelRule
                    .Apply(args.IsDeserializing, this, indicatorWithPreCue, pvps, _cueLevelData, indicatorWithPreCue.Level, indicatorWithPreCue.PreCueEnabled);
            }
        }

        /// <summary>
        /// Every indicator that offers both speech and tone styles makes its style depend on the
        /// speech language; indicators without a style adjustment are skipped.
        /// </summary>
        private void RegisterEnableStyleBySpeechLanguageRule()
        {
            foreach (var indicator in AllIndicators.Where(x => x.IndicatorType.HasSpeechAndToneStyles(_isPiccolo)))
            {
                indicator.IndicatorStyle?.DependsOn(SpeechLanguageAdjustment, new EnableStyleBySpeechLanguageRule(indicator, this));
            }
        }

        /// <summary>
        /// After the initial deserialization completes with the speech language set to None, every
        /// indicator still on Speech style is passed to the style rule with its default tone level.
        /// Here the both-styles check is called with a literal false.
        /// </summary>
        protected override void InitialDeserializationTransactionCompleted()
        {
            base.InitialDeserializationTransactionCompleted();
            if (IsInitialDeserializationCompleted && SpeechLanguageAdjustment?.Position == IndicatorSpeechLanguage.None)
            {
                foreach (var speechIndicator in AllIndicators.Where(x => x.IndicatorStyle?.Position == IndicatorStyle.Speech && x.IndicatorType.HasSpeechAndToneStyles(isPiccolo: false)))
                {
                    EnableStyleBySpeechLanguageRule.UpdateIndicatorStyleAdjustment(SpeechLanguageAdjustment.Position, speechIndicator, GetDefaultLevels(speechIndicator).ToneLevel);
                }
            }
        }

        /// <summary>
        /// The key combines the indicator type and preset index (null for global indicators), and
        /// the calculator also receives the receiver and acoustic plumbing data held by the base.
        /// </summary>
        protected override int GetMaxToneLevel(IIndicator indicator, int? presetIndex)
        {
            return _maxToneCalculator.GetMaxToneLevel(new IndicatorKey(indicator.IndicatorType, presetIndex), _receiverData, _acousticPlumbingData);
        }

        /// <summary>
        /// Adds cross-ear links after the base ones. It adds VC frequency mirrors for different
        /// schemes, attaches the environment phrase rule and the other ear's environment to the
        /// preset's phrase mirror rule, and mirrors the scheme when the aid is
        /// Bluetooth-controlled. Memory-change enabling is mirrored for auto-streaming and mobile
        /// presets. New dependencies are collected in BinauralAdjustmentDependencies.
        /// </summary>
        protected override void RegisterBinauralSyncRules(IReadOnlyDictionary<IndicatorEvent, IIndicator> thisSideIndicators, IReadOnlyDictionary<IndicatorEvent, IIndicator> otherSideIndicators, int? presetIndex)
        {
            base.RegisterBinauralSyncRules(thisSideIndicators, otherSideIndicators, presetIndex);

            RegisterBinauralVolumeControlIndicatorRulesForDifferentSchemes();

            // Linking is done only for a preset index that has both a phrase mirror rule and an
            // environment phrase rule.
            if (presetIndex != null && IndicatorPhraseMirrorRules.ContainsKey(presetIndex.Value)
                && _updatePhraseByEnvironmentRules.ContainsKey(presetIndex.Value))
            {
                IndicatorPhraseMirrorRules[presetIndex.Value].UpdatePhraseByEnvironmentRule = _updatePhraseByEnvironmentRules[presetIndex.Value];
                _updatePhraseByEnvironmentRules[presetIndex.Value].OtherSideEnvironmentAdjustment = _otherSideEnvironmentsFeature.FeaturePresets[presetIndex.Value].Environment;
            }

            if (AidCanBeControlledByBluetooth)
            {
                var otherSideSchemeAdjustment = OtherSideIndicatorsFeature?.VolumeControlSchemeAdjustment;
                if (otherSideSchemeAdjustment != null)
                {
                    // The scheme follows the other ear's scheme, except during deserialization or
                    // while this scheme adjustment is disabled.
                    BinauralAdjustmentDependencies.Add(
                        VolumeControlSchemeAdjustment?.DependsOn(
                            otherSideSchemeAdjustment,
                            MirrorPositionRule<IndicatorVolumeControlScheme>.Common
                                .IgnoreWhenDeserializing()
                                .IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }

            if (AidCanBeControlledByBluetooth)
            {
                if (VolumeControlSchemeAdjustment?.Enabled ?? false)
                {
                    // Re-evaluated against the other ear's capability. Example: when the other
                    // side has a rotary control, its CanChangeVolumeControlSchemeAdjustment is
                    // false, so this side's scheme is set to Scheme1 and disabled.
                    SetVolumeControlSchemeAdjustmentState(useOtherSide: true);
                }
            }

            if (OtherSideIndicatorsFeature == null || _presetConfiguration == null)
            {
                return;
            }

            // Only presets listed as auto-streaming or mobile get memory-change enabling mirrored
            // from the other ear, and only when the other ear has that preset and both have a
            // memory-change indicator.
            var allIndicatorsPresets = FeaturePresets.Where(p => _presetConfiguration.AutoStreamingPresets.Contains(p.PresetIndex)
                                                              || _presetConfiguration.MobilePresets.Contains(p.PresetIndex));
            foreach (var memoryRole in allIndicatorsPresets)
            {
                if (OtherSideIndicatorsFeature.FeaturePresets.PresetIndexes.Contains(memoryRole.PresetIndex)
                    && memoryRole.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var startPresetMemoryIndicator)
                    && OtherSideIndicatorsFeature.FeaturePresets[memoryRole.PresetIndex].Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var startPresetOtherSideMemoryIndicator))
                {
                    BinauralAdjustmentDependencies.Add(startPresetMemoryIndicator.Enabled
                        .DependsOn(startPresetOtherSideMemoryIndicator.Enabled,
                            MirrorPositionRule<bool>.Common
                                .IgnoreWhenDeserializing()
                                .IgnoreWhenAffectedAdjustmentDisabled()));
                }
            }
        }

        /// <summary>
        /// Used only when the aid is not Bluetooth-controlled and both ears have a scheme
        /// adjustment. The public frequency follows the private one when the two ears run different
        /// schemes: VCIncrease and VCDecrease with this side on Scheme2 and the other on Scheme1,
        /// and VCSteps the other way round.
        /// </summary>
        private void RegisterBinauralVolumeControlIndicatorRulesForDifferentSchemes()
        {
            if (AidCanBeControlledByBluetooth || VolumeControlSchemeAdjustment == null || OtherSideIndicatorsFeature?.VolumeControlSchemeAdjustment == null)
            {
                return;
            }

            if (Indicators.TryGetValue(IndicatorEvent.VCIncrease, out var vcIncreaseIndicator)
                && Indicators.TryGetValue(new IndicatorEvent("PrivateVCIncrease"), out var privateVcIncreaseIndicator)
                && privateVcIncreaseIndicator.Frequency != null
                && vcIncreaseIndicator.Frequency != null)
            {
                var mirrorFrequencyRule = new MirrorPositionForExpectedSchemesRule<int>(
                    VolumeControlSchemeAdjustment, IndicatorVolumeControlScheme.Scheme2,
                    OtherSideIndicatorsFeature.VolumeControlSchemeAdjustment, IndicatorVolumeControlScheme.Scheme1,
                    ruleToIgnore: null);

                vcIncreaseIndicator.Frequency.DependsOn(privateVcIncreaseIndicator.Frequency, mirrorFrequencyRule);
            }

            if (Indicators.TryGetValue(IndicatorEvent.VCDecrease, out var vcDecreaseIndicator)
                && Indicators.TryGetValue(new IndicatorEvent("PrivateVCDecrease"), out var privateVcDecreaseIndicator)
                && privateVcDecreaseIndicator.Frequency != null
                && vcDecreaseIndicator.Frequency != null)
            {
                var mirrorFrequencyRule = new MirrorPositionForExpectedSchemesRule<int>(
                    VolumeControlSchemeAdjustment, IndicatorVolumeControlScheme.Scheme2,
                    OtherSideIndicatorsFeature.VolumeControlSchemeAdjustment, IndicatorVolumeControlScheme.Scheme1,
                    ruleToIgnore: null);

                vcDecreaseIndicator.Frequency.DependsOn(privateVcDecreaseIndicator.Frequency, mirrorFrequencyRule);
            }

            if (Indicators.TryGetValue(IndicatorEvent.VCSteps, out var vcStepsIndicator)
                && Indicators.TryGetValue(new IndicatorEvent("PrivateVCIncrease"), out privateVcIncreaseIndicator)
                && privateVcIncreaseIndicator.Frequency != null
                && vcStepsIndicator.Frequency != null)
            {
                var mirrorFrequencyRule = new MirrorPositionForExpectedSchemesRule<int>(
                    VolumeControlSchemeAdjustment, IndicatorVolumeControlScheme.Scheme1,
                    OtherSideIndicatorsFeature.VolumeControlSchemeAdjustment, IndicatorVolumeControlScheme.Scheme2,
                    _mirrorVcStepsToPrivateVcDecreaseRule);

                vcStepsIndicator.Frequency.DependsOn(privateVcIncreaseIndicator.Frequency, mirrorFrequencyRule);
            }
        }

        /// <summary>
        /// False for a global indicator (null preset) or a preset without an environment phrase
        /// rule; otherwise it reports whether that rule is currently setting its default position.
        /// </summary>
        public override bool SettingDefaultIndicatorPhrase(int? presetIndex)
        {
            if (presetIndex == null)
            {
                return false;
            }

            return _updatePhraseByEnvironmentRules.ContainsKey(presetIndex.Value)
                && _updatePhraseByEnvironmentRules[presetIndex.Value].SettingDefaultPosition;
        }

        /// <summary>
        /// Requires both user controls and volume control. After deserialization it re-applies for
        /// all function types. An intent change re-applies for the old and new types when the rule
        /// manages them. An ear-to-ear change re-applies only if no other gesture of that type on
        /// either ear has ear-to-ear enabled. Volume-control and touch-tone changes apply with the
        /// default type; only touch-tone passes true as the last argument.
        /// </summary>
        private void RegisterUserControlRules()
        {
            if (UserControlsFeature == null ||
                _volumeControlFeature == null)
            {
                return;
            }

            _enableUserControlIndicatorsRule = new EnableUserControlIndicatorsRule(this, UserControlsFeature, _accessoriesFeature, _volumeControlFeature, _hearingAidConfiguration);

            if (UserControlsFeature != null)
            {
                _deserializationNotifier.DeserializationCompleted += (sender, args)
                    => _enableUserControlIndicatorsRule.Apply(true, UserControlFunctionType.All, false);
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    if (EnableUserControlIndicatorsRule.IsIndicatorManagedByEnableUserControlIndicatorsRule(args.OldUserControlFunctionType))
                    {
                        _enableUserControlIndicatorsRule.Apply(args.IsDeserilaizing, args.OldUserControlFunctionType, false);
                    }

                    if (EnableUserControlIndicatorsRule.IsIndicatorManagedByEnableUserControlIndicatorsRule(args.NewUserControlFunctionType))
                    {
                        _enableUserControlIndicatorsRule.Apply(args.IsDeserilaizing, args.NewUserControlFunctionType, false);
                    }
                };
                UserControlsFeature.EarToEarAdjustmentChanged += (sender, args) =>
                {
                    if (EnableUserControlIndicatorsRule.IsIndicatorManagedByEnableUserControlIndicatorsRule(args.ChangedAdjustment.Position.ToUserControlFunctionType())
                        && !DoesExistAtLeastOneOtherSameTypeUserControlEarToEarEnabled(args.ChangedAdjustment))
                    {
                        // These event arguments carry no deserialization flag, so it is read from
                        // the notifier and treated as false when there is no notifier.
                        _enableUserControlIndicatorsRule.Apply(_deserializationNotifier?.IsDeserializing ?? false, args.ChangedAdjustment.Position.ToUserControlFunctionType(), false);
                    }
                };
                UserControlsFeature.IsControllingVolumeChanged += (sender, args) => _enableUserControlIndicatorsRule.Apply(args.IsDeserializing, default(UserControlFunctionType), false);
                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) => _enableUserControlIndicatorsRule.Apply(args.IsDeserializing, default(UserControlFunctionType), true);
                }
            }
        }

        /// <summary>
        /// Needs environments, patient information and hearing-aid configuration; user controls are
        /// optional. A memory-related intent or ear-to-ear change applies with true as the second
        /// argument. Touch-tone, each preset environment and the preset-four rotation flag apply
        /// with false.
        /// </summary>
        private void RegisterEnableMemoryChangeIndicatorsRule()
        {
            if (_environmentsFeature == null ||
                _patientInformationFeature == null ||
                _hearingAidConfiguration == null)
            {
                return;
            }

            _enableMemoryChangeIndicatorsRule = new EnableMemoryChangeIndicatorsRule(this, this, _hearingAidConfiguration, _environmentsFeature, _patientInformationFeature, UserControlsFeature);
            if(UserControlsFeature != null)
            {
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    // Covers gestures both gaining and losing the Memory function.
                    var hasMemChangeIntentChanged = args.NewUserControlFunctionType == UserControlFunctionType.Memory || args.OldUserControlFunctionType == UserControlFunctionType.Memory;
                    if (hasMemChangeIntentChanged)
                    {
                        _enableMemoryChangeIndicatorsRule.Apply(args.IsDeserilaizing, true);
                    }
                };

                UserControlsFeature.EarToEarAdjustmentChanged += (sender, args) =>
                {
                    if (args.ChangedAdjustment.Position.ToUserControlFunctionType() == UserControlFunctionType.Memory
                        && !DoesExistAtLeastOneOtherSameTypeUserControlEarToEarEnabled(args.ChangedAdjustment))
                    {
                        _enableMemoryChangeIndicatorsRule.Apply(_deserializationNotifier?.IsDeserializing ?? false, true);
                    }
                };
                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) => _enableMemoryChangeIndicatorsRule.Apply(args.IsDeserializing, false);
                }
            }

            foreach (var environmentPreset in _environmentsFeature.FeaturePresets)
            {
                environmentPreset.Environment.PositionChanged += (sender, args) => _enableMemoryChangeIndicatorsRule.Apply(args.IsDeserializing, false);
            }
            if (_presetEnabledFeature?.IsPresetFourInRotation != null)
            {
                _presetEnabledFeature.IsPresetFourInRotation.PositionChanged += (sender, args) => _enableMemoryChangeIndicatorsRule.Apply(args.IsDeserializing, false);
            }
        }

        /// <summary>
        /// Mirrors this side's ear-to-ear handling for gestures changed on the other ear,
        /// re-applying the memory-change rule for Memory gestures.
        /// </summary>
        private void OtherSideUserControlEarToEarAdjustmentChanged(object sender, E2EAdjustmentChangedEventArgs args)
        {
            if (args.ChangedAdjustment.Position.ToUserControlFunctionType() == UserControlFunctionType.Memory
                && !DoesExistAtLeastOneOtherSameTypeUserControlEarToEarEnabled(args.ChangedAdjustment))
            {
                _enableMemoryChangeIndicatorsRule.Apply(_deserializationNotifier?.IsDeserializing ?? false, true);
            }

            // As for this side: reapplied only if no other gesture of the same type on either
            // side still has ear-to-ear enabled.
            if (EnableUserControlIndicatorsRule.IsIndicatorManagedByEnableUserControlIndicatorsRule(args.ChangedAdjustment.Position.ToUserControlFunctionType())
                && !DoesExistAtLeastOneOtherSameTypeUserControlEarToEarEnabled(args.ChangedAdjustment))
            {
                _enableUserControlIndicatorsRule.Apply(_deserializationNotifier?.IsDeserializing ?? false, args.ChangedAdjustment.Position.ToUserControlFunctionType(), false);
            }
        }

        /// <summary>
        /// Re-applies memory-change enabling only when a gesture moved off Memory and neither ear
        /// has any Memory control left enabled.
        /// </summary>
        private void OtherSideUserControlIntentChanged(object sender, IntentChangedEventArgs args)
        {
            if (args.OldUserControlFunctionType == UserControlFunctionType.Memory &&
                !UserControlsFeature.IsUserControlTypeEnabled(UserControlFunctionType.Memory) &&
                !OtherSideUserControlsFeature.IsUserControlTypeEnabled(UserControlFunctionType.Memory))
            {
                _enableMemoryChangeIndicatorsRule.Apply(args.IsDeserilaizing, true);
            }
        }

        /// <summary>
        /// Checks both ears for a gesture with the same function as the changing one, excluding
        /// that gesture by reference, whose ear-to-ear adjustment is on. Example: if two gestures
        /// are assigned to Memory and one has its ear-to-ear setting switched, this returns true
        /// when the other has ear-to-ear enabled, and the callers then skip re-applying their
        /// rules.
        /// </summary>
        protected bool DoesExistAtLeastOneOtherSameTypeUserControlEarToEarEnabled(IGestureAdjustment changingAdjustment)
        {
            foreach (var gestureAdjustment in UserControlsFeature.Gestures.Values)
            {
                if (gestureAdjustment.Position == changingAdjustment.Position
                    && gestureAdjustment != changingAdjustment
                    && gestureAdjustment.EarToEarAdjustment.Position)
                {
                    return true;
                }
            }

            if (OtherSideUserControlsFeature != null)
            {
                foreach (var gestureAdjustment in OtherSideUserControlsFeature.Gestures.Values)
                {
                    if (gestureAdjustment.Position == changingAdjustment.Position
                        && gestureAdjustment != changingAdjustment
                        && gestureAdjustment.EarToEarAdjustment.Position)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used only when a DTMF lock indicator exists. Favorite-button level and enabled changes,
        /// and the T2Wake level, trigger the lock level rule.
        /// </summary>
        private void RegisterUpdateDtmfLockLevelRule()
        {
            if (!Indicators.ContainsKey(IndicatorEvent.DtmfLock))
            {
                return;
            }

            var rule = new UpdateDtmfLockLevelRule(this);

            if (Indicators.TryGetValue(IndicatorEvent.FavoriteButton, out var favoriteIndicator))
            {
                favoriteIndicator.Level.PositionChanged += (sender, args) => rule.Apply();
                favoriteIndicator.Enabled.PositionChanged += (sender, args) => rule.Apply();
            }

            if (Indicators.TryGetValue(IndicatorEvent.T2Wake, out var t2WakeIndicator))
            {
                t2WakeIndicator.Level.PositionChanged += (sender, args) => rule.Apply();
            }
        }

        /// <summary>
        /// Needs emergency management, the deserialization notifier and the speech language
        /// adjustment. Changes to either emergency setting or to the language re-run the
        /// available-languages rule.
        /// </summary>
        private void RegisterUpdateAvailableLanguagesRule()
        {
            if (_emergencyManagementFeature == null ||
                _deserializationNotifier == null ||
                SpeechLanguageAdjustment == null)
            {
                return;
            }

            var rule = new UpdateAvailableLanguagesRule(_emergencyManagementFeature, SpeechLanguageAdjustment);

            if (_emergencyManagementFeature.IsFallDetectionEnabled != null)
            {
                _emergencyManagementFeature.IsFallDetectionEnabled.PositionChanged += (sender, args) => rule.Apply();
            }

            if (_emergencyManagementFeature.IsManualEmergencyManagementEnabled != null)
            {
                _emergencyManagementFeature.IsManualEmergencyManagementEnabled.PositionChanged += (sender, args) => rule.Apply();
            }

            SpeechLanguageAdjustment.PositionChanged += (sender, args) => rule.Apply();
        }

        /// <summary>
        /// Without a scheme adjustment only VCMax gets a rule, built with a null scheme and driven
        /// by digital-rotary and dynamic reserve gain changes. With one, each indicator is checked
        /// for its own rule. Both paths then build the enable-and-default rule from the collected
        /// rules and drive it from reserve gain, attenuation limit and step size.
        /// </summary>
        private void RegisterVolumeControlIndicatorRules()
        {
            if (VolumeControlSchemeAdjustment == null)
            {
                if (Indicators.TryGetValue(IndicatorEvent.VCMax, out var vcMax))
                {
                    var rule = new VolumeControlMaxIndicatorDependsOnReserveGainAndSchemeRule(vcMax, _volumeControlFeature, null, _enableUserControlIndicatorsRule, _dynamicReserveGainAccess?.DynamicReserveGain, _hasRotaryVolumeControl, AidCanBeControlledByBluetooth);

                    if (_volumeControlFeature.FunctionsLikeDigitalRotary != null)
                    {
                        _volumeControlFeature.FunctionsLikeDigitalRotary.PositionChanged += (sender, args) => rule.Apply(args.IsDeserializing);
                    }
                    if (_dynamicReserveGainAccess?.DynamicReserveGain != null)
                    {
                        _dynamicReserveGainAccess.DynamicReserveGain.PositionChanged += (sender, args) => rule.Apply(args.IsDeserializing);
                    }
                    _vcIndicatorDependsOnVcFeatureRules.Add(rule);
                }
            }
            else
            {
                foreach (var indicator in AllIndicators)
                {
                    RegisterVolumeControlIndicatorDependOnVolumeControlFeatureAndSchemeRules(indicator);
                }
            }

            _volumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule = new VolumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule(this, _enableUserControlIndicatorsRule, _vcIndicatorDependsOnVcFeatureRules, _isPiccolo);
            if (_volumeControlFeature.ReserveGain != null)
            {
                // The change counts as deserializing also while the notifier is raising its
                // completion event, so handlers fired by post-deserialization updates behave as
                // during deserialization.
                _volumeControlFeature.ReserveGain.PositionChanged += (sender, e) => _volumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule.Apply(e.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted);
            }

            if (_volumeControlFeature.AttenuationLimit != null)
            {
                _volumeControlFeature.AttenuationLimit.PositionChanged += (sender, e) => _volumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule.Apply(e.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted);
            }

            if (_volumeControlFeature.StepSize != null)
            {
                _volumeControlFeature.StepSize.PositionChanged += (sender, e) => _volumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule.Apply(e.IsDeserializing || _deserializationNotifier.IsNotifyingDeserializationCompleted);
            }
        }

        /// <summary>
        /// Picks a rule by indicator type. VCMax, VCIncrease and VCProgrammed need reserve gain,
        /// and VCMin needs the attenuation limit. Every rule reacts to scheme changes. Only
        /// VCProgrammed also reacts to reserve gain itself and is not added to the collected rule
        /// list. Other types get nothing.
        /// </summary>
        private void RegisterVolumeControlIndicatorDependOnVolumeControlFeatureAndSchemeRules(IIndicator indicator)
        {
            if (indicator.IndicatorType == IndicatorEvent.VCMax)
            {
                if (_volumeControlFeature.ReserveGain != null)
                {
                    var rule = new VolumeControlMaxIndicatorDependsOnReserveGainAndSchemeRule(indicator, _volumeControlFeature, VolumeControlSchemeAdjustment, _enableUserControlIndicatorsRule, _dynamicReserveGainAccess?.DynamicReserveGain, _hasRotaryVolumeControl, AidCanBeControlledByBluetooth);
                    VolumeControlSchemeAdjustment.PositionChanged += (sender, e) => rule.Apply(e.IsDeserializing);

                    if (_volumeControlFeature.FunctionsLikeDigitalRotary != null)
                    {
                        _volumeControlFeature.FunctionsLikeDigitalRotary.PositionChanged += (sender, e) => rule.Apply(e.IsDeserializing);
                    }
                    if (_dynamicReserveGainAccess?.DynamicReserveGain != null)
                    {
                        _dynamicReserveGainAccess.DynamicReserveGain.PositionChanged += (sender, e) => rule.Apply(e.IsDeserializing);
                    }
                    _vcIndicatorDependsOnVcFeatureRules.Add(rule);
                }
            }

            if (indicator.IndicatorType == IndicatorEvent.VCIncrease)
            {
                if (_volumeControlFeature.ReserveGain != null)
                {
                    var rule = new VolumeControlIncreaseIndicatorDependsOnReserveGainAndSchemeRule(indicator, _volumeControlFeature, VolumeControlSchemeAdjustment, _enableUserControlIndicatorsRule);
                    VolumeControlSchemeAdjustment.PositionChanged += (sender, e) => rule.Apply(e.IsDeserializing);
                    _vcIndicatorDependsOnVcFeatureRules.Add(rule);
                }
            }

            if (indicator.IndicatorType == IndicatorEvent.VCProgrammed)
            {
                if (_volumeControlFeature.ReserveGain != null)
                {
                    var rule = new VolumeControlProgrammedIndicatorDependsOnReserveGainAndSchemeRule(indicator, _volumeControlFeature, VolumeControlSchemeAdjustment);
                    VolumeControlSchemeAdjustment.PositionChanged += (sender, e) => rule.Apply();
                    _volumeControlFeature.ReserveGain.PositionChanged += (sender, e) => rule.Apply();
                }
            }

            if (indicator.IndicatorType == IndicatorEvent.VCMin)
            {
                if (_volumeControlFeature.AttenuationLimit != null)
                {
                    var rule = new VolumeControlMinIndicatorDependsOnAttenuationLimitAndSchemeRule(indicator, _volumeControlFeature, VolumeControlSchemeAdjustment, _enableUserControlIndicatorsRule);
                    VolumeControlSchemeAdjustment.PositionChanged += (sender, e) => rule.Apply(e.IsDeserializing);
                    _vcIndicatorDependsOnVcFeatureRules.Add(rule);
                }
            }
        }

        /// <summary>
        /// Runs this class's chained refresh actions for the indicator, if any, before the base
        /// refresh.
        /// </summary>
        protected override void UpdatePrivateIndicatorFrequency(IIndicator indicator)
        {
            if (_updateFrequencyForPrivateIndicators.TryGetValue(indicator, out var action))
            {
                action();
            }
            base.UpdatePrivateIndicatorFrequency(indicator);
        }

        /// <summary>
        /// Chains a new action after the one already stored, so every registration for the same
        /// indicator runs in registration order. Example: VCSteps gets the PrivateVCIncrease
        /// refresh first and the PrivateVCDecrease refresh second.
        /// </summary>
        private void AddActionToUpdateFrequencyForPrivateIndicators(IIndicator indicator, Action updatePrivateIndicatorAction)
        {
            _updateFrequencyForPrivateIndicators.TryGetValue(indicator, out Action existingUpdatePrivateIndicatorAction);
            _updateFrequencyForPrivateIndicators[indicator] = () =>
            {
                existingUpdatePrivateIndicatorAction?.Invoke();
                updatePrivateIndicatorAction?.Invoke();
            };
        }

        /// <summary>
        /// Uses the base style mirror for Bluetooth-controlled aids, indicators without a type, and
        /// types that are neither VC indicators nor private VC keys. The rest get a rule tied to
        /// both ears' scheme adjustments; the other ear's adjustment may be null.
        /// </summary>
        protected override IIndicatorStyleMirrorRule CreateMirrorIndicatorStyleRuleForNonMemoryIndicator(IIndicator indicator)
        {
            var indicatorType = indicator.IndicatorType;
            if (AidCanBeControlledByBluetooth
                || indicatorType == null
                || (!indicatorType.IsVolumeControlIndicator
                    && !_privateVcIndicators.ContainsKey(indicatorType)))
            {
                return base.CreateMirrorIndicatorStyleRuleForNonMemoryIndicator(indicator);
            }

            return new MirrorIndicatorStyleForSameSchemeRule(
                VolumeControlSchemeAdjustment,
                OtherSideIndicatorsFeature?.VolumeControlSchemeAdjustment,
                MirrorChangesSuppressor);
        }

        /// <summary>
        /// Global speech indicators come first with a null preset index, followed by each preset's
        /// indicators tagged with its index.
        /// </summary>
        public override IReadOnlyList<IndicatorVoicePhraseData> GetIndicatorVoicePhrases()
        {
            var allIndicatorsDataPhrases = GetSpeechIndicatorsVoicePhrases(Indicators.Values, presetIndex: null)
                .ToList();

            foreach (var preset in FeaturePresets)
            {
                allIndicatorsDataPhrases.AddRange(GetSpeechIndicatorsVoicePhrases(preset.Indicators.Values, preset.PresetIndex));
            }

            return allIndicatorsDataPhrases;
        }

        /// <summary>
        /// Sets _restoringPhrases while working and restores the previous value in finally, so
        /// nested or failing calls leave it as before. A phrase is applied only to a disabled
        /// indicator whose phrase map contains it and whose current phrase differs; that map entry
        /// is then enabled before being set.
        /// </summary>
        public override void RestoreDisabledIndicatorVoicePhrases(IReadOnlyList<IndicatorVoicePhraseData> voicePhrases)
        {
            var currentRestoringPhrases = _restoringPhrases;
            _restoringPhrases = true;

            try
            {
                foreach (var voicePhrase in voicePhrases)
                {
                    var indicatorDictionaryForPreset = voicePhrase.PresetIndex == null
                        ? Indicators
                        : FeaturePresets[voicePhrase.PresetIndex.Value].Indicators;

                    if (indicatorDictionaryForPreset.ContainsKey(voicePhrase.IndicatorEvent))
                    {
                        var indicator = indicatorDictionaryForPreset[voicePhrase.IndicatorEvent];
                        if (!indicator.Enabled.Position
                            && (indicator.IndicatorPhrase?.PositionMap.ContainsPosition(voicePhrase.IndicatorPhrase) ?? false)
                            && indicator.IndicatorPhrase?.Position != voicePhrase.IndicatorPhrase)
                        {
                            indicator.IndicatorPhrase.PositionMap[voicePhrase.IndicatorPhrase].Enabled = true;
                            indicator.IndicatorPhrase.SetPositionEvenIfDisabled(voicePhrase.IndicatorPhrase);
                        }
                    }
                }
            }
            finally
            {
                _restoringPhrases = currentRestoringPhrases;
            }
        }

        /// <summary>
        /// Selects indicators whose style is in the Speech category and that have a phrase
        /// adjustment.
        /// </summary>
        private static IEnumerable<IndicatorVoicePhraseData> GetSpeechIndicatorsVoicePhrases(IEnumerable<IIndicator> source, int? presetIndex)
        {
            return source
                .Where(i => i.IndicatorStyle?.Position.Category == IndicatorStyleCategory.Speech && i.IndicatorPhrase != null)
                .Select(i => new IndicatorVoicePhraseData(i.IndicatorType, presetIndex, i.IndicatorPhrase.Position));
        }

        /// <summary>
        /// Runs both rules outside deserialization with the default function type; either rule is
        /// skipped while it has not been built.
        /// </summary>
        public void RunIndicatorsRules()
        {
            _enableUserControlIndicatorsRule?.Apply(false, default, false);
            _volumeControlIndicatorsEnableAndSetDefaultLevelAndFrequencyIfRequiredRule?.Apply(false);
        }

        /// <summary>
        /// Saves the previous flag and restores it on dispose, so nested transactions unwind.
        /// Example: outer begin (false to true), inner begin (true to true), inner dispose (true),
        /// outer dispose (false).
        /// </summary>
        public IDisposable BeginResetToFactorySettingsTransaction()
        {
            var isResetToFactorySettingsInProgressPrevious = IsResetToFactorySettingsInProgress;
            IsResetToFactorySettingsInProgress = true;
            return new PRINOZO.Common.ComponentFramework.DisposableTransaction(() => IsResetToFactorySettingsInProgress = isResetToFactorySettingsInProgressPrevious);
        }
        public bool IsResetToFactorySettingsInProgress { get; private set; }

        /// <summary>
        /// The scheme can change only without a rotary control and when the digital-rotary flag is
        /// not true; a missing flag counts as changeable.
        /// </summary>
        private bool CanChangeVolumeControlSchemeAdjustment
        {
            get
            {
                return (_hasRotaryVolumeControl is false) &&
                       (_volumeControlFeature?.FunctionsLikeDigitalRotary?.Position != true);
            }
        }
        /// <summary>
        /// Checks this feature or the other ear's. If that feature is not of this type, or is null,
        /// the check fails. On success the adjustment is enabled; otherwise it is set to Scheme1
        /// before being disabled.
        /// </summary>
        private void SetVolumeControlSchemeAdjustmentState(bool useOtherSide)
        {
            if (VolumeControlSchemeAdjustment is null)
            {
                return;
            }

            var featureToCheck = useOtherSide ? OtherSideIndicatorsFeature : this;
            if (featureToCheck is PostNapaIndicatorsFeature postNapaIndicatorsFeature && postNapaIndicatorsFeature.CanChangeVolumeControlSchemeAdjustment)
            {
                VolumeControlSchemeAdjustment.Enabled = true;
                return;
            }
            VolumeControlSchemeAdjustment.TrySetPosition(IndicatorVolumeControlScheme.Scheme1);
            VolumeControlSchemeAdjustment.Enabled = false;
        }

        /// <summary>
        /// Raised by the handlers attached in the constructor, carrying the preset index and the
        /// new phrase name.
        /// </summary>
        public event EventHandler<IndicatorPhraseNameChangedEventArgs> IndicatorPhraseNameChanged;

        /// <summary>
        /// Returns null when there are no phrase name parameters or none exists for the preset.
        /// </summary>
        public string GetIndicatorPhraseName(int presetIndex)
        {
            if (_globalPhrasePvps?.PhraseNamePvps?.ContainsKey(presetIndex) != true)
            {
                return null;
            }

            return _globalPhrasePvps.PhraseNamePvps[presetIndex].ParameterValue;
        }
    }
}
