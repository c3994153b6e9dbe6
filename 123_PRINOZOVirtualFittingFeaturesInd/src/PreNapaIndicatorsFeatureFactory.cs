/*
 * Checks whether an aid's feature data holds indicator data of this variant and, if it does,
 * builds the indicators feature from the adjustment keys in that data. Every key that ends in the
 * enabled suffix names one indicator event. Each event goes into exactly one group: memory change
 * indicators per preset, private volume control indicators, or public indicators that the hearing
 * aid configuration makes active. Position maps come from helpers in the base class, and the
 * context's adjustment factory turns them into adjustments. Constructor options held by the base
 * limit which adjustments are built and whether speech language and automatic level change
 * adjustments are included.
 */
namespace PRINOZO.VirtualFitting.Features.Indicators.Factory
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Logging;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.Data;
    using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Constructs the indicators component of the aids whose feature data names the "PreNapa" indicator algorithm: the
    /// public indicators, the hidden per-preset memory change indicators ("PresetNMemoryChange") and the hidden volume
    /// control indicators ("PrivateVC..."), each built from its position maps alone.
    /// </summary>
    public class PreNapaIndicatorsFeatureFactory : IndicatorsFeatureFactoryBase
    {
        /// <summary>
        /// Removed from the part of an enabled parameter's name before the first colon to give the
        /// access group name.
        /// </summary>
        private const string AccessGroupPrefix = "EEPROM_Indicator_";

        /// <summary>
        /// Leaves every option at the base class default.
        /// </summary>
        public PreNapaIndicatorsFeatureFactory()
        {
        }

        /// <summary>
        /// The options are stored by the base. The enable-only and speech flags are read here
        /// through its fields.
        /// </summary>
        public PreNapaIndicatorsFeatureFactory(HashSet<IndicatorEvent> indicatorsToInclude, bool limitIndicatorModificationToOnlyEnabling = false, bool includeSpeechSupport = true, bool includeAutomaticLevelChangeAdjustment = true)
            : base(indicatorsToInclude, limitIndicatorModificationToOnlyEnabling, includeSpeechSupport, includeAutomaticLevelChangeAdjustment)
        {
        }

        /// <inheritdoc/>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Returns false as soon as the indicator entry is missing, before the variant check
            // runs.
            return context.FeatureDataDictionary.ContainsKey(IndicatorsFeatureDataKey) && IsPreNapa(context);
        }

        /// <inheritdoc/>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            var featureData = context.FeatureDataDictionary[IndicatorsFeatureDataKey];
            var logger = context.Logger?.BindCategory(nameof(PreNapaIndicatorsFeatureFactory));
            var indicators = new Dictionary<IndicatorEvent, IIndicator>();
            var privateMemoryChangeIndicators = new Dictionary<int, IIndicator>();
            var privateVcIndicators = new Dictionary<string, IIndicator>();

            // The matching keys are copied first. The suffix match ignores case, while the later
            // prefix check is ordinal.
            foreach (var key in featureData.AdjustmentDataDictionary.Keys.Where(k => k.EndsWith(EnabledAdjustmentKeySuffix, StringComparison.OrdinalIgnoreCase)).ToArray())
            {
                // The event name is the key with the enabled suffix removed.
                string indicatorEvent = key.Substring(0, key.Length - EnabledAdjustmentKeySuffix.Length);
                // A value here marks a preset's memory change indicator. The first matching branch
                // wins, so such a key never also counts as private VC or public.
                int? memoryChangePresetIndex = GetMemoryChangePresetIndex(indicatorEvent);

                if (memoryChangePresetIndex.HasValue)
                {
                    // Stored under its preset index with the event forced to MemoryChange, so a
                    // later key with the same index replaces the earlier indicator.
                    privateMemoryChangeIndicators[memoryChangePresetIndex.Value] = CreateIndicator(context, indicatorEvent, logger, IndicatorEvent.MemoryChange, memoryChangePresetIndex);
                }
                else if (indicatorEvent.StartsWith(PrivateVCIndicatorPrefix, StringComparison.Ordinal))
                {
                    // Private VC indicators are kept by their full event name and skip the active
                    // check.
                    privateVcIndicators[indicatorEvent] = CreateIndicator(context, indicatorEvent, logger);
                }
                else if (IsIndicatorEventActive(indicatorEvent, context.HearingAidConfiguration))
                {
                    var indicator = CreateIndicator(context, indicatorEvent, logger);
                    // Keyed by the indicator's own type, so when two keys give the same event only
                    // the last one is kept.
                    indicators[indicator.IndicatorType] = indicator;
                }
            }

            IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment = null;
            // The speech adjustment is built only when speech support is on and its key exists;
            // otherwise the feature receives null.
            if (_includeSpeechSupport && featureData.AdjustmentDataDictionary.ContainsKey(SpeechLanguageAdjustmentKey))
            {
                var speechLanguagePositionMap = context.PositionMapFactory.CreateStringBasedPositionMap<IndicatorSpeechLanguage>(featureData, SpeechLanguageAdjustmentKey, context.PresetConfiguration);
                speechLanguageAdjustment = context.AdjustmentFactory.CreateAdjustment(speechLanguagePositionMap, nameof(IIndicatorsFeature), SpeechLanguageAdjustmentKey, logger);
            }

            // The presets and the automatic level change adjustment come from base class helpers.
            return new PreNapaIndicatorsFeature(
                indicators,
                privateMemoryChangeIndicators,
                privateVcIndicators,
                speechLanguageAdjustment,
                CreateFeaturePresets(context),
                GetEnableAutomaticLevelChangeAdjustment(context),
                context.FirmwareConfigurationVersion);
        }

        /// <summary>
        /// Builds one indicator from the adjustments named "&lt;event&gt;&lt;suffix&gt;": enabled and level are
        /// required, frequency, style and pre-cue optional. In enable-only mode only the enabled adjustment is made.
        /// </summary>
        private Indicator CreateIndicator(FeatureFactoryContext context, string indicatorEventKey, ICategorizedLogger logger, IndicatorEvent overrideEvent = null, int? presetIndex = null)
        {
            var factory = context.AdjustmentFactory;
            // Without an override, the event is built from the key.
            var actualEvent = overrideEvent ?? new IndicatorEvent(indicatorEventKey);

            var enabledPositionMap = GetEnabledPositionMap(context, indicatorEventKey);
            var enabledAdjustment = factory.CreateAdjustment(enabledPositionMap, nameof(IIndicatorsFeature), indicatorEventKey + EnabledAdjustmentKeySuffix, null, logger);
            // Each name is cut at its first colon, then the prefix is removed or, if it is absent,
            // leading '#' characters are trimmed: "EEPROM_Indicator_Beep:2" and "#Beep" both give
            // "Beep".
            var accessGroupNames = enabledPositionMap.ParameterIdentifiers
                .Select(x => x.Name.Split(':')[0])
                .Select(x => x.StartsWith(AccessGroupPrefix, StringComparison.Ordinal) ? x.Substring(AccessGroupPrefix.Length) : x.TrimStart('#'))
                .ToList();

            // In enable-only mode no other position maps are looked up.
            if (_limitIndicatorModificationToOnlyEnabling)
            {
                return new Indicator(actualEvent, null, null, enabledAdjustment, null, null, null, accessGroupNames, presetIndex);
            }

            var stylePositionMap = GetStylePositionMap(context, indicatorEventKey);
            // The style map is fetched first because the level map is built with it; the helper
            // returned here gets the style adjustment once that adjustment exists.
            var levelPositionMap = GetLevelPositionMap(context, indicatorEventKey, stylePositionMap, out var levelPositionHelper);
            var frequencyPositionMap = GetFreqPositionMap(context, indicatorEventKey);
            var preCueEnabledPositionMap = GetPreCueEnabledPositionMap(context, indicatorEventKey);

            // A level adjustment is always made, while frequency, style and pre-cue adjustments
            // are made only when their maps exist.
            var levelAdjustment = factory.CreateAdjustment(levelPositionMap, nameof(IIndicatorsFeature), indicatorEventKey + LevelAdjustmentKeySuffix, null, logger);
            var frequencyAdjustment = frequencyPositionMap == null ? null
                : factory.CreateAdjustment(frequencyPositionMap, nameof(IIndicatorsFeature), indicatorEventKey + FrequencyAdjustmentKeySuffix, null, logger);
            var styleAdjustment = stylePositionMap == null ? null
                : factory.CreateAdjustment(stylePositionMap, nameof(IIndicatorsFeature), indicatorEventKey + StyleAdjustmentKeySuffix, null, logger);
            var preCueEnabledAdjustment = preCueEnabledPositionMap == null ? null
                : factory.CreateAdjustment(preCueEnabledPositionMap, nameof(IIndicatorsFeature), indicatorEventKey + PreCueEnabledAdjustmentKeySuffix, null, logger);

            // The helper is wired here because it was created before the style adjustment.
            if (levelPositionHelper != null)
            {
                levelPositionHelper.StyleAdjustment = styleAdjustment;
            }

            return new Indicator(actualEvent, levelAdjustment, frequencyAdjustment, enabledAdjustment, styleAdjustment, preCueEnabledAdjustment, null, accessGroupNames, presetIndex);
        }
    }
}
