/*
 * Builds the data log fitting service for a fitting session from the session context. It reads
 * required flags from the "DataLog" entry of the service data dictionary and inspects the
 * platform, presets, channel counts and virtual features. From these it makes a parameter id
 * provider, the preset index sets and factory delegates. The delegates are closures over these
 * values, so the created service can build per-preset and all-preset-average data log presets
 * later, on demand. An emergency management feature selects EmergencyManagementDataLogService;
 * otherwise StreamingDataLogService is returned, and both get the same arguments.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Fitting.Services.DataLog.GlobalData;
using PRINOZO.Fitting.Services.DataLog.Implementation.GlobalData;
using PRINOZO.Fitting.Services.DataLog.Implementation.PresetData;
using PRINOZO.Fitting.Services.Framework;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features;
using PRINOZO.VirtualFitting.Features.AEC;
using PRINOZO.VirtualFitting.Features.DataLog;
using PRINOZO.VirtualFitting.Features.Directionality;
using PRINOZO.VirtualFitting.Features.EmergencyManagement;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Meco;
using PRINOZO.VirtualFitting.Features.Tinnitus;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Fitting.Services.DataLog.Factory
{
    public class DataLogServiceFactory : FittingServiceFactory
    {
        public override Type ComponentType { get; } = typeof(IDataLogService);

        /// <summary>
        /// Supported whenever at least one virtual fitting feature implements IDataLogFeature;
        /// CreateComponent does not check this again.
        /// </summary>
        public override bool IsComponentSupportedFor(FittingServiceFactoryContext context)
        {
            return context.VirtualFittingFeatures.OfType<IDataLogFeature>().Any();
        }

        public override object CreateComponent(FittingServiceFactoryContext context)
        {
            // The "DataLog" entry and every key read below must exist, or the indexer throws
            // KeyNotFoundException. bool.Parse accepts only True/False text (any case) and throws
            // FormatException otherwise.
            Dictionary<string, string> dataDictionary = context.ServiceDataDictionary["DataLog"].AdditionalData;
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

            // This choice must agree with the isPiccolo value passed to the service, because
            // StreamingDataLogService reads the stream hours differently on each platform.
            IDataLogParameterIdProvider globalDataParameterIdProvider;
            if (isPiccolo)
            {
                globalDataParameterIdProvider = new PiccoloDataLogParameterIdProvider();
            }
            else
            {
                globalDataParameterIdProvider = new SsiDataLogParameterIdProvider();
            }

            // This is a deferred LINQ query: it is evaluated each time the service enumerates it,
            // not here. It keeps fitting presets that are neither auto-streaming nor
            // input-referred speech playback and yields their keys as indexes.
            var basePresetIndexes = context.PresetConfiguration
                .Where(p => p.Value.IsFitting && !p.Value.IsAutoStreaming && !p.Value.IsInputReferredSpeechPlayback)
                .Select(p => p.Key);
            // A concrete list, empty on Piccolo; the preset delegates below test membership in it
            // for each index.
            var hiddenPresetIndexes = FillHiddenPresetIndexes(context, dataDictionary, isPiccolo);

            bool supportsSpeechUsedAsNormal = bool.Parse(dataDictionary["SupportsSpeechUsedAsNormal"]);
            bool supportsDerivedNormal = bool.Parse(dataDictionary["SupportsNormalDerivedFromSpeechAndMachine"]);
            bool supportsSpeechInNoiseAndNoiseCombined = bool.Parse(dataDictionary["SupportsSpeechInNoiseAndNoiseCombined"]);
            // Parsed with the invariant culture so the number text is read the same on any machine
            // locale.
            int simulatedBatteryLifeInHours = int.Parse(dataDictionary["SimulatedBatteryLife"], CultureInfo.InvariantCulture);
            bool supportsAccesoryVolumePerInputTypeParameter = bool.Parse(dataDictionary["SupportsAccesoryVolumePerInputTypeParameter"]);

            bool supportsTinnitus = context.VirtualFittingFeatures.Any(x => x is ITinnitusFeature);

            var supportedLoggingEnvironmentTypes = FillDataLoggingEnvironmentTypes(context);

            // True when a directionality feature exists and its first preset has a non-null
            // immersion setting, so a stored false still counts. With no such feature, ?. yields
            // null and the flag is false. A feature with no presets makes First throw
            // InvalidOperationException.
            bool supportsHighFrequencyDirectionality = context.VirtualFittingFeatures.OfType<IDirectionalityFeature>()
                    .FirstOrDefault()?.FeaturePresets.First().IsImmersionDirectionalityEnabled != null;

            // The product channel count goes to the calculators, apart from the firmware channel
            // count that picks the calculator type below.
            var numberOfChannels = context.ChannelConfiguration.MecoProductChannels.Count;
            // Defaults to the 24-channel calculator; any firmware count other than exactly 24,
            // e.g. 16 or 20, switches to the 16-channel one. The method groups fit the delegate
            // because each return type converts to IGainReductionCalculator.
            Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> getGainReductionCalculator = CreateTwentyFourChannelGainReductionCalculator;
            if (context.ChannelConfiguration.MecoFirmwareChannelCount != 24)
            {
                getGainReductionCalculator = CreateSixteenChannelGainReductionCalculator;
            }

            bool supportsWindNoiseParallelTicks = bool.Parse(dataDictionary["SupportsWindNoiseParallelTicks"]);
            bool supportsNoiseInSpeechParameters = bool.Parse(dataDictionary["SupportsNoiseInSpeechParameters"]);

            // The two creators take isPiccolo and supportsNoiseInSpeechParameters in opposite
            // positions. Both are bool, so swapping them at either call would still compile.
            var createPresetDataFunc = DataLogServicePresetFunctionCreator(supportsTinnitus, supportedLoggingEnvironmentTypes, supportsHighFrequencyDirectionality, numberOfChannels, hiddenPresetIndexes, getGainReductionCalculator, supportsWindNoiseParallelTicks, supportsNoiseInSpeechParameters, isPiccolo);
            var createAllPresetAveragePresetDataFunc = AllPresetAverageDataLogServicePresetFunctionCreator(supportsTinnitus, supportedLoggingEnvironmentTypes, supportsHighFrequencyDirectionality, numberOfChannels, getGainReductionCalculator, supportsWindNoiseParallelTicks, isPiccolo, supportsNoiseInSpeechParameters);

            // The emergency management feature only decides which service type is built; the
            // argument list is the same in both branches.
            if (context.VirtualFittingFeatures.Any(feature => feature is IEmergencyManagementFeature))
            {
                return new EmergencyManagementDataLogService(
                    basePresetIndexes,
                    hiddenPresetIndexes,
                    context.IsSimulated,
                    createPresetDataFunc,
                    createAllPresetAveragePresetDataFunc,
                    supportsSpeechUsedAsNormal,
                    supportsDerivedNormal,
                    supportsSpeechInNoiseAndNoiseCombined,
                    simulatedBatteryLifeInHours,
                    new CurrentTimeAccess(),
                    supportsAccesoryVolumePerInputTypeParameter,
                    isPiccolo,
                    globalDataParameterIdProvider,
                    createSubServicesFunc: GlobalDataSubServiceFunctionCreator(context));
            }

            return new StreamingDataLogService(
              basePresetIndexes,
              hiddenPresetIndexes,
              context.IsSimulated,
              createPresetDataFunc,
              createAllPresetAveragePresetDataFunc,
              supportsSpeechUsedAsNormal,
              supportsDerivedNormal,
              supportsSpeechInNoiseAndNoiseCombined,
              simulatedBatteryLifeInHours,
              new CurrentTimeAccess(),
              supportsAccesoryVolumePerInputTypeParameter,
              isPiccolo,
              globalDataParameterIdProvider,
              createSubServicesFunc: GlobalDataSubServiceFunctionCreator(context));
        }

        /// <summary>
        /// SupportsHiddenPresets is parsed before the Piccolo check, so the key must exist even on
        /// Piccolo, where the result is always empty. Otherwise, when the flag is enabled, mobile
        /// preset indexes come first and then auto-streaming ones. An index found in both appears
        /// twice, which the later Contains lookups tolerate.
        /// </summary>
        private static List<int> FillHiddenPresetIndexes(FittingServiceFactoryContext context, Dictionary<string, string> dataDictionary, bool isPiccolo)
        {
            var supportsHiddenPresets = bool.Parse(dataDictionary["SupportsHiddenPresets"]);

            List<int> hiddenPresetIndexes = new List<int>();

            if (isPiccolo)
            {
                return hiddenPresetIndexes;
            }

            if (supportsHiddenPresets)
            {
                hiddenPresetIndexes.AddRange(
                  context.PresetConfiguration.MobilePresets.Concat(
                    context.PresetConfiguration.AutoStreamingPresets));
            }

            return hiddenPresetIndexes;
        }

        /// <summary>
        /// Seven environment types are always included. Music is appended when a music feature
        /// exists. BinauralNoiseReduction comes next when the classification feature's first preset
        /// has a non-null binaural setting. Indexing [0] throws if that feature has no presets.
        /// </summary>
        private static IList<DataLoggingEnvironmentType> FillDataLoggingEnvironmentTypes(FittingServiceFactoryContext context)
        {
            IList<DataLoggingEnvironmentType> environmentTypes = new List<DataLoggingEnvironmentType>
            {
                DataLoggingEnvironmentType.NoiseOnly,
                DataLoggingEnvironmentType.MachineNoise,
                DataLoggingEnvironmentType.NoiseManagement,
                DataLoggingEnvironmentType.Quiet,
                DataLoggingEnvironmentType.Normal,
                DataLoggingEnvironmentType.SpeechOnly,
                DataLoggingEnvironmentType.WindNoise
            };

            if (context.VirtualFittingFeatures.OfType<IMusicFeature>().FirstOrDefault() != null)
            {
                environmentTypes.Add(DataLoggingEnvironmentType.Music);
            }

            if (context.VirtualFittingFeatures.OfType<IAdvancedEnvironmentClassificationFeature>().FirstOrDefault()?.FeaturePresets[0].IsBinauralSpeechInNoiseGainReductionEnabled != null)
            {
                environmentTypes.Add(DataLoggingEnvironmentType.BinauralNoiseReduction);
            }

            return environmentTypes;
        }

        /// <summary>
        /// Returns a delegate rather than the sub-services, so the service can call it with itself
        /// as parent. parentDataLog is not used. Each call builds a fresh list from the edge mode
        /// activation factory with the captured context.
        /// </summary>
        private static Func<IBasicDataLogService, IEnumerable<IDataLogGlobalDataSubService>> GlobalDataSubServiceFunctionCreator(FittingServiceFactoryContext context)
        {
            return (parentDataLog) =>
            {
                List<IDataLogGlobalDataSubService> globalDataSubServices = new List<IDataLogGlobalDataSubService>();

                globalDataSubServices.AddIfNotNull(EdgeModeActivationDataLogSubServiceFactory.Create(context));

                return globalDataSubServices;
            };
        }

        /// <summary>
        /// Tinnitus support is checked once here, choosing the tinnitus or the volume control
        /// position variant. The returned closure takes no preset index and passes the captured
        /// settings to the preset it builds.
        /// </summary>
        private static Func<IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> AllPresetAverageDataLogServicePresetFunctionCreator(
            bool isTinnitusSupported,
            IEnumerable<DataLoggingEnvironmentType> supportedEnvironmentTypes,
            bool supportsHighFrequencyDirectionality,
            int numberOfChannels,
            Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> getGainReductionCalculator,
            bool supportsWindNoiseParallelTicks,
            bool isPiccolo,
            bool supportsNoiseInSpeechParameters
        )
        {
            if (isTinnitusSupported)
            {
                return (parentDataLog, presetParameterIdProvider) =>
                {
                    return new AllPresetAverageTinnitusDataLogServicePreset(parentDataLog, supportedEnvironmentTypes, numberOfChannels, getGainReductionCalculator, supportsWindNoiseParallelTicks, supportsNoiseInSpeechParameters, isPiccolo, presetParameterIdProvider);
                };
            }
            else
            {
                return (parentDataLog, presetParameterIdProvider) =>
                {
                    return new AllPresetAverageVolumeControlPositionDataLogServicePreset(
                        parentDataLog,
                        supportedEnvironmentTypes, numberOfChannels,
                        getGainReductionCalculator,
                        supportsWindNoiseParallelTicks,
                        supportsNoiseInSpeechParameters,
                        isPiccolo, presetParameterIdProvider);
                };
            }
        }

        /// <summary>
        /// Same tinnitus split as above, but the returned delegate takes a preset index and marks
        /// the preset hidden when that index is in hiddenPresetIndexes. For example, hidden [4, 5]
        /// with index 5 gives isHidden true.
        /// </summary>
        private static Func<int, IBasicDataLogService, IDataLogPresetParameterIdProvider, IDataLogServicePreset> DataLogServicePresetFunctionCreator(
                    bool isTinnitusSupported,
                    IEnumerable<DataLoggingEnvironmentType> supportedEnvironmentTypes,
                    bool supportsHighFrequencyDirectionality,
                    int numberOfChannels,
                    IEnumerable<int> hiddenPresetIndexes,
                    Func<DigitalInstrumentValues, ParameterIdentifier, bool, int, int, IGainReductionCalculator> getGainReductionCalculator,
                    bool supportsWindNoiseParallelTicks,
                    bool supportsNoiseInSpeechParameters,
                    bool isPiccolo)
        {
            if (isTinnitusSupported)
            {
                return (presetIndex, parentDataLog, presetParameterIdProvider) =>
                {
                    var isHidden = hiddenPresetIndexes.Contains(presetIndex);
                    return new TinnitusDataLogServicePreset(presetIndex, parentDataLog, supportedEnvironmentTypes, supportsHighFrequencyDirectionality, numberOfChannels, isHidden, getGainReductionCalculator, supportsWindNoiseParallelTicks, supportsNoiseInSpeechParameters, isPiccolo, presetParameterIdProvider);
                };
            }

            return (presetIndex, parentDataLog, presetParameterIdProvider) =>
            {
                var isHidden = hiddenPresetIndexes.Contains(presetIndex);
                return new AverageVolumeControlPositionDataLogServicePreset(presetIndex, parentDataLog, supportedEnvironmentTypes, supportsHighFrequencyDirectionality, numberOfChannels, isHidden, getGainReductionCalculator, supportsWindNoiseParallelTicks, supportsNoiseInSpeechParameters, isPiccolo, presetParameterIdProvider);
            };
        }

        /// <summary>
        /// These wrappers have the calculator delegate's exact signature, so CreateComponent can
        /// choose between them as method groups.
        /// </summary>
        private static TwentyFourChannelGainReductionCalculator CreateTwentyFourChannelGainReductionCalculator(DigitalInstrumentValues parameterValues, ParameterIdentifier quietGainParam, bool isDataSimulated, int numberOfChannels, int presetIndex)
        {
            return new TwentyFourChannelGainReductionCalculator(parameterValues, quietGainParam, isDataSimulated, numberOfChannels, presetIndex);
        }

        private static SixteenChannelGainReductionCalculator CreateSixteenChannelGainReductionCalculator(DigitalInstrumentValues parameterValues, ParameterIdentifier quietGainParam, bool isDataSimulated, int numberOfChannels, int presetIndex)
        {
            return new SixteenChannelGainReductionCalculator(parameterValues, quietGainParam, isDataSimulated, numberOfChannels, presetIndex);
        }
    }
}
