/*
 * Builds the accessories feature when the feature data holds an "Accessories" entry and the
 * firmware platform is at most Lamarr. CreateComponent always creates the non-pairable BLE
 * sub-feature and the per-preset wrappers. It adds a paired-accessory sub-feature only when the
 * association database holder appears in the adjustment data, choosing a legacy or a Piccolo
 * variant from the firmware platform. Accessory factory options narrow which position maps, value
 * providers and equalizer adjustments get created. The two local functions in
 * CreateBleAccessoriesSubFeature share its slot count, its memory block name and one identifier
 * list that records every created provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Accessories.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;

namespace PRINOZO.VirtualFitting.Features.Accessories.Factory
{
    public class AccessoriesFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Key for both the support check and the lookup in CreateComponent; keeping them the same
        /// is what lets the indexer there find its entry.
        /// </summary>
        private const string AccessoriesFeatureDataKey = "Accessories";
        /// <summary>
        /// Adjustment keys for the six streaming equalizers, each handed to
        /// CreateEqualizerPositionAdjustment; a key with no position map gives a null adjustment.
        /// </summary>
        private const string PhoneStreamingEqualizerKey = "PhoneStreamingEqualizer";
        private const string ApplePhoneCallStreamingEqualizerKey = "ApplePhoneCallStreamingEqualizer";
        private const string MiniRemoteMicStreamingEqualizerKey = "MiniRemoteMicStreamingEqualizer";
        private const string NuanceStreamingEqualizerKey = "NuanceStreamingEqualizer";
        private const string RemoteMicStreamingEqualizerKey = "RemoteMicStreamingEqualizer";
        private const string TvStreamingEqualizerKey = "TVStreamingEqualizer";
        /// <summary>
        /// Capability name read from featureData.Capabilities; when it converts to true, the
        /// Piccolo sub-feature receives false as its final argument.
        /// </summary>
        private const string FirmwareCantDistinguishRemoteControlTypes = "FirmwareCantDistinguishRemoteControlTypes";

        /// <summary>
        /// Both conditions must hold: a feature data entry under AccessoriesFeatureDataKey, and a
        /// platform for which IsAtMost(Lamarr) is true.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            return context.FeatureDataDictionary.ContainsKey(AccessoriesFeatureDataKey) &&
                   context.FirmwareConfigurationVersion.FirmwarePlatform.IsAtMost(FirmwarePlatform.Lamarr);
        }

        public override Type ComponentType => typeof(IAccessoriesFeature);

        /// <summary>
        /// Expects IsComponentSupportedFor to have passed, because the "Accessories" entry and,
        /// later, several adjustment entries are read by indexer without a presence check.
        /// </summary>
        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            var parameterValueProviderFactory = context.ParameterValueProviderFactory;
            var presetConfiguration = context.PresetConfiguration;
            var positionMapFactory = context.PositionMapFactory;
            var adjustmentFactory = context.AdjustmentFactory;
            var featureData = context.FeatureDataDictionary[AccessoriesFeatureDataKey];

            IBleNonPairableAccessoriesSubFeature bleNonPairableAccessoriesSubFeature = null;
            IBleAccessoriesSubFeature bleAccessoriesSubFeature = null;

            // The non-pairable sub-feature is built unconditionally; the factory options inside
            // decide whether it carries any position maps.
            bleNonPairableAccessoriesSubFeature = CreateBleNonPairableAccessoriesSubFeature(featureData, context, adjustmentFactory, positionMapFactory, presetConfiguration);

            // This literal must match accessoryAssociationDatabaseHolderKey in
            // CreateBleAccessoriesSubFeature, which reads that entry by indexer; when the entry is
            // absent, AccessoriesFeature receives a null paired-accessory sub-feature.
            if (featureData.AdjustmentDataDictionary
                .ContainsKey("PrivateAccessoryAssociationDatabaseParameterHolder"))
            {
                // Selects the Piccolo or the legacy implementation, and with it the identifier
                // form used for the per-slot providers.
                var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
                bleAccessoriesSubFeature = CreateBleAccessoriesSubFeature(context, featureData, parameterValueProviderFactory, isPiccolo);
            }

            return new AccessoriesFeature(CreateAccessoriesFeaturePresets(featureData, context, presetConfiguration),
                bleNonPairableAccessoriesSubFeature, bleAccessoriesSubFeature);
        }

        /// <summary>
        /// Wraps every product preset in order, flagging those also listed among the auto-streaming
        /// presets; with three product presets of which one auto-streams, three wrappers come back
        /// and one is flagged. Product presets come from context.PresetConfiguration and the flag
        /// from the presetConfiguration argument, which CreateComponent fills from that same
        /// property.
        /// </summary>
        private static IEnumerable<IAccessoriesFeaturePreset> CreateAccessoriesFeaturePresets(FeatureData featureData,
            FeatureFactoryContext context, IPresetConfiguration presetConfiguration)
        {
            var productPresets = context.PresetConfiguration.ProductPresets;

            var accessoriesPresets = new List<IAccessoriesFeaturePreset>(productPresets.Count);
            foreach (var preset in productPresets)
            {
                var isAutoStreamingPreset = presetConfiguration.AutoStreamingPresets.Contains(preset);
                accessoriesPresets.Add(new AccessoriesFeaturePreset(preset, isAutoStreamingPreset));
            }

            return accessoriesPresets;
        }

        /// <summary>
        /// Each of the four position maps is built or left null according to the three Limit
        /// options, and any nulls are passed on to BleNonPairableAccessoriesSubFeature as they are.
        /// With all options false every map is attempted; with only LimitToEqualizerAdjustments
        /// true none is.
        /// </summary>
        private IBleNonPairableAccessoriesSubFeature CreateBleNonPairableAccessoriesSubFeature(FeatureData featureData, FeatureFactoryContext context,
            IAdjustmentFactory adjustmentFactory, IPositionMapFactory positionMapFactory, IPresetConfiguration presetConfiguration)
        {
            const string streamingMicrophoneAttenuationKey = "StreamingMicrophoneAttenuation";
            const string phoneStreamingMicrophoneAttenuationKey = "PhoneStreamingMicrophoneAttenuation";
            const string favoriteButtonActionKey = "FavoriteButtonAction";
            const string nuanceMicrophoneAttenuationKey = "NuanceMicrophoneAttenuation";

            IPositionMap<MicrophoneLevel> streamingMicrophoneAttenuationPositionMap = null;
            IPositionMap<FavoriteButtonAction> favoriteButtonActionPositionMap = null;
            IPositionMap<MicrophoneLevel> nuanceMicrophoneAttenuationPositionMap = null;
            IPositionMap<MicrophoneLevel> phoneStreamingMicrophoneAttenuationPositionMap = null;

            var accessoriesFactoryOptions = context.FactoryOptions.Accessories;

            // Streaming microphone attenuation is wanted when its own limit option is set, or when
            // neither the equalizer limit nor the phone-streaming limit is set; for example,
            // LimitToMicrophoneLevelDuringPhoneStreamingAdjustment alone skips this map.
            if ((accessoriesFactoryOptions.LimitToMicrophoneLevelDuringStreamingAdjustment || (!accessoriesFactoryOptions.LimitToEqualizerAdjustments && !accessoriesFactoryOptions.LimitToMicrophoneLevelDuringPhoneStreamingAdjustment)))
            {
                streamingMicrophoneAttenuationPositionMap = positionMapFactory
                    .CreateStringBasedPositionMapIfExists<MicrophoneLevel>(featureData,
                        streamingMicrophoneAttenuationKey, presetConfiguration);
            }

            // Mirror of the rule above with the two microphone-level options swapped, so setting
            // both of them builds both maps.
            if ((accessoriesFactoryOptions.LimitToMicrophoneLevelDuringPhoneStreamingAdjustment || (!accessoriesFactoryOptions.LimitToEqualizerAdjustments && !accessoriesFactoryOptions.LimitToMicrophoneLevelDuringStreamingAdjustment)))
            {
                phoneStreamingMicrophoneAttenuationPositionMap =
                    positionMapFactory.CreateStringBasedPositionMapIfExists<MicrophoneLevel>(featureData,
                        phoneStreamingMicrophoneAttenuationKey, presetConfiguration);
            }

            // The favorite button and Nuance maps exist only when no limit option is set. The
            // favorite button map uses the call without IfExists, so its key is expected in the
            // feature data in this case.
            if (!accessoriesFactoryOptions.LimitToMicrophoneLevelDuringStreamingAdjustment && !accessoriesFactoryOptions.LimitToEqualizerAdjustments && !accessoriesFactoryOptions.LimitToMicrophoneLevelDuringPhoneStreamingAdjustment)
            {
                favoriteButtonActionPositionMap =
                    positionMapFactory.CreateStringBasedPositionMap<FavoriteButtonAction>(featureData,
                        favoriteButtonActionKey, presetConfiguration);

                nuanceMicrophoneAttenuationPositionMap =
                    positionMapFactory.CreateStringBasedPositionMapIfExists<MicrophoneLevel>(featureData,
                        nuanceMicrophoneAttenuationKey, presetConfiguration);
            }

            // Default favorite button action handed to the sub-feature: None for an Le CROS device
            // type, Home for any other value.
            var defaultValue = context.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.Le
                ? FavoriteButtonAction.None
                : FavoriteButtonAction.Home;

            return new BleNonPairableAccessoriesSubFeature(favoriteButtonActionPositionMap,
                streamingMicrophoneAttenuationPositionMap, nuanceMicrophoneAttenuationPositionMap, phoneStreamingMicrophoneAttenuationPositionMap, 
                adjustmentFactory, positionMapFactory, defaultValue,
                context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo(), context.Logger);
        }

        // ReSharper disable once CyclomaticComplexity
        private IBleAccessoriesSubFeature CreateBleAccessoriesSubFeature(FeatureFactoryContext context,
            FeatureData featureData, IParameterValueProviderFactory valueProviderFactory, bool isPiccolo)
        {
            // The database holder, paired device types and paired device type entries are read by
            // indexer in every case; the per-field holders are read only when providers are
            // actually built for them.
            const string accessoryAssociationDatabaseHolderKey = "PrivateAccessoryAssociationDatabaseParameterHolder";
            const string accessoryAssociationAccessAddressKey = "PrivateAccessoryAssociationAccessAddressParameterHolder";
            const string accessoryAssociationBdAddressKey = "PrivateAccessoryAssociationBdAddressParameterHolder";
            const string accessoryAssociationCodecIdKey = "PrivateAccessoryAssociationCodecIdParameterHolder";
            const string accessoryAssociationProductIdKey = "PrivateAccessoryAssociationProductId";
            const string accessoryAssociationTransportVersionKey = "PrivateAccessoryAssociationTransportVersionParameterHolder";
            const string accessoryAssociationChannelInfoKey = "PrivateAccessoryAssociationChannelInfoParameterHolder";
            const string accessoryAssociationReservedKey = "PrivateAccessoryAssociationReservedParameterHolder";
            const string accessoryAssociationDeviceIndexKey = "PrivateAccessoryAssociationDeviceIndexParameterHolder";
            const string pairedDeviceTypesKey = "PrivatePairedDeviceTypesParameterHolder";
            const string pairedDeviceTypeKey = "PrivatePairedDeviceType";

            var accessoriesFeatureData = featureData.AdjustmentDataDictionary[accessoryAssociationDatabaseHolderKey];
            // Number of accessory slots, parsed with invariant culture from the first value of the
            // first position in the database holder's map; a text of "4" gives four slots and four
            // providers per field, and non-numeric text makes int.Parse throw.
            var accessorySlotCount =
                int.Parse(accessoriesFeatureData.PositionMapData.Values[0]
                    .ParameterValues[0], NumberFormatInfo.InvariantInfo);
            // Parameter name of the holder's first definition; with its first character removed
            // and a slot number appended, it forms the per-slot adjustment names.
            var accessoryAssociationMemoryBlockName =
                featureData.AdjustmentDataDictionary[accessoryAssociationDatabaseHolderKey].PositionMapData
                    .ParameterDefinitions[0].ParameterName;

            // Shared by both local functions and both branches; every identifier created below is
            // appended here, and the full list is passed to the sub-feature.
            var parameterIdentifiers = new List<ParameterIdentifier>();

            var pairedDevicesAdjustmentData = featureData.AdjustmentDataDictionary[pairedDeviceTypesKey];
            // Parsed the same way from the paired device types entry and handed on unchanged to
            // whichever sub-feature is built.
            var pairedDeviceListParameterDataIndexCount = int.Parse(pairedDevicesAdjustmentData.PositionMapData
                .Values[0].ParameterValues[0], NumberFormatInfo.InvariantInfo);
            
            var pairedDeviceListParameterName =
                RemoveLeadingHashTag(pairedDevicesAdjustmentData.PositionMapData.ParameterDefinitions[0]
                    .ParameterName);

            var pairedDeviceTypeParameterName = RemoveLeadingHashTag(featureData.AdjustmentDataDictionary[pairedDeviceTypeKey].PositionMapData.ParameterDefinitions[0].ParameterName);

            // False when Capabilities is null or lacks the key; the && keeps the indexer from
            // running in those cases, so the value is converted to bool only when the key exists.
            var firmwareCantDistinguishRemoteControlTypes = (featureData.Capabilities?.ContainsKey(FirmwareCantDistinguishRemoteControlTypes) ?? false) &&
                                                            featureData.Capabilities[FirmwareCantDistinguishRemoteControlTypes].ConvertTo<bool>();

            // Legacy path: builds every provider regardless of the factory options. Since
            // isPiccolo is false here, each call passes false for paramNameHasContext, so every
            // identifier is a single joined string.
            if (!isPiccolo)
            {
                var accessAddressValueProviders = CreateParameterValueProviderCollectionForLegacy<List<byte>>(accessoryAssociationAccessAddressKey, isPiccolo);
                var bdAddressValueProviders = CreateParameterValueProviderCollectionForLegacy<List<byte>>(accessoryAssociationBdAddressKey, isPiccolo);
                var channelInfoValueProviders = CreateParameterValueProviderCollectionForLegacy<List<byte>>(accessoryAssociationChannelInfoKey, isPiccolo);
                var codecIdValueProviders = CreateParameterValueProviderCollectionForLegacy<byte>(accessoryAssociationCodecIdKey, isPiccolo);
                var productIdValueProviders = CreateParameterValueProviderCollectionForLegacy<List<byte>>(accessoryAssociationProductIdKey, isPiccolo);
                var transportVersionValueProviders = CreateParameterValueProviderCollectionForLegacy<byte>(accessoryAssociationTransportVersionKey, isPiccolo);
                var reservedValueProviders = CreateParameterValueProviderCollectionForLegacy<List<byte>>(accessoryAssociationReservedKey, false);
                var deviceIndexValueProvider = CreateParameterValueProviderCollectionForLegacy<byte>(accessoryAssociationDeviceIndexKey, isPiccolo);

                // In the legacy path this identifier is built from the type parameter name alone,
                // unlike the two-part Piccolo form.
                var identifier = new ParameterIdentifier(pairedDeviceTypeParameterName);
                parameterIdentifiers.Add(identifier);

                var pairedDeviceTypeValueProvider =
                    valueProviderFactory.CreateParameterValueProvider<List<byte>>(identifier);

                return new LegacyBleAccessoriesSubFeature(accessorySlotCount, pairedDeviceListParameterDataIndexCount, accessAddressValueProviders,
                    bdAddressValueProviders,
                    channelInfoValueProviders, codecIdValueProviders, deviceIndexValueProvider,
                    productIdValueProviders,
                    reservedValueProviders, transportVersionValueProviders, pairedDeviceTypeValueProvider,
                    parameterIdentifiers);
            }
            else
            {
                // Piccolo path: all providers stay null whenever any limit option is set, while
                // the six equalizer adjustments are still attempted below.
                List<IParameterValueProvider<List<int>>> accessAddressValueProviders = null;
                List<IParameterValueProvider<List<int>>> bdAddressIntValueProviders = null;
                List<IParameterValueProvider<List<byte>>> bdAddressByteValueProviders = null;
                List<IParameterValueProvider<List<int>>> channelInfoValueProviders = null;
                List<IParameterValueProvider<int>> codecIdValueProviders = null;
                List<IParameterValueProvider<List<int>>> productIdValueProviders = null;
                List<IParameterValueProvider<int>> transportVersionValueProviders = null;
                List<IParameterValueProvider<int>> deviceIndexValueProvider = null;
                IParameterValueProvider<List<string>> pairedDeviceTypeValueProvider = null;

                var accessoriesFactoryOptions = context.FactoryOptions.Accessories;

                if (!accessoriesFactoryOptions.LimitToMicrophoneLevelDuringStreamingAdjustment && !accessoriesFactoryOptions.LimitToEqualizerAdjustments && !accessoriesFactoryOptions.LimitToMicrophoneLevelDuringPhoneStreamingAdjustment)
                {
                    accessAddressValueProviders = CreateParameterValueProviderCollectionForPiccolo<List<int>>(accessoryAssociationAccessAddressKey, isPiccolo);

                    var bdAddressAdjustmentData = featureData.AdjustmentDataDictionary[accessoryAssociationBdAddressKey];
                    // A BD address parameter name containing "BleRadio" selects byte-list
                    // providers, and any other name selects int-list providers; exactly one of the
                    // two lists is filled and the other stays null.
                    var bdAddressMemoryBlockDataIsByte = bdAddressAdjustmentData.PositionMapData.ParameterDefinitions[0].ParameterName.Contains("BleRadio");

                    bdAddressIntValueProviders = bdAddressMemoryBlockDataIsByte
                        ? null
                        : CreateParameterValueProviderCollectionForPiccolo<List<int>>(accessoryAssociationBdAddressKey, isPiccolo);

                    bdAddressByteValueProviders = bdAddressMemoryBlockDataIsByte
                        ? CreateParameterValueProviderCollectionForPiccolo<List<byte>>(accessoryAssociationBdAddressKey, isPiccolo)
                        : null;

                    // isPiccolo is true here, so these identifiers take the two-part form of
                    // adjustment name and property name.
                    channelInfoValueProviders = CreateParameterValueProviderCollectionForPiccolo<List<int>>(accessoryAssociationChannelInfoKey, isPiccolo);
                    codecIdValueProviders = CreateParameterValueProviderCollectionForPiccolo<int>(accessoryAssociationCodecIdKey, isPiccolo);
                    productIdValueProviders = CreateParameterValueProviderCollectionForPiccolo<List<int>>(accessoryAssociationProductIdKey, isPiccolo);
                    transportVersionValueProviders = CreateParameterValueProviderCollectionForPiccolo<int>(accessoryAssociationTransportVersionKey, isPiccolo);
                    deviceIndexValueProvider = CreateParameterValueProviderCollectionForPiccolo<int>(accessoryAssociationDeviceIndexKey, isPiccolo);

                    // Pairs the list parameter name with the type parameter name; the provider
                    // reads a list of strings with read-only permission.
                    var identifier = new ParameterIdentifier(pairedDeviceListParameterName, pairedDeviceTypeParameterName);
                    parameterIdentifiers.Add(identifier);

                    pairedDeviceTypeValueProvider = valueProviderFactory.CreateParameterValueProvider<List<string>>(identifier, ParameterPermission.ReadOnly);
                }

                // The last argument is true unless the capability says the firmware cannot
                // distinguish remote control types; a missing capability therefore gives true.
                return new PiccoloBleAccessoriesSubFeature(accessorySlotCount, pairedDeviceListParameterDataIndexCount, accessAddressValueProviders,
                        bdAddressIntValueProviders, bdAddressByteValueProviders,
                        channelInfoValueProviders, codecIdValueProviders, deviceIndexValueProvider,
                        productIdValueProviders,
                        transportVersionValueProviders, pairedDeviceTypeValueProvider,
                        parameterIdentifiers, CreateEqualizerPositionAdjustment(context, featureData, PhoneStreamingEqualizerKey), 
                        CreateEqualizerPositionAdjustment(context, featureData, ApplePhoneCallStreamingEqualizerKey),
                        CreateEqualizerPositionAdjustment(context, featureData, MiniRemoteMicStreamingEqualizerKey), 
                        CreateEqualizerPositionAdjustment(context, featureData, NuanceStreamingEqualizerKey),
                        CreateEqualizerPositionAdjustment(context, featureData, RemoteMicStreamingEqualizerKey), 
                        CreateEqualizerPositionAdjustment(context, featureData, TvStreamingEqualizerKey), !firmwareCantDistinguishRemoteControlTypes);
            }

            // Builds one provider per slot, numbered 1 to accessorySlotCount inclusive, and
            // records each identifier in the shared list; a slot count of 0 gives an empty list.
            // For a memory block name "#Block", slot 2 and a parameter name "#Field", the joined
            // form is "Block2:Field" and the two-part form is ("Block2", "Field").
            List<IParameterValueProvider<T>> CreateParameterValueProviderCollectionForLegacy<T>(string adjustmentDataDictionaryKey, bool paramNameHasContext)
            {
                var valueProviders = new List<IParameterValueProvider<T>>();

                var parameterName = featureData.AdjustmentDataDictionary[adjustmentDataDictionaryKey].PositionMapData
                    .ParameterDefinitions[0].ParameterName;

                for (var index = 1; index < accessorySlotCount + 1; index++)
                {
                    var adjustmentName =
                        $"{RemoveLeadingHashTag(accessoryAssociationMemoryBlockName)}{index}";
                    var configurationPropertyName = RemoveLeadingHashTag(parameterName);

                    var identifier = paramNameHasContext
                        ? new ParameterIdentifier(adjustmentName, configurationPropertyName)
                        : new ParameterIdentifier(adjustmentName + ":" + configurationPropertyName);

                    parameterIdentifiers.Add(identifier);

                    valueProviders.Add(valueProviderFactory.CreateParameterValueProvider<T>(identifier));
                }

                return valueProviders;
            }

            // Same slot loop and naming as the legacy function; the only difference is that each
            // provider is requested with read-only permission.
            List<IParameterValueProvider<T>> CreateParameterValueProviderCollectionForPiccolo<T>(string adjustmentDataDictionaryKey, bool paramNameHasContext)
            {
                var valueProviders = new List<IParameterValueProvider<T>>();

                var parameterName = featureData.AdjustmentDataDictionary[adjustmentDataDictionaryKey].PositionMapData
                    .ParameterDefinitions[0].ParameterName;

                for (var index = 1; index < accessorySlotCount + 1; index++)
                {
                    var adjustmentName =
                        $"{RemoveLeadingHashTag(accessoryAssociationMemoryBlockName)}{index}";
                    var configurationPropertyName = RemoveLeadingHashTag(parameterName);

                    var identifier = paramNameHasContext
                        ? new ParameterIdentifier(adjustmentName, configurationPropertyName)
                        : new ParameterIdentifier(adjustmentName + ":" + configurationPropertyName);

                    parameterIdentifiers.Add(identifier);

                    valueProviders.Add(valueProviderFactory.CreateParameterValueProvider<T>(identifier, ParameterPermission.ReadOnly));
                }

                return valueProviders;
            }
        }

        /// <summary>
        /// Drops the first character whatever it is, so "#Name" becomes "Name" and a one-character
        /// text becomes empty; an empty or null input makes the call throw.
        /// </summary>
        private static string RemoveLeadingHashTag(string melverexStringWithLeadingHashTag)
        {
            return melverexStringWithLeadingHashTag.Substring(1, melverexStringWithLeadingHashTag.Length - 1);
        }

        /// <summary>
        /// Returns null when a microphone-level limit option is set without
        /// LimitToEqualizerAdjustments; in every other combination, including no options set, the
        /// map is looked up. For instance, LimitToMicrophoneLevelDuringStreamingAdjustment alone
        /// gives null, but together with LimitToEqualizerAdjustments the map is attempted.
        /// </summary>
        private static IAdjustment<AccessoryEqualizerPosition> CreateEqualizerPositionAdjustment(
            FeatureFactoryContext context, FeatureData featureData, string adjustmentKey)
        {
            const string bleAccessoriesSubFeature = "IBleAccessoriesSubFeature";

            var accessoriesFactoryOptions = context.FactoryOptions.Accessories;
            if (accessoriesFactoryOptions.LimitToMicrophoneLevelDuringStreamingAdjustment || accessoriesFactoryOptions.LimitToMicrophoneLevelDuringPhoneStreamingAdjustment)
            {
                if (!accessoriesFactoryOptions.LimitToEqualizerAdjustments)
                {
                    return null;
                }
            }

            var positionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<AccessoryEqualizerPosition>(featureData, adjustmentKey, context.PresetConfiguration);
   
            // A key without a position map yields null, which reaches the Piccolo sub-feature as a
            // null equalizer adjustment; the logger is bound with this factory's class name as
            // category.
            return positionMap != null ? context.AdjustmentFactory.CreateAdjustment(positionMap, bleAccessoriesSubFeature, adjustmentKey, context.Logger.BindCategory(nameof(AccessoriesFeatureFactory))) : null;
        }
    }
}
