/*
 * Builds the IMecoFeature component for a hearing-aid configuration out of the "MECO" entry of the
 * context's feature data dictionary. IsComponentSupportedFor checks that this entry exists, and
 * CreateComponent and every helper below assume it does. CreateComponent reads capabilities and
 * feature-level position maps. It then calls CreateFeaturePresets, which first validates the OCL
 * threshold limits once and then builds one MecoFeaturePreset per product preset index. Several
 * per-preset maps need their comma-separated parameter values widened to the firmware channel
 * count first, which changes the shared adjustment data in the context before the map is made from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.VirtualFitting.Features.Meco.Factory
{
    /// <summary>
    /// Feature factory that the framework selects through ComponentType and
    /// IsComponentSupportedFor, and that then builds the feature through CreateComponent.
    /// </summary>
    public class MecoFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Adjustment keys looked up in the "MECO" adjustment data to build feature-level or
        /// per-preset position maps.
        /// </summary>
        private const string SpeechTimeConstantKey = "SpeechTimeConstant";
        private const string IsMandarinAdaptationEnabledKey = "IsMandarinAdaptationEnabled";
        private const string IsDedicatedMusicKey = "IsDedicatedMusic";
        private const string Expansion = "Expansion";
        private const string PrivateExpansion = "PrivateExpansion";
        private const string PrivateExpansionWithUniqueTelecoilParameterValues = "PrivateExpansionWithUniqueTelecoilParameterValues";
        private const string PrivateLowLevelNoiseReductionEnable = "PrivateLowLevelNoiseReductionEnable";
        private const string MpoBoostKey = "IsMPOBoostEnabled";
        private const string MpoBoostCurrentLimits = "OCLPlusCurrentLimits";
        private const string FastCompressorGain = "FastCompressorGain";
        private const string PrivateFastCompressorGain = "PrivateFastCompressorGain";
        private const string IsFastCompressorChannelMaskEnabled = "IsFastCompressorChannelMaskEnabled";
        /// <summary>
        /// Keys looked up in the "MECO" capabilities dictionary; where a key is only checked for
        /// presence, its value is not read.
        /// </summary>
        private const string OroclCapability = "OutputReferredOcl";
        /// <summary>
        /// Key of the feature data entry that every helper indexes directly, so each path depends
        /// on IsComponentSupportedFor having returned true.
        /// </summary>
        private const string MecoFeatureDataKey = "MECO";
        private const string FastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustmentName = "FastCompressorSpeechPresenceProbabilityLimiterEnabled";
        private const string GainAdjustmentMaximumValueKey = "GainAdjustmentMaximumValue";
        private const string MaxOutputAdjustmentMaximumValueKey = "MaxOutputAdjustmentMaximumValue";
        private const string MecoMusicCloneCapabilityKey = "MusicMecoClone";
        private const string MecoFastCompressorLabelCapabilityKey = "FastCompressorLabel";

        /// <summary>
        /// Supported only when feature data for the "MECO" key is present; anything it contains is
        /// not checked here.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            return context.FeatureDataDictionary.ContainsKey(MecoFeatureDataKey);
        }

        public override Type ComponentType => typeof(IMecoFeature);

        /// <summary>
        /// Collects feature-level settings, builds all presets, and hands both to the MecoFeature
        /// constructor together with shared services taken from the context.
        /// </summary>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            var matrixDefiningParameterValuesProvider = context.RepositoryContainer.GetRepository<IMatrixDefiningParameterValuesProvider>();
            var mecoFeatureParameterIdentifierProvider = new MecoFeatureParameterIdentifierProvider(context.FirmwareConfigurationVersion);
            var capabilities = context.FeatureDataDictionary[MecoFeatureDataKey].Capabilities;
            // These two maps have no preset index, so they come from feature-level adjustment
            // data; a null result means the adjustment is absent.
            var mandarinAdaptationPositionMap = CreateBoolPositionMap(context, IsMandarinAdaptationEnabledKey);
            var mpoBoostPositionMap = CreateBoolPositionMap(context, MpoBoostKey);
            // The offset is 12 when an MPO boost map exists and 0 otherwise; the same value goes
            // to the feature and to every preset.
            var mpoBoostOffset = mpoBoostPositionMap == null ? 0 : 12;
            // Left null on Piccolo platforms, where the provider is never asked for these values.
            IReadOnlyList<double> maximumMaxOutputValues = isPiccolo ? null : matrixDefiningParameterValuesProvider.GetMaximumVoiceIndicatorMaxOutputParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion);
            // Only the presence of the capability matters here; its value is ignored.
            var isMusicMecoClone = capabilities.ContainsKey(MecoMusicCloneCapabilityKey);
            string mecoFastCompressorLabel = capabilities.ContainsKey(MecoFastCompressorLabelCapabilityKey) ? capabilities[MecoFastCompressorLabelCapabilityKey] : null;
            MecoFastCompressorLabelOption mecoFastCompressorLabelOption = MecoFastCompressorLabelOption.ConsonantEnhancement;
            // Enum.TryParse returns false for a null or unmatched label, so a missing capability
            // or an unknown text keeps the ConsonantEnhancement default; matching is
            // case-sensitive.
            if (Enum.TryParse(mecoFastCompressorLabel, out MecoFastCompressorLabelOption labelOption))
            {
                mecoFastCompressorLabelOption = labelOption;
            }

            // The step size is used as the interval of the gain and max output prototypes and is
            // passed on as the dB change per gain position.
            var gainStep = context.FactoryOptions.Meco.GetPositionMapStepSize();
            var featurePresets = CreateFeaturePresets(context, 
                                                      matrixDefiningParameterValuesProvider,
                                                      mecoFeatureParameterIdentifierProvider,
                                                      mpoBoostOffset,
                                                      gainStep,
                                                      capabilities,
                                                      isPiccolo,
                                                      isMusicMecoClone);
            return new MecoFeature(context.ModelInputCollection,
                                   mandarinAdaptationPositionMap,
                                   mpoBoostPositionMap,
                                   maximumMaxOutputValues,
                                   mpoBoostOffset,
                                   gainStep,
                                   context.FactoryOptions.Meco.GetDefaultMaximumCompressionRatio(),
                                   featurePresets,
                                   context.ParameterValueProviderFactory,
                                   context.AdjustmentFactory,
                                   context.FirmwareConfigurationVersion,
                                   context.LogicalParameterInterfaceVersion,
                                   context.ParameterPropertyAndQuantizationAccess,
                                   mecoFeatureParameterIdentifierProvider,
                                   mecoFastCompressorLabelOption,
                                   context.Logger);
        }

        /// <summary>
        /// Validates the OCL threshold limits once, prepares the data every preset shares, and then
        /// builds the per-preset maps in a loop, returning one preset for each index in
        /// ProductPresets, in that order.
        /// </summary>
        private IEnumerable<IMecoFeaturePreset> CreateFeaturePresets(FeatureFactoryContext context,
                                                                     IMatrixDefiningParameterValuesProvider matrixDefiningParameterValuesProvider,
                                                                     IMecoFeatureParameterIdentifierProvider mecoFeatureParameterIdentifierProvider,
                                                                     double mpoBoostOffset,
                                                                     int changeInDbPerGainPosition,
                                                                     Dictionary<string, string> capabilities,
                                                                     bool isPiccolo,
                                                                     bool isMusicMecoClone)
        {
            // The music program key is included unless the configuration's connectivity
            // capabilities carry the DisableProgramKeyCycling flag.
            var includeMusicProgramKey = !context.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.DisableProgramKeyCycling);

            //For Meco OCL Max, we must have the same number of elements in the following two lines due to HDMapping.
            if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue(mecoFeatureParameterIdentifierProvider.OclThresholdParameter, out IReadOnlyList<double> mecoMinOclValues))
            {
                // Without minimum values no preset can be built, so the whole component creation
                // stops here.
                throw new InvalidOperationException(FormattableString.Invariant($"Could not find minimum values for {mecoFeatureParameterIdentifierProvider.OclThresholdParameter}"));
            }

            // The maximum limits are required just like the minimum ones; a missing entry aborts
            // creation the same way.
            if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(mecoFeatureParameterIdentifierProvider.OclThresholdParameter, out IReadOnlyList<double> mecoMaxOclValues))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Could not find maximum values for {mecoFeatureParameterIdentifierProvider.OclThresholdParameter}"));
            }

            // Only the presence of the OutputReferredOcl capability is recorded and passed to each
            // preset.
            var supportOroclCapability = capabilities.ContainsKey(OroclCapability);
            // Read once from feature-level data and shared by all presets; it may be null.
            var oclPlusCurrentLimitsValue = GetMpoBoostCurrentLimitsValue(context);
            // Either prototype is null when its maximum-value capability is missing or not an
            // integer, and then the check below is skipped.
            var gainPositionMapPrototype = CreatePositionMapPrototypeForGainAdjustment(context.FeatureDataDictionary, changeInDbPerGainPosition);
            var maxOutputPositionMapPrototype = CreatePositionMapPrototypeForMaxOutputAdjustment(context.FeatureDataDictionary, changeInDbPerGainPosition);
            // Each preset relies on gain items holding exactly one double. Prototypes from
            // CreatePositionMapPrototypeForMecoAdjustment meet this rule because GainValueFactory
            // always converts to double.
            if (gainPositionMapPrototype != null && (gainPositionMapPrototype.NumberOfValuesPerItem != 1 || !gainPositionMapPrototype.OrderedPositionItems.All(item => item.ParameterValues.First() is double)))
            {
                throw new InvalidOperationException("Gain position map must have only one value per item, all of which should be of type double");
            }

            // One helper instance, configured only by the platform flag, is shared by every
            // preset.
            var privateGainMaxOutputCreationHelper = new MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper(isPiccolo);
            var defaultMaximumMecoGainParameterValues = matrixDefiningParameterValuesProvider.GetMaximumMecoGainParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion);
            var defaultMaximumMaxOutputParameterValues = matrixDefiningParameterValuesProvider.GetMaximumMaxOutputParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion);

            // The OCL minimum count must equal the count of default maximum max output values, and
            // in the next check the maximum count as well; otherwise creation stops with an
            // exception.
            if (mecoMinOclValues.Count != defaultMaximumMaxOutputParameterValues.Count)
            {
                throw new InvalidOperationException($"Must have the same number of minimum and maximum values for MaxOutput parameters");
            }

            if (mecoMinOclValues.Count != mecoMaxOclValues.Count)
            {
                throw new InvalidOperationException($"Must have the same number of minimum and maximum values for MaxOutput parameters");
            }

            // The list capacity equals the number of product presets, one preset per index.
            var presetIndices = context.PresetConfiguration.ProductPresets;
            var featurePresets = new List<IMecoFeaturePreset>(presetIndices.Count);
            foreach (var presetIndex in presetIndices)
            {
                // Each preset gets its own identifier provider keyed by platform and preset index.
                var mecoFeaturePresetParameterIdentifierProvider = new MecoFeaturePresetParameterIdentifierProvider(isPiccolo, presetIndex);
                // These helpers first widen the stored parameter values to the channel count and
                // then build the map, so repeated calls for later presets find the data already
                // widened.
                var fastCompressorGainPositionMap = CreatePositionMapThatNeedsParameterValuesExpanded(context, presetIndex, FastCompressorGain);
                var privateFastCompressorGainPositionMap = CreatePositionMapThatNeedsParameterValuesExpanded(context, presetIndex, PrivateFastCompressorGain);
                var isFastCompressorChannelMaskEnabledPositionMap = CreateBoolPositionMap(context, IsFastCompressorChannelMaskEnabled, presetIndex);
                var expansionPositionMap = CreatePositionMapThatNeedsParameterValuesExpanded(context, presetIndex, Expansion);
                // The private expansion map is read from the telecoil-specific key, while the
                // enable map on the next line uses the plain PrivateExpansion key.
                var privateExpansionPositionMap = CreatePositionMapThatNeedsParameterValuesExpanded(context, presetIndex, PrivateExpansionWithUniqueTelecoilParameterValues);
                var privateExpansionEnablePositionMap = CreateIntPositionMap(context, PrivateExpansion, presetIndex);
                // Built through the string-based factory, typed to the SpeechTimeConstant
                // enumeration.
                var speechTimeConstantPositionMap = CreateStringPositionMap<SpeechTimeConstant>(context, SpeechTimeConstantKey, presetIndex);
                CreateBoolPositionMap(context, IsDedicatedMusicKey, presetIndex);
                var privateLowLevelNoiseReductionEnablePositionMap = CreateBoolPositionMap(context, PrivateLowLevelNoiseReductionEnable, presetIndex);
                var enableFastCompressorSpeechPresenceProbabilityLimiterPositionMap = CreateBoolPositionMap(context, FastCompressorSpeechPresenceProbabilityLimiterEnabledAdjustmentName, presetIndex);
                // The prototypes, value lists, offset, step and helper objects built above are
                // passed as the same instances to every preset; only the index, the identifier
                // provider and the per-preset maps differ between presets.
                featurePresets.Add(new MecoFeaturePreset(presetIndex,
                                                         context.ChannelConfiguration,
                                                         context.ModelInputCollection,
                                                         oclPlusCurrentLimitsValue,
                                                         mpoBoostOffset,
                                                         changeInDbPerGainPosition,
                                                         context.FactoryOptions.Meco.GetDefaultMaximumCompressionRatio(),
                                                         gainPositionMapPrototype,
                                                         defaultMaximumMecoGainParameterValues,
                                                         maxOutputPositionMapPrototype,
                                                         mecoMinOclValues,
                                                         mecoMaxOclValues,
                                                         defaultMaximumMaxOutputParameterValues,
                                                         context.ParameterValueProviderFactory,
                                                         context.AdjustmentFactory,
                                                         context.PositionMapFactory,
                                                         speechTimeConstantPositionMap,
                                                         expansionPositionMap,
                                                         privateExpansionEnablePositionMap,
                                                         privateExpansionPositionMap,
                                                         privateLowLevelNoiseReductionEnablePositionMap,
                                                         fastCompressorGainPositionMap,
                                                         privateFastCompressorGainPositionMap,
                                                         enableFastCompressorSpeechPresenceProbabilityLimiterPositionMap,
                                                         isFastCompressorChannelMaskEnabledPositionMap,
                                                         context.ParameterPropertyAndQuantizationAccess,
                                                         context.ParameterPropertyAndQuantizationAccess,
                                                         mecoFeaturePresetParameterIdentifierProvider,
                                                         supportOroclCapability,
                                                         context.Logger,
                                                         includeMusicProgramKey,
                                                         privateGainMaxOutputCreationHelper,
                                                         isPiccolo,
                                                         isMusicMecoClone));
            }

            return featurePresets;
        }

        /// <summary>
        /// Public entry used for max output maps; it differs from the gain variant only in the
        /// capability key it reads the maximum from.
        /// </summary>
        public static IPositionMap<int> CreatePositionMapPrototypeForMaxOutputAdjustment(IReadOnlyDictionary<string, FeatureData> featureData, int gainStep)
        {
            return CreatePositionMapPrototypeForMecoAdjustment(featureData, MaxOutputAdjustmentMaximumValueKey, gainStep);
        }

        /// <summary>
        /// Builds the gain prototype from GainAdjustmentMaximumValue, with positions from 0 to that
        /// maximum in steps of gainStep.
        /// </summary>
        public static IPositionMap<int> CreatePositionMapPrototypeForGainAdjustment(IReadOnlyDictionary<string, FeatureData> featureData, int gainStep)
        {
            return CreatePositionMapPrototypeForMecoAdjustment(featureData, GainAdjustmentMaximumValueKey, gainStep);
        }

        /// <summary>
        /// Returns null when the capability key is missing or its value is not an integer.
        /// Otherwise it builds a 0-based range whose items hold doubles. Example: a maximum of "12"
        /// and a gainStep of 3 give positions 0 to 4 with values 0.0, 3.0, 6.0, 9.0 and 12.0.
        /// </summary>
        private static IPositionMap<int> CreatePositionMapPrototypeForMecoAdjustment(IReadOnlyDictionary<string, FeatureData> featureData,
                                                                                     string maximumGainCapabilityKey,
                                                                                     int gainStep)
        {
            // Wraps each step value in a single-element item converted to double, which is the
            // form the gain check in CreateFeaturePresets requires.
            IPositionItem GainValueFactory(int gainValue)
            {
                return new PositionItem(new object[] { Convert.ToDouble(gainValue) });
            }

            if (featureData[MecoFeatureDataKey].Capabilities.TryGetValue(maximumGainCapabilityKey, out string maximumGainCapabilityValue)
                && int.TryParse(maximumGainCapabilityValue, out var maximumGain))
            {
                // The range checks below apply to the parsed maximum. For example, a maximum of 10
                // with a step of 3 throws, because 10 is not a multiple of 3.
                return CreatePositionMapForValueRange(0, maximumGain, gainStep, GainValueFactory);
            }

            return null;
        }

        /// <summary>
        /// Builds a map from step index to position item across the range. When no factory is
        /// given, or the factory returns null, the item holds the int value itself.
        /// </summary>
        private static IPositionMap<int> CreatePositionMapForValueRange(
            int minimum,
            int maximum,
            int interval,
            Func<int, IPositionItem> positionItemFactory = null,
            IEnumerable<ParameterIdentifier> parameterIdentifiers = null)
        {
            // A zero or negative interval would make the step count undefined or negative, so it
            // is rejected first.
            if (interval <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(interval), "Interval must be greater than zero.");
            }

            // A negative maximum with the minimum of 0 used here also ends up in this exception.
            if (minimum > maximum)
            {
                throw new ArgumentOutOfRangeException(nameof(minimum), "Minimum must be less than or equal to maximum.");
            }

            // Requires the range to land exactly on the maximum. For example, 0 to 12 by 4 passes,
            // while 0 to 12 by 5 throws.
            if ((maximum - minimum) % interval != 0)
            {
                throw new ArgumentException("The range from minimum to maximum must be evenly divisible by the interval.");
            }

            var indexedPositionItems = new Dictionary<int, IPositionItem>();
            // With the minimum of 0 that callers in this class pass, 12 / 3 gives 4 steps, so the
            // loop adds keys 0 through 4.
            var stepCount = maximum / interval;
            for (var step = 0; step <= stepCount; step++)
            {
                var gainValue = minimum + step * interval;
                var item = positionItemFactory?.Invoke(gainValue) ??
                           new PositionItem(new object[] { gainValue });
                // Keys are consecutive step numbers starting at 0, not the gain values themselves.
                indexedPositionItems.Add(step, item);
            }

            if (parameterIdentifiers is null)
            {
                // Without identifiers the map gets a single placeholder identifier "#None".
                parameterIdentifiers = new[] { new ParameterIdentifier("#None") };
            }

            return new PositionMap<int>(parameterIdentifiers, indexedPositionItems);
        }

        /// <summary>
        /// Widening must come before the map is built, because the map reads the same adjustment
        /// data that the first call rewrites.
        /// </summary>
        internal static IPositionMap<int> CreatePositionMapThatNeedsParameterValuesExpanded(FeatureFactoryContext context, int presetIndex, string adjustmentName)
        {
            ExpandPositionMapParameterValuesToMatchFirmwareChannelCount(context, adjustmentName);
            return CreatePositionMapForNonStringBasedIntAdjustment(context, presetIndex, adjustmentName);
        }

        /// <summary>
        /// Changes the shared adjustment data in place and returns without action when the key is
        /// absent. When the first entry's first value has no comma, every entry's first value is
        /// repeated MecoFirmwareChannelCount times. For example, "3" with 4 channels becomes
        /// "3,3,3,3". Values that already contain commas are left unchanged, so a second call does
        /// nothing.
        /// </summary>
        private static void ExpandPositionMapParameterValuesToMatchFirmwareChannelCount(FeatureFactoryContext context, string adjustmentKey)
        {
            if (!context.FeatureDataDictionary[MecoFeatureDataKey].AdjustmentDataDictionary.TryGetValue(adjustmentKey, out AdjustmentData adjustmentData))
            {
                return;
            }

            var positionMapDataValues = adjustmentData.PositionMapData.Values;
            var singleValuedPositionMapDataValue = positionMapDataValues[0];
            // Only the first entry decides; a null entry, null values or an empty value list make
            // the comparison false, and then nothing is widened.
            if (singleValuedPositionMapDataValue?.ParameterValues?.FirstOrDefault()?.Split(',').Length == 1)
            {
                foreach (var positionMapDataValue in positionMapDataValues)
                {
                    positionMapDataValue.ParameterValues[0] = string.Join(",", Enumerable.Repeat(positionMapDataValue.ParameterValues[0], context.ChannelConfiguration.MecoFirmwareChannelCount));
                }
            }
        }

        /// <summary>
        /// Expansion is built from the positions the preset configuration supports for that preset;
        /// any other key goes through the plain integer map.
        /// </summary>
        private static IPositionMap<int> CreatePositionMapForNonStringBasedIntAdjustment(FeatureFactoryContext context, int presetIndex, string adjustmentKey)
        {
            if (adjustmentKey == Expansion)
            {
                return context.PositionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(
                                                          context.FeatureDataDictionary[MecoFeatureDataKey],
                                                          adjustmentKey,
                                                          context.PresetConfiguration,
                                                          presetIndex);
            }

            return CreateIntPositionMap(context, adjustmentKey, presetIndex);
        }

        /// <summary>
        /// Takes the first parameter value of the first ordered item of the feature-level map. Only
        /// when that value is a list of objects is it turned into a list of doubles. A missing map,
        /// no items, or a value of another type yields null.
        /// </summary>
        private static IReadOnlyList<double> GetMpoBoostCurrentLimitsValue(FeatureFactoryContext context)
        {
            return CreateIntPositionMap(context, MpoBoostCurrentLimits)?.OrderedPositionItems.FirstOrDefault()?.ParameterValues.FirstOrDefault() is IReadOnlyList<object> positionItems ? 
                       positionItems.ConvertToTypedEnumerable<double>().ToList() :
                       null;
        }

        /// <summary>
        /// Shared by the feature- and preset-level paths: a null presetIndex asks for the
        /// feature-level map, and callers treat a null result as an absent adjustment.
        /// </summary>
        internal static IPositionMap<int> CreateIntPositionMap(FeatureFactoryContext context, string key, int? presetIndex = null)
        {
            return context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(
                                                      context.FeatureDataDictionary[MecoFeatureDataKey],
                                                      key,
                                                      context.PresetConfiguration,
                                                      presetIndex);
        }

        /// <summary>
        /// Same lookup as CreateIntPositionMap with bool values; used for the feature-level
        /// mandarin and MPO boost maps and for several per-preset switches.
        /// </summary>
        private static IPositionMap<bool> CreateBoolPositionMap(FeatureFactoryContext context, string key, int? presetIndex = null)
        {
            return context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(
                                                      context.FeatureDataDictionary[MecoFeatureDataKey],
                                                      key,
                                                      context.PresetConfiguration,
                                                      presetIndex);
        }

        /// <summary>
        /// String-based variant for StringEnumerationBase types such as SpeechTimeConstant; the
        /// new() constraint lets the factory create instances of T.
        /// </summary>
        private static IPositionMap<T> CreateStringPositionMap<T>(FeatureFactoryContext context, string key, int? presetIndex = null) where T : StringEnumerationBase, new()
        {
            return context.PositionMapFactory.CreateStringBasedPositionMapIfExists<T>(
                                                      context.FeatureDataDictionary[MecoFeatureDataKey],
                                                      key,
                                                      context.PresetConfiguration,
                                                      presetIndex);
        }
    }
}
