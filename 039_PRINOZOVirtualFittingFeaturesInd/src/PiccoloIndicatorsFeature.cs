/*
 * Keeps a hearing-aid fitting model's indicator settings (enabled, frequency, level, style,
 * phrase) consistent with the features around them: speech language, environments, user controls,
 * volume control, tinnitus, CROS, emergency management and wireless settings. Almost all behaviour
 * is event handlers and adjustment dependencies that OnDependenciesResolvedInBase subscribes once,
 * in a fixed order, with several of them re-run whenever deserialization completes. Other-side
 * links are added later by OnBinauralDependenciesResolvedInBase and RegisterBinauralSyncRules.
 * Handlers share a few pieces of mutable state: the _restoringPhrases and
 * IsResetToFactorySettingsInProgress flags, the per-preset environment phrase rules, and rule
 * instances that later calls reach again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess.VoiceIndicatorLanguage;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.EAModel.Inputs;
using PRINOZO.Common.Logging;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Accessories;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules;
using PRINOZO.VirtualFitting.Features.ParameterTransformations;
using PRINOZO.VirtualFitting.Features.PresetEnabled;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using PRINOZO.VirtualFitting.Features.UserControls;
using PRINOZO.VirtualFitting.Features.VolumeControl;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    /// <summary>
    /// Indicators feature that also reports phrase names per preset through
    /// IIndicatorPhraseNameProvider and brackets factory resets with a flag that phrase handlers
    /// read.
    /// </summary>
    public class PiccoloIndicatorsFeature : IndicatorsFeatureBase, IIndicatorPhraseNameProvider, IResetToFactorySettingsListener
    {
        /// <summary>
        /// Every injected dependency below is optional and may stay null. Registration methods test
        /// the ones they need and skip their rules when one is absent. The volume control feature
        /// is the exception: ThrowExceptionIfOptionalDependenciesAreMissing demands it once
        /// volume-control indicators exist.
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
        private readonly IPresetConfiguration _presetConfiguration;

        [NeedsDependency(Required = false)]
        private readonly IVolumeControlFeature _volumeControlFeature;

        [NeedsDependency(Required = false)]
        private readonly IEnvironmentNameTranslatorService _environmentNameTranslatorService;

        [NeedsDependency(Required = false)]
        private readonly IBleAccessoriesFeature _bleAccessoriesFeature;

        /// <summary>
        /// Hidden transmitter indicators keyed by the strings "PrivateTransmitterMute",
        /// "PrivateTransmitterLowBattery" and "PrivateTransmitterPowerOff". The constructor lets
        /// this be null, and registration then skips the transmitter rules.
        /// </summary>
        private readonly IReadOnlyDictionary<string, IIndicator> _privateTransmitterIndicators;
        /// <summary>
        /// Filled per preset index by RegisterUpdatePhraseByEnvironmentRules.
        /// RegisterBinauralSyncRules and SettingDefaultIndicatorPhrase read it. Presets with no
        /// memory-change phrase, or any preset on a hearing-protection configuration, have no
        /// entry.
        /// </summary>
        private readonly IDictionary<int, UpdatePhraseByEnvironmentRule> _updatePhraseByEnvironmentRules = new Dictionary<int, UpdatePhraseByEnvironmentRule>();
        /// <summary>
        /// Pairs of a main volume-control indicator type and the contextual indicator that copies
        /// it. Null means no mirror handlers are registered.
        /// </summary>
        private readonly IList<ContextualVolumeControlIndicatorData> _contextualVcIndicators;
        private readonly GlobalPhrasePvps _globalPhrasePvps;
        private readonly CueLevelData _cueLevelData;
        /// <summary>
        /// Built once from the tone PVPs passed in. GetMaxToneLevel delegates to it.
        /// </summary>
        private readonly PostNapaMaxToneLevelCalculator _maxToneCalculator;

        private readonly bool _updateStepsIndicatorAfterDeserialization;
        private readonly ICategorizedLogger _logger;

        /// <summary>
        /// True only while RestoreDisabledIndicatorVoicePhrases runs. The phrase handlers pass it
        /// to the phrase rule as their last argument.
        /// </summary>
        private bool _restoringPhrases;

        /// <summary>
        /// The rule instances are kept in fields so that OtherSideE2EFunctionChanged and
        /// RunIndicatorsRules can call them again after registration. A field stays null when its
        /// registration method returned early, and RunIndicatorsRules tolerates that with
        /// null-conditional calls.
        /// </summary>
        private PresetIndicatorsDependOnMethodOfControlRule _presetIndicatorsDependOnMethodOfControlRule;

        private VolumeIndicatorsDependOnMethodOfControlRule _volumeIndicatorsDependOnMethodOfControlRule;

        private BalanceIndicatorsDependOnMethodOfControlRule _balanceIndicatorsDependOnMethodOfControlRule;
        private UserControlIndicatorsDependOnMethodOfControlRule _userControlIndicatorsDependOnMethodOfControlRule;

        /// <summary>
        /// Adjustment passed to the phone-left-behind rule. When null,
        /// RegisterPhoneLeftBehindE2ESyncRule registers nothing.
        /// </summary>
        private IAdjustment<bool> _privatePhoneLeftBehindE2ESyncEnable;
        private PrivateE2ESyncForPhoneLeftBehindRule _privateE2ESyncForPhoneLeftBehindRule;

        public override bool SupportsInputReferredSpeechIndicators => true;

        public override IAdjustment<bool> IsLedEnabled { get; }

        /// <summary>
        /// The indicator, language, preset, automatic-level and firmware arguments go to the base
        /// class. The rest are stored, and only the phrase-name forwarding is wired here, because
        /// the other rules need dependencies that are resolved later.
        /// </summary>
        public PiccoloIndicatorsFeature(IReadOnlyDictionary<IndicatorEvent, IIndicator> indicators, IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment, IList<ContextualVolumeControlIndicatorData> contextualVcIndicators, IFeaturePresetCollection<IIndicatorsFeaturePreset> featurePresets, GlobalPhrasePvps globalPhrasePvps, CueLevelData cueLevelData, IAdjustment<bool> enableAutomaticLevelChangeAdjustment, IAdjustment<bool> isLedEnabledAdjustment, IAdjustment<bool> privatePhoneLeftBehindE2ESyncEnableAdjustment, IDictionary<IndicatorKey, IList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>> tonePvps, bool updateStepsIndicatorAfterDeserialization, Logger logger, FirmwareConfigurationVersion firmwareConfigurationVersion, IReadOnlyDictionary<string, IIndicator> privateTransmitterIndicators = null) : base(indicators, speechLanguageAdjustment, featurePresets, enableAutomaticLevelChangeAdjustment, firmwareConfigurationVersion)
        {
            _contextualVcIndicators = contextualVcIndicators;
            _globalPhrasePvps = globalPhrasePvps;
            _cueLevelData = cueLevelData;
            _maxToneCalculator = new PostNapaMaxToneLevelCalculator(tonePvps);
            _privateTransmitterIndicators = privateTransmitterIndicators;
            _updateStepsIndicatorAfterDeserialization = updateStepsIndicatorAfterDeserialization;
            // The logger may be null, so every later log call goes through the null-conditional
            // operator.
            _logger = logger?.BindCategory("PiccoloIndicatorsFeature");

            IsLedEnabled = isLedEnabledAdjustment;
            _privatePhoneLeftBehindE2ESyncEnable = privatePhoneLeftBehindE2ESyncEnableAdjustment;

            // Each preset's phrase-name PVP re-raises its changes as IndicatorPhraseNameChanged.
            // presetIndex and currentPvp are fresh variables per iteration, so each handler
            // reports its own preset. For example, a change on the PVP stored under key 2 raises
            // the event with preset index 2 and that PVP's new value.
            if (_globalPhrasePvps?.PhraseNamePvps != null)
            {
                foreach (var presetIndex in _globalPhrasePvps.PhraseNamePvps.Keys)
                {
                    var currentPvp = _globalPhrasePvps.PhraseNamePvps[presetIndex];
                    currentPvp.ParameterValueChanged += (sender, args) => { IndicatorPhraseNameChanged?.Invoke(this, new IndicatorPhraseNameChangedEventArgs(presetIndex, currentPvp.ParameterValue)); };
                }
            }
        }

        /// <summary>
        /// The dependency check runs first, so a missing volume control feature throws before any
        /// handler is subscribed. Volume-control rules are registered only when volume-control
        /// indicators exist, which is the same condition the check tests. The other registration
        /// methods test their own inputs and may register nothing.
        /// </summary>
        protected override void OnDependenciesResolvedInBase()
        {
            ThrowExceptionIfOptionalDependenciesAreMissing();
            RegisterContextualVcIndicatorsRules();
            RegisterPhraseRules();
            RegisterCueLevelRule();
            RegisterEnableStyleBySpeechLanguageRule();
            RegisterUserControlRules();
            RegisterPresetChangeIndicatorsRule();
            RegisterHiddenTransmitterIndicatorsRules();
            RegisterUpdateDtmfLockLevelRule();
            RegisterUpdateAvailableLanguagesRule();
            if (Indicators.Keys.ContainsAnyVolumeControlIndicators())
            {
                RegisterVolumeControlIndicatorRules();
            }
            RegisterTinnitusRules();
            RegisterPhoneLeftBehindE2ESyncRule();
        }

        /// <summary>
        /// Wires the other hearing aid. The E2E handler is subscribed only when an other-side user
        /// controls feature exists.
        /// </summary>
        protected override void OnBinauralDependenciesResolvedInBase()
        {
            if (OtherSideUserControlsFeature != null)
            {
                UserControlsFeature.OtherSideE2EFunctionChanged += OtherSideE2EFunctionChanged;
            }

            if (IsLedEnabled != null)
            {
                if (OtherSideIndicatorsFeature?.IsLedEnabled != null)
                {
                    // This side's LED setting follows the other side's. The rule ignores
                    // deserialization, so a value loaded from a session is not overwritten by the
                    // mirror. The dependency is kept in BinauralAdjustmentDependencies with the
                    // other cross-side links.
                    BinauralAdjustmentDependencies.Add(IsLedEnabled.DependsOn(OtherSideIndicatorsFeature.IsLedEnabled, MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing()));
                }
            }
        }

        /// <summary>
        /// Removes the E2E handler that OnBinauralDependenciesResolvedInBase added, after the base
        /// class has released its own references.
        /// </summary>
        public override void OnBinauralDisconnectReferences()
        {
            base.OnBinauralDisconnectReferences();

            UserControlsFeature.OtherSideE2EFunctionChanged -= OtherSideE2EFunctionChanged;
        }

        /// <summary>
        /// Enforces the one optional dependency that becomes mandatory: any volume-control
        /// indicator needs a volume control feature, because RegisterVolumeControlIndicatorRules
        /// reads it without a null test.
        /// </summary>
        private void ThrowExceptionIfOptionalDependenciesAreMissing()
        {
            if (Indicators.Keys.ContainsAnyVolumeControlIndicators() && _volumeControlFeature == null)
            {
                throw new InvalidOperationException("Since VC indicators are in use, PostNapaIndicatorsFeature is missing a dependency for IVolumeControlFeature.");
            }
        }

        /// <summary>
        /// For each configured pair whose main type is among this feature's indicators, a change to
        /// the main indicator's Enabled, Frequency or Level re-runs the mirror rule onto the
        /// contextual indicator. Each property is subscribed only when both indicators have it.
        /// Pairs whose main type is absent are skipped without notice.
        /// </summary>
        private void RegisterContextualVcIndicatorsRules()
        {
            if (_contextualVcIndicators == null)
            {
                return;
            }

            foreach (var contextualVcIndicatorData in _contextualVcIndicators)
            {
                IIndicator mainVcIndicator;
                var mainVcIndicatorType = contextualVcIndicatorData.MainVolumeControlIndicatorType;
                var contextualVcIndicator = contextualVcIndicatorData.ContextualVolumeControlIndicator;
                if (Indicators.TryGetValue(mainVcIndicatorType, out mainVcIndicator))
                {
                    if (mainVcIndicator.Enabled != null && contextualVcIndicator.Enabled != null)
                    {
                        mainVcIndicator.Enabled.PositionChanged += (sender, args) => ContextualVolumeControlIndicatorMirrorRule.Apply(mainVcIndicator, contextualVcIndicator);
                    }

                    if (mainVcIndicator.Frequency != null && contextualVcIndicator.Frequency != null)
                    {
                        mainVcIndicator.Frequency.PositionChanged += (sender, args) => ContextualVolumeControlIndicatorMirrorRule.Apply(mainVcIndicator, contextualVcIndicator);
                    }

                    if (mainVcIndicator.Level != null && contextualVcIndicator.Level != null)
                    {
                        mainVcIndicator.Level.PositionChanged += (sender, args) => ContextualVolumeControlIndicatorMirrorRule.Apply(mainVcIndicator, contextualVcIndicator);
                    }
                }
            }
        }

        /// <summary>
        /// Maps three events to their private transmitter keys. Any other event returns null, and
        /// an event whose key has no entry also returns null, because TryGetValue leaves the out
        /// variable at its default.
        /// </summary>
        public override IIndicator GetTransmitterIndicator(IndicatorEvent indicator)
        {
            if (indicator == IndicatorEvent.Mute)
            {
                _privateTransmitterIndicators.TryGetValue("PrivateTransmitterMute", out var muteIndicator);
                return muteIndicator;
            }

            if (indicator == IndicatorEvent.LowBattery)
            {
                _privateTransmitterIndicators.TryGetValue("PrivateTransmitterLowBattery", out var lowBatteryIndicator);
                return lowBatteryIndicator;
            }

            if (indicator == IndicatorEvent.PowerOff)
            {
                _privateTransmitterIndicators.TryGetValue("PrivateTransmitterPowerOff", out var powerOffIndicator);
                return powerOffIndicator;
            }

            return null;
        }

        /// <summary>
        /// For each of low battery, power off and mute, when both the private and the global
        /// indicator exist, the private one follows the global one through mirror dependencies and
        /// gets cue-level handlers if tone layers are defined for its type.
        /// </summary>
        private void RegisterHiddenTransmitterIndicatorsRules()
        {
            if (_privateTransmitterIndicators == null)
            {
                return;
            }

            if (_privateTransmitterIndicators.TryGetValue("PrivateTransmitterLowBattery", out var lowBatteryIndicator) &&
                Indicators.TryGetValue(IndicatorEvent.LowBattery, out var globalLowBatteryIndicator))
            {
                MirrorIndicatorPositions(globalLowBatteryIndicator, lowBatteryIndicator);
                var toneLayers = _cueLevelData?.GetCueLevelTonePvps(lowBatteryIndicator.IndicatorType);
                if (toneLayers != null)
                {
                    TryRegisteringCueLevelRules(lowBatteryIndicator.IndicatorType, toneLayers);
                }
            }

            if (_privateTransmitterIndicators.TryGetValue("PrivateTransmitterPowerOff", out var powerOffIndicator) &&
                Indicators.TryGetValue(IndicatorEvent.PowerOff, out var globalPowerOffIndicator))
            {
                MirrorIndicatorPositions(globalPowerOffIndicator, powerOffIndicator);
                var toneLayers = _cueLevelData?.GetCueLevelTonePvps(powerOffIndicator.IndicatorType);
                if (toneLayers != null)
                {
                    TryRegisteringCueLevelRules(powerOffIndicator.IndicatorType, toneLayers);
                }
            }

            if (_privateTransmitterIndicators.TryGetValue("PrivateTransmitterMute", out var muteIndicator) &&
                Indicators.TryGetValue(IndicatorEvent.Mute, out var globalMuteIndicator))
            {
                MirrorIndicatorPositions(globalMuteIndicator, muteIndicator);
                var toneLayers = _cueLevelData?.GetCueLevelTonePvps(muteIndicator.IndicatorType);
                if (toneLayers != null)
                {
                    TryRegisteringCueLevelRules(muteIndicator.IndicatorType, toneLayers);
                }
            }

            // After every completed deserialization, the current global positions are copied
            // straight onto each private indicator and the cue level is recomputed. The private
            // side then matches the loaded global values even though the mirror dependencies were
            // not triggered by a change.
            _deserializationNotifier.DeserializationCompleted += (s, e) =>
            {
                var indicatorTypes = new List<IndicatorEvent>
                {
                    IndicatorEvent.PowerOff,
                    IndicatorEvent.Mute,
                    IndicatorEvent.LowBattery
                };
                foreach (var indicatorType in indicatorTypes)
                {
                    if (Indicators.TryGetValue(indicatorType, out var globalIndicator))
                    {
                        var privateIndicator = GetTransmitterIndicator(indicatorType);
                        if (privateIndicator != null)
                        {
                            // Only properties the private indicator has are set. The global
                            // property is read without a null test, so these lines rely on the
                            // global indicator having every property the private one has.
                            privateIndicator.Enabled?.TrySetPosition(globalIndicator.Enabled.Position);
                            privateIndicator.Frequency?.TrySetPosition(globalIndicator.Frequency.Position);
                            // The private Level is set through IAdjustment<int>. If it does not
                            // implement that interface, the cast yields null and the level is left
                            // alone.
                            privateIndicator.IndicatorStyle?.TrySetPosition(globalIndicator.IndicatorStyle.Position);
                            (privateIndicator.Level as IAdjustment<int>)?.TrySetPosition(globalIndicator.Level.Position);
                            privateIndicator.PreCueEnabled?.TrySetPosition(globalIndicator.PreCueEnabled.Position);

                            var toneLayers = _cueLevelData?.GetCueLevelTonePvps(privateIndicator.IndicatorType);
                            // Passes false for the deserializing flag, so the cue-level update
                            // runs as an ordinary change.
                            UpdateCueLevelRule.Apply(false, this, privateIndicator, toneLayers, _cueLevelData, privateIndicator.Level, privateIndicator.PreCueEnabled);
                        }
                    }
                }
            };
        }

        /// <summary>
        /// One-way link: each property of affectedIndicator follows the same property of
        /// changingIndicator. A property is linked only when the source has it, and silently
        /// skipped when the target lacks it.
        /// </summary>
        private static void MirrorIndicatorPositions(IIndicator changingIndicator, IIndicator affectedIndicator)
        {
            if (changingIndicator.Enabled != null)
            {
                affectedIndicator.Enabled?.DependsOn(changingIndicator.Enabled, MirrorPositionRule<bool>.Common);
            }

            if (changingIndicator.Frequency != null)
            {
                affectedIndicator.Frequency?.DependsOn(changingIndicator.Frequency, MirrorPositionRule<int>.Common);
            }

            if (changingIndicator.IndicatorStyle != null)
            {
                affectedIndicator.IndicatorStyle?.DependsOn(changingIndicator.IndicatorStyle, MirrorPositionRule<IndicatorStyle>.Common);
            }

            // The target Level is linked only if it implements IAdjustment<int>. Otherwise the
            // null-conditional call does nothing.
            if (changingIndicator.Level != null)
            {
                (affectedIndicator.Level as IAdjustment<int>)?.DependsOn(changingIndicator.Level, MirrorPositionRule<int>.Common);
            }

            if (changingIndicator.PreCueEnabled != null)
            {
                affectedIndicator.PreCueEnabled?.DependsOn(changingIndicator.PreCueEnabled, MirrorPositionRule<bool>.Common);
            }
        }

        /// <summary>
        /// Phrase rules need the speech-language data provider, the phrase-ID PVP and the
        /// environments feature. If any is absent, each missing piece is logged on its own line and
        /// nothing is registered.
        /// </summary>
        private void RegisterPhraseRules()
        {
            if (_indicatorSpeechLanguageDataProvider == null || _globalPhrasePvps?.PhraseIdPvp == null || _environmentsFeature == null)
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

            // The deserialization rule is subscribed first, before any per-preset handlers.
            RegisterPhraseDeserializationRule();

            // One phrase-parameter rule instance serves every preset, the environment rules and
            // the language handler below.
            var updatePvpsRule = new UpdatePhraseParametersRule(_indicatorSpeechLanguageDataProvider,
                _voiceLanguageDataProvider,
                _globalPhrasePvps,
                _environmentsFeature,
                _environmentNameTranslatorService,
                SpeechLanguageAdjustment,
                _presetConfiguration);
            // Only presets whose memory-change indicator has a phrase adjustment get phrase
            // handlers. A phrase change updates speech parameters. A style change picks tone or
            // speech handling. Environment rules are added per preset. After each deserialization,
            // the speech parameters are re-applied with the deserializing flag false.
            foreach (var preset in FeaturePresets)
            {
                IIndicator memoryChangeIndicator;
                if (preset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out memoryChangeIndicator)
                    && memoryChangeIndicator.IndicatorPhrase != null)
                {
                    memoryChangeIndicator.IndicatorPhrase.PositionChanged += (sender, args)
                        => updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, preset.PresetIndex, args.IsDeserializing, IsPresetMovementInProgress, _restoringPhrases);

                    // Reads the style's position when the handler runs, so the branch follows the
                    // newly set style.
                    memoryChangeIndicator.IndicatorStyle.PositionChanged += (sender, args)
                        =>
                    {
                        if (memoryChangeIndicator.IndicatorStyle.Position == IndicatorStyle.Tone)
                        {
                            updatePvpsRule.ApplyForToneIndicators(memoryChangeIndicator, preset.PresetIndex, args.IsDeserializing, IsPresetMovementInProgress, true);
                        }
                        else
                        {
                            // The last argument is the inverse of the factory-reset flag. Inside a
                            // BeginResetToFactorySettingsTransaction scope it passes false;
                            // otherwise it passes true.
                            updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, preset.PresetIndex, args.IsDeserializing, IsPresetMovementInProgress, !IsResetToFactorySettingsInProgress);
                        }
                    };

                    RegisterUpdatePhraseByEnvironmentRules(memoryChangeIndicator, preset.PresetIndex, updatePvpsRule);

                    _deserializationNotifier.DeserializationCompleted +=
                        (sender, args) =>
                        {
                            updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, preset.PresetIndex, false, IsPresetMovementInProgress, _restoringPhrases);
                        };
                }
            }

            // A language change also updates the indicators that are not memory-change indicators.
            // The second argument is true exactly when an emergency management feature was
            // injected.
            SpeechLanguageAdjustment.PositionChanged += (sender, args)
                => updatePvpsRule.ApplyForNonMemoryIndicators(this, _emergencyManagementFeature != null, args.IsDeserializing, IsPresetMovementInProgress, true);
        }

        /// <summary>
        /// Forwards every change of the phrase-ID PVP, with its event arguments, to
        /// UpdatePhraseOnDeserializationRule.
        /// </summary>
        private void RegisterPhraseDeserializationRule()
        {
            var deserializeRule = new UpdatePhraseOnDeserializationRule(_indicatorSpeechLanguageDataProvider,
                this, _globalPhrasePvps.PhraseIdPvp, _logger);
            _globalPhrasePvps.PhraseIdPvp.ParameterValueChanged += (sender, args) => deserializeRule.Apply(args);
        }

        /// <summary>
        /// Hearing-protection configurations get no environment phrase rule. Their presets then
        /// have no dictionary entry, and SettingDefaultIndicatorPhrase returns false for them.
        /// </summary>
        private void RegisterUpdatePhraseByEnvironmentRules(IIndicator memoryChangeIndicator, int presetIndex, UpdatePhraseParametersRule updatePvpsRule)
        {
            if (_hearingAidConfiguration.IsHearingProtection)
            {
                return;
            }

            // Looks up the environment adjustment under the same preset index in the environments
            // feature. That feature is therefore expected to have a preset for each indicator
            // preset that reaches this point.
            var enabledEnvironmentAdjustment = _environmentsFeature.FeaturePresets[presetIndex].Environment;

            var environmentRule = new UpdatePhraseByEnvironmentRule(
                presetIndex,
                _indicatorSpeechLanguageDataProvider,
                memoryChangeIndicator,
                enabledEnvironmentAdjustment,
                SpeechLanguageAdjustment,
                _globalPhrasePvps.PhraseNamePvps,
                true);
            enabledEnvironmentAdjustment.PositionChanged += (sender, args) =>
            {
                // The first argument is true unless this is a deserialization outside a preset
                // move. The second says whether the environment being left was telephone-related.
                // For example, a user switching away from a telephone environment gives
                // Apply(true, true).
                environmentRule.Apply(!args.IsDeserializing || IsPresetMovementInProgress, args.OldPosition.IsTelephoneRelatedEnvironment);
                updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, presetIndex, args.IsDeserializing, IsPresetMovementInProgress, _restoringPhrases);
            };

            SpeechLanguageAdjustment.PositionChanged += (sender, args) =>
            {
                // The first argument is true only when the language leaves None. For example, None
                // to a language gives true, and one language to another gives false.
                environmentRule.Apply(args.OldPosition == IndicatorSpeechLanguage.None, false);
                if (memoryChangeIndicator.IndicatorStyle.Position == IndicatorStyle.Tone)
                {
                    updatePvpsRule.ApplyForToneIndicators(memoryChangeIndicator, presetIndex, args.IsDeserializing, IsPresetMovementInProgress, true);
                }
                else
                {
                    updatePvpsRule.ApplyForSpeechIndicators(memoryChangeIndicator.IndicatorPhrase, presetIndex, args.IsDeserializing, IsPresetMovementInProgress, true);
                }
            };

            // Stored by preset index; a later registration for the same index replaces the earlier
            // rule.
            _updatePhraseByEnvironmentRules[presetIndex] = environmentRule;
            // The memory-change style also depends on the preset's environment, through the shared
            // EnablePhraseStyleByEnvironmentRule.
            memoryChangeIndicator.IndicatorStyle.DependsOn(enabledEnvironmentAdjustment, EnablePhraseStyleByEnvironmentRule.Common);
        }

        /// <summary>
        /// Without cue-level data no cue-level handlers exist. Otherwise each event in the
        /// speech-style list is offered to TryRegisteringCueLevelRules with that event's tone PVPs.
        /// </summary>
        private void RegisterCueLevelRule()
        {
            if (_cueLevelData == null)
            {
                return;
            }

            foreach (var indicatorEvent in IndicatorEvent.PiccoloIndicatorsWithSpeechStyle)
            {
                TryRegisteringCueLevelRules(indicatorEvent, _cueLevelData.GetCueLevelTonePvps(indicatorEvent));
            }
        }

        /// <summary>
        /// MemoryChange is handled per preset: it uses the per-preset tone PVPs from the cue-level
        /// data and ignores the pvps argument, and presets with an empty list are skipped. Other
        /// events use the global indicator if present, otherwise the private transmitter indicator
        /// whose key is the event converted to string.
        /// </summary>
        private void TryRegisteringCueLevelRules(IndicatorEvent indicatorEvent, IReadOnlyList<IParameterValueProvider<IAcousticValuePair<MultiTone>>> pvps)
        {
            IIndicator indicatorWithPreCue;
            if (indicatorEvent == IndicatorEvent.MemoryChange)
            {
                foreach (var kvp in _cueLevelData.PerPresetMemoryChangeTonePvps)
                {
                    // kvp.Key is a preset index, used to find that preset's memory-change
                    // indicator.
                    if (kvp.Value.Count != 0 && FeaturePresets[kvp.Key].Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var memoryChangeIndicator))
                    {
                        // Level and pre-cue changes both recompute the cue level. Both handlers
                        // look up the preset's PVP list when they fire, not when they are
                        // registered.
                        memoryChangeIndicator.Level.PositionChanged +=
                            (sender, args) => UpdateCueLevelRule.Apply(args.IsDeserializing, this, memoryChangeIndicator, _cueLevelData.PerPresetMemoryChangeTonePvps[kvp.Key], _cueLevelData, memoryChangeIndicator.Level, memoryChangeIndicator.PreCueEnabled);
                        memoryChangeIndicator.PreCueEnabled.PositionChanged +=
                            (sender, args) => UpdateCueLevelRule.Apply(args.IsDeserializing, this, memoryChangeIndicator, _cueLevelData.PerPresetMemoryChangeTonePvps[kvp.Key], _cueLevelData, memoryChangeIndicator.Level, memoryChangeIndicator.PreCueEnabled);
                    }
                }
            }
            else if (Indicators.TryGetValue(indicatorEvent, out indicatorWithPreCue)
                     || (_privateTransmitterIndicators?.TryGetValue((string)indicatorEvent, out indicatorWithPreCue) ?? false))
            {
                // Level is subscribed unconditionally, and pre-cue only when the indicator has
                // one. The rule receives both adjustments, so a change to either recomputes the
                // same cue level.
                indicatorWithPreCue.Level.PositionChanged += (sender, args) =>
                    UpdateCueLevelRule.Apply(args.IsDeserializing, this, indicatorWithPreCue, pvps, _cueLevelData, indicatorWithPreCue.Level, indicatorWithPreCue.PreCueEnabled);

                if (indicatorWithPreCue.PreCueEnabled != null)
                {
                    indicatorWithPreCue.PreCueEnabled.PositionChanged += (sender, args) =>
                        UpdateCueLevelRule.Apply(args.IsDeserializing, this, indicatorWithPreCue, pvps, _cueLevelData, indicatorWithPreCue.Level, indicatorWithPreCue.PreCueEnabled);
                }
            }
        }

        /// <summary>
        /// Every indicator type that has both speech and tone styles gets a style dependency on the
        /// speech language. The rule instance is built per indicator.
        /// </summary>
        private void RegisterEnableStyleBySpeechLanguageRule()
        {
            foreach (var indicator in AllIndicators.Where(x => x.IndicatorType.HasSpeechAndToneStyles(true)))
            {
                indicator.IndicatorStyle?.DependsOn(SpeechLanguageAdjustment, new EnableStyleBySpeechLanguageRule(indicator, this));
            }
        }

        /// <summary>
        /// After the initial deserialization, if the language is None, each such indicator's style
        /// is set directly from the language and the indicator's default tone level. This runs only
        /// after the base class has completed its own work.
        /// </summary>
        protected override void InitialDeserializationTransactionCompleted()
        {
            base.InitialDeserializationTransactionCompleted();

            if (IsInitialDeserializationCompleted && SpeechLanguageAdjustment?.Position == IndicatorSpeechLanguage.None)
            {
                foreach (var indicator in AllIndicators.Where(x => x.IndicatorType.HasSpeechAndToneStyles(true)))
                {
                    EnableStyleBySpeechLanguageRule.UpdateIndicatorStyleAdjustment(SpeechLanguageAdjustment.Position, indicator, GetDefaultLevels(indicator).ToneLevel);
                }
            }
        }

        /// <summary>
        /// Global indicators pass a null preset index, so they and per-preset indicators get
        /// separate keys for the maximum tone level.
        /// </summary>
        protected override int GetMaxToneLevel(IIndicator indicator, int? presetIndex)
        {
            return _maxToneCalculator.GetMaxToneLevel(new IndicatorKey(indicator.IndicatorType, presetIndex), _receiverData, _acousticPlumbingData);
        }

        /// <summary>
        /// Runs once per preset (or with null for globals). When both a phrase mirror rule and an
        /// environment rule exist for the preset, the two are linked and the environment rule is
        /// pointed at the other side's environment adjustment for the same preset.
        /// </summary>
        protected override void RegisterBinauralSyncRules(IReadOnlyDictionary<IndicatorEvent, IIndicator> thisSideIndicators, IReadOnlyDictionary<IndicatorEvent, IIndicator> otherSideIndicators, int? presetIndex)
        {
            base.RegisterBinauralSyncRules(thisSideIndicators, otherSideIndicators, presetIndex);

            if (presetIndex.HasValue && IndicatorPhraseMirrorRules.ContainsKey(presetIndex.Value) && _updatePhraseByEnvironmentRules.ContainsKey(presetIndex.Value))
            {
                IndicatorPhraseMirrorRules[presetIndex.Value].UpdatePhraseByEnvironmentRule = _updatePhraseByEnvironmentRules[presetIndex.Value];
                _updatePhraseByEnvironmentRules[presetIndex.Value].OtherSideEnvironmentAdjustment = _otherSideEnvironmentsFeature.FeaturePresets[presetIndex.Value].Environment;
            }

            // The remaining step needs both an other-side indicators feature and a preset
            // configuration.
            if (OtherSideIndicatorsFeature == null || _presetConfiguration == null)
            {
                return;
            }

            // Only auto-streaming or mobile presets qualify. For each one that both sides have
            // with a memory-change indicator, this side's Enabled mirrors the other side's. The
            // mirror ignores deserialization and is skipped while this side's adjustment is
            // disabled.
            var presets = FeaturePresets.Where(p => _presetConfiguration.AutoStreamingPresets.Contains(p.PresetIndex) || _presetConfiguration.MobilePresets.Contains(p.PresetIndex)).ToList();

            foreach (var preset in presets)
            {
                if (OtherSideIndicatorsFeature.FeaturePresets.PresetIndexes.Contains(preset.PresetIndex))
                {
                    if (preset.Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var memoryIndicator))
                    {
                        if (OtherSideIndicatorsFeature.FeaturePresets[preset.PresetIndex].Indicators
                            .TryGetValue(IndicatorEvent.MemoryChange, out var otherSideMemoryIndicator))
                        {
                            BinauralAdjustmentDependencies.Add(memoryIndicator.Enabled.DependsOn(
                                otherSideMemoryIndicator.Enabled,
                                MirrorPositionRule<bool>.Common.IgnoreWhenDeserializing().IgnoreWhenAffectedAdjustmentDisabled()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only while the preset's environment rule is setting its default position. It is
        /// false for global indicators (null index) and for presets without a rule.
        /// </summary>
        public override bool SettingDefaultIndicatorPhrase(int? presetIndex)
        {
            if (presetIndex == null)
            {
                return false;
            }

            return _updatePhraseByEnvironmentRules.ContainsKey(presetIndex.Value) && _updatePhraseByEnvironmentRules[presetIndex.Value].SettingDefaultPosition;
        }

        /// <summary>
        /// User-control indicator rules need both the user controls feature and the hearing-aid
        /// configuration. The rule instance is kept in a field for OtherSideE2EFunctionChanged and
        /// RunIndicatorsRules.
        /// </summary>
        private void RegisterUserControlRules()
        {
            if (UserControlsFeature == null || _hearingAidConfiguration == null)
            {
                return;
            }

            _userControlIndicatorsDependOnMethodOfControlRule = new UserControlIndicatorsDependOnMethodOfControlRule(this, _hearingAidConfiguration, UserControlsFeature, _bleAccessoriesFeature);

            if (UserControlsFeature != null)
            {
                _deserializationNotifier.DeserializationCompleted += (sender, args) =>
                {
                    // After every deserialization, defaults are forced for the AlwaysOn function
                    // type.
                    _userControlIndicatorsDependOnMethodOfControlRule.ApplyForceDefaults(UserControlFunctionType.AlwaysOn);
                };

                // When a control changes function, the old function is switched off and then the
                // new one is switched on, each only if it is in the rule's relevant set. If both
                // are relevant, ApplyUserControl runs twice, false first and then true.
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    if (UserControlIndicatorsDependOnMethodOfControlRule.RelevantUserControlFunctions.Contains(args.OldUserControlFunctionType))
                    {
                        _userControlIndicatorsDependOnMethodOfControlRule.ApplyUserControl(false, args.OldUserControlFunctionType, args.IsDeserilaizing);
                    }

                    if (UserControlIndicatorsDependOnMethodOfControlRule.RelevantUserControlFunctions.Contains(args.NewUserControlFunctionType))
                    {
                        _userControlIndicatorsDependOnMethodOfControlRule.ApplyUserControl(true, args.NewUserControlFunctionType, args.IsDeserilaizing);
                    }
                };

                UserControlsFeature.EarToEarAdjustmentChanged += (sender, args) =>
                {
                    // An ear-to-ear toggle on a relevant function re-applies that function with
                    // its current ear-to-ear state. The deserializing flag is read from the
                    // notifier, because these event arguments carry none; a missing notifier
                    // counts as not deserializing.
                    if (UserControlIndicatorsDependOnMethodOfControlRule.RelevantUserControlFunctions.Contains(args.ChangedAdjustment.Position.ToUserControlFunctionType()))
                    {
                        var isEnabled = UserControlsFeature.IsUserControlEarToEarSet(args.ChangedAdjustment.Position.ToUserControlFunctionType());
                        _userControlIndicatorsDependOnMethodOfControlRule.ApplyUserControl(isEnabled, args.ChangedAdjustment.Position.ToUserControlFunctionType(), _deserializationNotifier?.IsDeserializing ?? false);
                    }
                };

                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    // Turning touch-tone remote control on or off applies the new value to both
                    // the ChangeBeepTones and the PowerOff indicators.
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) =>
                    {
                        _userControlIndicatorsDependOnMethodOfControlRule.ApplyUserControl(args.NewPosition, UserControlFunctionType.ChangeBeepTones, _deserializationNotifier?.IsDeserializing ?? false);
                        _userControlIndicatorsDependOnMethodOfControlRule.ApplyUserControl(args.NewPosition, UserControlFunctionType.PowerOff, _deserializationNotifier?.IsDeserializing ?? false);
                    };
                }
            }
        }

        /// <summary>
        /// Preset-change indicator rules need environments, patient information and configuration.
        /// This feature is passed twice, presumably in two roles the rule takes.
        /// </summary>
        private void RegisterPresetChangeIndicatorsRule()
        {
            if (_environmentsFeature == null || _patientInformationFeature == null || _hearingAidConfiguration == null)
            {
                return;
            }

            _presetIndicatorsDependOnMethodOfControlRule = new PresetIndicatorsDependOnMethodOfControlRule(this, this, _hearingAidConfiguration, _environmentsFeature, _patientInformationFeature, UserControlsFeature);
            if (UserControlsFeature != null)
            {
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    // A control that stops or starts using a relevant function reports false or
                    // true to the preset rule. If both old and new functions are relevant, it
                    // reports false and then true.
                    if (PresetIndicatorsDependOnMethodOfControlRule.RelevantUserControlFunctions.Contains(args.OldUserControlFunctionType))
                    {
                        _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(false, args.IsDeserilaizing);
                    }

                    if (PresetIndicatorsDependOnMethodOfControlRule.RelevantUserControlFunctions.Contains(args.NewUserControlFunctionType))
                    {
                        _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(true, args.IsDeserilaizing);
                    }
                };

                UserControlsFeature.EarToEarAdjustmentChanged += (sender, args) =>
                {
                    // Only ear-to-ear changes on the Memory function matter here. They report
                    // whether Memory is now set ear to ear.
                    if (args.ChangedAdjustment.Position.ToUserControlFunctionType() == UserControlFunctionType.Memory)
                    {
                        var isEarToEar = UserControlsFeature.IsUserControlEarToEarSet(args.ChangedAdjustment.Position.ToUserControlFunctionType());
                        _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(isEarToEar, _deserializationNotifier?.IsDeserializing ?? false);
                    }
                };
                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) =>
                    {
                        _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(args.NewPosition, args.IsDeserializing);
                    };
                }
            }

            foreach (var environmentPreset in _environmentsFeature.FeaturePresets)
            {
                // Each environment preset reports true when its environment is anything other than
                // Disabled, and false when it becomes Disabled.
                environmentPreset.Environment.PositionChanged += (sender, args) =>
                    _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(args.NewPosition != EnvironmentName.Disabled, args.IsDeserializing);
            }

            if (_presetEnabledFeature?.IsPresetFourInRotation != null)
            {
                // Turning preset four in or out of rotation passes the new value straight to the
                // preset rule.
                _presetEnabledFeature.IsPresetFourInRotation.PositionChanged += (sender, args) => _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(args.NewPosition, args.IsDeserializing);
            }
        }

        /// <summary>
        /// Dispatches the other side's E2E change: Memory goes to the preset rule, Volume to the
        /// volume rule, and any other relevant function to the user-control rule. Only the first
        /// matching branch runs. The ear-to-ear state is always read from the other side's feature.
        /// </summary>
        private void OtherSideE2EFunctionChanged(object sender, OtherSideE2EFunctionChangedEventArgs args)
        {
            if (args.ChangedFunction.FunctionType == UserControlFunctionType.Memory)
            {
                var isEarToEar = OtherSideUserControlsFeature.IsUserControlEarToEarSet(args.ChangedFunction.FunctionType);
                _presetIndicatorsDependOnMethodOfControlRule.ApplyUserControl(isEarToEar, _deserializationNotifier?.IsDeserializing ?? false);
                return;
            }

            if (args.ChangedFunction.FunctionType == UserControlFunctionType.Volume)
            {
                var isEarToEar = OtherSideUserControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.Volume);
                _volumeIndicatorsDependOnMethodOfControlRule.ApplyUserControl(isEarToEar, _deserializationNotifier?.IsDeserializing ?? false);
                return;
            }

            if (UserControlIndicatorsDependOnMethodOfControlRule.RelevantUserControlFunctions.Contains(args.ChangedFunction.FunctionType))
            {
                var isEarToEar = OtherSideUserControlsFeature.IsUserControlEarToEarSet(args.ChangedFunction.FunctionType);
                _userControlIndicatorsDependOnMethodOfControlRule.ApplyUserControl(isEarToEar, args.ChangedFunction.FunctionType, _deserializationNotifier?.IsDeserializing ?? false);
            }
        }

        /// <summary>
        /// Looks for another gesture mapped to the same function with ear-to-ear on: first this
        /// side, then the other side if it exists. The changing gesture is skipped by reference
        /// identity. For example, two gestures mapped to the same function, one of them the
        /// changing one and the other with ear-to-ear true, give true.
        /// </summary>
        protected bool DoesExistAtLeastOneOtherSameTypeUserControlEarToEarEnabled(IGestureAdjustment changingAdjustment)
        {
            foreach (var gestureAdjustment in UserControlsFeature.Gestures.Values)
            {
                if (gestureAdjustment.Position == changingAdjustment.Position)
                {
                    if (gestureAdjustment == changingAdjustment) // reference equals
                    {
                        continue;
                    }

                    if (gestureAdjustment.EarToEarAdjustment.Position)
                    {
                        return true;
                    }
                }
            }

            if (OtherSideUserControlsFeature != null)
            {
                foreach (var gestureAdjustment in OtherSideUserControlsFeature.Gestures.Values)
                {
                    if (gestureAdjustment.Position == changingAdjustment.Position)
                    {
                        if (gestureAdjustment == changingAdjustment) // reference equals
                        {
                            continue;
                        }

                        if (gestureAdjustment.EarToEarAdjustment.Position)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Without a DtmfLock indicator there is nothing to update. Otherwise the lock level is
        /// recomputed when the favorite button's level or enabled state changes, or when the T2Wake
        /// indicator's level changes.
        /// </summary>
        private void RegisterUpdateDtmfLockLevelRule()
        {
            if (!Indicators.ContainsKey(IndicatorEvent.DtmfLock))
            {
                return;
            }
            var rule = new UpdateDtmfLockLevelRule(this);
            if (Indicators.TryGetValue(IndicatorEvent.FavoriteButton, out var favoriteButtonIndicator))
            {
                favoriteButtonIndicator.Level.PositionChanged += (sender, args) => rule.Apply();
                favoriteButtonIndicator.Enabled.PositionChanged += (sender, args) => rule.Apply();
            }

            if (Indicators.TryGetValue(IndicatorEvent.T2Wake, out var batteryNotificationIndicator))
            {
                batteryNotificationIndicator.Level.PositionChanged += (sender, args) => rule.Apply();
            }
        }

        /// <summary>
        /// The available languages are recomputed whenever fall detection, manual emergency
        /// management or the speech language changes. Adjustments the emergency feature lacks are
        /// skipped.
        /// </summary>
        private void RegisterUpdateAvailableLanguagesRule()
        {
            if (_emergencyManagementFeature == null || _deserializationNotifier == null || SpeechLanguageAdjustment == null)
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
        /// The query is deferred, so the rules that receive volumeControlIndicators re-evaluate it
        /// against Indicators each time they enumerate it.
        /// </summary>
        private void RegisterVolumeControlIndicatorRules()
        {
            var volumeControlIndicators = Indicators.Where(kvp => kvp.Key.IsVolumeControlIndicator).Select(kvp => kvp.Value);

            if (!volumeControlIndicators.Any())
            {
                return;
            }

            _volumeIndicatorsDependOnMethodOfControlRule = new VolumeIndicatorsDependOnMethodOfControlRule(this, _volumeControlFeature, UserControlsFeature, _bleAccessoriesFeature, volumeControlIndicators);
            if (UserControlsFeature != null)
            {
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    // Turning a control's function away from Volume reports false, and turning it
                    // to Volume reports true. A change from Volume to Volume reports both, in that
                    // order.
                    if (args.OldUserControlFunctionType == UserControlFunctionType.Volume)
                    {
                        _volumeIndicatorsDependOnMethodOfControlRule.ApplyUserControl(false, args.IsDeserilaizing);
                    }

                    if (args.NewUserControlFunctionType == UserControlFunctionType.Volume)
                    {
                        _volumeIndicatorsDependOnMethodOfControlRule.ApplyUserControl(true, args.IsDeserilaizing);
                    }
                };
                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) =>
                    {
                        _volumeIndicatorsDependOnMethodOfControlRule.ApplyUserControl(args.NewPosition, args.IsDeserializing);
                    };
                }
            }

            // The level rule exists only when the volume control has an attenuation limit.
            // Reserve-gain changes are then forwarded too, and each call passes the changed
            // adjustment so the rule knows which limit moved.
            if (_volumeControlFeature.AttenuationLimit != null)
            {
                var volumeIndicatorsDependOnVolumeControlLevelsRule = new VolumeIndicatorsDependOnVolumeControlLevelsRule(_volumeControlFeature, volumeControlIndicators);

                if (_volumeControlFeature.ReserveGain != null)
                {
                    _volumeControlFeature.ReserveGain.PositionChanged += (sender, e) => volumeIndicatorsDependOnVolumeControlLevelsRule.Apply(_volumeControlFeature.ReserveGain, e);
                }

                if (_volumeControlFeature.AttenuationLimit != null)
                {
                    _volumeControlFeature.AttenuationLimit.PositionChanged += (sender, e) => volumeIndicatorsDependOnVolumeControlLevelsRule.Apply(_volumeControlFeature.AttenuationLimit, e);
                }
            }
        }
        /// <summary>
        /// Tinnitus rules need the tinnitus feature and at least one tinnitus indicator.
        /// </summary>
        protected override void RegisterTinnitusRules()
        {
            if (TinnitusFeature == null)
            {
                return;
            }

            var tinnitusIndicators = Indicators.Values.Where(x => x.IndicatorType.IsTinnitusIndicator);
            if (!tinnitusIndicators.Any())
            {
                return;
            }

            var enableTinnitusIndicatorsRule = new TinnitusIndicatorsDependOnTinnitusStimulusAndControlMethodRule(TinnitusFeature, UserControlsFeature, Indicators.Values.Where(x => x.IndicatorType.IsTinnitusIndicator));
            foreach (var adjustment in TinnitusFeature.FeaturePresets.Select(x => x.TinnitusStimulusMode))
            {
                if (adjustment != null)
                {
                    adjustment.PositionChanged += (sender, args) =>
                    {
                        // Defaults are forced only when the stimulus is switched on from Off. For
                        // example, Off to any other mode gives true, and a change between two
                        // non-Off modes gives false.
                        var shouldForceDefault = args.OldPosition == TinnitusStimulusMode.Off;
                        enableTinnitusIndicatorsRule.ApplyStimulusChanged(shouldForceDefault, args.IsDeserializing);
                    };
                }
            }

            if (UserControlsFeature != null)
            {
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    if (args.OldUserControlFunctionType == UserControlFunctionType.Tinnitus)
                    {
                        enableTinnitusIndicatorsRule.ApplyUserControlChanged(false, args.IsDeserilaizing);
                    }

                    if (args.NewUserControlFunctionType == UserControlFunctionType.Tinnitus)
                    {
                        enableTinnitusIndicatorsRule.ApplyUserControlChanged(true, args.IsDeserilaizing);
                    }
                };

                // An ear-to-ear change of the Tinnitus function on the other side re-applies with
                // the other side's current ear-to-ear state. This handler is separate from the
                // dispatcher in OtherSideE2EFunctionChanged, which has no Tinnitus branch.
                UserControlsFeature.OtherSideE2EFunctionChanged += (sender, args) =>
                {
                    if (args.ChangedFunction.FunctionType == UserControlFunctionType.Tinnitus && OtherSideUserControlsFeature != null)
                    {
                        var isEnabled = OtherSideUserControlsFeature.IsUserControlEarToEarSet(UserControlFunctionType.Tinnitus);
                        enableTinnitusIndicatorsRule.ApplyUserControlChanged(isEnabled, _deserializationNotifier?.IsDeserializing ?? false);
                    }
                };

                if (UserControlsFeature.IsTouchToneRemoteControlEnabled != null)
                {
                    UserControlsFeature.IsTouchToneRemoteControlEnabled.PositionChanged += (sender, args) =>
                        enableTinnitusIndicatorsRule.ApplyUserControlChanged(args.NewPosition, args.IsDeserializing);
                }
            }

            // A second rule ties tinnitus indicator levels to the tinnitus reserve output and
            // attenuation limit. Each limit that exists forwards its changes with the adjustment
            // that moved.
            var tinnitusVolumeLevelDependsOnTinnitusVolumeLevelsRule = new TinnitusIndicatorsDepenedOnTinnitusVolumeControlLevelsRule(TinnitusFeature, tinnitusIndicators);
            if (TinnitusFeature.ReserveOutput != null)
            {
                TinnitusFeature.ReserveOutput.PositionChanged += (sender, args) => tinnitusVolumeLevelDependsOnTinnitusVolumeLevelsRule.Apply(TinnitusFeature.ReserveOutput, args);
            }

            if (TinnitusFeature.AttenuationLimit != null)
            {
                TinnitusFeature.AttenuationLimit.PositionChanged += (sender, args) => tinnitusVolumeLevelDependsOnTinnitusVolumeLevelsRule.Apply(TinnitusFeature.AttenuationLimit, args);
            }

            // After every deserialization, defaults are forced with the remote-control check
            // skipped.
            _deserializationNotifier.DeserializationCompleted += (sender, args) =>
                enableTinnitusIndicatorsRule.ApplyForceDefaults(shouldSkipRemoteControlCheck: true);
        }

        /// <summary>
        /// With a CROS feature present, every CROS-stream indicator's Enabled adjustment is made
        /// available by setting its Enabled property to true. Its position is left as it was.
        /// </summary>
        protected override void RegisterCrosStreamRules()
        {
            if (_crosFeature != null)
            {
                foreach (var indicator in Indicators.Values.Where(x => x.IndicatorType.IsCrosStreamIndicator))
                {
                    indicator.Enabled.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Balance rules need a CROS feature and at least one balance indicator. The rule instance
        /// is kept for RunIndicatorsRules.
        /// </summary>
        protected override void RegisterCrosBalanceRule()
        {
            if (_crosFeature == null)
            {
                return;
            }

            var indicators = Indicators.Where(i => i.Key.IsBalanceIndicator).Select(i => i.Value);
            if (!indicators.Any())
            {
                return;
            }

            _balanceIndicatorsDependOnMethodOfControlRule = new BalanceIndicatorsDependOnMethodOfControlRule(_crosFeature, UserControlsFeature, indicators);
            if (UserControlsFeature != null)
            {
                UserControlsFeature.IntentChanged += (sender, args) =>
                {
                    // A control leaving the Balance function reports false, and one taking it
                    // reports true.
                    if (args.OldUserControlFunctionType == UserControlFunctionType.Balance)
                    {
                        _balanceIndicatorsDependOnMethodOfControlRule.ApplyUserControl(false, args.IsDeserilaizing);
                    }

                    if (args.NewUserControlFunctionType == UserControlFunctionType.Balance)
                    {
                        _balanceIndicatorsDependOnMethodOfControlRule.ApplyUserControl(true, args.IsDeserilaizing);
                    }
                };
            }
        }

        /// <summary>
        /// Registers only when the E2E sync adjustment was supplied and the device is not part of a
        /// CROS system. The rule then re-runs after every completed deserialization, reading the
        /// wireless configuration.
        /// </summary>
        private void RegisterPhoneLeftBehindE2ESyncRule()
        {
            if (_privatePhoneLeftBehindE2ESyncEnable != null && !_hearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem())
            {
                _privateE2ESyncForPhoneLeftBehindRule = new PrivateE2ESyncForPhoneLeftBehindRule(_fittingConfigurationFeature.WirelessConfiguration, _privatePhoneLeftBehindE2ESyncEnable);

                _deserializationNotifier.DeserializationCompleted += (sender, args) =>
                {
                    _privateE2ESyncForPhoneLeftBehindRule?.Apply();
                };
            }
        }

        /// <summary>
        /// Global speech phrases come first with a null preset index, followed by each preset's
        /// phrases tagged with that preset's index.
        /// </summary>
        public override IReadOnlyList<IndicatorVoicePhraseData> GetIndicatorVoicePhrases()
        {
            var retVal = GetSpeechIndicatorsVoicePhrases(Indicators.Values).ToList();
            foreach (var preset in FeaturePresets)
            {
                retVal.AddRange(GetSpeechIndicatorsVoicePhrases(preset.Indicators.Values, preset.PresetIndex));
            }

            return retVal;
        }

        /// <summary>
        /// Sets the restoring flag for the whole loop. The finally block puts back the previous
        /// value even if an exception occurs, so a nested call does not clear the outer call's
        /// flag.
        /// </summary>
        public override void RestoreDisabledIndicatorVoicePhrases(IReadOnlyList<IndicatorVoicePhraseData> voicePhrases)
        {
            var oldIsRestoringPhrases = _restoringPhrases;
            _restoringPhrases = true;
            try
            {
                foreach (var voicePhrase in voicePhrases)
                {
                    // A null preset index selects the global indicators. Otherwise the indicators
                    // of that preset are used, and events they lack are skipped.
                    var indicators = voicePhrase.PresetIndex == null ? Indicators : FeaturePresets[voicePhrase.PresetIndex.Value].Indicators;
                    if (indicators.ContainsKey(voicePhrase.IndicatorEvent))
                    {
                        var indicator = indicators[voicePhrase.IndicatorEvent];
                        // Only a disabled indicator is touched, and only when its phrase map knows
                        // the stored phrase and the current phrase differs. The map entry is
                        // enabled first, so the phrase becomes a valid position before it is set.
                        if (!indicator.Enabled.Position && indicator.IndicatorPhrase?.PositionMap.ContainsPosition(voicePhrase.IndicatorPhrase) == true &&
                            indicator.IndicatorPhrase?.Position != voicePhrase.IndicatorPhrase)
                        {
                            indicator.IndicatorPhrase.PositionMap[voicePhrase.IndicatorPhrase].Enabled = true;
                            indicator.IndicatorPhrase.SetPositionEvenIfDisabled(voicePhrase.IndicatorPhrase);
                        }
                    }
                }
            }
            finally
            {
                _restoringPhrases = oldIsRestoringPhrases;
            }
        }

        /// <summary>
        /// Keeps indicators whose style is in the speech category and that have a phrase
        /// adjustment. Each becomes a record of type, preset index and current phrase.
        /// </summary>
        private static IEnumerable<IndicatorVoicePhraseData> GetSpeechIndicatorsVoicePhrases(IEnumerable<IIndicator> source, int? presetIndex = null)
        {
            return source.Where(i => i.IndicatorStyle?.Position.Category == IndicatorStyleCategory.Speech && i.IndicatorPhrase != null).Select(i => new IndicatorVoicePhraseData(i.IndicatorType, presetIndex, i.IndicatorPhrase.Position));
        }

        /// <summary>
        /// Forces defaults on the user-control, volume and balance rules that were created. A rule
        /// whose registration returned early is still null and is skipped.
        /// </summary>
        public void RunIndicatorsRules()
        {
            _userControlIndicatorsDependOnMethodOfControlRule?.ApplyForceDefaults();
            _volumeIndicatorsDependOnMethodOfControlRule?.ApplyForceDefaults();
            _balanceIndicatorsDependOnMethodOfControlRule?.ApplyForceDefaults();
        }

        /// <summary>
        /// Sets the flag and returns a disposable that restores the value seen on entry. Nested
        /// transactions therefore unwind correctly: the inner dispose leaves the flag true, and
        /// only the outer dispose clears it.
        /// </summary>
        public IDisposable BeginResetToFactorySettingsTransaction()
        {
            var oldValue = IsResetToFactorySettingsInProgress;
            IsResetToFactorySettingsInProgress = true;

            return new DisposableTransaction(() => IsResetToFactorySettingsInProgress = oldValue);
        }

        public bool IsResetToFactorySettingsInProgress { get; private set; }
        public event EventHandler<IndicatorPhraseNameChangedEventArgs> IndicatorPhraseNameChanged;
        /// <summary>
        /// Returns null when there are no phrase-name PVPs or no entry for the preset. Otherwise it
        /// returns that PVP's current value.
        /// </summary>
        public string GetIndicatorPhraseName(int presetIndex)
        {
            return _globalPhrasePvps?.PhraseNamePvps?.ContainsKey(presetIndex) == true ? _globalPhrasePvps.PhraseNamePvps[presetIndex].ParameterValue : null;
        }
    }
}
