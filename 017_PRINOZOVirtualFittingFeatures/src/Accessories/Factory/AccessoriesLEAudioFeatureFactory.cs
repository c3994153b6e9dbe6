/*
 * Decides whether the LE Audio accessories feature applies to a device and builds it from the
 * feature data stored under the Accessories key. IsComponentSupportedFor must return true before
 * CreateComponent runs, because CreateComponent indexes that entry and both private device list
 * adjustments directly. CreateComponent turns each configured key into an adjustment through the
 * context's position map and adjustment factories, and leaves groups excluded by factory options
 * as null. It reads the paired and broadcast device lists into a count of non-pairable slots plus
 * parameter identifiers, and gives the favorite button a custom best-position lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.VirtualFitting.Features.Accessories.LEAudio;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Features.Accessories.Factory
{
    public class AccessoriesLEAudioFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Key of the feature data entry that holds every adjustment this factory reads; if it is
        /// missing, the component is unsupported.
        /// </summary>
        private const string AccessoriesFeatureDataKey = "Accessories";

        /// <summary>
        /// Adjustment keys inside the Accessories feature data; each is passed both to the position
        /// map lookup and as the adjustment's name.
        /// </summary>
        private const string BroadcastStartStopKey                       = "BroadcastAutoStartStop";
        private const string FavoriteButtonActionKey                     = "FavoriteButtonAction";
        private const string BroadcastEqualizerKey                       = "BroadcastEqualizer";
        private const string TvStreamerEqualizerKey                      = "TvStreamerEqualizer";
        private const string ZenrovioUnicastEqualizerKey                  = "ZenrovioUnicastEqualizer";
        private const string PhoneStreamingEqualizerKey                  = "PhoneStreamingEqualizer";
        private const string OtherEqualizerKey                           = "OtherEqualizer";
        private const string BroadcastMicReductionKey                    = "BroadcastMicReduction";
        private const string OtherMicReductionKey                        = "OtherMicReduction";
        private const string ZenrovioUnicastMicReductionKey               = "ZenrovioUnicastMicReduction";
        private const string SleepMonitorMicReductionKey                 = "SleepMonitorMicReduction";
        /// <summary>
        /// Both device list keys must be present for support, and their position map data supplies
        /// the slot count and parameter identifiers instead of an adjustment.
        /// </summary>
        private const string PairedDeviceListAdjustmentKey               = "PrivatePairedDeviceParameters";
        private const string BroadcastDeviceListAdjustmentKey            = "PrivateBroadcastDeviceParameters";

        /// <summary>
        /// Fallback that the find-best-position override returns when the default-set string fails
        /// to parse or has no mapped case; it is separate from the per-device default computed by
        /// GetDefaultFavoriteButtonAction.
        /// </summary>
        private readonly FavoriteButtonAction _favoriteButtonDefaultAction = FavoriteButtonAction.None;

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            // A firmware configuration whose version text equals this exact string is reported
            // unsupported before any feature data is checked.
            if (context.FirmwareConfigurationVersion.ToString() == "21.0.0.8.0")
            {
                return false;
            }

            var hasData = context.FeatureDataDictionary.ContainsKey(AccessoriesFeatureDataKey);
            var isPlatformSupported = context.FirmwareConfigurationVersion.FirmwarePlatform.IsAtLeast(FirmwarePlatform.Mozart);
            // Both key lookups are guarded by hasData, so && short-circuits before indexing a
            // missing Accessories entry.
            var hasAdjustments = hasData && context.FeatureDataDictionary[AccessoriesFeatureDataKey].AdjustmentDataDictionary.ContainsKey(BroadcastDeviceListAdjustmentKey);
            var hasParameterIdentifierAdjustment = hasData && context.FeatureDataDictionary[AccessoriesFeatureDataKey].AdjustmentDataDictionary.ContainsKey(PairedDeviceListAdjustmentKey);
            // All four conditions must hold: the data, a platform at or above Mozart, and both
            // device list adjustments.
            return hasData && isPlatformSupported && hasAdjustments && hasParameterIdentifierAdjustment;
        }

        public override Type ComponentType => typeof(IAccessoriesLEAudioFeature);

        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            // Indexed directly, so calling this without a prior true from IsComponentSupportedFor
            // throws KeyNotFoundException when the entry is absent.
            var featureData = context.FeatureDataDictionary[AccessoriesFeatureDataKey];
            // Computed per device and passed to the feature separately from the favorite button
            // adjustment built below.
            var favoriteButtonDefaultAction = GetDefaultFavoriteButtonAction(context);

            IAdjustment<AccessoryEqualizerPosition> stareyUnicastEqualizerAdjustment = null;
            IAdjustment<AccessoryEqualizerPosition> broadcastEqualizerAdjustment = null;
            IAdjustment<AccessoryEqualizerPosition> tvStreamerEqualizerAdjustment = null;
            IAdjustment<AccessoryEqualizerPosition> phoneStreamingEqualizerAdjustment = null;
            IAdjustment<AccessoryEqualizerPosition> otherEqualizerAdjustment = null;
            // Each factory option switches off a whole group; excluded adjustments stay null and
            // the feature receives null for them. The Zenrovio unicast key fills
            // stareyUnicastEqualizerAdjustment.
            if (!context.FactoryOptions.AccessoriesLEAudio.ExcludeAccessoryEqualizerPositions)
            {
                stareyUnicastEqualizerAdjustment = CreateEqualizerPositionAdjustment(context, featureData, ZenrovioUnicastEqualizerKey);
                broadcastEqualizerAdjustment = CreateEqualizerPositionAdjustment(context, featureData, BroadcastEqualizerKey);
                tvStreamerEqualizerAdjustment = CreateEqualizerPositionAdjustment(context, featureData, TvStreamerEqualizerKey);
                phoneStreamingEqualizerAdjustment = CreateEqualizerPositionAdjustment(context, featureData, PhoneStreamingEqualizerKey);
                otherEqualizerAdjustment = CreateEqualizerPositionAdjustment(context, featureData, OtherEqualizerKey);
            }

            IAdjustment<MicrophoneLevel> zenrovioUnicastMicReductionAdjustment = null;
            IAdjustment<MicrophoneLevel> broadcastMicReductionAdjustment = null;
            IAdjustment<MicrophoneLevel> otherMicReductionAdjustment = null;
            IAdjustment<MicrophoneLevel> sleepMonitorMicReductionAdjustment = null;
            if (!context.FactoryOptions.AccessoriesLEAudio.ExcludeMicrophoneLevelPositions)
            {
                zenrovioUnicastMicReductionAdjustment = CreateMicrophoneLevelPositionAdjustment(context, featureData, ZenrovioUnicastMicReductionKey);
                broadcastMicReductionAdjustment = CreateMicrophoneLevelPositionAdjustment(context, featureData, BroadcastMicReductionKey);
                otherMicReductionAdjustment = CreateMicrophoneLevelPositionAdjustment(context, featureData, OtherMicReductionKey);
                sleepMonitorMicReductionAdjustment = CreateMicrophoneLevelPositionAdjustment(context, featureData, SleepMonitorMicReductionKey);
            }

            IAdjustment<FavoriteButtonAction> favoriteButtonActionAdjustment = null;
            if (!context.FactoryOptions.AccessoriesLEAudio.ExcludeRemoteControlFavoriteButton)
            {
                favoriteButtonActionAdjustment = CreateFavoriteButtonActionAdjustment(context, featureData, FavoriteButtonActionKey);
            }

            IAdjustment<BroadcastAutoStartStopPosition> broadcastAutoStartStopAdjustment = null;
            // Unlike the other groups, this one also checks the key itself, so a missing
            // BroadcastAutoStartStop entry yields null without reaching the position map factory.
            if (!context.FactoryOptions.AccessoriesLEAudio.ExcludeBroadcastAutoStartStop
                && featureData.AdjustmentDataDictionary.ContainsKey(BroadcastStartStopKey))
            {
                broadcastAutoStartStopAdjustment = CreateBroadcastAutoStartStopAdjustment(context, featureData, BroadcastStartStopKey);
            }

            // Each call returns a tuple whose items are passed positionally below, streaming pair
            // first and then broadcast pair, so swapping these lines swaps the two lists.
            var streamingAccessoryParameterIdentifiers = GetParameterIdentifiersForAccessoryAdjustment(featureData, PairedDeviceListAdjustmentKey);
            var broadcastAccessoryParameterIdentifiers = GetParameterIdentifiersForAccessoryAdjustment(featureData, BroadcastDeviceListAdjustmentKey);

            // Arguments are positional: the five equalizers, the four microphone levels, the
            // favorite button, broadcast auto start/stop, then the default action, the two slot
            // counts each followed by its identifier list, and the logger.
            return new AccessoriesLEAudioFeature(
                stareyUnicastEqualizerAdjustment,
                broadcastEqualizerAdjustment,
                tvStreamerEqualizerAdjustment,
                phoneStreamingEqualizerAdjustment,
                otherEqualizerAdjustment,
                zenrovioUnicastMicReductionAdjustment,
                broadcastMicReductionAdjustment,
                otherMicReductionAdjustment,
                sleepMonitorMicReductionAdjustment,
                favoriteButtonActionAdjustment,
                broadcastAutoStartStopAdjustment,
                favoriteButtonDefaultAction,
                streamingAccessoryParameterIdentifiers.numberOfNonPairableAccessories,
                streamingAccessoryParameterIdentifiers.serviceAccessParameterIdentifiers,
                broadcastAccessoryParameterIdentifiers.numberOfNonPairableAccessories,
                broadcastAccessoryParameterIdentifiers.serviceAccessParameterIdentifiers,
                context.Logger);
        }

        /// <summary>
        /// Every CROS device type other than Ganymede gets Home.
        /// </summary>
        private static FavoriteButtonAction GetDefaultFavoriteButtonAction(FeatureFactoryContext context)
        {
            //Ganymede+ CROS devices do not support favorite button remapping
            if (context.HearingAidConfiguration.CrosDeviceType == CrosDeviceType.Ganymede)
            {
                return FavoriteButtonAction.None;
            }

            return FavoriteButtonAction.Home;
        }

        /// <summary>
        /// Returns null when the position map factory yields no map for the key; otherwise the
        /// adjustment is named after IAccessoriesLEAudioFeature and the key, and it logs under this
        /// factory's category.
        /// </summary>
        private IAdjustment<AccessoryEqualizerPosition> CreateEqualizerPositionAdjustment(FeatureFactoryContext context, FeatureData featureData, string adjustmentKey)
        {
            var positionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<AccessoryEqualizerPosition>(featureData, adjustmentKey, context.PresetConfiguration);
            return positionMap == null
                ? null
                : context.AdjustmentFactory.CreateAdjustment(positionMap, nameof(IAccessoriesLEAudioFeature), adjustmentKey, context.Logger.BindCategory(nameof(AccessoriesLEAudioFeatureFactory)));
        }

        /// <summary>
        /// Same null-or-adjustment pattern as the equalizer helper, typed to MicrophoneLevel.
        /// </summary>
        private IAdjustment<MicrophoneLevel> CreateMicrophoneLevelPositionAdjustment(FeatureFactoryContext context, FeatureData featureData, string adjustmentKey)
        {
            var positionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<MicrophoneLevel>(featureData, adjustmentKey, context.PresetConfiguration);
            return positionMap == null
                ? null
                : context.AdjustmentFactory.CreateAdjustment(positionMap, nameof(IAccessoriesLEAudioFeature), adjustmentKey, context.Logger.BindCategory(nameof(AccessoriesLEAudioFeatureFactory)));
        }

        /// <summary>
        /// Builds the map the same way, then wraps it so best-position lookups call
        /// FavoriteButtonActionFindBestPositionOverride rather than the map's own matching. A
        /// missing map returns null before any wrapping.
        /// </summary>
        private IAdjustment<FavoriteButtonAction> CreateFavoriteButtonActionAdjustment(FeatureFactoryContext context, FeatureData featureData, string adjustmentKey)
        {
            var actualPositionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<FavoriteButtonAction>(featureData, adjustmentKey, context.PresetConfiguration);

            if (actualPositionMap == null)
            {
                return null;
            }

            var positionMap = context.PositionMapFactory.OverrideFindBestPositionBehavior(actualPositionMap, FavoriteButtonActionFindBestPositionOverride);
            return context.AdjustmentFactory.CreateAdjustment(positionMap, nameof(IAccessoriesLEAudioFeature), adjustmentKey, context.Logger.BindCategory(nameof(AccessoriesLEAudioFeatureFactory)));
        }

        /// <summary>
        /// Called with the map's parameter values. The first value is cast to a list of strings,
        /// and its fifth entry (index 4) is parsed case-insensitively as a FeatureIdDefaultSet. For
        /// example, the text "clock" parses to Clock and returns Home, while text that names no
        /// enum member returns the None fallback.
        /// </summary>
        private FavoriteButtonAction FavoriteButtonActionFindBestPositionOverride(Framework.PositionMaps.IPositionMap<FavoriteButtonAction> positionMap, IEnumerable<object> parameterValues)
        {
            //FavoriteButtonAction is specified as a single enum in PositionMap but calculated from several parameters
            var defaultSet = parameterValues.FirstOrDefault() as IList<string>;
            var defaultSetString = defaultSet[4];

            if (!Enum.TryParse(defaultSetString, true, out FeatureIdDefaultSet featureIdDefaultSetValue))
            {
                return _favoriteButtonDefaultAction;
            }

            // Several default-set values collapse to one action, so the mapping is many-to-one and
            // cannot be inverted. A numeric string that parses but names no member falls to the
            // default branch.
            switch (featureIdDefaultSetValue)
            {
                case FeatureIdDefaultSet.None:
                    return FavoriteButtonAction.None;
                case FeatureIdDefaultSet.Clock:
                case FeatureIdDefaultSet.FindMyAid:
                case FeatureIdDefaultSet.TurnOffOtherActiveClassFeatures:
                    return FavoriteButtonAction.Home;
                case FeatureIdDefaultSet.MicOnOffControl:
                case FeatureIdDefaultSet.WirelessAdaptiveMicOnOffControl:
                    return FavoriteButtonAction.AccessoryStartStop;
                case FeatureIdDefaultSet.TinnitusProgramOnOffControl:
                    return FavoriteButtonAction.TinnitusOnOff;
                case FeatureIdDefaultSet.MarkRunOnCurrentProgram:
                case FeatureIdDefaultSet.MarkRunOnNewProgram:
                    return FavoriteButtonAction.AdaptiveTuning;
                case FeatureIdDefaultSet.JumpToMemory1:
                    return FavoriteButtonAction.JumpToMemory4;
                default:
                    return _favoriteButtonDefaultAction;
            }
        }

        /// <summary>
        /// Only reached when the key exists, but it still returns null if the position map factory
        /// produces no map.
        /// </summary>
        private IAdjustment<BroadcastAutoStartStopPosition> CreateBroadcastAutoStartStopAdjustment(FeatureFactoryContext context, FeatureData featureData, string adjustmentKey)
        {
            var positionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<BroadcastAutoStartStopPosition>(featureData, adjustmentKey, context.PresetConfiguration);
            return positionMap == null
                ? null
                : context.AdjustmentFactory.CreateAdjustment(positionMap, nameof(IAccessoriesLEAudioFeature), adjustmentKey, context.Logger.BindCategory(nameof(AccessoriesLEAudioFeatureFactory)));
        }

        /// <summary>
        /// Reads the named device list's position map data rather than building an adjustment; the
        /// key must exist or the dictionary indexer throws.
        /// </summary>
        private (int numberOfNonPairableAccessories, IList<ParameterIdentifier> serviceAccessParameterIdentifiers) GetParameterIdentifiersForAccessoryAdjustment(FeatureData featureData, string adjustmentName)
        {
            var accessoryServiceAccessParameters = new List<ParameterIdentifier>();
            var adjustmentData = featureData.AdjustmentDataDictionary[adjustmentName];

            //Index 0 stores the hidden number of non-pairable streaming slots
            var numberOfNonPairableAccessories = int.Parse(adjustmentData.PositionMapData.Values[0].ParameterValues[0], CultureInfo.InvariantCulture);

            // Definition 0 belongs to the slot count, so identifiers start at 1. With four
            // definitions the list holds three identifiers, taken from definitions 1 to 3; with
            // one definition the list is empty.
            for (var i = 1; i < adjustmentData.PositionMapData.ParameterDefinitions.Count; i++)
            {
                accessoryServiceAccessParameters.Add(GetParameterIdentifierOfPrivateDevicesFromVirtualDefinition(adjustmentData.PositionMapData.ParameterDefinitions[i]));
            }

            return (numberOfNonPairableAccessories, accessoryServiceAccessParameters);
        }

        /// <summary>
        /// Strips any leading '#' characters, splits on '.' and keeps the first two tokens, so
        /// "#Block.Name" gives the identifier (Block, Name). Extra tokens are ignored, and fewer
        /// than two tokens throws IndexOutOfRangeException.
        /// </summary>
        private static ParameterIdentifier GetParameterIdentifierOfPrivateDevicesFromVirtualDefinition(PositionMapDataParameter parameterDefinition)
        {
            var tokens = parameterDefinition.ParameterName.TrimStart('#').Split('.');
            return new ParameterIdentifier(tokens[0], tokens[1]);
        }
    }
}
