/*
 * Configures indicators for pre-Napa aids, where changes to public indicators are passed on to
 * private indicator tables keyed by int and by string. The constructor wires the rules that need
 * only those tables: the self-check and appointment reminder links, and the handlers that forward
 * public VC indicator changes to the private VC indicators. Once dependencies are resolved, the
 * memory change and telephone indicators are tied to preset environments. Handlers are also added
 * that rebuild public indicators and update deprecated speech languages after deserialization, and
 * that refresh styles when the speech language changes. The tone level is read directly from the
 * receiver's saturation at the indicator's frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Environments;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Indicators.Implementation.Rules;

namespace PRINOZO.VirtualFitting.Features.Indicators.Implementation
{
    public class PreNapaIndicatorsFeature : IndicatorsFeatureBase
    {
        #region "Dependencies"

        /// <summary>
        /// This dependency is optional and may stay null, in which case no style update rule is
        /// registered.
        /// </summary>
        [NeedsDependency(Required = false)]
        private readonly IIndicatorSpeechLanguageDataProvider _voiceLanguageDataProvider;

        /// <summary>
        /// This table is passed to the memory change and deserialization rules but is never read
        /// directly in this class.
        /// </summary>
        private readonly IReadOnlyDictionary<int, IIndicator> _privateMemoryChangeIndicators;
        /// <summary>
        /// Every VC rule built in this class receives this same table.
        /// </summary>
        private readonly IReadOnlyDictionary<string, IIndicator> _privateVcIndicators;

        #endregion

        #region Constructor

        public PreNapaIndicatorsFeature(
            IReadOnlyDictionary<IndicatorEvent, IIndicator> indicators,
            IReadOnlyDictionary<int, IIndicator> privateMemoryChangeIndicators,
            IReadOnlyDictionary<string, IIndicator> privateVcIndicators,
            IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment,
            IFeaturePresetCollection<IIndicatorsFeaturePreset> featurePresets,
            IAdjustment<bool> enableAutomaticLevelChangeAdjustment,
            FirmwareConfigurationVersion firmwareConfigurationVersion)
            : base(indicators, speechLanguageAdjustment, featurePresets, enableAutomaticLevelChangeAdjustment, firmwareConfigurationVersion)
        {
            // These checks run after the base constructor has already received the shared
            // arguments.
            privateMemoryChangeIndicators.ThrowIfNull("privateMemoryChangeIndicators");
            privateVcIndicators.ThrowIfNull("privateVcIndicators");
            speechLanguageAdjustment.ThrowIfNull("speechLanguageAdjustment");

            _privateMemoryChangeIndicators = privateMemoryChangeIndicators;
            _privateVcIndicators = privateVcIndicators;

            // Both run in the constructor because they use only Indicators and the private VC
            // table; rules that need injected features wait for OnDependenciesResolvedInBase.
            RegisterSelfCheckAndApppointmentReminderRules();
            RegisterVCIndicatorRules();
        }

        /// <summary>
        /// This feature never offers input-referred speech indicators.
        /// </summary>
        public override bool SupportsInputReferredSpeechIndicators => false;

        /// <summary>
        /// These aids keep no indicators of a CROS transmitter, so there is none for any event.
        /// </summary>
        public override IIndicator GetTransmitterIndicator(IndicatorEvent indicator) => null;

        #endregion

        #region Framework overrides

        /// <summary>
        /// This runs after injection, so the environments feature, the deserialization notifier and
        /// the language data provider can be read here; each register method still returns early
        /// when the one it needs is null.
        /// </summary>
        protected override void OnDependenciesResolvedInBase()
        {
            // Memory change indicator

            if (Indicators.TryGetValue(IndicatorEvent.MemoryChange, out var memoryChangeIndicator))
            {
                RegisterPublicMemoryChangeIndicator(memoryChangeIndicator, EnvironmentType.Personal);
            }

            // Telephone indicator

            if (Indicators.TryGetValue(IndicatorEvent.Telephone, out var telephoneIndicator))
            {
                // The telephone indicator goes through the same path as memory change, but it is
                // tied to the Phone environment type instead of Personal.
                RegisterPublicMemoryChangeIndicator(telephoneIndicator, EnvironmentType.Phone);
            }

            // Memory change update rules

            RegisterUpdatePublicIndicatorsOnDeserializationRule();
            // This is registered after the public indicators rule, so on DeserializationCompleted
            // the two handlers run in that order, because event handlers fire in subscription
            // order.
            RegisterUpdateDeprecatedIndicatorSpeechLanguagesRule();
            RegisterUpdateAvailableStylesOnSpeechLanguageChangeRule();
        }

        private void RegisterPublicMemoryChangeIndicator(IIndicator indicator, EnvironmentType environmentType)
        {
            // Without environments there is nothing to tie the indicator to, so none of its
            // adjustments get handlers or dependencies.
            if (_environmentsFeature == null)
            {
                return;
            }

            // One rule instance is shared by all five adjustments of this indicator, and each
            // adjustment forwards its change and the deserializing flag to it.
            var updateHiddenIndicatorsRule =
                new UpdateHiddenMemoryChangeIndicatorsRule(indicator, _privateMemoryChangeIndicators, _environmentsFeature, environmentType);

            if (indicator.Enabled != null)
            {
                indicator.Enabled.PositionChanged +=
                    (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, args.IsDeserializing);

                // Each preset's environment becomes a dependency, so changing any preset's
                // environment recalculates whether this adjustment is enabled; with three presets,
                // the adjustment gets three dependencies.
                foreach (var preset in _environmentsFeature.FeaturePresets)
                {
                    indicator.Enabled.DependsOn(preset.Environment,
                        new AdjustmentEnabledByPresetEnvironmentRule<bool>(environmentType, _environmentsFeature));
                }
            }

            if (indicator.Frequency != null)
            {
                indicator.Frequency.PositionChanged +=
                    (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, args.IsDeserializing);

                foreach (var preset in _environmentsFeature.FeaturePresets)
                {
                    indicator.Frequency.DependsOn(preset.Environment,
                        new AdjustmentEnabledByPresetEnvironmentRule<int>(environmentType, _environmentsFeature));
                }
            }

            if (indicator.IndicatorStyle != null)
            {
                indicator.IndicatorStyle.PositionChanged +=
                    (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, args.IsDeserializing);

                foreach (var preset in _environmentsFeature.FeaturePresets)
                {
                    indicator.IndicatorStyle.DependsOn(preset.Environment,
                        new AdjustmentEnabledByPresetEnvironmentRule<IndicatorStyle>(environmentType, _environmentsFeature));
                }
            }

            if (indicator.Level != null)
            {
                indicator.Level.PositionChanged +=
                    (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, args.IsDeserializing);

                foreach (var preset in _environmentsFeature.FeaturePresets)
                {
                    indicator.Level.DependsOn(preset.Environment,
                        new AdjustmentEnabledByPresetEnvironmentRule<int>(environmentType, _environmentsFeature));
                }
            }

            // PreCueEnabled follows the same pattern as the four adjustments above, and any
            // adjustment that is null is skipped.
            if (indicator.PreCueEnabled != null)
            {
                indicator.PreCueEnabled.PositionChanged +=
                    (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, args.IsDeserializing);

                foreach (var preset in _environmentsFeature.FeaturePresets)
                {
                    indicator.PreCueEnabled.DependsOn(preset.Environment,
                        new AdjustmentEnabledByPresetEnvironmentRule<bool>(environmentType, _environmentsFeature));
                }
            }
        }

        private void RegisterUpdatePublicIndicatorsOnDeserializationRule()
        {
            // Both features are needed; if either is missing, public indicators are not rebuilt
            // after deserialization.
            if (_environmentsFeature == null || _deserializationNotifier == null)
            {
                return;
            }

            // This is a separate UpdateHiddenVCIndicatorsRule from the one made in
            // RegisterVCIndicatorRules, built over the same private VC table and used only as the
            // hidden VC indicator provider.
            IHiddenVCIndicatorProvider hiddenVcIndicatorProvider = new UpdateHiddenVCIndicatorsRule(_privateVcIndicators);

            var updatePublicIndicatorsRule = new UpdatePublicIndicatorsOnDeserializationRule(this, _environmentsFeature, _privateMemoryChangeIndicators, hiddenVcIndicatorProvider);
            // Rebuilding waits for DeserializationCompleted rather than reacting to each position
            // change, so it works on the fully loaded state.
            _deserializationNotifier.DeserializationCompleted += (sender, args) => updatePublicIndicatorsRule.UpdateIndicatorsAfterDeserialization();
        }

        private void RegisterUpdateDeprecatedIndicatorSpeechLanguagesRule()
        {
            if (_deserializationNotifier == null)
            {
                return;
            }

            // This is a static call with this feature as its argument, so no rule object is kept.
            _deserializationNotifier.DeserializationCompleted += (sender, args) => UpdateDeprecatedIndicatorSpeechLanguagesRule.UpdateDeprecatedSpeechLanguagesAfterDeserialization(this);
        }

        private void RegisterUpdateAvailableStylesOnSpeechLanguageChangeRule()
        {
            if (_voiceLanguageDataProvider == null)
            {
                return;
            }

            var updateStylesRule = new UpdateAvailableStylesOnSpeechLanguageChangeRule(Indicators, _voiceLanguageDataProvider,
                SpeechLanguageAdjustment);

            // The handler does not inspect its arguments, so it runs on every speech language
            // position change, including changes made during deserialization.
            SpeechLanguageAdjustment.PositionChanged += (sender, args) => updateStylesRule.ApplyWhenSpeechLanguageChanges();
        }

        private void RegisterSelfCheckAndApppointmentReminderRules()
        {
            // Both self-check indicators must exist; if either is missing, the early return also
            // skips the appointment reminder link.
            if (!Indicators.TryGetValue(IndicatorEvent.SelfCheckPass, out var self_check_pass)
                || !Indicators.TryGetValue(IndicatorEvent.SelfCheckFail, out var self_check_fail))
            {
                return;
            }

            // Each Enabled depends on the other through the same MirrorPositionRule, so the link
            // holds in both directions.
            self_check_pass.Enabled.DependsOn(self_check_fail.Enabled, MirrorPositionRule<bool>.Common);
            self_check_fail.Enabled.DependsOn(self_check_pass.Enabled, MirrorPositionRule<bool>.Common);

            if (!Indicators.TryGetValue(IndicatorEvent.AppointmentReminder, out var appointment_reminder))
            {
                return;
            }

            // Only the self-check fail style is linked to the appointment reminder; the pass style
            // stays independent.
            appointment_reminder.IndicatorStyle.DependsOn(self_check_fail.IndicatorStyle, MirrorPositionRule<IndicatorStyle>.Common);
            self_check_fail.IndicatorStyle.DependsOn(appointment_reminder.IndicatorStyle, MirrorPositionRule<IndicatorStyle>.Common);
        }

        private void RegisterVCIndicatorRules()
        {
            // One rule instance serves every VC indicator, and each handler passes its own
            // indicator so the rule knows which public indicator changed.
            var updateHiddenIndicatorsRule = new UpdateHiddenVCIndicatorsRule(_privateVcIndicators);
            // The lambdas capture the foreach variable, which is a fresh variable on each
            // iteration in C# 5 and later, so each handler refers to its own indicator.
            foreach (var publicVcIndicator in Indicators.Values.Where(x => x.IndicatorType.IsVolumeControlIndicator))
            {
                if (publicVcIndicator.Enabled != null)
                {
                    publicVcIndicator.Enabled.PositionChanged +=
                        (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, publicVcIndicator, args.IsDeserializing);
                }

                if (publicVcIndicator.Frequency != null)
                {
                    publicVcIndicator.Frequency.PositionChanged +=
                        (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, publicVcIndicator, args.IsDeserializing);
                }

                if (publicVcIndicator.IndicatorStyle != null)
                {
                    publicVcIndicator.IndicatorStyle.PositionChanged +=
                        (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, publicVcIndicator, args.IsDeserializing);
                }

                if (publicVcIndicator.Level != null)
                {
                    publicVcIndicator.Level.PositionChanged +=
                        (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, publicVcIndicator, args.IsDeserializing);
                }

                if (publicVcIndicator.PreCueEnabled != null)
                {
                    publicVcIndicator.PreCueEnabled.PositionChanged +=
                        (adjustment, args) => updateHiddenIndicatorsRule.Apply(adjustment, publicVcIndicator, args.IsDeserializing);
                }
            }
        }
        #endregion

        #region GetMaxToneLevel

        /// <summary>
        /// presetIndex is ignored, and no plumbing gain is applied: the level depends only on the
        /// indicator's current frequency position and the receiver's saturation.
        /// </summary>
        protected override int GetMaxToneLevel(IIndicator indicator, int? presetIndex)
        {
            var frequency = indicator.Frequency.Position;
            // The frequency is snapped to the saturation definition's grid before the lookup, and
            // the level is then truncated to int.
            var roundedFrequency = _receiverData.SystemSaturation.Definition.RoundFrequency(frequency);

            return (int)_receiverData.SystemSaturation.GetToneDefinedForFrequency(roundedFrequency).Level;
        }

        #endregion
    }
}
