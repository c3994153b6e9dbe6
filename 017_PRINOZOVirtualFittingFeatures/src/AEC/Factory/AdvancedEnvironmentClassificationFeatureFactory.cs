/*
 * Builds the advanced environment classification feature from the feature data stored under the
 * AEC key, which IsComponentSupportedFor checks for before creation. CreateComponent reads
 * preset-independent position maps only when the factory options ask for global adjustments,
 * chooses an optional electro-acoustic identifier provider from the firmware platform and version,
 * and passes the feature a sequence of presets. CreateFeaturePresets loads music adaptation offset
 * data once and shares it across presets. CreateFeaturePreset then builds each preset's optional
 * position maps, using null for any that are switched off, plus a Piccolo or Ssi parameter
 * provider chosen by platform.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Adjustments;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.AEC.Implementation;

namespace PRINOZO.VirtualFitting.Features.AEC.Factory
{
        /// <summary> Factory used to construct objects that implement IAdvancedEnvironmentClassificationFeature </summary>
        public class AdvancedEnvironmentClassificationFeatureFactory : FeatureFactory
        {
                        /// <summary> Feature data used by this factory </summary>
                        public const string AecFeatureDataKey = "Advanced Environment Classification";
        
                        /// <summary> Key containing data about wind noise reduction </summary>
                        public const string WindNoiseGainReductionLevelKey = "WindNoiseGainReduction";
        
                        /// <summary> Key containing data about transient noise reduction </summary>
                        public const string TransientNoiseReductionLevelKey = "TransientNoiseReduction";
        
                        /// <summary> Key containing data about machine noise reduction </summary>
                        public const string MachineNoiseGainReductionLevelKey = "MachineNoiseGainReduction";
        
                        /// <summary> Key containing data about monaural noise reduction </summary>
                        public const string MonauralNoiseReductionKey = "MonauralNoiseReduction";
        
                        /// <summary> Key containing data about advanced noise reduction </summary>
                        public const string PrivateNoiseReductionModeKey = "PrivateNoiseReductionMode";
        
                        /// <summary> Key containing data about DAM noise reduction </summary>
                        public const string PrivateUseDamNoiseReductionKey = "PrivateUseDAMNoiseReduction";
        
                        /// <summary> Key containing the keys for the position map to control wind noise switch speed (Assumed to be found in the AEC Feature Data) </summary>
                        private const string WindNoiseSwitchingSpeedKey = "WindSwitchingSpeed";
        
                        /// <summary> Key containing the keys for the position map to control machine noise switch speed (Assumed to be found in the AEC Feature Data) </summary>
                        private const string MachineNoiseSwitchingSpeedKey = "MachineNoiseSwitchingSpeed";
        
                        /// <summary> Key containing data about speech in noise reduction </summary>
                        private const string SpeechInNoiseGainReductionLevelKey = "SingleMicNoiseReduction";
        
                        /// <summary> Key containing data about private speech in noise reduction </summary>
                        private const string PrivateSpeechInNoiseGainReductionLevelKey = "PrivateSingleMicNoiseReduction";
        
                        /// <summary> Key containing data about music adaptation strength </summary>
                        private const string MusicAdaptationStrengthKey = "MusicAdaptation";
        
                        /// <summary> Key containing data about EnvDet </summary>
                        private const string PrivateEnvironmentClassificationEnabledKey = "PrivateEnvironmentClassificationEnabled";
        
                        /// <summary> Key containing data about binaural speech in noise reduction </summary>
                        private const string BinauralSpeechInNoiseGainReductionEnabledKey = "IsBinauralNoiseReductionEnabled";
        
                        /// <summary> Key containing data about private monaural noise reduction </summary>
                        private const string PrivateIsMonauralNoiseReductionEnabledKey = "PrivateIsMonauralNoiseReductionEnabled";

                        /// <summary> Key containing key containing data about wind noise reduction ear to ear sync </summary>
                        private const string WindE2EEnabledKey = "IsWindEarToEarEnabled";

                        /// <summary> Key containing key containing data about machine noise reduction ear to ear sync </summary>
                        private const string MachineE2EEnabledKey = "IsMachineEarToEarEnabled";

                        /// <summary> Key containing key containing data about music noise reduction ear to ear sync </summary>
                        private const string MusicE2EEnabledKey = "IsMusicEarToEarEnabled";

                        /// <summary> Key containing key containing data about all AEC noise reduction ear to ear sync </summary>
                        private const string AdvancedEnvironmentClassificationE2EEnabledKey = "IsAdvancedEnvironmentClassificationEarToEarEnabled";

                        /// <summary> Key containing key containing data about binaural noise reduction ear to ear sync </summary>
                        private const string PrivateBinauralNoiseReductionSyncE2EEnabledKey = "PrivateIsBinauralNoiseReductionSyncEarToEarEnabled";

                        /// <summary> Key containing data about motion detection</summary>
                        private const string MotionDetectionEnabledKey = "ImuMotionDetectionEnable";

                        /// <summary> Key containing key containing data about motion detection ear to ear sync </summary>
                        private const string PrivateMotionDetectSyncE2EEnabledKey = "PrivateE2eMotionDetectionSyncEnable";
        
                        /// <summary> Key to whether Meco is supported for this device </summary>
                        private const string MecoFeatureKey = "MECO";
        
                        /// <summary> Key to whether adaptive MNR should be shown for this device </summary>
                        private const string IsCustomProductWithMnrFeatureCapabilityKey = "IsCustomProductWithMnr";

                        /// <see cref="FeatureFactory.IsComponentSupportedFor"/>
                        /// <inheritdoc />
                        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
                        {
                                        // Feature is only supported if the needed data is available
                                        return context.FeatureDataDictionary.ContainsKey(AecFeatureDataKey);
                        }

                        /// <see cref="FeatureFactory.ComponentType"/>
                        public override System.Type ComponentType { get { return typeof(IAdvancedEnvironmentClassificationFeature); } }

                        /// <see cref="FeatureFactory.CreateComponent"/>
                        /// <inheritdoc />
                        public override object CreateComponent(FeatureFactoryContext context)
                        {
                                        // Pull out our adjustment factory and value providers
                                        IAdjustmentFactory adjustmentFactory = context.AdjustmentFactory;
                                        // This local is passed only to the feature constructor at
                                        // the end; the preset path below reads
                                        // context.ParameterValueProviderFactory directly instead.
                                        IParameterValueProviderFactory valueProviderProvider = context.ParameterValueProviderFactory;

                                        // Pull out our Feature Data
                                        FeatureData featureData = context.FeatureDataDictionary[AecFeatureDataKey];

                                        // Low-level noise reduction counts as supported only when
                                        // a separate MECO feature data entry exists and its
                                        // adjustment data lists
                                        // PrivateLowLevelNoiseReductionEnable. The &&
                                        // short-circuit keeps the MECO indexer from running when
                                        // that entry is missing. The result goes to every preset
                                        // and to each preset's parameter provider.
                                        bool supportsLowLevelNoiseReduction = context.FeatureDataDictionary.ContainsKey(MecoFeatureKey) && context.FeatureDataDictionary[MecoFeatureKey].AdjustmentDataDictionary.ContainsKey("PrivateLowLevelNoiseReductionEnable");

                                        // Fields to be used optionally
                                        IPositionMap<NoiseAdaptationSwitchingSpeed> windNoiseSwitchSpeedPositionMap = null;
                                        // These maps start as null and keep that value unless the
                                        // block below assigns them, so the feature receives null
                                        // for any map that was not built.
                                        IPositionMap<NoiseAdaptationSwitchingSpeed> machineNoiseSwitchSpeedPositionMap = null;
                                        IPositionMap<bool> windE2ESyncPositionMap = null;
                                        IPositionMap<bool> machineE2ESyncPositionMap = null;
                                        IPositionMap<bool> musicE2ESyncPositionMap = null;
                                        IPositionMap<bool> advancedEnvironmentClassificationE2ESyncPositionMap = null;
                                        IPositionMap<bool> privateBinauralNoiseReductionSyncPositionMap = null;
                                        IPositionMap<bool> motionDetectionPositionMap = null;
                                        IPositionMap<bool> motionDetectSyncPositionMap = null;

                                        // The switching-speed, ear-to-ear sync and motion
                                        // detection maps are read only when the factory options
                                        // ask for global adjustments. If CreateGlobalAdjustments
                                        // is false, all eight stay null even when the feature data
                                        // holds their keys.
                                        if (context.FactoryOptions.AdvancedEnvironmentClassification.CreateGlobalAdjustments)
                                        {
                                                        // The two switching-speed maps use the string-based
                                                        // creation method with NoiseAdaptationSwitchingSpeed
                                                        // as the value type, while the flag maps below use
                                                        // the non-string method typed as bool.
                                                        windNoiseSwitchSpeedPositionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<NoiseAdaptationSwitchingSpeed>(featureData, WindNoiseSwitchingSpeedKey, context.PresetConfiguration);
                                                        machineNoiseSwitchSpeedPositionMap = context.PositionMapFactory.CreateStringBasedPositionMapIfExists<NoiseAdaptationSwitchingSpeed>(featureData, MachineNoiseSwitchingSpeedKey, context.PresetConfiguration);
                                                        // None of these calls passes a preset index, unlike
                                                        // the per-preset maps that CreateFeaturePreset
                                                        // builds with presetIndex.
                                                        windE2ESyncPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, WindE2EEnabledKey, context.PresetConfiguration);
                                                        machineE2ESyncPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, MachineE2EEnabledKey, context.PresetConfiguration);
                                                        musicE2ESyncPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, MusicE2EEnabledKey, context.PresetConfiguration);
                                                        advancedEnvironmentClassificationE2ESyncPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, AdvancedEnvironmentClassificationE2EEnabledKey, context.PresetConfiguration);
                                                        // Motion detection and its ear-to-ear sync flag are
                                                        // looked up in the same AEC feature data as the
                                                        // other global maps, not in a separate entry.
                                                        motionDetectionPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, MotionDetectionEnabledKey, context.PresetConfiguration);
                                                        motionDetectSyncPositionMap = context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, PrivateMotionDetectSyncE2EEnabledKey, context.PresetConfiguration);
                                        }

                                        // Unlike the maps above, the binaural noise reduction sync
                                        // map is read whatever CreateGlobalAdjustments says, so it
                                        // can be present even when every other global map is null.
                                        privateBinauralNoiseReductionSyncPositionMap =
                                                        context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, PrivateBinauralNoiseReductionSyncE2EEnabledKey, context.PresetConfiguration);

                                        // Create our Electro acoustic identifier provider, based on the configuration version
                                        IEnvironmentalDetectionParameterIdentifierProvider electroAcousticIdentifierProvider;

                                        // Legacy ED used the original parameter IDs, any other version uses the preset based parameter IDs
                                        var isLegacyEnvironmentalDetectionsSupported = context.FirmwareConfigurationVersion >= new FirmwareConfigurationVersion(20, 1, 6, 0, 0) &&
                                                                                        context.FirmwareConfigurationVersion < new FirmwareConfigurationVersion(21, 0, 0, 0, 0);
                                        // The electro-acoustic provider needs all three
                                        // conditions: the factory option, a Piccolo platform, and
                                        // a version at or above 20.1.2.1.0 under
                                        // FirmwareConfigurationVersion's comparison. The legacy
                                        // range test above is independent of this gate, so a
                                        // Piccolo version from 20.1.2.1.0 up to but not including
                                        // 20.1.6.0.0 passes the gate and is treated as non-legacy.
                                        if (context.FactoryOptions.AdvancedEnvironmentClassification.IsElectroAcousticModelSupported
                                                        && context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo()
                                                        && context.FirmwareConfigurationVersion >= new FirmwareConfigurationVersion(20, 1, 2, 1, 0))
                                        {
                                                        // The constructor receives the negated legacy flag.
                                                        // A version inside [20.1.6.0.0, 21.0.0.0.0) gives
                                                        // false; any other version that reached this branch,
                                                        // such as 21.0.0.0.0 or later, gives true.
                                                        electroAcousticIdentifierProvider = new EnvironmentalDetectionParameterIdentifierProvider(!isLegacyEnvironmentalDetectionsSupported);
                                        }
                                        else
                                        {
                                                        // When any of the three conditions fails, for
                                                        // example on any non-Piccolo platform, this null is
                                                        // passed straight to the feature constructor.
                                                        electroAcousticIdentifierProvider = null;
                                        }
                                        
                                        // Return implementation
                                        return new AdvancedEnvironmentClassificationFeature(
                                                        CreateFeaturePresets(context.HearingAidConfiguration, context.FirmwareConfigurationVersion, featureData, context.PresetConfiguration, context.PositionMapFactory,
                                                                        context.ParameterValueProviderFactory, adjustmentFactory, context.RepositoryContainer, supportsLowLevelNoiseReduction,
                                                                        context.ChannelConfiguration.MecoFirmwareChannelCount, context.PresetConfiguration.MobilePresets, context.Logger,
                                                                        context.FactoryOptions.AdvancedEnvironmentClassification),
                                                        windNoiseSwitchSpeedPositionMap,
                                                        machineNoiseSwitchSpeedPositionMap,
                                                        windE2ESyncPositionMap,
                                                        machineE2ESyncPositionMap,
                                                        musicE2ESyncPositionMap,
                                                        advancedEnvironmentClassificationE2ESyncPositionMap,
                                                        privateBinauralNoiseReductionSyncPositionMap,
                                                        motionDetectionPositionMap,
                                                        motionDetectSyncPositionMap,
                                                        electroAcousticIdentifierProvider,
                                                        adjustmentFactory,
                                                        valueProviderProvider,
                                                        context.Logger);
                        }

                        /// <summary>Create Feature presets from flat firmware Dictionary</summary>
                        private IEnumerable<IAdvancedEnvironmentClassificationFeaturePreset> CreateFeaturePresets(IHearingAidConfiguration hearingAidConfiguration,
                                                                                                                FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                                                                FeatureData featureData,
                                                                                                                IPresetConfiguration presetConfiguration,
                                                                                                                IPositionMapFactory positionMapFactory,
                                                                                                                IParameterValueProviderFactory parameterValueProviderFactory,
                                                                                                                IAdjustmentFactory adjustmentFactory,
                                                                                                                RepositoryContainer repositoryContainer,
                                                                                                                bool supportsLowLevelNoiseReduction,
                                                                                                                int numberOfFirmwareChannels,
                                                                                                                IReadOnlyCollection<int> mobilePresets,
                                                                                                                Logger logger,
                                                                                                                AdvancedEnvironmentClassificationFactoryOptions aecFactoryOptions)
                        {
                                        // Both offset tables stay null unless the feature data has
                                        // a MusicAdaptation entry, which is the same key
                                        // CreateFeaturePreset reads for the strength map.
                                        IReadOnlyDictionary<InputLevelCategory, IReadOnlyList<double>> musicAdaptationOffsets = null;
                                        IReadOnlyDictionary<InputLevelCategory, IReadOnlyDictionary<int, double>> musicAdaptationOffsetMultipliers = null;
                                        // Only the presence of the key is tested here. The
                                        // strength map is built per preset later and can still be
                                        // skipped by the factory options, in which case these
                                        // tables are loaded but not used by any applier.
                                        if (featureData.AdjustmentDataDictionary.ContainsKey(MusicAdaptationStrengthKey))
                                        {
                                                        // The provider is fetched once here rather than once
                                                        // per preset, so every preset built below receives
                                                        // the same two table references through the lambda.
                                                        var musicAdaptationOffsetsDataProvider = repositoryContainer.GetRepository<IMusicAdaptationOffsetsDataProvider>();
                                                        musicAdaptationOffsetsDataProvider.ThrowIfNull(nameof(musicAdaptationOffsetsDataProvider));
                                                        // Both lookups are keyed by the hearing aid
                                                        // configuration. As their types show, the first
                                                        // returns a list of doubles per input level category
                                                        // and the second returns an int-to-double dictionary
                                                        // per category.
                                                        musicAdaptationOffsets = musicAdaptationOffsetsDataProvider.GetMusicAdaptationOffsetData(hearingAidConfiguration);
                                                        musicAdaptationOffsetMultipliers = musicAdaptationOffsetsDataProvider.GetMusicAdaptationOffsetMultiplierData(hearingAidConfiguration);
                                        }
                                        
                                        // Select is deferred, so CreateFeaturePreset runs only
                                        // when the returned sequence is enumerated: once per index
                                        // in ProductPresets, and again on each new enumeration,
                                        // which yields new preset objects each time. An empty
                                        // ProductPresets yields an empty sequence.
                                        return presetConfiguration.ProductPresets.Select(presetIndex => CreateFeaturePreset(
                                                                                                                        hearingAidConfiguration,
                                                                                                                        firmwareConfigurationVersion,
                                                                                                                        presetIndex,
                                                                                                                        featureData,
                                                                                                                        musicAdaptationOffsets,
                                                                                                                        musicAdaptationOffsetMultipliers,
                                                                                                                        presetConfiguration,
                                                                                                                        positionMapFactory,
                                                                                                                        parameterValueProviderFactory,
                                                                                                                        adjustmentFactory,
                                                                                                                        repositoryContainer,
                                                                                                                        supportsLowLevelNoiseReduction,
                                                                                                                        numberOfFirmwareChannels,
                                                                                                                        mobilePresets,
                                                                                                                        logger,
                                                                                                                        aecFactoryOptions));
                        }

                        /// <summary> Creates the feature preset instance from a Dictionary</summary>
                        private static AdvancedEnvironmentClassificationFeaturePreset CreateFeaturePreset(IHearingAidConfiguration hearingAidConfiguration,
                                                                                                        FirmwareConfigurationVersion firmwareConfigurationVersion,
                                                                                                        int presetIndex,
                                                                                                        FeatureData featureData,
                                                                                                        IReadOnlyDictionary<InputLevelCategory, IReadOnlyList<double>> musicAdaptationOffsets,
                                                                                                        IReadOnlyDictionary<InputLevelCategory, IReadOnlyDictionary<int, double>> musicAdaptationOffsetMultipliers,
                                                                                                        IPresetConfiguration presetConfiguration,
                                                                                                        IPositionMapFactory positionMapFactory,
                                                                                                        IParameterValueProviderFactory parameterValueProviderFactory,
                                                                                                        IAdjustmentFactory adjustmentFactory,
                                                                                                        RepositoryContainer repositoryContainer,
                                                                                                        bool supportsLowLevelNoiseReduction,
                                                                                                        int numberOfFirmwareChannels,
                                                                                                        IReadOnlyCollection<int> mobilePresets,
                                                                                                        Logger logger,
                                                                                                        AdvancedEnvironmentClassificationFactoryOptions aecFactoryOptions)
                        {
                                        // Music adaptation strength is optional
                                        bool isDefaultAdaptationStrength = false;
                                        // The applier depends on the strength map: it is built
                                        // only after a non-null map is created. A preset therefore
                                        // never gets an applier without a strength map, though it
                                        // may have neither.
                                        IMusicAdaptationApplier musicAdaptationApplier = null;
                                        IPositionMap<int> musicAdaptationStrengthPositionMap = null;
                                        // With CreateMusicAdaptationStrengthAdjustment off, no
                                        // strength map or applier is made, even if offset tables
                                        // were loaded in CreateFeaturePresets.
                                        if (aecFactoryOptions.CreateMusicAdaptationStrengthAdjustment)
                                        {
                                                        musicAdaptationStrengthPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData, MusicAdaptationStrengthKey, presetConfiguration, presetIndex);
                                                        if (musicAdaptationStrengthPositionMap != null)
                                                        {
                                                                        // The applier receives the shared offset tables and
                                                                        // the MECO firmware channel count taken from the
                                                                        // context's channel configuration.
                                                                        musicAdaptationApplier = new MusicAdaptationApplier(presetIndex, musicAdaptationOffsets, musicAdaptationOffsetMultipliers, parameterValueProviderFactory, numberOfFirmwareChannels);
                                                        }
                                        }

                                        // Monaural noise reduction is optional, defaulting to the supported speech in noise positions
                                        IPositionMap<int> monauralNoiseReductionPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData, SpeechInNoiseGainReductionLevelKey, presetConfiguration, presetIndex);
                                        // The SingleMicNoiseReduction map takes priority when it
                                        // exists. A map is built from MonauralNoiseReduction only
                                        // when the first is null and that entry is present. For
                                        // example, data with only MonauralNoiseReduction takes
                                        // this branch and sets the flag true, while data with both
                                        // keys keeps the first map and leaves the flag false.
                                        if (monauralNoiseReductionPositionMap == null && featureData.AdjustmentDataDictionary.ContainsKey(MonauralNoiseReductionKey))
                                        {
                                                        // The two sources use different factory methods: the
                                                        // first key goes through
                                                        // CreateNonStringBasedPositionMapIfExists, and this
                                                        // one goes through
                                                        // MakeIntegerPositionMapFromSupportedPositionsIfExists.
                                                        monauralNoiseReductionPositionMap = positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(featureData, MonauralNoiseReductionKey, presetConfiguration, presetIndex);
                                                        // The flag is set whenever this branch is entered,
                                                        // whatever the call above returns. It is passed to
                                                        // both the parameter provider and the preset.
                                                        isDefaultAdaptationStrength = true;
                                        }

                                        // Both helpers build per-preset bool maps for their own
                                        // keys; see the two helper methods at the end of the
                                        // class.
                                        var privateUseDamNoiseReductionEnabled = GetPrivateUseDamNoiseReductionEnabledPositionMap(featureData, presetIndex, presetConfiguration, positionMapFactory);
                                        var privateISEEnabled = GetPrivateEnvironmentClassificationEnabledPositionMap(featureData, presetIndex, presetConfiguration, positionMapFactory);
                                        
                                        // Noise reduction levels and custom noise reduction mode are optional for remote
                                        IPositionMap<int> transientNoiseReductionPositionMap = null;
                                        // Remote CROS devices never get a transient noise
                                        // reduction map. Other device types get one only when the
                                        // options ask for it.
                                        if (hearingAidConfiguration.CrosDeviceType != CrosDeviceType.Remote && aecFactoryOptions.CreateTransientNoiseReductionLevelAdjustment)
                                        {
                                                        transientNoiseReductionPositionMap = positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(featureData, TransientNoiseReductionLevelKey, presetConfiguration, presetIndex);
                                        }
                                        // The wind and machine level maps are read for every
                                        // device type with no option gate, unlike transient noise
                                        // reduction above.
                                        IPositionMap<int> windNoiseReductionPositionMap = positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(featureData, WindNoiseGainReductionLevelKey, presetConfiguration, presetIndex);
                                        IPositionMap<int> machineNoiseReductionPositionMap = positionMapFactory.MakeIntegerPositionMapFromSupportedPositionsIfExists(featureData, MachineNoiseGainReductionLevelKey, presetConfiguration, presetIndex);
                                        // The speech-in-crowd map reads the
                                        // PrivateSingleMicNoiseReduction key, which is separate
                                        // from the SingleMicNoiseReduction key tried first for the
                                        // monaural map.
                                        IPositionMap<int> speechInCrowdNoiseReductionPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<int>(featureData, PrivateSpeechInNoiseGainReductionLevelKey, presetConfiguration, presetIndex);

                                        // Binaural noise reduction is optional, and only for binaural devices
                                        IPositionMap<bool> binauralSpeechInNoiseReductionPositionMap = null;
                                        // Only the Binaural CROS device type with the option set
                                        // gets this map; every other device type passes null.
                                        if (hearingAidConfiguration.CrosDeviceType == CrosDeviceType.Binaural && aecFactoryOptions.CreateIsBinauralSpeechInNoiseGainReductionEnabledAdjustment)
                                        {
                                                        binauralSpeechInNoiseReductionPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, BinauralSpeechInNoiseGainReductionEnabledKey, presetConfiguration, presetIndex);
                                        }

                                        // The noise reduction mode uses the string-based method
                                        // with NoiseReductionMode as its value type. This map and
                                        // the monaural enable flag below are read without any
                                        // option or device-type check.
                                        IPositionMap<NoiseReductionMode> privateNoiseReductionModePositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<NoiseReductionMode>(featureData, PrivateNoiseReductionModeKey, presetConfiguration, presetIndex);
                                        IPositionMap<bool> privateIsMonauralNrEnabledPositionMap = positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, PrivateIsMonauralNoiseReductionEnabledKey, presetConfiguration, presetIndex);

                                        // Capabilities may be null. In that case the ?. operator
                                        // yields a null bool?, which GetValueOrDefault turns into
                                        // false. Only the presence of the IsCustomProductWithMnr
                                        // key counts, not its stored value.
                                        var hasAdaptiveMnr = (featureData.Capabilities?.ContainsKey(IsCustomProductWithMnrFeatureCapabilityKey)).GetValueOrDefault(false);

                                        // Parameter provider depends on the firmware platform
                                        IAdvancedEnvironmentClassificationPresetParameterProvider aecParameterProvider;
                                        // Any platform that is not Piccolo falls through to the
                                        // Ssi provider. Both providers receive identical
                                        // arguments, including the default-strength flag set
                                        // above.
                                        if (firmwareConfigurationVersion.FirmwarePlatform.IsPiccolo())
                                        {
                                                        aecParameterProvider = new PiccoloAdvancedEnvironmentClassificationPresetParameterProvider(firmwareConfigurationVersion, presetIndex,
                                                                        parameterValueProviderFactory, isDefaultAdaptationStrength, supportsLowLevelNoiseReduction, hasAdaptiveMnr);
                                        }
                                        else
                                        {
                                                        aecParameterProvider = new SsiAdvancedEnvironmentClassificationPresetParameterProvider(firmwareConfigurationVersion, presetIndex,
                                                                        parameterValueProviderFactory, isDefaultAdaptationStrength, supportsLowLevelNoiseReduction, hasAdaptiveMnr);
                                        }

                                        // Many neighbouring parameters share the types
                                        // IPositionMap<int> or IPositionMap<bool>, so swapping two
                                        // of them would still compile. Keep this argument order in
                                        // step with the constructor's parameter list.
                                        return new AdvancedEnvironmentClassificationFeaturePreset(presetIndex,
                                                        privateISEEnabled,
                                                        transientNoiseReductionPositionMap,
                                                        windNoiseReductionPositionMap,
                                                        machineNoiseReductionPositionMap,
                                                        monauralNoiseReductionPositionMap,
                                                        speechInCrowdNoiseReductionPositionMap,
                                                        musicAdaptationStrengthPositionMap,
                                                        binauralSpeechInNoiseReductionPositionMap,
                                                        adjustmentFactory,
                                                        positionMapFactory,
                                                        musicAdaptationApplier,
                                                        parameterValueProviderFactory,
                                                        aecParameterProvider,
                                                        logger,
                                                        privateNoiseReductionModePositionMap,
                                                        privateIsMonauralNrEnabledPositionMap,
                                                        privateUseDamNoiseReductionEnabled,
                                                        isDefaultAdaptationStrength,
                                                        supportsLowLevelNoiseReduction,
                                                        hasAdaptiveMnr);

                        } 

                        /// <summary> Get the position map that contains whether DAM noise reduction is enabled as a bool or null if the data is not available </summary>
                        private static IPositionMap<bool> GetPrivateUseDamNoiseReductionEnabledPositionMap(FeatureData featureData, int presetIndex, IPresetConfiguration presetConfiguration, IPositionMapFactory positionMapFactory)
                        {
                                        return positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, PrivateUseDamNoiseReductionKey, presetConfiguration, presetIndex);
                        }

                        /// <summary>
                        /// Builds the per-preset bool map for the
                        /// PrivateEnvironmentClassificationEnabled key. CreateFeaturePreset passes
                        /// the result to the preset as the argument right after the preset index.
                        /// </summary>
                        private static IPositionMap<bool> GetPrivateEnvironmentClassificationEnabledPositionMap(FeatureData featureData, int presetIndex, IPresetConfiguration presetConfiguration, IPositionMapFactory positionMapFactory)
                        {
                                        return positionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, PrivateEnvironmentClassificationEnabledKey, presetConfiguration, presetIndex);
                        }
                }
}
