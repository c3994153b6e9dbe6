/*
 * Builds the acoustic options feature when the feature data holds an "Acoustic Options" entry.
 * CreateComponent turns that entry into position maps for vent, earpiece, earbud, connector, tube
 * size and fit depth. It also builds a RIC receiver type map from receiver data defined in this
 * class, then passes all of them, three ID parameters and a fit type processor to the
 * AcousticOptionsFeature constructor. The firmware platform decides which receiver data, which
 * parameter identifiers and which processor class are used. The earbud map is narrowed to the
 * earbuds supported by the first enabled receiver type before the feature is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.DataAccess;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.DataAccess;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation;
using PRINOZO.VirtualFitting.Features.AcousticOptions.Implementation.FitType;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.Parameters;
using PRINOZO.Common.Logging;
using PRINOZO.TeldeLia.Parameters.ManufacturerDataArea;

namespace PRINOZO.VirtualFitting.Features.AcousticOptions.Factory
{
    public class AcousticOptionsFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Key used by both the support check and CreateComponent to find the acoustic options
        /// data, so the two must stay identical.
        /// </summary>
        private const string AcousticOptionFeatureDataKey = "Acoustic Options";

        public override Type ComponentType => typeof(IAcousticOptionsFeature);

        /// <summary>
        /// Support depends only on whether the key is present, not on what the entry contains.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            var featureFactoryContext = context.ThrowIfNull(nameof(context));
            return featureFactoryContext.FeatureDataDictionary.ContainsKey(AcousticOptionFeatureDataKey);
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            var adjustmentFactory = context.AdjustmentFactory;
            var positionMapFactory = context.PositionMapFactory;
            var pvpFactory = context.ParameterValueProviderFactory;
            // Looked up without a presence check; IsComponentSupportedFor is the method that
            // confirms this key exists.
            var acousticOptionContext = context.FeatureDataDictionary[AcousticOptionFeatureDataKey];

            // Platform flag computed once and reused for the receiver map data, the plumbing
            // provider, the three ID parameters and the choice of fit type processor.
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            // Null when the hearing aid shell code is not RIC, which is why the earbud step below
            // uses the null-conditional operator.
            var ricReceiverTypePositionMap = CreateRicReceiverTypePositionMap(context.HearingAidConfiguration, context.RepositoryContainer, positionMapFactory, context.PresetConfiguration, isPiccolo);
            var ventPositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<ModelingVent>(acousticOptionContext, "Vent", context.PresetConfiguration);
            var earpiecePositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<Earpiece>(acousticOptionContext, "EarPiece", context.PresetConfiguration);
            var earbudPositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<Earbud>(acousticOptionContext, "Earbud", context.PresetConfiguration);
            if (earbudPositionMap != null)
            {
                // Takes the first enabled receiver type, or null when there is no receiver map.
                // EnableSupportedEarbudsOnPositionMap receives that value with no adjustment.
                var ricReceiverType = ricReceiverTypePositionMap?.GetEnabledPositions().FirstOrDefault();
                AcousticOptionsFeature.EnableSupportedEarbudsOnPositionMap(ricReceiverType, earbudPositionMap, null);
            }

            var connectorPositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<BteConnector>(acousticOptionContext, "Connector", context.PresetConfiguration);
            var tubeSizePositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<TubeSize>(acousticOptionContext, "TubeSize", context.PresetConfiguration);
            var fitDepthPositionMap = positionMapFactory.CreateStringBasedPositionMapIfExists<FitDepth>(acousticOptionContext, "FitDepth", context.PresetConfiguration);

            // On Piccolo no acoustic plumbing provider is created, so the feature receives null
            // for it.
            IParameterValueProvider<uint> acousticPlumbingPvp = (isPiccolo)
                ? null
                : pvpFactory.CreateParameterValueProvider<uint>(new ParameterIdentifier("MDA_AcousticPlumbingItemID"));

            // Piccolo uses the identifiers from Mda. On other platforms the cast converts the
            // literal name to ParameterIdentifier, so both branches of the conditional have the
            // same type.
            var earbudIdParameter = isPiccolo ? Mda.EarbudId : (ParameterIdentifier)"MDA_EarbudID";
            var earpieceIdParameter = isPiccolo ? Mda.EarpieceId : (ParameterIdentifier)"MDA_EarpieceID";
            var ventIdParameter = isPiccolo ? Mda.VentId : (ParameterIdentifier)"MDA_VentID";

            var fitTypeParameterProcessor = CreateFitTypeParameterProcessor(context.ParameterValueProviderFactory, acousticOptionContext, context.FactoryOptions.AcousticOptions, isPiccolo);
            // Same key test that decides whether the fit type processor receives a noise generator
            // parameter name.
            var allowPrivateNoiseGenerator = acousticOptionContext.AdjustmentDataDictionary.ContainsKey("PrivateNoiseGeneratorLevelParameterHolder");

            return new AcousticOptionsFeature(context.HearingAidConfiguration, ricReceiverTypePositionMap, ventPositionMap, earpiecePositionMap, earbudPositionMap, connectorPositionMap, tubeSizePositionMap, fitDepthPositionMap, acousticPlumbingPvp, fitTypeParameterProcessor, adjustmentFactory, positionMapFactory, earbudIdParameter, earpieceIdParameter, ventIdParameter, allowPrivateNoiseGenerator, context.Logger);
        }

        private static IFitTypeParameterProcessor CreateFitTypeParameterProcessor(IParameterValueProviderFactory pvpFactory, FeatureData acousticOptionContext, AcousticOptionsFactoryOptions acousticOptionsFactoryOptions, bool isPiccolo)
        {
            // Only the first parameter definition of the PrivateFitTypeParameterHolder entry is
            // used. Unlike the noise generator entry below, this entry is read without a presence
            // check.
            var fitTypeParameterName = acousticOptionContext.AdjustmentDataDictionary["PrivateFitTypeParameterHolder"].PositionMapData.ParameterDefinitions[0].ParameterName;

            // Null when the feature data has no noise generator holder; the processor base class
            // then creates no noise generator provider.
            var noiseGeneratorLevelParameterName = (acousticOptionContext.AdjustmentDataDictionary.ContainsKey("PrivateNoiseGeneratorLevelParameterHolder"))
                ? acousticOptionContext.AdjustmentDataDictionary["PrivateNoiseGeneratorLevelParameterHolder"].PositionMapData.ParameterDefinitions[0].ParameterName
                : null;

            // There are three outcomes. Piccolo without RequireFbcStimulusData gets a Piccolo
            // processor with an empty noise generator name, so no noise level is managed. Piccolo
            // with that option gets the looked-up name. Every other platform gets the SSI
            // processor with the looked-up name. For example, Piccolo with the option false and
            // the holder present still yields no noise generator provider.
            return (!acousticOptionsFactoryOptions.RequireFbcStimulusData && isPiccolo)
                ? new PiccoloFitTypeParameterProcessor(pvpFactory, fitTypeParameterName, "")
                : (isPiccolo)
                    ? new PiccoloFitTypeParameterProcessor(pvpFactory, fitTypeParameterName, noiseGeneratorLevelParameterName)
                    : (IFitTypeParameterProcessor)new SSIFitTypeParameterProcessor(pvpFactory, fitTypeParameterName, noiseGeneratorLevelParameterName);
        }

        /// <summary>
        /// Returns null for any shell code other than RIC. Otherwise it builds the map from the
        /// platform's receiver data, replaces its best-position search, and then calls
        /// EnableSupportedRicReceiverTypeOnPositionMap with the configuration and the repository's
        /// receiver data provider.
        /// </summary>
        private static IPositionMap<RicReceiverType> CreateRicReceiverTypePositionMap(IHearingAidConfiguration hearingAidConfiguration, RepositoryContainer repositoryContainer, IPositionMapFactory positionMapFactory, IPresetConfiguration presetConfiguration, bool isPiccolo)
        {
            if (hearingAidConfiguration.ShellCode != ShellCode.RIC)
            {
                return null;
            }

            var ricReceiverDataProvider = repositoryContainer.GetRepository<IRicReceiverDataProvider>();
            var ricReceiverPositionmapData = (isPiccolo) ? PiccoloRicReceiverTypePositionMapData() : SSIRicReceiverTypePositionMapData();
            var ricReceiverTypePositionMap = positionMapFactory.CreateStringBasedPositionMap<RicReceiverType>(ricReceiverPositionmapData, presetConfiguration);

            //This enables support for highest value regardless whether HRO is supported or not. Override the FindBestPosition to filter out disabled items as default ric receiver type can be updated even if no ric receivers are supported.
            var ricReceiverTypeFindBestPositionFunction = new FindBestPositionFunctionBuilder<RicReceiverType>().WithEnabledItemFilteringOption(BestPositionEnabledItemFilteringOption.AllowAllItemsRegardlessOfEnabled).Build();
            // The override returns a map that replaces the local variable, so the enabling call
            // and the returned value both use the overridden map.
            ricReceiverTypePositionMap = positionMapFactory.OverrideFindBestPositionBehavior(ricReceiverTypePositionMap, ricReceiverTypeFindBestPositionFunction.FindBestPosition);

            AcousticOptionsFeature.EnableSupportedRicReceiverTypeOnPositionMap(hearingAidConfiguration, ricReceiverDataProvider, ricReceiverTypePositionMap, ricReceiverTypeAdjustment: null);
            return ricReceiverTypePositionMap;
        }

        /// <summary>
        /// Piccolo receiver data has a single int parameter, with the four receiver types written
        /// as 1 to 4, one value per position.
        /// </summary>
        private static PositionMapData PiccoloRicReceiverTypePositionMapData()
        {
            var ricReceiverTypePositionMapData = new PositionMapData
            {
                ParameterDefinitions = new List<PositionMapDataParameter>
                    {
                        new PositionMapDataParameter
                        {
                            ParameterName = "Manufacturer.RicReceiverType",
                            ParameterType = "int"
                        }
                    },
                Values = new List<PositionMapDataValue>
                    {
                        new PositionMapDataValue
                        {
                            // Each ParameterValues list has one entry per parameter definition, in
                            // the same order as the definitions.
                            Position = RicReceiverType.Stock,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_STOCK",
                            ParameterValues = new List<string> { "1" }
                        },
                        new PositionMapDataValue
                        {
                            Position = RicReceiverType.CustomAP,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_CUSTOM",
                            ParameterValues = new List<string> { "2" }
                        },
                        new PositionMapDataValue
                        {
                            Position = RicReceiverType.CustomHealthable,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_CUSTOM_HEALTHABLE",
                            ParameterValues = new List<string> { "3" }
                        },
                        new PositionMapDataValue
                        {
                            Position = RicReceiverType.StockWithMic,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_STOCK_WITH_MIC",
                            ParameterValues = new List<string> { "4" }
                        },
                    }
            };

            return ricReceiverTypePositionMapData;
        }

        /// <summary>
        /// SSI receiver data has two parameters, the receiver type number and a heart rate flag,
        /// and three positions; it has no StockWithMic position.
        /// </summary>
        private static PositionMapData SSIRicReceiverTypePositionMapData()
        {
            var ricReceiverTypePositionMapData = new PositionMapData
            {
                ParameterDefinitions = new List<PositionMapDataParameter>
                    {
                        new PositionMapDataParameter
                        {
                            ParameterName = "MDA_RICReceiverType",
                            ParameterType = "int"
                        },
                        new PositionMapDataParameter
                        {
                            ParameterName = "MDA_IsHeartRateReceiver",
                            ParameterType = "bool"
                        }
                    },
                Values = new List<PositionMapDataValue>
                    {
                        new PositionMapDataValue
                        {
                            // For example, CustomAP and CustomHealthable both write 2 to
                            // MDA_RICReceiverType and differ only in MDA_IsHeartRateReceiver,
                            // false versus true.
                            Position = RicReceiverType.Stock,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_STOCK",
                            ParameterValues = new List<string> { "1", "false" }
                        },
                        new PositionMapDataValue
                        {
                            Position = RicReceiverType.CustomAP,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_CUSTOM",
                            ParameterValues = new List<string> { "2", "false" }
                        },
                        new PositionMapDataValue
                        {
                            Position = RicReceiverType.CustomHealthable,
                            LabelStringKey = "FEATURE_ACOUSTIC_OPTIONS_RIC_RECEIVER_CUSTOM_HEALTHABLE",
                            ParameterValues = new List<string> { "2", "true" }
                        }
                    }
            };

            return ricReceiverTypePositionMapData;
        }
    }
}
