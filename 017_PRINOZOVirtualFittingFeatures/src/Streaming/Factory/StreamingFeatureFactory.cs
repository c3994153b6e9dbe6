/*
 * Builds the streaming feature on Piccolo firmware platforms that have Streaming feature data. It
 * makes one preset object per product preset, each with an optional preset equalizer gain
 * provider. A dedicated streaming MECO entry adds MECO controls, assembled from quantization
 * limits, matrix limits and MECO position map prototypes. A global equalizer helper is added only
 * when both the MECO entry and the global equalizer entry exist. Missing or mismatched limit data
 * throws InvalidOperationException during creation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.ComponentFramework.Utils;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.Meco.Factory;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;
using PRINOZO.VirtualFitting.Features.Streaming.Implementation;
using PRINOZO.VirtualFitting.Features.Meco;

namespace PRINOZO.VirtualFitting.Features.Streaming.Factory
{
    /// <summary>
    /// Streaming feature factory
    /// </summary>
    public class StreamingFeatureFactory : FeatureFactory
    {
        #region Public Constants
        /// <summary>
        /// The feature > Data key.
        /// </summary>
        public const string StreamingFeatureDataKey = "Streaming";
        #endregion

        #region Non-Public Constants
        /// <summary>
        /// Only the presence of this adjustment key is tested; its data is never read here.
        /// </summary>
        private const string StreamingMecoKey = "DedicatedStreamingMeco";
        /// <summary>
        /// Equalizer key for <see cref="StreamingFeatureFactory"/>.
        /// </summary>
        public const string PresetEqualizerKey = "PresetStreamingEqualizerGain";

        /// <summary>
        /// Global Equalizer key for <see cref="StreamingFeatureFactory"/>.
        /// </summary>
        public const string GlobalEqualizerKey = "GlobalStreamingEqualizerGain";
        #endregion

        #region FeatureFactory Overrides

        /// <inheritdoc />
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Short-circuit: the feature data lookup runs only on Piccolo platforms.
            return context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() &&
                   context.FeatureDataDictionary.TryGetValue(StreamingFeatureDataKey, out _);
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(IStreamingFeature);

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Maintainability", "CA1502: Avoid excessive complexity", Justification = "Component creation is a complex task, but is easier to understand when all is in this on place.")]
        public override object CreateComponent(FeatureFactoryContext context)
        {
            // Snapshot of preset numbers; position i in this list matches position i in the
            // presets array.
            IReadOnlyList<int> presetList = context!.PresetConfiguration.ProductPresets.ToList();

            IStreamingFeaturePreset[] presets = new IStreamingFeaturePreset[presetList.Count];
            FeatureData streamingFeatureData = context.FeatureDataDictionary[StreamingFeatureDataKey];
            // These stay null when their adjustment keys are absent, and StreamingFeature then
            // receives null.
            IMecoControls streamingMecoControls = null;

            #region Types below here needed for equalizer adjustments

            IStreamingEqualizerHelper equalizerHelper = null;
            IParameterValueProvider<IReadOnlyList<double>> globalEqualizerGainPvp = null;

            #endregion

            for (int i = 0; i < presetList.Count; i++)
            {
                IParameterValueProvider<IReadOnlyList<double>> presetEqualizerGainPvp = null;
                // The same lookup is repeated for every preset, so either every preset gets a gain
                // provider or none does.
                if (streamingFeatureData.AdjustmentDataDictionary.TryGetValue(PresetEqualizerKey, out AdjustmentData gainAdjustmentData))
                {
                    PositionMapDataParameter firstParameter = gainAdjustmentData.PositionMapData?.ParameterDefinitions?.FirstOrDefault();
                    // One parameter definition is specialized per preset number. Presets [0, 1, 3]
                    // yield three identifiers built for 0, 1 and 3.
                    ParameterIdentifier presetEqualizerGainParameterIdentifier = firstParameter.CreateParameterIdentifierForPresetAdjustment(presetList[i]);
                    presetEqualizerGainPvp = context.ParameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(presetEqualizerGainParameterIdentifier);
                }

                // presetEqualizerGainPvp is null here when PresetEqualizerKey is absent.
                presets[i] = new StreamingFeaturePreset(presetList[i], presetEqualizerGainPvp);
            }

            if (streamingFeatureData.AdjustmentDataDictionary.TryGetValue(StreamingMecoKey, out var _))
            {
                streamingMecoControls = GetStreamingMecoControls(context);

                // Nested inside the MECO branch, so a global equalizer entry without the dedicated
                // MECO key is ignored.
                if (streamingFeatureData.AdjustmentDataDictionary.TryGetValue(GlobalEqualizerKey, out AdjustmentData globalEqualizerAdjustmentData))
                {
                    PositionMapDataParameter firstGlobalParameter = globalEqualizerAdjustmentData.PositionMapData?.ParameterDefinitions?.FirstOrDefault();
                    // Parsed directly without a preset number, giving one identifier shared by the
                    // whole feature.
                    ParameterIdentifier globalParameterEqualizerGainParameterIdentifier = ParameterIdentifier.Parse(firstGlobalParameter!.ParameterName);
                    globalEqualizerGainPvp = context.ParameterValueProviderFactory.CreateParameterValueProvider<IReadOnlyList<double>>(globalParameterEqualizerGainParameterIdentifier);
                    // The helper needs both the MECO controls and the global gain provider, which
                    // is why it is created only in this branch.
                    equalizerHelper = new StreamingEqualizerHelper(streamingMecoControls, globalEqualizerGainPvp);
                }
            }

            return new StreamingFeature(presets, streamingMecoControls, equalizerHelper, globalEqualizerGainPvp);
        }
        #endregion

        #region Non-Public Methods
        private IMecoControls GetStreamingMecoControls(FeatureFactoryContext context)
        {
            MecoFeatureParameterIdentifierProvider mecoParameterIdProvider = new MecoFeatureParameterIdentifierProvider(context.FirmwareConfigurationVersion);
            var streamingMecoParameterIdProvider = new StreamingMecoParameterIdentifierProvider();

            var matrixParameterProvider = context.RepositoryContainer.GetRepository<IMatrixDefiningParameterValuesProvider>();

            // Minimum and maximum values of the OCL threshold parameter serve as the overall gain
            // limits; a missing value throws before anything else is built.
            if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue(mecoParameterIdProvider.OclThresholdParameter, out IReadOnlyList<double> overallMinimumGainLimits))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Could not find minimum values for {mecoParameterIdProvider.OclThresholdParameter}"));
            }

            if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue(mecoParameterIdProvider.OclThresholdParameter, out IReadOnlyList<double> overallMaximumGainLimits))
            {
                throw new InvalidOperationException(FormattableString.Invariant($"Could not find maximum values for {mecoParameterIdProvider.OclThresholdParameter}"));
            }

            // One step size is shared by both position map prototypes and the controls, so their
            // grids line up.
            int positionMapStepSize = context.FactoryOptions.Meco.GetPositionMapStepSize();

            IPositionMap<int> gainPositionMapPrototype = MecoFeatureFactory.CreatePositionMapPrototypeForGainAdjustment(context.FeatureDataDictionary, positionMapStepSize);
            IPositionMap<int> maxOutputPositionMapPrototype = MecoFeatureFactory.CreatePositionMapPrototypeForMaxOutputAdjustment(context.FeatureDataDictionary, positionMapStepSize);

            // Requires exactly one value per position item and a double as every item's first
            // value; otherwise it throws.
            if (gainPositionMapPrototype.NumberOfValuesPerItem != 1 || !gainPositionMapPrototype.OrderedPositionItems.All(item => item.ParameterValues.First() is double))
            {
                throw new InvalidOperationException("Gain position map must have only one value per item, all of which should be of type double");
            }

            var gainAndMaxOutputAdjustmentCreationHelper = new MecoFeaturePresetGainAndMaxOutputAdjustmentCreationHelper(true);

            // Limits specific to the current hearing aid configuration and firmware version, read
            // from the matrix repository.
            IReadOnlyList<double> maximumGainLimitsForCurrentConfiguration =
                matrixParameterProvider.GetMaximumMecoGainParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion);

            IReadOnlyList<double> maximumMaxOutputLimitsForCurrentConfiguration =
                matrixParameterProvider.GetMaximumMaxOutputParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion);

            // These count checks run before construction, so StreamingMecoControls is not built
            // from lists whose compared counts differ.
            if (overallMinimumGainLimits.Count != maximumMaxOutputLimitsForCurrentConfiguration.Count)
            {
                throw new InvalidOperationException("Must have the same number of minimum and maximum values for MaxOutput parameters");
            }

            if (overallMinimumGainLimits.Count != overallMaximumGainLimits.Count)
            {
                throw new InvalidOperationException("Must have the same number of minimum and maximum values for MaxOutput parameters");
            }

            // ParameterPropertyAndQuantizationAccess fills two constructor parameters.
            return new StreamingMecoControls(
                context.ChannelConfiguration,
                context.ModelInputCollection,
                positionMapStepSize,
                context.FactoryOptions.Meco.GetDefaultMaximumCompressionRatio(),
                gainPositionMapPrototype,
                maximumGainLimitsForCurrentConfiguration,
                maxOutputPositionMapPrototype,
                overallMinimumGainLimits,
                overallMaximumGainLimits,
                maximumMaxOutputLimitsForCurrentConfiguration,
                context.ParameterValueProviderFactory,
                context.AdjustmentFactory,
                context.ParameterPropertyAndQuantizationAccess,
                context.ParameterPropertyAndQuantizationAccess,
                streamingMecoParameterIdProvider,
                context.Logger,
                gainAndMaxOutputAdjustmentCreationHelper);
        }
        #endregion
    }
}
