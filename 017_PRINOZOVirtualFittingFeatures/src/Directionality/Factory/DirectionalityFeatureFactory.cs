/*
 * Builds the directionality feature from the device's Directionality feature data. For each
 * product preset it assembles a preset object holding a mode position map, optional maps for
 * related switches, and on non-Piccolo platforms a handler around an omni-channel parameter
 * provider. Then it builds the feature-wide switching, time-constant and ear-to-ear maps and hands
 * everything to the feature with capability and connectivity flags. A mode-only factory option
 * suppresses the plus, roll-off, immersion and feature-wide maps, but not the adaptation or DNN
 * maps.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Directionality.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Directionality.Factory
{
    public class DirectionalityFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Key of the entry in the feature-data dictionary; the equal-valued DirectionalityModeKey
        /// names the mode map inside that entry.
        /// </summary>
        public const string DirectionalityFeatureDataKey = "Directionality";
        public const string DirectionalityModeKey = "Directionality";
        /// <summary>
        /// These keys name optional maps inside the directionality entry; each is looked up per
        /// preset through the IfExists factory method.
        /// </summary>
        public const string ImmersionDirectionalityKey = "ImmersionDirectionality";
        public const string DirectionalityPlusKey = "DirectionalityPlus";
        public const string PrivateDirectionalityImuMotionAdaptationEnabledKey = "PrivateDirectionalityImuMotionAdaptationEnable";
        public const string DnnBasedDirectionalityKey = "DnnBasedDirectionality";
        public const string DnnBasedSpatialAwarenessKey = "DnnBasedSpatialAwareness";

        /// <summary>
        /// Determines whether this factory is able and supposed to build a directionality feature for a
        /// specific context.
        /// </summary>
        /// <param name="context">The context with all necessary resources to create a directionality feature</param>
        /// <returns><see langword="true"/> if all necessary resources are available to build a directionality
        /// feature, <see langword="false"/> otherwise.</returns>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // CreateComponent indexes the dictionary with this key directly, so it relies on this
            // check having returned true first.
            return context.FeatureDataDictionary.ContainsKey(DirectionalityFeatureDataKey);
        }

        /// <summary>Gets the type of the component that this factory may create.</summary>
        /// <value>
        ///   The type of the component that this factory may create.
        /// </value>
        public override Type ComponentType => typeof(IDirectionalityFeature);

        /// <summary>
        /// Creates a directionality feature for a specific context.
        /// </summary>
        /// <param name="context">The context with all necessary resources to create a directionality feature</param>
        /// <returns>A directionality feature</returns>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            var adjustmentFactory = context.AdjustmentFactory;
            var positionMapFactory = context.PositionMapFactory;
            var parameterValueProviderFactory = context.ParameterValueProviderFactory;
            var firmwareConfigurationVersion = context.FirmwareConfigurationVersion;
            // The indexer throws KeyNotFoundException when the key is absent, which the support
            // check above rules out.
            var directionalityFeatureData = context.FeatureDataDictionary[DirectionalityFeatureDataKey];
            // Capability and connectivity flags are worked out once; the same value goes to every
            // preset or to the feature.
            var isDirectionalityImmersionForOmniOnly = CheckIfImmersionDirectionalityIsSupportedInOmniModeOnly(directionalityFeatureData.Capabilities);
            var supportsHighFrequencyDirectionality = CheckIfSupportsHighFrequencyDirectionality(directionalityFeatureData.Capabilities);
            var supportsSyncDirectionalityAdjust = CheckIfSyncOfDirectionalityAdjustmentsSupported(context);
            // One preset object is built per product preset index, in the configuration's order;
            // the list is pre-sized to that count.
            var presetIndexes = context.PresetConfiguration.ProductPresets;
            var directionalityFeaturePresets = new List<IDirectionalityFeaturePreset>(presetIndexes.Count);

            foreach (var presetIndex in presetIndexes)
            {
                // The mode map is built for every preset through the string-based factory method,
                // whatever the options say.
                var parameterizedPositionMap = GetParameterizedPositionMap(directionalityFeatureData, context.PresetConfiguration, presetIndex, positionMapFactory);
                var parameterizedDirectionalityPlusPositionMap = default(IPositionMap<bool>);
                var parameterizedDirRollOffPositionMap = default(IPositionMap<LowFrequencyRollOffMode>);
                var parameterizedImmersionDirectionalityPositionMap = default(IPositionMap<bool>);

                // With the mode-only option these three maps stay null for every preset.
                if (!context.FactoryOptions.Directionality.OnlyIncludeDirectionalityMode)
                {
                    parameterizedDirectionalityPlusPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(directionalityFeatureData, DirectionalityPlusKey, context.PresetConfiguration, presetIndex);
                    parameterizedDirRollOffPositionMap = GetDirRollOffPosMap(directionalityFeatureData, context.PresetConfiguration, presetIndex, positionMapFactory);
                    parameterizedImmersionDirectionalityPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(directionalityFeatureData, ImmersionDirectionalityKey, context.PresetConfiguration, presetIndex);
                }

                // The adaptation and DNN-based maps are requested regardless of the mode-only
                // option.
                var parameterizedDirAdaptationEnabledPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(directionalityFeatureData, PrivateDirectionalityImuMotionAdaptationEnabledKey, context.PresetConfiguration, presetIndex);
                
                IPositionMap<bool> parameterizedDnnBasedDirectionalityPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(directionalityFeatureData, DnnBasedDirectionalityKey, context.PresetConfiguration, presetIndex);
                IPositionMap<bool> parameterizedDnnBasedSpatialAwarenessPositionMap = null;
                // Spatial awareness is only looked up for devices with no CROS role; any CROS
                // device type leaves this map null.
                if (context.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.None)
                {
                    parameterizedDnnBasedSpatialAwarenessPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(directionalityFeatureData, DnnBasedSpatialAwarenessKey, context.PresetConfiguration, presetIndex);
                }

                // Null on Piccolo platforms, so no preset gets a handler there.
                var directionalityModeParameterValueProviderHandler = GetDirectionalityModeParameterValueProviderHandler(firmwareConfigurationVersion, directionalityFeatureData, presetIndex, parameterValueProviderFactory);

                directionalityFeaturePresets.Add(new DirectionalityFeaturePreset(
                    presetIndex,
                    parameterizedPositionMap,
                    parameterizedDirectionalityPlusPositionMap,
                    parameterizedDirRollOffPositionMap,
                    parameterizedImmersionDirectionalityPositionMap,
                    parameterizedDirAdaptationEnabledPositionMap,
                    parameterizedDnnBasedDirectionalityPositionMap,
                    parameterizedDnnBasedSpatialAwarenessPositionMap,
                    directionalityModeParameterValueProviderHandler,
                    adjustmentFactory,
                    positionMapFactory,
                    isDirectionalityImmersionForOmniOnly,
                    context.Logger
                ));
            }

            // Feature-wide maps are requested without a preset index, once for the whole
            // configuration, and only when the mode-only option is off; otherwise all three stay
            // null.
            var parameterizedSwitchingTimingPositionMap = default(IPositionMap<int>);
            var parameterizedDirectionalTimeConstantPositionMap = default(IPositionMap<int>);
            var parameterizedDirectionalityEarToEarPositionMap = default(IPositionMap<bool>);

            if (!context.FactoryOptions.Directionality.OnlyIncludeDirectionalityMode)
            {
                parameterizedSwitchingTimingPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(directionalityFeatureData, "DirectionalSwitching", context.PresetConfiguration);
                parameterizedDirectionalTimeConstantPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(directionalityFeatureData, "DirectionalTimeConstant", context.PresetConfiguration);
                parameterizedDirectionalityEarToEarPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(directionalityFeatureData, "IsDirectionalityEarToEarEnabled", context.PresetConfiguration);
            }

            // Same platform test as in the handler helper; the feature receives the result as its
            // own flag.
            var isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            return new DirectionalityFeature(
                directionalityFeaturePresets,
                parameterizedSwitchingTimingPositionMap,
                parameterizedDirectionalTimeConstantPositionMap,
                parameterizedDirectionalityEarToEarPositionMap,
                adjustmentFactory,
                supportsHighFrequencyDirectionality,
                supportsSyncDirectionalityAdjust,
                isPiccolo,
                context.Logger
            );
        }

        /// <summary>
        /// On non-Piccolo platforms wraps the omni-channel provider in an SSI handler, even when
        /// that provider is null because the data has no omni-channel holder entry; on Piccolo it
        /// returns null.
        /// </summary>
        private static IDirectionalityParameterValueProviderHandler GetDirectionalityModeParameterValueProviderHandler(
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            FeatureData directionalityContext,
            int presetIndex,
            IParameterValueProviderFactory parameterValueProvider
        )
        {
            var isPiccolo = firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
           
            if (!isPiccolo)
            {
                var omniChannelParameterValueProvider = GetOmniChannelParameterValueProvider(
                    directionalityContext,
                    presetIndex,
                    parameterValueProvider);

                return new SsiDirectionalityParameterValueProviderHandler(omniChannelParameterValueProvider);
            }

            return null;
        }

        /// <summary>
        /// Reads the directionality mode position map from the data model.
        /// </summary>
        /// <param name="directionalityContext">data model</param>
        /// <param name="presetConfiguration">preset configuration data</param>
        /// <param name="presetIndex">preset index in the preset configuration</param>
        /// <param name="positionMapFactory">position map factory</param>
        /// <returns>directionality mode position map</returns>
        private static IPositionMap<DirectionalityMode> GetParameterizedPositionMap(
            FeatureData directionalityContext,
            IPresetConfiguration presetConfiguration,
            int presetIndex,
            IPositionMapFactory positionMapFactory
        )
        {
            // Unlike the optional maps, no presence check precedes this call; the mode map is
            // requested unconditionally.
            return positionMapFactory.CreateStringBasedPositionMap<DirectionalityMode>(directionalityContext, DirectionalityModeKey, presetConfiguration, presetIndex);
        }

        private static IPositionMap<LowFrequencyRollOffMode> GetDirRollOffPosMap(
            FeatureData directionalityContext,
            IPresetConfiguration presetConfiguration,
            int presetIndex,
            IPositionMapFactory positionMapFactory
        )
        {
            IPositionMap<LowFrequencyRollOffMode> parameterizedDirRollOffPositionMap = null;

            // Roll-off is optional: without its adjustment entry the preset gets null instead of a
            // string-based map.
            if (directionalityContext.AdjustmentDataDictionary.ContainsKey("DirectionalLowFrequencyRollOff"))
            {
                parameterizedDirRollOffPositionMap = positionMapFactory.CreateStringBasedPositionMap<LowFrequencyRollOffMode>(directionalityContext, "DirectionalLowFrequencyRollOff", presetConfiguration, presetIndex);
            }

            return parameterizedDirRollOffPositionMap;
        }

        /// <summary>
        /// Creates a provider for the omni-channel holder's parameter scoped to one preset, or
        /// returns null when the holder entry is absent.
        /// </summary>
        private static IParameterValueProvider<IReadOnlyList<int>> GetOmniChannelParameterValueProvider(
            FeatureData directionalityContext,
            int presetIndex,
            IParameterValueProviderFactory parameterValueProvider
        )
        {
            IParameterValueProvider<IReadOnlyList<int>> channelParameterValueProvider = null;

            if (directionalityContext.AdjustmentDataDictionary.ContainsKey("PrivateOmniChannelHolder"))
            {
                // ContainsKey guarantees First finds the entry; ParameterDefinitions[0] requires
                // the holder to have at least one definition, and only its name is taken.
                var directionalityModeParameter = directionalityContext.AdjustmentDataDictionary.First(x => x.Key == "PrivateOmniChannelHolder").Value.PositionMapData.ParameterDefinitions[0].ParameterName;

                // The identifier pairs that raw parameter name with the preset index; the provider
                // is created with ParameterPermission.None.
                channelParameterValueProvider = parameterValueProvider.CreateParameterValueProvider<IReadOnlyList<int>>(
                    parameterIdentifier: new ParameterIdentifier(directionalityModeParameter, presetIndex),
                    parameterPermission: ParameterPermission.None);
            }

            return channelParameterValueProvider;
        }

        /// <summary>
        /// Same pattern as the omni-channel helper, but for the mode holder, and the identifier
        /// comes from the definition's own preset-adjustment helper instead of name plus index.
        /// </summary>
        private static IParameterValueProvider<string> GetDirectionalityModeParameterValueProvider(
            FeatureData directionalityContext,
            int presetIndex,
            IParameterValueProviderFactory parameterValueProvider
        )
        {
            IParameterValueProvider<string> directionalityModeParameterValueProvider = null;

            if (directionalityContext.AdjustmentDataDictionary.ContainsKey("PrivateDirectionalityModeHolder"))
            {
                var directionalityModeParameter = directionalityContext.AdjustmentDataDictionary.First(x => x.Key == "PrivateDirectionalityModeHolder")
                    .Value.PositionMapData.ParameterDefinitions[0]
                    .CreateParameterIdentifierForPresetAdjustment(presetIndex);

                directionalityModeParameterValueProvider = parameterValueProvider.CreateParameterValueProvider<string>(
                    parameterIdentifier: directionalityModeParameter,
                    parameterPermission: ParameterPermission.None);
            }

            return directionalityModeParameterValueProvider;
        }

        /// <summary>
        /// A missing key leaves extractedValue null through TryGetValue, and Convert.ToBoolean
        /// returns false for null. So null capabilities or an absent key yield false, "True" or
        /// "false" in any letter case parse, and any other text throws FormatException.
        /// </summary>
        private static bool CheckIfImmersionDirectionalityIsSupportedInOmniModeOnly(Dictionary<string, string> capabilities)
        {
            var extractedValue = string.Empty;

            if (capabilities != null)
            {
                capabilities.TryGetValue("ImmersionForOmniOnly", out extractedValue);
                return Convert.ToBoolean(extractedValue, CultureInfo.InvariantCulture);
            }

            return false;
        }

        /// <summary>
        /// Same parsing as the immersion check; example: "true" gives true, an absent key gives
        /// false.
        /// </summary>
        private static bool CheckIfSupportsHighFrequencyDirectionality(Dictionary<string, string> capabilities)
        {
            var extractedValue = string.Empty;

            if (capabilities != null)
            {
                capabilities.TryGetValue("SupportsHighFrequencyDirectionality", out extractedValue);
                return Convert.ToBoolean(extractedValue, CultureInfo.InvariantCulture);
            }

            return false;
        }

        /// <summary>
        /// Sync is off for non-Piccolo devices with AB+ connectivity even if ZenrovioAssist is
        /// present. Otherwise sync follows the ZenrovioAssist flag alone.
        /// </summary>
        private static bool CheckIfSyncOfDirectionalityAdjustmentsSupported(FeatureFactoryContext context)
        {
            var connectivityCapabilityCheck = context.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.ABPlusConnectivity);
            if (!context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() && connectivityCapabilityCheck)
            {
                return false;
            }

            // Examples: Piccolo with AB+ and ZenrovioAssist gives true; non-Piccolo with only
            // ZenrovioAssist gives true; non-Piccolo with both flags already returned false above.
            return context.HearingAidConfiguration.ConnectivityCapabilities.HasFlag(ConnectivityCapabilities.ZenrovioAssist);
        }
    }
}
