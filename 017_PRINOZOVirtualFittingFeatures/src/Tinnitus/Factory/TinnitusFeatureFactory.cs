/*
 * Builds the tinnitus feature from the "Tinnitus" feature data, and only when that data exists and
 * the device is not a CROS transmitter. CreateComponent first chooses the maximum band gains. On
 * Piccolo firmware with lifted limits these come from the band parameter's maximum, and otherwise
 * from a repository. It then builds one preset per product preset, each with modulation, stimulus
 * mode, microphone mute and band gain parts, and after that the feature-wide maps and the
 * parameter value providers. Piccolo and SSI firmware differ in how they address the band
 * parameter, in the numeric type of its limits, and in the band gain and custom stimulus classes
 * used. In modulation-only mode every part is skipped except the modulation maps and the stimulus
 * table provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Tinnitus.Implementation;

namespace PRINOZO.VirtualFitting.Features.Tinnitus.Factory
{   
    public class TinnitusFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Adjustment data key for the microphone mute map. When the key is absent, the preset gets
        /// a null map.
        /// </summary>
        private const string IsMicrophoneMutedKey = "IsTinnitusMicrophoneMuted";
        private const string FunctionsLikeDigitalRotaryAdjustmentName = "FunctionsLikeDigitalRotary";
        /// <summary>
        /// Name of the adjustment holder whose first parameter definition names the read-only
        /// parameter behind the enabled-in-any-memory provider.
        /// </summary>
        private const string ParameterHolderForIsTinnitusEnabledInAnyMemory = "IsTinnitusEnabledInAnyMemoryParameterHolder";
        private const string ParameterHolderForTinnitusStimulusTable = "TinnitusStimulusLevelTableParameterHolder";
        /// <summary>
        /// Name of the adjustment holder whose first parameter definition supplies the band
        /// parameter name used for every preset.
        /// </summary>
        private const string TinnitusTherapyShapingParameterPlaceholder = "TinnitusTherapyShapingParameterPlaceholder";

        /// <summary>
        /// When true, presets carry only the modulation map, and the stimulus mode, microphone
        /// mute, band gain, feature-wide maps and custom stimulus stay null.
        /// </summary>
        private readonly bool _onlyIncludeRateOfStimulusModulation;
        /// <summary>
        /// Lifts the band upper limits even without the marker file, but only when full features
        /// are built.
        /// </summary>
        private readonly bool _allowTinnitusBandToExceedUpperLimits;

        public const string TinnitusFeatureDataKey = "Tinnitus";
        public const string TinnitusStimulusModeKey = "TinnitusStimulusMode";
        public const string RateOfTinnitusModulationKey = "RateOfStimulusModulation";
        public const string TinnitusTherapySubBandShapingKey = "TinnitusTherapySubBandShaping";

        /// <summary>
        /// Both flags default to false, which builds the full feature with the normal band limits.
        /// </summary>
        public TinnitusFeatureFactory(bool onlyIncludeRateOfStimulusModulation = false, bool allowTinnitusBandToExceedUpperLimits = false)
        {
            _onlyIncludeRateOfStimulusModulation = onlyIncludeRateOfStimulusModulation;
            _allowTinnitusBandToExceedUpperLimits = allowTinnitusBandToExceedUpperLimits;
        }

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Both conditions must hold: the feature data has a "Tinnitus" entry, and the device
            // is not a CROS transmitter.
            return context.FeatureDataDictionary.ContainsKey(TinnitusFeatureDataKey) && context.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.Transmitter;
        }

        public override Type ComponentType
        {
            get { return typeof(ITinnitusFeature); }
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            IAdjustmentFactory adjustmentFactory = context.AdjustmentFactory;
            IPositionMapFactory positionMapFactory = context.PositionMapFactory;
            FeatureData tinnitusContext = context.FeatureDataDictionary[TinnitusFeatureDataKey];
            IReadOnlyList<TeldeLia.Definition.ProductStructures.IProductChannel> tinnitusProductChannels = context.ChannelConfiguration.TinnitusProductChannels;
            bool isVolumeControlledByPhoneApp = false;
            // If Capabilities is null or lacks the key, the phone app flag stays false. Otherwise
            // the value goes through Convert.ToBoolean with the invariant culture.
            if (tinnitusContext.Capabilities?.ContainsKey("TinnitusVolumeCanBeControlledByPhoneApp") ?? false)
            {
                isVolumeControlledByPhoneApp = Convert.ToBoolean(tinnitusContext.Capabilities["TinnitusVolumeCanBeControlledByPhoneApp"], CultureInfo.InvariantCulture);
            }

            // This single provider is shared by every preset's band gain provider and by the
            // feature itself.
            ITinnitusReserveOutputProvider reserveOutputProvider = new TinnitusReserveOutputProvider();
            IReadOnlyList<int> maximumTinnitusGainParameterValuesPerFirmwareChannel;

            // Limits stay in place in modulation-only mode. Otherwise they are lifted when the
            // marker file exists in the documents directory or when the constructor flag is set.
            bool allowTinnitusBandToExceedUpperLimits = false;
            if (!_onlyIncludeRateOfStimulusModulation)
            {
                var directoryService = DirectoryService.Common;
                allowTinnitusBandToExceedUpperLimits = directoryService.FileExists(
                    directoryService.CombinePath(directoryService.GetMyDocumentsDirectory(),
                    "RemoveTinnitusBandUpperLimits.txt")) || _allowTinnitusBandToExceedUpperLimits;
            }

            int firmwareChannelCount = context.ChannelConfiguration.TinnitusFirmwareChannelCount;
            bool isPiccoloFeature = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            // Read in both modes, and First throws if the holder has no parameter definitions.
            // Trimming and removing every '#' turns a name such as " X#" into "X".
            string therapyShapingParameterName = tinnitusContext.AdjustmentDataDictionary[TinnitusTherapyShapingParameterPlaceholder].PositionMapData.ParameterDefinitions.First().ParameterName.Trim().Replace("#", "");
            // On Piccolo with lifted limits, every firmware channel gets the Memory1 band
            // parameter's maximum. For example, a maximum of 20 over 4 channels gives [20, 20, 20,
            // 20]. If no maximum is found, each channel gets 0.
            if (isPiccoloFeature && allowTinnitusBandToExceedUpperLimits)
            {
                ParameterIdentifier bandParameter = new ParameterIdentifier("Memory1", therapyShapingParameterName);

                int maximumValue = 0;
                if (context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(bandParameter, out int maxVal))
                {
                    maximumValue = maxVal;
                }

                maximumTinnitusGainParameterValuesPerFirmwareChannel =
                    Enumerable.Repeat(maximumValue, firmwareChannelCount).AsReadOnlyList();
            }
            else
            {
                // Otherwise the repository supplies per-channel maximum gain values for this
                // hearing aid configuration and firmware version.
                maximumTinnitusGainParameterValuesPerFirmwareChannel = context.RepositoryContainer
                    .GetRepository<IMatrixDefiningParameterValuesProvider>()
                    .GetMaximumTinnitusGainParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion);
            }

            var presets = new List<ITinnitusFeaturePreset>(context.PresetConfiguration.ProductPresets.Count);
            foreach (int productPresetIndex in context.PresetConfiguration.ProductPresets)
            {
                // The modulation map is built for every preset in both modes.
                IPositionMap<TinnitusModulation> rateOfStimulusModulationPositionMap = positionMapFactory.CreateStringBasedPositionMap<TinnitusModulation>(tinnitusContext, RateOfTinnitusModulationKey, context.PresetConfiguration, productPresetIndex);
                IPositionMap<TinnitusStimulusMode> tinnitusStimulusShapePositionMap = null;
                IPositionMap<bool> isMicrophoneMutedPositionMap = null;
                ITinnitusBandGainProvider bandGainProvider = null;

                if (!_onlyIncludeRateOfStimulusModulation)
                {
                    tinnitusStimulusShapePositionMap = CreatePositionMapForTinnitusStimulusShapeAdjustment(context, positionMapFactory, productPresetIndex);

                    // Piccolo addresses the band parameter by memory name, so preset index 0
                    // becomes "Memory1" and index 2 becomes "Memory3". SSI pairs the parameter
                    // name with the preset index instead.
                    ParameterIdentifier tinnitusBandParameterIdentifier = isPiccoloFeature ? new ParameterIdentifier("Memory" + (productPresetIndex + 1), therapyShapingParameterName) : new ParameterIdentifier(therapyShapingParameterName, productPresetIndex);

                    IPositionMap<int> tinnitusBandPositionMap = CreatePositionMapForTinnitusBandAdjustment(context,
                        productPresetIndex, tinnitusBandParameterIdentifier);
                    isMicrophoneMutedPositionMap = CreatePositionMapForIsMicrophoneMutedAdjustment(context, positionMapFactory, productPresetIndex);

                    IReadOnlyList<double> minimumBandValues;
                    IReadOnlyList<double> maximumBandValues;
                    // Piccolo band limits are read directly as per-channel doubles. A missing
                    // minimum or maximum throws.
                    if (isPiccoloFeature)
                    {
                        if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue(tinnitusBandParameterIdentifier, out minimumBandValues))
                        {
                            throw new InvalidOperationException($"Could not find minimum values for {tinnitusBandParameterIdentifier}");
                        }

                        if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(tinnitusBandParameterIdentifier, out maximumBandValues))
                        {
                            throw new InvalidOperationException($"Could not find maximum values for {tinnitusBandParameterIdentifier}");
                        }
                    }
                    else
                    {
                        // For SSI, the integer limits are widened to double when the parameter is
                        // known. If it is unknown, every firmware channel gets a range of -127 to
                        // 0.
                        if (context.ParameterPropertyAndQuantizationAccess.Contains(tinnitusBandParameterIdentifier))
                        {
                            if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue(tinnitusBandParameterIdentifier, out IReadOnlyList<int> minimumBandValuesInt))
                            {
                                throw new InvalidOperationException($"Could not find minimum values for {tinnitusBandParameterIdentifier}");
                            }
                            if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(tinnitusBandParameterIdentifier, out IReadOnlyList<int> maximumBandValuesInt))
                            {
                                throw new InvalidOperationException($"Could not find maximum values for {tinnitusBandParameterIdentifier}");
                            }
                            minimumBandValues = minimumBandValuesInt.Select(v => Convert.ToDouble(v)).AsReadOnlyList();
                            maximumBandValues = maximumBandValuesInt.Select(v => Convert.ToDouble(v)).AsReadOnlyList();
                        }
                        else
                        {
                            minimumBandValues = Enumerable.Repeat(-127d, context.ChannelConfiguration.TinnitusFirmwareChannelCount).AsReadOnlyList();
                            maximumBandValues = Enumerable.Repeat(0d, context.ChannelConfiguration.TinnitusFirmwareChannelCount).AsReadOnlyList();
                        }
                    }

                    // The SSI provider receives its limits back as ints. This reproduces the
                    // values exactly, since they came from ints or from the -127/0 defaults.
                    bandGainProvider = isPiccoloFeature
                        ? new TinnitusBandGainProviderPiccolo(maximumTinnitusGainParameterValuesPerFirmwareChannel, reserveOutputProvider, tinnitusBandPositionMap, tinnitusBandParameterIdentifier, minimumBandValues, maximumBandValues, context.ParameterValueProviderFactory, adjustmentFactory, tinnitusProductChannels, firmwareChannelCount, productPresetIndex, context.Logger)
                        : new TinnitusBandGainProviderSsi(maximumTinnitusGainParameterValuesPerFirmwareChannel, reserveOutputProvider, tinnitusBandPositionMap, tinnitusBandParameterIdentifier, minimumBandValues.Select(v => Convert.ToInt32(v)).AsReadOnlyList(), maximumBandValues.Select(v => Convert.ToInt32(v)).AsReadOnlyList(), context.ParameterValueProviderFactory, adjustmentFactory, tinnitusProductChannels, firmwareChannelCount, productPresetIndex, context.Logger);
                }
                // A preset counts as auto-streaming when its index is listed in
                // AutoStreamingPresets. In modulation-only mode the stimulus, mute and band gain
                // arguments are null.
                presets.Add(new TinnitusFeaturePreset(productPresetIndex, tinnitusProductChannels, adjustmentFactory, tinnitusStimulusShapePositionMap, rateOfStimulusModulationPositionMap, isMicrophoneMutedPositionMap, context.Logger, context.PresetConfiguration.AutoStreamingPresets.Contains(productPresetIndex), bandGainProvider, _onlyIncludeRateOfStimulusModulation));
            }

            IPositionMap<int> attenuationLimitPositionMap = null;
            IPositionMap<int> stepSizePositionMap = null;
            IPositionMap<int> reserveOutputPositionMap = null;
            IPositionMap<bool> isFunctionsLikeDigitalRotary = null;
            IParameterValueProvider<bool> isTinnitusEnabledInAnyMemoryParameterValueProvider = null;

            if (!_onlyIncludeRateOfStimulusModulation)
            {
                // These feature-wide maps are built without a preset index, unlike the per-preset
                // maps above.
                attenuationLimitPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(tinnitusContext, "AttenuationLimit", context.PresetConfiguration);
                stepSizePositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(tinnitusContext, "StepSize", context.PresetConfiguration);
                reserveOutputPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(tinnitusContext, "ReserveOutput", context.PresetConfiguration);
                isFunctionsLikeDigitalRotary = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(tinnitusContext, FunctionsLikeDigitalRotaryAdjustmentName, context.PresetConfiguration);
                isTinnitusEnabledInAnyMemoryParameterValueProvider = GetIsTinnitusEnabledInAnyMemoryPvp(context, tinnitusContext);
            }
            // The stimulus table provider is built in both modes and is null when its holder entry
            // is absent.
            var tinnitusStimulusTableParameterValueProvider = GetTinnitusStimulusTablePvp(context, tinnitusContext);

            ITinnitusCustomStimulusSubFeature customStimulusSubFeature = null;
            if (!_onlyIncludeRateOfStimulusModulation)
            {
                // Custom stimulus support is decided from the first preset's stimulus mode map
                // alone. First throws if there are no product presets.
                var isCustomStimulusSupported = presets.First().TinnitusStimulusMode.PositionMap.ContainsPosition(TinnitusStimulusMode.Custom);
                customStimulusSubFeature = CreateCustomStimulusSubFeature(isCustomStimulusSupported, isPiccoloFeature, context);
            }
            return new TinnitusFeature(presets, adjustmentFactory, attenuationLimitPositionMap, stepSizePositionMap, reserveOutputPositionMap, isFunctionsLikeDigitalRotary,
                reserveOutputProvider, isTinnitusEnabledInAnyMemoryParameterValueProvider,
                tinnitusStimulusTableParameterValueProvider, customStimulusSubFeature, isVolumeControlledByPhoneApp);
        }

        /// <summary>
        /// Returns null when custom stimulus is not supported. Otherwise it builds a validator over
        /// the fine-tuning sub-group channels and chooses the Piccolo or SSI implementation.
        /// </summary>
        private ITinnitusCustomStimulusSubFeature CreateCustomStimulusSubFeature(bool isCustomStimulusSupported, bool isPiccolo, FeatureFactoryContext context)
        {
            if (!isCustomStimulusSupported)
            {
                return null;
            }

            var validation = new TinnitusCustomStimulusValidation(context.ChannelConfiguration.TinnitusFineTuningSubGroupChannels);
            return isPiccolo
                ? new PiccoloTinnitusCustomStimulusSubFeature(context.ParameterValueProviderFactory, validation)
                : new SsiTinnitusCustomStimulusSubFeature(context.ParameterValueProviderFactory, validation);
        }

        /// <summary>
        /// Returns null when the feature data has no stimulus mode entry. For mobile presets whose
        /// map includes the stimulus shaping algorithms parameter or
        /// "MDA_TinnitusStimulusShape[4]", the best-position lookup is replaced by
        /// StimulusModeFindBestPositionOverride. All other presets keep the default lookup.
        /// </summary>
        private static IPositionMap<TinnitusStimulusMode> CreatePositionMapForTinnitusStimulusShapeAdjustment(FeatureFactoryContext context, IPositionMapFactory positionMapFactory, int presetIndex)
        {
            FeatureData tinnitusContext = context.FeatureDataDictionary[TinnitusFeatureDataKey];
            if (!tinnitusContext.AdjustmentDataDictionary.ContainsKey(TinnitusStimulusModeKey))
            {
                return null;
            }
            IPositionMap<TinnitusStimulusMode> positionMap = positionMapFactory.CreateStringBasedPositionMap<TinnitusStimulusMode>(tinnitusContext, TinnitusStimulusModeKey, context.PresetConfiguration, presetIndex);
            if (context.PresetConfiguration.MobilePresets.Contains(presetIndex))
            {
                if (positionMap.ParameterIdentifiers.Any(
                    p => p.Name.Equals(TeldeLia.Parameters.ManufacturerDataArea.Mda.TinnitusStimulusShapingAlgorithms.Name,
                    StringComparison.OrdinalIgnoreCase) || p.Name.Equals("MDA_TinnitusStimulusShape[4]", StringComparison.OrdinalIgnoreCase)))
                {
                    return positionMapFactory.OverrideFindBestPositionBehavior(positionMap, StimulusModeFindBestPositionOverride);
                }
            }
            return positionMap;
        }

        /// <summary>
        /// Maps raw parameter values to a stimulus mode. If therapy enable is false, the result is
        /// Off, whatever the shape value. If it is true and the shape value is 0, the result is
        /// AudiogramShaped. For example, values (true, 3) fall through to the common lookup. First
        /// throws if either parameter is absent from the map. The shape parameter is matched here
        /// with StartsWith, whereas the check that installs this override uses Equals.
        /// </summary>
        private static TinnitusStimulusMode StimulusModeFindBestPositionOverride(IPositionMap<TinnitusStimulusMode> positionMap, IEnumerable<object> parameterValues)
        {
            int therapyEnableParamIndex = positionMap.ParameterIdentifiers
                .IndexesWhere(x => x.Name.Equals("TinnitusTherapyEnable", StringComparison.OrdinalIgnoreCase))
                .First();
            if (!Convert.ToBoolean(parameterValues.ElementAt(therapyEnableParamIndex), CultureInfo.InvariantCulture))
            {
                return TinnitusStimulusMode.Off;
            }

            int stimulusParamIndex = positionMap.ParameterIdentifiers
                .IndexesWhere(p => p.Name.Equals(TeldeLia.Parameters.ManufacturerDataArea.Mda.TinnitusStimulusShapingAlgorithms.Name, StringComparison.OrdinalIgnoreCase)
                || p.Name.StartsWith("MDA_TinnitusStimulusShape[4]", StringComparison.OrdinalIgnoreCase))
                .First();
            int stimulusParamValue = Convert.ToInt32(parameterValues.ElementAt(stimulusParamIndex), CultureInfo.InvariantCulture);
            if (stimulusParamValue == 0)
            {
                return TinnitusStimulusMode.AudiogramShaped;
            }

            return PositionMap<TinnitusStimulusMode>.FindBestPositionForValuesCommon(positionMap, parameterValues, false);
        }

        /// <summary>
        /// Returns null when the mute key is missing. Otherwise it returns a per-preset non-string
        /// boolean map.
        /// </summary>
        private static IPositionMap<bool> CreatePositionMapForIsMicrophoneMutedAdjustment(FeatureFactoryContext context, IPositionMapFactory positionMapFactory, int presetIndex)
        {
            FeatureData tinnitusContext = context.FeatureDataDictionary[TinnitusFeatureDataKey];
            if (!tinnitusContext.AdjustmentDataDictionary.ContainsKey(IsMicrophoneMutedKey))
            {
                return null;
            }
            IPositionMap<bool> positionMap = positionMapFactory.CreateNonStringBasedPositionMap<bool>(tinnitusContext, IsMicrophoneMutedKey, context.PresetConfiguration, presetIndex);
            return positionMap;
        }

        /// <summary>
        /// Builds the band gain map per preset on Piccolo, and with a null preset index on SSI. It
        /// throws unless each position item holds exactly one value.
        /// </summary>
        private static IPositionMap<int> CreatePositionMapForTinnitusBandAdjustment(FeatureFactoryContext context, int presetIndex, ParameterIdentifier bandParameterIdentifier)
        {
            int? positionMapPresetIndex = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                ? presetIndex
                : (int?)null;

            var bandGainPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMap<int>(context.FeatureDataDictionary[TinnitusFeatureDataKey], "Bands", context.PresetConfiguration, positionMapPresetIndex);
            if (bandGainPositionMap.NumberOfValuesPerItem != 1)
            {
                throw new ArgumentException("Band position map must contain one parameter per position item", nameof(context));
            }

            var positionItems = new Dictionary<int, IPositionItem>(bandGainPositionMap.Count);
            foreach (KeyValuePair<int, IPositionItem> indexAndPositionItem in bandGainPositionMap.ToOrderedEnumerable())
            {
                object bandParameterValue = ConvertToGainValue(indexAndPositionItem.Value.ParameterValues.Single());
                positionItems.Add(indexAndPositionItem.Key, new PositionItem(new[] { bandParameterValue }, null, true));
            }
            return bandGainPositionMap;
        }

        /// <summary>
        /// Ints and doubles are returned unchanged. Strings must parse as invariant-culture
        /// integers, and otherwise throw. A sequence with exactly one element is unwrapped
        /// recursively, so { "5" } yields 5. Null, other types and sequences of any other length
        /// throw.
        /// </summary>
        private static object ConvertToGainValue(object parameterValue)
        {
            if (parameterValue is int tinnitusBandInteger)
            {
                return tinnitusBandInteger;
            }

            if (parameterValue is double gainDouble)
            {
                return gainDouble;
            }

            if (parameterValue is string tinnitusBandString)
            {
                if (int.TryParse(tinnitusBandString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int tinnitusBandValue))
                {
                    return tinnitusBandValue;
                }
                throw new ArgumentException("Parameter value must be convertible to type double", nameof(parameterValue));
            }

            var parameterValues = (parameterValue as IEnumerable<object>)?.AsReadOnlyList();
            if (parameterValues == null || parameterValues.Count != 1)
            {
                throw new ArgumentException("Parameter value must contain one element per parameter per position item", nameof(parameterValue));
            }
            return ConvertToGainValue(parameterValues[0]);
        }

        /// <summary>
        /// Returns null when the holder entry is absent. Otherwise it parses the holder's first
        /// parameter name into a read-only boolean provider.
        /// </summary>
        private static IParameterValueProvider<bool> GetIsTinnitusEnabledInAnyMemoryPvp(FeatureFactoryContext context, FeatureData tinnitusContext)
        {
            if (tinnitusContext.AdjustmentDataDictionary.TryGetValue(ParameterHolderForIsTinnitusEnabledInAnyMemory, out var adjustmentData))
            {
                var pvpParamName = adjustmentData.PositionMapData.ParameterDefinitions.First().ParameterName;
                return context.ParameterValueProviderFactory.CreateParameterValueProvider<bool>(ParameterIdentifier.Parse(pvpParamName), ParameterPermission.ReadOnly, false);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as the enabled-in-any-memory provider, but yields a read-only provider of
        /// an integer list for the stimulus level table.
        /// </summary>
        private static IParameterValueProvider<List<int>> GetTinnitusStimulusTablePvp(FeatureFactoryContext context, FeatureData tinnitusContext)
        {
            if (tinnitusContext.AdjustmentDataDictionary.TryGetValue(ParameterHolderForTinnitusStimulusTable, out var adjustmentData))
            {
                var pvpParamName = adjustmentData.PositionMapData.ParameterDefinitions.First().ParameterName;
                return context.ParameterValueProviderFactory.CreateParameterValueProvider<List<int>>(ParameterIdentifier.Parse(pvpParamName), ParameterPermission.ReadOnly, false);
            }
            return null;
        }
    }
}
