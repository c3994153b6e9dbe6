/*
 * Builds the frequency translation feature from a fitting context's feature data. It picks one set
 * of splitter data from a capability string. It builds one adaptive tuning parameter accessor, but
 * only when the edge-mode adjustment defines exactly five parameter names. Then it creates one
 * preset per product preset index, each with its own position maps and providers. The splitter
 * data and accessor are shared by all presets. GetParameterNames extracts the '#'-prefixed
 * parameter names that drive the accessor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Implementation;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.FrequencyTranslation.Factory
{
    public class FrequencyTranslationFeatureFactory : FeatureFactory
    {
        #region Constants

        public const string FrequencyTranslationFeatureDataKey = "Frequency Translation";
        public const string IsFrequencyTranslationEnabledAdjustmentKey = "IsFrequencyTranslationEnabled";
        public const string FrequencyTranslationGainAdjustmentKey = "FrequencyTranslationGain";
        public const string FrequencyTranslationBandwidthAdjustmentKey = "FrequencyTranslationBandwidth";
        public const string FrequencyTranslationKneeFrequencyKey = "FrequencyTranslationKneeFrequency";
        public const string FrequencyTranslationSplittingFilterGainKey = "FrequencyTranslationSplittingFilterGain";
        public const string FrequencyTranslationWarpingRatioKey = "FrequencyTranslationWarpingRatio";
        private const string PrivateDynamicEdgeMode = "PrivateDynamicEdgeMode";

        #endregion

        #region Public Properties

        /// <summary>
        /// The factory applies only when the feature data dictionary has the "Frequency
        /// Translation" entry; CreateComponent indexes that entry directly, so it relies on this
        /// check passing first.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            return context.FeatureDataDictionary.ContainsKey(FrequencyTranslationFeatureDataKey);
        }

        public override Type ComponentType => typeof(IFrequencyTranslationFeature);

        #endregion

        public override object CreateComponent(FeatureFactoryContext context)
        {
            var adjustmentFactory = context.AdjustmentFactory;
            var parameterValueProviderFactory = context.ParameterValueProviderFactory;

            var featureData = context.FeatureDataDictionary[FrequencyTranslationFeatureDataKey];

            IFrequencySplitterData splitterData;

            // Starts as an empty string so that a null Capabilities, which skips TryGetValue,
            // still falls through to the pre-Tesla branch.
            var splittingFilterScheme = "";

            featureData.Capabilities?.TryGetValue("FrequencyTranslationSplittingFilterScheme", out splittingFilterScheme);

            // Matches by upper-casing, so "TeslaAndLater" and "teslaandlater" both select Tesla
            // data; null, empty or any other value selects pre-Tesla data.
            if (splittingFilterScheme?.ToUpperInvariant() == "TESLAANDLATER")
            {
                splitterData = TeslaFrequencySplitterData.Common;
            }
            else
            {
                splitterData = PreTeslaFrequencySplitterData.Common;
            }

            // Stays null unless the edge-mode adjustment yields exactly five names, so presets can
            // receive a null accessor.
            IFrequencyTranslationAdaptiveTuningParametersAccessor parameterAccessor = null;

            // An absent adjustment gives an empty list, and any count other than five, such as
            // four or six names, skips the accessor.
            var parameterNames = GetParameterNames(featureData, PrivateDynamicEdgeMode);

            // this checks if FTDynamicEdgeMode has been defined
            if (parameterNames != null && parameterNames.Count == 5)
            {
                var adaptiveTuningVersion = AdaptiveTuning.GetAdaptiveTuningVersion(context);

                // Both the repository and its result are reached through null-conditionals, so the
                // factory-setting dictionary may be null and is passed on as is.
                var dictionary = context.RepositoryContainer.GetRepository<IParameterSetProvider>()?.
                                         GetFactorySettingParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion, 0)?.AnchoredInstrumentValues;

                // Names are handed over positionally, so their order in the parameter definitions
                // decides which identifier each one becomes.
                parameterAccessor = new FrequencyTranslationAdaptiveTuningParametersAccessor(context.ParameterValueProviderFactory,
                    new FrequencyTranslationAdaptiveTuningParameterIdentifierProvider(parameterNames[0],
                        parameterNames[1],
                        parameterNames[2],
                        parameterNames[3],
                        parameterNames[4]),
                    adaptiveTuningVersion,
                    dictionary);
            }

            var presetIndices = context.PresetConfiguration.ProductPresets;

            // One preset is built per product preset index, in the same order, so the list
            // capacity is set from the index count.
            var frequencyTranslationFeaturePresets = new List<IFrequencyTranslationFeaturePreset>(presetIndices.Count);

            foreach (var presetIndex in presetIndices)
            {
                IPositionMap<int> frequencyTranslationGain = null;
                IPositionMap<int> frequencyTranslationBandwidth = null;

                IBandwidthParameterSetPositionsProvider bandwidthParameterSetPositionProvider = null;
                IFrequencyTranslationPresetParameterProvider ftPresetParameterProvider = null;

                // The identifier provider depends on the firmware platform check and on the preset
                // index, so each preset gets its own.
                var ftParameterIdentifierProvider = new FrequencyTranslationParameterIdentifierProvider(context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(),
                                                                                                        presetIndex);

                // The enable map is created for every preset, whatever the factory option says.
                var isFrequencyTranslationEnabled = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData,
                                                                                                                             IsFrequencyTranslationEnabledAdjustmentKey,
                                                                                                                             context.PresetConfiguration,
                                                                                                                             presetIndex);

                // When the option limits the feature to the enable adjustment, gain, bandwidth,
                // the bandwidth position provider and the preset parameter provider all stay null
                // and are passed to the preset as null.
                if (!context.FactoryOptions.FrequencyTranslation.LimitToIsFrequencyTranslationEnabledAdjustment)
                {
                    frequencyTranslationGain = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
                                                                                                                       FrequencyTranslationGainAdjustmentKey,
                                                                                                                       context.PresetConfiguration,
                                                                                                                       presetIndex);

                    frequencyTranslationBandwidth = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData,
                                                                                                                            FrequencyTranslationBandwidthAdjustmentKey,
                                                                                                                            context.PresetConfiguration,
                                                                                                                            presetIndex);
                    bandwidthParameterSetPositionProvider = new BandwidthParameterSetPositionsProvider();
                    ftPresetParameterProvider = new FrequencyTranslationPresetParameterProvider(ftParameterIdentifierProvider, parameterValueProviderFactory);
                }

                // Splitter data, adjustment factory, value provider factory and the adaptive
                // tuning accessor are shared by all presets; only the index, maps and per-preset
                // providers differ.
                frequencyTranslationFeaturePresets.Add(new FrequencyTranslationFeaturePreset(presetIndex,
                                                                                             isFrequencyTranslationEnabled,
                                                                                             frequencyTranslationGain,
                                                                                             frequencyTranslationBandwidth,
                                                                                             adjustmentFactory, ftPresetParameterProvider,
                                                                                             context.Logger,
                                                                                             parameterValueProviderFactory,
                                                                                             splitterData,
                                                                                             bandwidthParameterSetPositionProvider, parameterAccessor));
            }

            return new FrequencyTranslationFeature(frequencyTranslationFeaturePresets, context.Logger);
        }

        /// <summary>
        /// Keeps parameter definitions whose name starts with '#' by ordinal comparison and is
        /// longer than one character, and strips the '#'. For example, "#EdgeA" gives "EdgeA",
        /// while "#" alone and "EdgeB" are dropped. Definition order is kept.
        /// </summary>
        public static IReadOnlyList<string> GetParameterNames(FeatureData featureData, string melverexKey)
        {
            if (featureData.AdjustmentDataDictionary.ContainsKey(melverexKey))
            {
                return featureData.AdjustmentDataDictionary[melverexKey].PositionMapData.ParameterDefinitions.Where(x => x.ParameterName.Length > 1 && x.ParameterName.StartsWith("#",
                                                                                                              StringComparison.Ordinal)).Select(x => x.ParameterName.Substring(1)).AsList();
            }

            // A missing key yields an empty list, not null, so callers can check Count directly.
            return Enumerable.Empty<string>().AsReadOnlyList();
        }
    }
}
