 /*
  * Builds an indicators feature object from the indicators feature data held by a factory context.
  * CreateComponent walks the adjustment keys once and routes each key by its prefix or suffix.
  * Keys ending in the enabled suffix become Indicator objects through CreateIndicator, which also
  * records multi-tone PVPs in a shared dictionary. Speech language, volume control scheme, phrase,
  * cue-level and pre/post cue tone keys fill shared accumulators. After the loop it adds presets
  * and the optional LED and level-change adjustments, then returns one of two feature types
  * depending on IsPiccolo. The _isPiccolo field is set at the start of each CreateComponent call,
  * and the platform flag it carries is passed down so the helpers build parameter names in either
  * the context-based or the name-based form.
  */
 namespace PRINOZO.VirtualFitting.Features.Indicators.Factory
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.Translators.ToneStructure;
    using PRINOZO.TeldeLia.Definition.ProductStructures;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    using PRINOZO.VirtualFitting.Features.Framework.Data;
    using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
    using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
    using PRINOZO.VirtualFitting.Features.Indicators.Implementation;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Constructs an indicators component from Polaris+, Polaris+M/D, Polaris+CIC, and more FeatureData instances.
    /// </summary>
    public class PostNapaIndicatorsFeatureFactory : IndicatorsFeatureFactoryBase
    {
        /// <summary>
        /// Suffixes matched against style and level parameter names, and used to build tone
        /// parameter identifiers. CreateTonePvps matches them with Contains, so a name holding the
        /// text anywhere matches, and the order of its checks decides which branch a name falls
        /// into.
        /// </summary>
        public const string MultiToneParameterSuffix = "IndicatorTone";
        public const string ToneIndexParameterSuffix = "ToneIndex";
        public const string ToneCountParameterSuffix = "ToneCount";
        public const string PlayAsToneParameterSuffix = "PlayAsTone";
        public const string ToneEnableParameterSuffix = "ToneEnable";
        public const string PostCueEnableParameterSuffix = "PostCueEnable";
        public const string RepeatCountParameterSuffix = "RepeatCount";
        public const string CueLevelToneSuffix = "CueLevelTone";

        /// <summary>
        /// Style-map parameters whose names end with this are removed from position items by
        /// ParseStylePositionMap and kept instead as per-memory-block warble frequency lists.
        /// </summary>
        private const string WarbleToneFrequenciesSuffix = "WarbleToneFrequencies";
        private const string FrequencyParameterSuffix = "Frequency";
        /// <summary>
        /// Exact adjustment keys compared with == in CreateComponent's loop, so the match is
        /// case-sensitive.
        /// </summary>
        private const string VolumeControlSchemeAdjustmentKey = "VolumeControlScheme";
        private const string PhraseIdAdjustmentKey = "PrivatePhraseId";
        private const string PhraseLengthAdjustmentKey = "PrivatePhraseLength";
        /// <summary>
        /// Matched with StartsWith, so several phrase name keys (one per preset) can each reach
        /// CreatePhraseNamePvp.
        /// </summary>
        private const string PhraseNameAdjustmentPrefix = "PrivatePhraseName";
        /// <summary>
        /// Matched with an ordinal EndsWith; CreateCueTonePvps strips it to get the indicator name.
        /// </summary>
        private const string CueLevelAdjustmentKeySuffix = "IndicatorCueLevel";
        private const string PreCueToneAdjustmentKey = "PreCueTone";
        private const string PostCueToneAdjustmentKey = "PostCueTone";

        /// <summary>
        /// Indicator events starting with this are also paired with a main VC event and collected
        /// as contextual VC indicators.
        /// </summary>
        public const string ContextualVcIndicatorPrefix = "ContextualVC";
        /// <summary>
        /// Optional key; GetIsLedEnabledAdjustment yields null when the feature data lacks it.
        /// </summary>
        private const string IsLedEnabledAdjustmentKey = "IsLedEnabled";

        /// <summary>
        /// This adjustment is an enable LED indicator for Ciprian PH.
        /// </summary>
        private const string PrivatePhoneLeftBehindE2ESyncKey = "PrivatePhoneLeftBehindE2ESyncEnable";

        /// <summary>
        /// Overwritten at the start of every CreateComponent call from the context's firmware
        /// platform, so it holds the platform of the most recent call.
        /// </summary>
        private bool _isPiccolo = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="PostNapaIndicatorsFeatureFactory"/> class that allows to modify the enable state of all indicators.
        /// </summary>
        public PostNapaIndicatorsFeatureFactory()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PostNapaIndicatorsFeatureFactory"/> class.
        /// </summary>
        /// <param name="indicatorsToInclude">The indicator events to include for modification. The reaminder of indicator events found in the feature data will not be included for modification but will still be included in the resulting feature. This parameter is mutually exclusive with passing true to limitIndicatorModificationToOnlyEnabling.</param>
        /// <param name="limitIndicatorModificationToOnlyEnabling">Indicates that any created indicators should only provide Enable adjustments.</param>
        /// <param name="includeSpeechSupport">Indicates that speech indicator support should be included.</param>
        /// <param name="includeAutomaticLevelChangeAdjustment">Indicates that the automatic level change adjustment should be included.</param>
        /// <remarks>The null set will not enable any indicators and all indicators in the feature data will not be included for modification. An empty set will enable all indicators to be added.</remarks>
        public PostNapaIndicatorsFeatureFactory(HashSet<IndicatorEvent> indicatorsToInclude, bool limitIndicatorModificationToOnlyEnabling = false, bool includeSpeechSupport = true, bool includeAutomaticLevelChangeAdjustment = true)
            : base(indicatorsToInclude, limitIndicatorModificationToOnlyEnabling, includeSpeechSupport, includeAutomaticLevelChangeAdjustment)
        {
        }

        /// <inheritdoc/>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Needs both the indicators feature data entry and a context that the base class's
            // IsPreNapa does not report as pre-Napa.
            return context.FeatureDataDictionary.ContainsKey(IndicatorsFeatureDataKey) && !IsPreNapa(context);
        }

        /// <inheritdoc/>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            // Set before any helper runs in this call, because the platform flag decides how
            // parameter identifiers and memory blocks are formed below.
            this._isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            var featureData = context.FeatureDataDictionary[IndicatorsFeatureDataKey];
            // Accumulators filled during the single pass over the keys and handed to the feature
            // constructor afterwards.
            var indicators = new Dictionary<IndicatorEvent, IIndicator>();
            IAdjustment<IndicatorSpeechLanguage> speechLanguageAdjustment = null;
            var offlineModePresetIndicators = new Dictionary<int, IIndicator>();
            var privateMuteIndicators = new Dictionary<string, IIndicator>();
            var contextualVcIndicators = new List<ContextualVolumeControlIndicatorData>();
            var privateTransmitterIndicators = new Dictionary<string, IIndicator>();
            IAdjustment<IndicatorVolumeControlScheme> vcSchemeAdjustment = null;
            var phrasePvps = new GlobalPhrasePvps();
            var cueLevelToneData = new CueLevelData();
            // Filled as a side effect of CreateIndicator, keyed by event plus optional preset
            // index; the returned feature receives it as is.
            var tonePvps = new Dictionary<
                IndicatorKey,
                IList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>>();
            // Computed once; it decides whether private transmitter indicators are kept in the
            // loop below.
            var isCrosReceiver = context.HearingAidConfiguration.CrosDeviceType.IsCrosReceiver();

            // For one exact firmware configuration version string, the three offline mode
            // indicator adjustments are removed before the loop, so no indicator or preset is
            // built from them. The removal acts on the feature data held by the context, so later
            // readers of that data also see the keys gone.
            if (context.FirmwareConfigurationVersion.ToString() == "20.1.3.7.0")
            {
                // Not show MO in Sola and Dreamscope
                featureData.AdjustmentDataDictionary.Remove("OfflineModeIndicatorEnabled");
                featureData.AdjustmentDataDictionary.Remove("OfflineModeIndicatorLevel");
                featureData.AdjustmentDataDictionary.Remove("OfflineModeIndicatorStyle");
            }

            // ToArray takes a snapshot of the keys so the loop does not enumerate the live key
            // collection. Each key reaches at most one branch, and where two keys yield the same
            // dictionary key, the later one in enumeration order wins.
            foreach (var nextMainDataKey in featureData.AdjustmentDataDictionary.Keys.ToArray())
            {
                // Only this branch ignores case; the others below compare ordinally.
                if (nextMainDataKey.EndsWith(EnabledAdjustmentKeySuffix, StringComparison.OrdinalIgnoreCase))
                {
                    // The event name is the key with the enabled suffix cut off the end.
                    string indicatorEvent = nextMainDataKey.Substring(0, nextMainDataKey.Length - EnabledAdjustmentKeySuffix.Length);

                    // Events the base class reports as inactive for this hearing aid configuration
                    // are skipped entirely, so they get no indicator and no tone PVPs.
                    if (IsIndicatorEventActive(indicatorEvent, context.HearingAidConfiguration))
                    {
                        Indicator indicator;
                        // A non-null preset index marks a per-preset memory change key. Such an
                        // indicator is built with the MemoryChange event plus that index and goes
                        // only into the offline mode preset map, never into the main dictionary.
                        int? memoryChangePresetIndex = GetMemoryChangePresetIndex(indicatorEvent);
                        if (memoryChangePresetIndex.HasValue)
                        {
                            indicator = CreateIndicator(context, indicatorEvent, tonePvps, this._isPiccolo, IndicatorEvent.MemoryChange, memoryChangePresetIndex);
                            offlineModePresetIndicators[memoryChangePresetIndex.Value] = indicator;
                        }
                        else
                        {
                            indicator = CreateIndicator(context, indicatorEvent, tonePvps, this._isPiccolo);

                            // Private VC and contextual VC indicators are stored in their own
                            // collections and still reach the main dictionary below, because the
                            // transmitter check that follows is a separate if, not an else-if.
                            if (indicatorEvent.StartsWith(PrivateVCIndicatorPrefix, StringComparison.Ordinal))
                            {
                                privateMuteIndicators[indicatorEvent] = indicator;
                            }
                            else if (indicatorEvent.StartsWith(ContextualVcIndicatorPrefix, StringComparison.Ordinal))
                            {
                                // The paired main event comes from the name's ending; it is null
                                // when none of the recognised endings match.
                                contextualVcIndicators.Add(new ContextualVolumeControlIndicatorData(this.GetMainVcIndicatorEvent(indicator.IndicatorType), indicator));
                            }
                            // Private transmitter indicators are kept only for a CROS receiver and
                            // never enter the main dictionary; on other devices they are dropped
                            // here.
                            if (indicatorEvent.StartsWith(PrivateTransmitterPrefix, StringComparison.Ordinal))
                            {
                                if (isCrosReceiver)
                                {
                                    privateTransmitterIndicators[indicatorEvent] = indicator;
                                }
                            }
                            else
                            {
                                // CROS necessitates two indicators of a given event (one private).
                                indicators[indicator.IndicatorType] = indicator;
                            }
                        }
                    }
                }
                else if (nextMainDataKey == SpeechLanguageAdjustmentKey)
                {
                    // Returns null when speech support is off, leaving the adjustment absent from
                    // the feature.
                    speechLanguageAdjustment = this.CreateSpeechLanguageAdjustment(context, featureData);
                }
                else if (nextMainDataKey == VolumeControlSchemeAdjustmentKey)
                {
                    // Returns null when the base class reports that no VC indicator is wanted.
                    vcSchemeAdjustment = this.CreateVolumeControlSchemeAdjustment(context, featureData);
                }
                else if (nextMainDataKey == PhraseIdAdjustmentKey)
                {
                    this.CreatePhraseIdPvp(phrasePvps, context, featureData);
                }
                else if (nextMainDataKey == PhraseLengthAdjustmentKey)
                {
                    this.CreatePhraseLengthPvp(phrasePvps, context, featureData);
                }
                else if (nextMainDataKey.StartsWith(PhraseNameAdjustmentPrefix, StringComparison.Ordinal))
                {
                    this.CreatePhraseNamePvp(phrasePvps, nextMainDataKey, context, featureData, this._isPiccolo);
                }
                else if (nextMainDataKey.EndsWith(CueLevelAdjustmentKeySuffix, StringComparison.Ordinal))
                {
                    // Reached only for keys not already taken by the enabled branch above.
                    CreateCueTonePvps(nextMainDataKey, context, featureData, cueLevelToneData, this._isPiccolo);
                }
                else if (nextMainDataKey == PreCueToneAdjustmentKey || nextMainDataKey == PostCueToneAdjustmentKey)
                {
                    // Fills the pre or post cue index and frequencies, depending on which of the
                    // two keys matched.
                    ParseCueToneData(nextMainDataKey, featureData, cueLevelToneData);
                }
            }

            // get offline mode presets for ciprian
            var featurePresets = CreateFeaturePresets(context, offlineModePresetIndicators);

            var enableAutomaticLevelChangeAdjustment = this.GetEnableAutomaticLevelChangeAdjustment(context);

            //get is led enabled adjustment
            var isLedEnabledAdjustment = GetIsLedEnabledAdjustment(context);
            // True only when a VCSteps indicator exists, has a frequency adjustment, and that
            // adjustment's position map has no parameter identifiers.
            bool stepsIndicatorHasNoParameterIdentifiers = StepsIndicatorHasNoParameterIdentifiers(indicators);

            // The IsPiccolo path passes the LED and left-behind sync adjustments but not the
            // private mute indicators or VC scheme adjustment gathered above. The other path
            // passes those two plus a manual physical VC flag.
            if (this._isPiccolo)
            {
                //get PrivatePhoneLeftBehindE2ESyncEnable adjustment (for Ciprian only)
                var privatePhoneLeftBehindE2ESyncEnableAdjustment = GetPrivatePhoneLeftBehindE2ESyncEnableAdjustment(context);
                return new PiccoloIndicatorsFeature(
                    indicators,
                    speechLanguageAdjustment,
                    contextualVcIndicators,
                    featurePresets,
                    phrasePvps,
                    cueLevelToneData,
                    enableAutomaticLevelChangeAdjustment,
                    isLedEnabledAdjustment,
                    privatePhoneLeftBehindE2ESyncEnableAdjustment,
                    tonePvps,
                    stepsIndicatorHasNoParameterIdentifiers,
                    context.Logger,
                    context.FirmwareConfigurationVersion,
                    privateTransmitterIndicators);
            }
            else
            {
                // True only when the circuit's physical volume control type is
                // ManualAndVolumeSwitch.
                bool hasManualPhysicalVC = context.HearingAidConfiguration.CircuitConfiguration.PhysicalVolumeControlType == PhysicalVolumeControlType.ManualAndVolumeSwitch;

                return new PostNapaIndicatorsFeature(
                    indicators,
                    speechLanguageAdjustment,
                    privateMuteIndicators,
                    contextualVcIndicators,
                    vcSchemeAdjustment,
                    featurePresets,
                    phrasePvps,
                    cueLevelToneData,
                    enableAutomaticLevelChangeAdjustment,
                    tonePvps,
                    hasManualPhysicalVC,
                    stepsIndicatorHasNoParameterIdentifiers,
                    context.Logger,
                    context.FirmwareConfigurationVersion,
                    privateTransmitterIndicators);
            }
        }

        /// <summary>
        /// Builds one Indicator from the adjustment keys formed by appending each suffix to the
        /// event key. It always creates the enabled adjustment, and creates the phrase adjustment
        /// when its map exists. In limited mode it returns straight after that. Otherwise it adds
        /// level, optional frequency, style and pre-cue adjustments, and registers the multi-tone
        /// PVPs in tonePvpDictionary. A missing enabled or level position map raises
        /// InvalidOperationException.
        /// </summary>
        private Indicator CreateIndicator(
            FeatureFactoryContext context,
            string indicatorEventKey,
            Dictionary<IndicatorKey, IList<IParameterValueProvider<IAcousticValuePair<MultiTone>>>> tonePvpDictionary,
            bool isPiccolo,
            IndicatorEvent overrideEvent = null,
            int? presetIndex = null)
        {
            var factory = context.AdjustmentFactory;
            var categorizedLogger = context.Logger.BindCategory(typeof(PostNapaIndicatorsFeatureFactory).Name);
            // The override lets every per-preset memory change key share the MemoryChange event,
            // with the preset index telling them apart.
            var actualEvent = overrideEvent ?? new IndicatorEvent(indicatorEventKey);

            // define enabled adjustment
            var isEnabledPositionMap = GetEnabledPositionMap(context, indicatorEventKey);
            if (isEnabledPositionMap == null)
            {
                throw new InvalidOperationException(
                   FormattableString.Invariant(
                       $"The {indicatorEventKey} Indicator is missing a Enabled Position Map"));
            }

            IAdjustment<bool> enabledAdjustment = factory.CreateAdjustment<bool>(
                isEnabledPositionMap,
                "IIndicatorsFeature",
                indicatorEventKey + EnabledAdjustmentKeySuffix,
                null,
                categorizedLogger);

            // define phrase adjustment
            var phrasePositionMap = GetPhrasePositionMap(context, indicatorEventKey);
            // Null when the feature data holds no phrase map for this event.
            IAdjustment<IndicatorPhrase> phraseAdjustment = null;
            if (phrasePositionMap != null)
            {
                phraseAdjustment = factory.CreateAdjustment<IndicatorPhrase>(
                    new IParameterValueProvider[] { },
                    phrasePositionMap,
                    "IIndicatorsFeature",
                    indicatorEventKey + PhraseAdjustmentKeySuffix,
                    null,
                    categorizedLogger);
            }

            // In limited mode level, frequency, style, pre-cue and parameter identifier strings
            // are all null, and tonePvpDictionary gets no entry for this event.
            if (this._limitIndicatorModificationToOnlyEnabling)
            {
                return new Indicator(actualEvent, null, null, enabledAdjustment, null, null, phraseAdjustment, null, presetIndex);
            }

            // define style adjustment
            var stylePositionMap = GetStylePositionMap(context, indicatorEventKey, isPiccolo, out var warbleToneFrequencies);

            var freqPositionMap = GetFreqPositionMap(context, indicatorEventKey);
            var preCueEnablePositionMap = GetPreCueEnabledPositionMap(context, indicatorEventKey);
            // The base class may build the level map using the style map, and may return a helper
            // that later has to be linked to the style adjustment.
            var levelPositionMap = GetLevelPositionMap(context, indicatorEventKey, stylePositionMap, out var levelPositionHelper);
            if (levelPositionMap == null)
            {
                throw new InvalidOperationException(
                    FormattableString.Invariant(
                        $"The {indicatorEventKey} Indicator is missing a Level Position Map"));
            }
            var pvpFactory = context.ParameterValueProviderFactory;

            // define level adjustment
            IAdjustment<int> freqAdjustment = null;
            IAdjustment<IndicatorStyle> styleAdjustment = null;
            // Fills the three out lists that become the PVP sources of the level, frequency and
            // style adjustments. It returns the multi-tone PVPs stored at the end of this method.
            var pvps = CreateTonePvps(pvpFactory, levelPositionMap, stylePositionMap, freqPositionMap, warbleToneFrequencies, isPiccolo, out var levelPvps, out var freqPvps, out var stylePvps);

            IIndexedAdjustment<int> levelAdjustment = factory.CreateAdjustment<int>(
                levelPvps,
                levelPositionMap,
                "IIndicatorsFeature",
                indicatorEventKey + LevelAdjustmentKeySuffix,
                null,
                categorizedLogger);

            if (freqPositionMap != null)
            {
                freqAdjustment = factory.CreateAdjustment<int>(
                    freqPvps,
                    freqPositionMap,
                    "IIndicatorsFeature",
                    indicatorEventKey + FrequencyAdjustmentKeySuffix,
                    null,
                    categorizedLogger);
            }

            if (stylePositionMap != null)
            {
                // Replaces the map's best-position lookup with the PlayAsTone-aware function; the
                // adjustment is built on the map that call returns.
                var originalMap = context.PositionMapFactory.OverrideFindBestPositionBehavior(stylePositionMap, CreateStyleFindBestPositionFunc(stylePositionMap));
                styleAdjustment = factory.CreateAdjustment<IndicatorStyle>(
                    stylePvps,
                    originalMap,
                    "IIndicatorsFeature",
                    indicatorEventKey + StyleAdjustmentKeySuffix,
                    null,
                    null);

                // Linked only now, because the level map and helper were made before the style
                // adjustment existed.
                if (levelPositionHelper != null)
                {
                    levelPositionHelper.StyleAdjustment = styleAdjustment;
                }
            }

            IAdjustment<bool> preCueEnabledAdjustment = null;
            if (preCueEnablePositionMap != null)
            {
                preCueEnabledAdjustment = factory.CreateAdjustment<bool>(
                    preCueEnablePositionMap,
                    "IIndicatorsFeature",
                    indicatorEventKey + PreCueEnabledAdjustmentKeySuffix,
                    null,
                    categorizedLogger);
            }

            // Parameter identifiers come from the enabled map. For VC events whose enabled map has
            // none, they come from the enabled map of the same event with "Private" in front, and
            // VCSteps borrows VCIncrease's.
            var parameterIdentifiers = isEnabledPositionMap.ParameterIdentifiers;
            if (parameterIdentifiers.Count == 0 &&
                actualEvent.IsAnyOf(new IndicatorEvent[] {
                    IndicatorEvent.VCMin,
                    IndicatorEvent.VCMax,
                    IndicatorEvent.VCSteps,
                    IndicatorEvent.VCIncrease,
                    IndicatorEvent.VCDecrease
                }))
            {
                string eventKey = (string)(actualEvent == IndicatorEvent.VCSteps ? IndicatorEvent.VCIncrease : actualEvent);
                var enabledPositionMap = GetEnabledPositionMap(context, "Private" + eventKey);
                parameterIdentifiers = enabledPositionMap.ParameterIdentifiers;
            }
            // Each identifier is reduced to a block name. When not taken from the context, the
            // first segment loses as many leading characters as "EEPROM_Indicator_" has (17),
            // whether or not they match. For example "EEPROM_Indicator_Beep:Enable" gives "Beep".
            var parameterIdentifiersStrings = parameterIdentifiers.Select(x => GetContextOrMemoryBlock(x, isPiccolo, "EEPROM_Indicator_")).ToList();
            // A later indicator with the same event and preset index replaces the earlier entry.
            tonePvpDictionary[new IndicatorKey(actualEvent, presetIndex)] = pvps;

            return new Indicator(
                actualEvent, levelAdjustment, freqAdjustment, enabledAdjustment, styleAdjustment, preCueEnabledAdjustment,
                phraseAdjustment, parameterIdentifiersStrings, presetIndex);
        }

        /// <summary>
        /// Returns null when the event has no frequency key. Otherwise it rebuilds the int map so
        /// every parameter value becomes a one-element list of double. A value "1000" becomes
        /// [1000.0], the IReadOnlyList&lt;double&gt; shape that GetDefaultPureToneFrequency casts
        /// to.
        /// </summary>
        protected override IPositionMap<int> GetFreqPositionMap(FeatureFactoryContext context, string indicatorEvent)
        {
            var factory = context.PositionMapFactory;
            var key = indicatorEvent + FrequencyAdjustmentKeySuffix;
            IPositionMap<int> freqPositionMap = null;

            if (context.FeatureDataDictionary[IndicatorsFeatureDataKey].AdjustmentDataDictionary.ContainsKey(key))
            {
                var intPositionMap = factory.CreateNonStringBasedPositionMap<int>(
                    context.FeatureDataDictionary[IndicatorsFeatureDataKey],
                    key,
                    context.PresetConfiguration);

                var itemDictionary = new Dictionary<int, IPositionItem>(intPositionMap.Count);
                // Ordered enumeration keeps the positions in the same order in the rebuilt
                // dictionary.
                foreach (var valueItemPair in intPositionMap.ToOrderedEnumerable())
                {
                    var item = valueItemPair.Value;
                    var convertedValue = new List<object>();
                    foreach (var parameterNameValue in item.ParameterValues)
                    {
                        var list = new List<double>
                        {
                            Convert.ToDouble(parameterNameValue, CultureInfo.InvariantCulture)
                        };
                        convertedValue.Add(list);
                    }

                    itemDictionary.Add(valueItemPair.Key, new PositionItem(convertedValue));
                }

                // The parameter identifiers are carried over unchanged, so each wrapped value
                // still lines up with its identifier.
                freqPositionMap = new PositionMap<int>(intPositionMap.ParameterIdentifiers, itemDictionary);
            }

            return freqPositionMap;
        }

        private static IPositionMap<IndicatorStyle> GetStylePositionMap(
            FeatureFactoryContext context,
            string indicatorEvent,
            bool isPiccolo,
            out Dictionary<string, IReadOnlyList<double>> warbleToneFrequencies)
        {
            // Always assigned an empty dictionary first, so callers get a non-null dictionary even
            // when the style map is null.
            warbleToneFrequencies = new Dictionary<string, IReadOnlyList<double>>();
            var factory = context.PositionMapFactory;
            var key = indicatorEvent + StyleAdjustmentKeySuffix;
            IPositionMap<IndicatorStyle> stylePositionMap = null;

            if (context.FeatureDataDictionary[IndicatorsFeatureDataKey].AdjustmentDataDictionary.ContainsKey(key))
            {
                var melverexPosMap = factory.CreateStringBasedPositionMap<IndicatorStyle>(
                    context.FeatureDataDictionary[IndicatorsFeatureDataKey],
                    key,
                    context.PresetConfiguration);
                stylePositionMap = ParseStylePositionMap(melverexPosMap, warbleToneFrequencies, indicatorEvent, isPiccolo);
            }

            return stylePositionMap;
        }

        /// <summary>
        /// Null when the event has no phrase key in the indicators feature data.
        /// </summary>
        protected static IPositionMap<IndicatorPhrase> GetPhrasePositionMap(FeatureFactoryContext context, string indicatorEvent)
        {
            var factory = context.PositionMapFactory;
            var key = indicatorEvent + PhraseAdjustmentKeySuffix;
            IPositionMap<IndicatorPhrase> phrasePositionMap = null;

            if (context.FeatureDataDictionary[IndicatorsFeatureDataKey].AdjustmentDataDictionary.ContainsKey(key))
            {
                phrasePositionMap = factory.CreateStringBasedPositionMap<IndicatorPhrase>(
                    context.FeatureDataDictionary[IndicatorsFeatureDataKey],
                    key,
                    context.PresetConfiguration);
            }

            return phrasePositionMap;
        }

        /// <summary>
        /// Copies each position's parameter values except those whose parameter name ends with the
        /// warble suffix. For the WarbleTone position, that value is stored as a list of doubles
        /// under its memory block. The new map keeps identifiers not starting with '#', while the
        /// value filter drops names ending with the warble suffix. Identifiers and values line up
        /// only when both filters pick the same parameters.
        /// </summary>
        private static IPositionMap<IndicatorStyle> ParseStylePositionMap(IPositionMap<IndicatorStyle> melverexPosMap, Dictionary<string, IReadOnlyList<double>> warbleToneFrequencies, string indicatorEvent, bool isPiccolo)
        {

            var itemDictionary = new Dictionary<IndicatorStyle, IPositionItem>(melverexPosMap.Count);
            // Taken from the unfiltered identifiers, so index addresses positions in the original
            // value list.
            var indexCount = melverexPosMap.ParameterIdentifiers.Count;
            foreach (var valueItemPair in melverexPosMap.ToOrderedEnumerable())
            {
                var item = valueItemPair.Value;
                var positionMapParameterValue = new List<object>();
                for (var index = 0; index < indexCount; index++)
                {
                    // parse out it explicitly as the number of Warble Tone entries in the map is not
                    // guaranteed and we don't know how many additional values to expect in an indicator unless we
                    // parse it ourselves
                    var parameter = melverexPosMap.ParameterIdentifiers[index];
                    if (parameter.Name.EndsWith(WarbleToneFrequenciesSuffix, StringComparison.Ordinal))
                    {
                        if (valueItemPair.Key == IndicatorStyle.WarbleTone)
                        {
                            if (item.ParameterValues == null)
                            {
                                throw new InvalidOperationException(
                                    FormattableString.Invariant(
                                        $"Invalid style frequency list for indicator {indicatorEvent}"));
                            }

                            // A single non-list value is wrapped into a one-element list;
                            // Cast<double> then needs each element to be a boxed double, or it
                            // throws InvalidCastException.
                            if (!(item.ParameterValues[index] is IList<object> warbleToneList))
                            {
                                warbleToneList = new List<object> { item.ParameterValues[index] };
                            }

                            var memoryBlock = GetContextOrMemoryBlock(parameter, isPiccolo);
                            // Add throws ArgumentException if two warble parameters map to the
                            // same memory block.
                            warbleToneFrequencies.Add(memoryBlock, warbleToneList.Cast<double>().AsReadOnlyList());
                        }
                    }
                    else
                    {
                        positionMapParameterValue.Add(item.ParameterValues[index]);
                    }
                }

                // The position's label string key is carried into the rebuilt item.
                itemDictionary.Add(valueItemPair.Key, new PositionItem(positionMapParameterValue, valueItemPair.Value.LabelStringKey));
            }

            return new PositionMap<IndicatorStyle>(melverexPosMap.ParameterIdentifiers.Where(x => !x.Name.StartsWith("#", StringComparison.Ordinal)), itemDictionary);
        }

        /// <summary>
        /// Works in two passes. The style pass makes unregistered read PVPs for tone index and tone
        /// count, keyed by memory block, and read PVPs for the other style flags; all of them go to
        /// stylePvps. The level pass gives speech parameters an acoustic level PVP only. Every
        /// other level parameter gets level and frequency PVPs and one
        /// MultiToneParameterValueProvider built from the same block's PVPs.
        /// </summary>
        private static List<IParameterValueProvider<IAcousticValuePair<MultiTone>>> CreateTonePvps(
            IParameterValueProviderFactory parameterValueProviderFactory,
            IPositionMap<int> levelPosMap,
            IPositionMap<IndicatorStyle> stylePosMap,
            IPositionMap<int> freqPosMap,
            Dictionary<string, IReadOnlyList<double>> warbleToneFrequencies,
            bool isPiccolo,
            out List<IParameterValueProvider> levelPvps,
            out List<IParameterValueProvider> freqPvps,
            out List<IParameterValueProvider> stylePvps)
        {
            levelPvps = new List<IParameterValueProvider>();
            freqPvps = new List<IParameterValueProvider>();
            stylePvps = new List<IParameterValueProvider>();

            var pvps = new List<IParameterValueProvider<IAcousticValuePair<MultiTone>>>();
            var frequencyIndexPvps = new Dictionary<string, IParameterValueProvider<int>>();
            var toneCountPvps = new Dictionary<string, IParameterValueProvider<int>>();
            foreach (var nextParameterIdentifier in stylePosMap.ParameterIdentifiers)
            {
                // ToneIndex is checked before ToneCount, and both use Contains, so a name holding
                // both texts counts as a tone index.
                if (nextParameterIdentifier.Name.Contains(ToneIndexParameterSuffix))
                {
                    var frequencyIndexPvp = parameterValueProviderFactory.CreateUnregisteredParameterValueProvider<int>(
                        nextParameterIdentifier.Name,
                        ParameterPermission.Read);
                    var memoryBlock = GetContextOrMemoryBlock(nextParameterIdentifier, isPiccolo);
                    frequencyIndexPvps[memoryBlock] = frequencyIndexPvp;
                    stylePvps.Add(frequencyIndexPvp);
                }
                else if (nextParameterIdentifier.Name.Contains(ToneCountParameterSuffix))
                {
                    var toneCountPvp = parameterValueProviderFactory.CreateUnregisteredParameterValueProvider<int>(
                        nextParameterIdentifier.Name,
                        ParameterPermission.Read);
                    var memoryBlock = GetContextOrMemoryBlock(nextParameterIdentifier, isPiccolo);
                    toneCountPvps[memoryBlock] = toneCountPvp;
                    stylePvps.Add(toneCountPvp);
                }
                else if (nextParameterIdentifier.Name.Contains(PlayAsToneParameterSuffix) ||
                    nextParameterIdentifier.Name.Contains(PostCueEnableParameterSuffix) ||
                    nextParameterIdentifier.Name.Contains(RepeatCountParameterSuffix) ||
                    nextParameterIdentifier.Name.Contains(ToneEnableParameterSuffix))
                {
                    var pvp = parameterValueProviderFactory.CreateParameterValueProvider<object>(nextParameterIdentifier, ParameterPermission.Read, false);
                    stylePvps.Add(pvp);
                }
            }

            foreach (var nextParameterIdentifier in levelPosMap.ParameterIdentifiers)
            {
                var name = nextParameterIdentifier.Name;
                // Any level parameter whose name contains "Speech" gets no tone, frequency or
                // multi-tone PVP.
                if (name.Contains("Speech"))
                {
                    var pvp = parameterValueProviderFactory.CreateAcousticParameterValueProvider<double>(nextParameterIdentifier);
                    levelPvps.Add(pvp);
                }
                else
                {
                    var memoryBlock = GetContextOrMemoryBlock(nextParameterIdentifier, isPiccolo);
                    // The IsPiccolo form pairs the block with the tone suffix; the other form is a
                    // name like "Beep:IndicatorTone" that keeps the level parameter's preset.
                    var tonePvpName = isPiccolo ?
                        new ParameterIdentifier(memoryBlock, MultiToneParameterSuffix) :
                        ParameterIdentifier.Create(memoryBlock + ":IndicatorTone", nextParameterIdentifier.Preset);
                    // For block "Beep" this gives "#Beep:Frequency", the exact name
                    // GetDefaultPureToneFrequency looks up in the frequency map.
                    string freqPvpName = FormattableString.Invariant($"#{memoryBlock}:{FrequencyParameterSuffix}");
                    var levelPvp = parameterValueProviderFactory.CreateUnregisteredParameterValueProvider<double>(name, ParameterPermission.Read);
                    var freqPvp = parameterValueProviderFactory.CreateUnregisteredParameterValueProvider<IReadOnlyList<double>>(freqPvpName, ParameterPermission.Read);
                    var defaultPureToneFrequency = GetDefaultPureToneFrequency(freqPosMap, freqPvpName);
                    // Null when the style map held no warble list for this block.
                    IReadOnlyList<double> warbleTones = warbleToneFrequencies?.ContainsKey(memoryBlock) == true ? warbleToneFrequencies[memoryBlock] : null;

                    // The dictionary lookups run when the factory invokes the lambda. A block with
                    // no tone index or tone count PVP from the style pass raises
                    // KeyNotFoundException at that point.
                    var multiTonePvp = parameterValueProviderFactory.CreateParameterValueProvider(tonePvpName, (context, deserializationNotifier, pvpName) =>
                        new MultiToneParameterValueProvider(
                            context,
                            deserializationNotifier,
                            freqPvp,
                            levelPvp,
                            frequencyIndexPvps[memoryBlock],
                            toneCountPvps[memoryBlock],
                            warbleTones,
                            defaultPureToneFrequency,
                            pvpName));

                    pvps.Add(multiTonePvp);
                    levelPvps.Add(levelPvp);
                    freqPvps.Add(freqPvp);
                }
            }

            return pvps;
        }

        /// <summary>
        /// With IsPiccolo and a non-null context, the context is the block. Otherwise the block is
        /// the name up to the first ':', minus removePrefix.Length leading characters, with leading
        /// '#' trimmed. For example "#Beep:Frequency" gives "Beep". A name without ':' is used
        /// whole, and one shorter than the prefix makes Substring throw.
        /// </summary>
        private static string GetContextOrMemoryBlock(ParameterIdentifier parameterIdentifier, bool isPiccolo, string removePrefix = "")
        {
            string memoryBlock =
                 isPiccolo && parameterIdentifier.Context != null ?
                parameterIdentifier.Context : parameterIdentifier.Name.Split(':')[0].Substring(removePrefix.Length).TrimStart('#');
            return memoryBlock;
        }

        private static IReadOnlyList<double> GetDefaultPureToneFrequency(IPositionMap<int> freqPosMap, string parameterName)
        {
            // Null when the event has no frequency map, which the multi-tone PVP receives as its
            // default.
            if (freqPosMap == null)
            {
                return null;
            }

            var idx = freqPosMap.ParameterIdentifiers.ToList().FindIndex(x => x.Name == parameterName);
            // Reads the first ordered position's value for that parameter; the cast relies on
            // GetFreqPositionMap having wrapped each value in a List<double>.
            return (IReadOnlyList<double>)freqPosMap.OrderedPositionItems[0].ParameterValues[idx];
        }

        private IAdjustment<IndicatorSpeechLanguage> CreateSpeechLanguageAdjustment(
            FeatureFactoryContext context,
            FeatureData featureData)
        {
            // Called only when the loop meets the speech language key, so the map lookup below
            // expects that key to exist.
            if (!this._includeSpeechSupport)
            {
                //This feature doesn't have speech support then return null
                return null;
            }

            var posMap = context.PositionMapFactory.CreateStringBasedPositionMap<IndicatorSpeechLanguage>(
                featureData,
                SpeechLanguageAdjustmentKey,
                context.PresetConfiguration);

            return context.AdjustmentFactory.CreateAdjustment<IndicatorSpeechLanguage>(
                posMap,
                "IIndicatorsFeature",
                SpeechLanguageAdjustmentKey,
                context.Logger.BindCategory(typeof(PostNapaIndicatorsFeatureFactory).Name));
        }

        private IAdjustment<IndicatorVolumeControlScheme> CreateVolumeControlSchemeAdjustment(
            FeatureFactoryContext context,
            FeatureData featureData)
        {
            // Asks the base class whether any VC indicator is wanted, so the scheme adjustment is
            // built only for factories that will use it.
            if (!this.ThisFactoryWantsToCreateAnyVcIndicator())
            {
                //This feature doesn't want any VC indicator, so return null
                return null;
            }

            var posMap = context.PositionMapFactory.CreateStringBasedPositionMap<IndicatorVolumeControlScheme>(
                featureData,
                VolumeControlSchemeAdjustmentKey,
                context.PresetConfiguration);

            return context.AdjustmentFactory.CreateAdjustment<IndicatorVolumeControlScheme>(
                posMap,
                "IIndicatorsFeature",
                VolumeControlSchemeAdjustmentKey,
                context.Logger.BindCategory(typeof(PostNapaIndicatorsFeatureFactory).Name));
        }

        private void CreatePhraseIdPvp(
            GlobalPhrasePvps globalPhrasePvps,
            FeatureFactoryContext context,
            FeatureData featureData)
        {
            if (!this._includeSpeechSupport)
            {
                //This feature doesn't support speech
                //then return without creating pvp
                return;
            }

            // Only the first parameter definition is used, and a later call replaces the PVP set
            // here.
            var parameterName = featureData.AdjustmentDataDictionary[PhraseIdAdjustmentKey].PositionMapData.ParameterDefinitions[0].ParameterName;
            globalPhrasePvps.PhraseIdPvp =
                context.ParameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(
                    ParameterIdentifier.Parse(parameterName),
                    ParameterPermission.Read,
                    false);
        }

        private void CreatePhraseLengthPvp(
            GlobalPhrasePvps globalPhrasePvps,
            FeatureFactoryContext context,
            FeatureData featureData)
        {
            if (!this._includeSpeechSupport)
            {
                //This feature doesn't support speech
                //then return without creating pvp
                return;
            }

            // Same shape as CreatePhraseIdPvp: the first parameter definition gives one read PVP
            // of int lists, replacing any earlier one.
            var parameterName = featureData.AdjustmentDataDictionary[PhraseLengthAdjustmentKey].PositionMapData.ParameterDefinitions[0].ParameterName;
            globalPhrasePvps.PhraseLengthPvp =
                context.ParameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<int>>(
                    ParameterIdentifier.Parse(parameterName),
                    ParameterPermission.Read,
                    false);
        }

        private void CreatePhraseNamePvp(
            GlobalPhrasePvps globalPhrasePvps,
            string adjustmentKey,
            FeatureFactoryContext context,
            FeatureData featureData,
            bool isPiccolo)
        {
            if (!this._includeSpeechSupport)
            {
                //This feature doesn't support speech
                //then return without creating pvp
                return;
            }

            var parameterDefinition = featureData.AdjustmentDataDictionary[adjustmentKey].PositionMapData.ParameterDefinitions[0];
            // Each phrase name key must name a single preset in its first parameter definition;
            // otherwise InvalidOperationException is raised.
            if (!parameterDefinition.PresetIndex.HasValue)
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                        "There is no single preset key in the position map data of adjustment {0}.",
                        adjustmentKey));
            }

            int presetIndex = parameterDefinition.PresetIndex.Value;
            var contextOrParameter = parameterDefinition.ParameterName.TrimStart('#');
            // IsPiccolo parses the full name as given; the other form uses the name without
            // leading '#' together with the preset index.
            var parameterIdentifier = isPiccolo ?
                ParameterIdentifier.Parse(parameterDefinition.ParameterName)
                : new ParameterIdentifier(contextOrParameter, presetIndex);
            var pvp = context.ParameterValueProviderFactory.CreateParameterValueProvider<string>(
                parameterIdentifier,
                ParameterPermission.Read,
                false);

            // The dictionary is created on the first phrase name key; later keys for the same
            // preset replace the earlier PVP.
            if (globalPhrasePvps.PhraseNamePvps == null)
            {
                globalPhrasePvps.PhraseNamePvps = new Dictionary<int, IParameterValueProvider<string>>();
            }

            globalPhrasePvps.PhraseNamePvps[presetIndex] = pvp;
        }

        private void CreateCueTonePvps(
            string adjustmentKey,
            FeatureFactoryContext context,
            FeatureData featureData,
            CueLevelData cueLevelData,
            bool isPiccolo)
        {
            // Limited mode builds no cue tone PVPs at all.
            if (this._limitIndicatorModificationToOnlyEnabling)
            {
                return;
            }

            var indicatorName = adjustmentKey.Substring(0, adjustmentKey.Length - CueLevelAdjustmentKeySuffix.Length);
            var tonePvps = new List<IParameterValueProvider<IAcousticValuePair<MultiTone>>>();
            var memoryChangePresetIndex = GetMemoryChangePresetIndex(indicatorName);
            // Per-preset memory change cue tones are stored by preset index, and only when the
            // base class wants presets.
            if (memoryChangePresetIndex != null)
            {
                if (!this.ThisFactoryWantsToCreatePresets())
                {
                    return;
                }

                FillPvpListForCueTones(tonePvps, adjustmentKey, context, featureData, isPiccolo);
                cueLevelData.PerPresetMemoryChangeTonePvps[memoryChangePresetIndex.Value] = tonePvps;
            }
            else
            {
                var indicatorEvent = new IndicatorEvent(indicatorName);
                // Other cue tones are built only for indicators the factory wants;
                // SetCueLevelTonePvps receives them before any of the checks below.
                if (this.ThisFactoryWantsToCreateThisIndicator(indicatorEvent))
                {
                    FillPvpListForCueTones(tonePvps, adjustmentKey, context, featureData, isPiccolo);
                    cueLevelData.SetCueLevelTonePvps(indicatorEvent, tonePvps);
                    if (indicatorEvent == IndicatorEvent.LowBattery)
                    {
                        // On a non-CROS receiver, keys with the private transmitter prefix stop
                        // here, so they add nothing to the combined low battery list.
                        if (!context.HearingAidConfiguration.CrosDeviceType.IsCrosReceiver() && adjustmentKey.StartsWith(PrivateTransmitterPrefix, StringComparison.Ordinal))
                        {
                            return; // If not CROS, only need to set the CROS cue tone once. 
                        }

                        // The combined list holds the earlier entries followed by the new ones, so
                        // its order follows the order the keys were seen in.
                        var lowBatteryCombinedPvps = new List<IParameterValueProvider<IAcousticValuePair<MultiTone>>>();
                        if (cueLevelData.LowBatteryCueTonePvps != null && cueLevelData.LowBatteryCueTonePvps.Count > 0)
                        {
                            lowBatteryCombinedPvps.AddRange(cueLevelData.LowBatteryCueTonePvps);
                        }
                        lowBatteryCombinedPvps.AddRange(tonePvps);
                        cueLevelData.LowBatteryCueTonePvps = lowBatteryCombinedPvps;
                    }
                    if (indicatorEvent == IndicatorEvent.Mute)
                    {
                        if (!context.HearingAidConfiguration.CrosDeviceType.IsCrosReceiver() && adjustmentKey.StartsWith(PrivateTransmitterPrefix, StringComparison.Ordinal))
                        {
                            return; // If not CROS, only need to set the CROS cue tone once. 
                        }

                        // Built the same way as the low battery list: earlier mute cue PVPs first,
                        // then this key's.
                        var muteCombinedPvp = new List<IParameterValueProvider<IAcousticValuePair<MultiTone>>>();
                        if (cueLevelData.MuteCueTonePvps != null && cueLevelData.MuteCueTonePvps.Count > 0)
                        {
                            muteCombinedPvp.AddRange(cueLevelData.MuteCueTonePvps);
                        }
                        muteCombinedPvp.AddRange(tonePvps);
                        cueLevelData.MuteCueTonePvps = muteCombinedPvp;
                    }
                    if (indicatorEvent == IndicatorEvent.PowerOff)
                    {
                        if (!context.HearingAidConfiguration.CrosDeviceType.IsCrosReceiver() && adjustmentKey.StartsWith(PrivateTransmitterPrefix, StringComparison.Ordinal))
                        {
                            return; // If not CROS, only need to set the CROS cue tone once. 
                        }
                        // Same accumulation for power off cue tones, after the same non-CROS
                        // private transmitter check.
                        var powerOffCuePvps = new List<IParameterValueProvider<IAcousticValuePair<MultiTone>>>();
                        if (cueLevelData.PowerOffCueTonePvps != null && cueLevelData.PowerOffCueTonePvps.Count > 0)
                        {
                            powerOffCuePvps.AddRange(cueLevelData.PowerOffCueTonePvps);
                        }
                        powerOffCuePvps.AddRange(tonePvps);
                        cueLevelData.PowerOffCueTonePvps = powerOffCuePvps;
                    }
                }
            }
        }

        private static void FillPvpListForCueTones(
            List<IParameterValueProvider<IAcousticValuePair<MultiTone>>> pvps,
            string adjustmentKey,
            FeatureFactoryContext context,
            FeatureData featureData,
            bool isPiccolo)
        {
            // Each parameter definition of the cue-level key yields one acoustic MultiTone PVP.
            // For example "Beep:Level" becomes "Beep:CueLevelTone" in the non-IsPiccolo form.
            var parameterNames = featureData.AdjustmentDataDictionary[adjustmentKey].PositionMapData.ParameterDefinitions.Select(x => x.ParameterName);

            foreach (var nextParameter in parameterNames)
            {
                var nextParameterIdentifier = ParameterIdentifier.Parse(nextParameter);
                var memoryBlock = GetContextOrMemoryBlock(nextParameterIdentifier, isPiccolo);
                var parameterName = isPiccolo ?
                    new ParameterIdentifier(memoryBlock, CueLevelToneSuffix) :
                    new ParameterIdentifier(FormattableString.Invariant($"{memoryBlock}:{CueLevelToneSuffix}"));
                var pvp = context.ParameterValueProviderFactory.CreateAcousticParameterValueProvider<MultiTone>(parameterName);

                pvps.Add(pvp);
            }
        }

        /// <summary>
        /// Reads only the first value row of the key's position map. A parameter ending in
        /// ToneIndex gives the index through int.Parse. Every other value is split on commas and
        /// appended to one frequency list, so "500,1000" adds 500 and 1000. Without a ToneIndex
        /// parameter the index stays 0, and a value that does not parse raises FormatException.
        /// </summary>
        private static void ParseCueToneData(string adjustmentKey, FeatureData featureData, CueLevelData cueLevelData)
        {
            int cueToneIndex = 0;
            List<double> cueToneFrequencies = new List<double>();
            var positionMapData = featureData.AdjustmentDataDictionary[adjustmentKey].PositionMapData;

            for (int parameterCount = 0; parameterCount < positionMapData.ParameterDefinitions.Count; parameterCount++)
            {
                var name = positionMapData.ParameterDefinitions[parameterCount].ParameterName;
                var value = positionMapData.Values[0].ParameterValues[parameterCount];
                if (name.EndsWith(ToneIndexParameterSuffix, StringComparison.Ordinal))
                {
                    cueToneIndex = int.Parse(value, CultureInfo.InvariantCulture);
                }
                else
                {
                    var frequencyStringParts = value.Split(',');
                    foreach (var frequencyStringPart in frequencyStringParts)
                    {
                        cueToneFrequencies.Add(double.Parse(frequencyStringPart, CultureInfo.InvariantCulture));
                    }
                }
            }

            // Any key other than the pre-cue key is treated as the post-cue key, which holds
            // because the caller passes only these two.
            if (adjustmentKey == PreCueToneAdjustmentKey)
            {
                cueLevelData.PreCueToneIndex = cueToneIndex;
                cueLevelData.PreCueFrequencies = cueToneFrequencies;
            }
            else
            {
                cueLevelData.PostCueToneIndex = cueToneIndex;
                cueLevelData.PostCueFrequencies = cueToneFrequencies;
            }
        }

        /// <summary>
        /// The returned lookup works on the captured original map. A single-position map always
        /// yields its only position. Otherwise, if the first PlayAsTone parameter's value is false,
        /// it yields Speech. In every other case the map's own FindBestPositionForValues decides.
        /// </summary>
        private static Func<IPositionMap<IndicatorStyle>, IEnumerable<object>, IndicatorStyle> CreateStyleFindBestPositionFunc(IPositionMap<IndicatorStyle> originalMap)
        {
            return (map, parameterValues) =>
            {
                if (originalMap.Count == 1)
                {
                    return originalMap.OrderedPositions.First();
                }

                for (int i = 0; i < originalMap.NumberOfValuesPerItem; i++)
                {
                    if (originalMap.ParameterIdentifiers[i].Name.EndsWith(PlayAsToneParameterSuffix, StringComparison.OrdinalIgnoreCase))
                    {
                        // The cast needs the value at that index to be a boxed bool; anything else
                        // raises InvalidCastException.
                        bool playAsToneValue = (bool)parameterValues.ElementAt(i);

                        if (!playAsToneValue)
                        {
                            return IndicatorStyle.Speech;
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                return originalMap.FindBestPositionForValues(parameterValues);
            };
        }

        /// <summary>
        /// Maps a contextual VC event to its main VC event by the name's ending, checked in the
        /// order Max, Min, Steps, Down, Up. Any other name, contextual or not, yields null.
        /// </summary>
        private IndicatorEvent GetMainVcIndicatorEvent(IndicatorEvent contextualIndicatorEvent)
        {
            // contextualIndicatorEvent = ContextualVCHighMin
            // return IndicatorEvent.VCMin
            if (contextualIndicatorEvent.Name.StartsWith(ContextualVcIndicatorPrefix, StringComparison.Ordinal))
            {
                if (contextualIndicatorEvent.Name.EndsWith("Max", StringComparison.Ordinal))
                {
                    return IndicatorEvent.VCMax;
                }
                else if (contextualIndicatorEvent.Name.EndsWith("Min", StringComparison.Ordinal))
                {
                    return IndicatorEvent.VCMin;
                }
                else if (contextualIndicatorEvent.Name.EndsWith("Steps", StringComparison.Ordinal))
                {
                    return IndicatorEvent.VCSteps;
                }
                else if (contextualIndicatorEvent.Name.EndsWith("Down", StringComparison.Ordinal))
                {
                    return IndicatorEvent.VCDecrease;
                }
                else if (contextualIndicatorEvent.Name.EndsWith("Up", StringComparison.Ordinal))
                {
                    return IndicatorEvent.VCIncrease;
                }
            }

            return null;
        }

        /// <summary>
        /// Determines whether [is steps indicator has no parameter identifiers] [the specified indicators].
        /// </summary>
        /// <param name="indicators">The indicators.</param>
        /// <returns><c>true</c> if [is steps indicator has no parameter identifiers] [the specified indicators]; otherwise, <c>false</c>.</returns>
        private static bool StepsIndicatorHasNoParameterIdentifiers(IDictionary<IndicatorEvent, IIndicator> indicators)
        {
            // Frequency is checked for null first, so an indicator without a frequency adjustment
            // makes this false rather than throwing.
            return indicators.ContainsKey(IndicatorEvent.VCSteps) &&
                indicators[IndicatorEvent.VCSteps].Frequency != null && //piccolo doesn't contain frequency
                indicators[IndicatorEvent.VCSteps].Frequency.PositionMap.ParameterIdentifiers.Count == 0;
        }

        private IAdjustment<bool> GetIsLedEnabledAdjustment(FeatureFactoryContext context)
        {
            //this position map can be null
            var isLedEnabledPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                context.FeatureDataDictionary[IndicatorsFeatureDataKey],
                IsLedEnabledAdjustmentKey,
                context.PresetConfiguration);

            // The feature receives null when the feature data has no LED key; the adjustment is
            // created without a logger.
            if (isLedEnabledPositionMap != null)
            {
                return context.AdjustmentFactory.CreateAdjustment<bool>(
                    isLedEnabledPositionMap,
                    "IIndicatorsFeature",
                    IsLedEnabledAdjustmentKey);
            }

            return null;
        }

        /// <summary>
        /// Gets the private phone left behind e2e sync enable adjustment used by Ciprian RIC.
        /// This adjustment is used to enable LED indicator for left behind feature.
        /// </summary>
        /// <param name="context">The feature factory context</param>
        /// <returns>The PrivatePhoneLeftBehindE2ESyncEnable adjustment</returns>
        private IAdjustment<bool> GetPrivatePhoneLeftBehindE2ESyncEnableAdjustment(FeatureFactoryContext context)
        {
            //this position map can be null
            var privatePhoneLeftBehindE2ESyncEnablePositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                context.FeatureDataDictionary[IndicatorsFeatureDataKey],
                PrivatePhoneLeftBehindE2ESyncKey,
                context.PresetConfiguration);

            // Called only on the IsPiccolo path; null when the feature data lacks the key, and
            // created without a logger like the LED adjustment.
            if (privatePhoneLeftBehindE2ESyncEnablePositionMap != null)
            {
                return context.AdjustmentFactory.CreateAdjustment<bool>(
                    privatePhoneLeftBehindE2ESyncEnablePositionMap,
                    "IIndicatorsFeature",
                    PrivatePhoneLeftBehindE2ESyncKey);
            }

            return null;
        }
    }
}
