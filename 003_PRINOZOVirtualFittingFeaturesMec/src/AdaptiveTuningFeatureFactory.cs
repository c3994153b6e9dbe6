using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.TeldeLia.DataAccess;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.FrequencyTranslation.Factory;
using PRINOZO.VirtualFitting.Features.Meco.Implementation;

namespace PRINOZO.VirtualFitting.Features.Meco.Factory
{
    /// <summary>
    /// Creates the adaptive tuning feature from the "Adaptive Tuning" feature data: the mode and always-on maps, and
    /// the offset parameter names as the "#" parameters of its private parameter adjustment (three for the older
    /// platform, six for Piccolo), read as the frequency translation factory reads its edge mode names. The offsets'
    /// defaults are the product's factory settings and their limits the offset parameter's own minimum and maximum
    /// (no limit where the parameter properties hold none). Without the names no feature is made.
    /// </summary>
    public class AdaptiveTuningFeatureFactory : FeatureFactory
    {
        private const string AdaptiveTuningModeAdjustmentKey = "AdaptiveTuningMode";
        private const string AlwaysOnAdaptiveTuningAdjustmentKey = "AlwaysOnAdaptiveTuning";
        private const string PrivateAdaptiveTuningParametersKey = "PrivateAdaptiveTuningParameters";

        public override Type ComponentType => typeof(IAdaptiveTuningFeature);

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            if (context?.FeatureDataDictionary == null || !context.FeatureDataDictionary.TryGetValue(AdaptiveTuning.FeatureDataKey, out var featureData))
            {
                return false;
            }

            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            return FrequencyTranslationFeatureFactory.GetParameterNames(featureData, PrivateAdaptiveTuningParametersKey).Count == (isPiccolo ? 6 : 3);
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            var featureData = context.FeatureDataDictionary[AdaptiveTuning.FeatureDataKey];
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            var names = FrequencyTranslationFeatureFactory.GetParameterNames(featureData, PrivateAdaptiveTuningParametersKey);
            IMecoAdaptiveTuningParameterIdentifierProvider identifierProvider = isPiccolo
                ? new MecoAdaptiveTuningParameterIdentifierProviderPiccolo(names[0], names[1], names[2], names[3], names[4], names[5])
                : new MecoAdaptiveTuningParameterIdentifierProviderSsi(names[0], names[1], names[2]);

            IDictionary<ParameterIdentifier, object> defaultParameters = context.RepositoryContainer?.GetRepository<IParameterSetProvider>()?
                .GetFactorySettingParameterValues(context.HearingAidConfiguration, context.FirmwareConfigurationVersion, 0)?.AnchoredInstrumentValues;

            var offsetParameter = identifierProvider.GetOffsetGainAtThresholdKneepoint1Parameter(AdaptiveTuningEnvironment.Omni.AsString(isPiccolo));
            var parameterAccess = context.ParameterPropertyAndQuantizationAccess;
            var maxOffset = parameterAccess != null && parameterAccess.TryGetMaxValue<double>(offsetParameter, out var max) ? max : double.MaxValue;
            var minOffset = parameterAccess != null && parameterAccess.TryGetMinValue<double>(offsetParameter, out var min) ? min : double.MinValue;

            var parametersAccessor = new AdaptiveTuningParametersAccessor(context.ParameterValueProviderFactory, defaultParameters, identifierProvider, isPiccolo,
                maxOffset, minOffset, AdaptiveTuning.GetAdaptiveTuningVersion(context));

            return new AdaptiveTuningFeature(
                context.PositionMapFactory.CreateStringBasedPositionMapIfExists<AdaptiveTuningMode>(featureData, AdaptiveTuningModeAdjustmentKey, context.PresetConfiguration),
                context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, AlwaysOnAdaptiveTuningAdjustmentKey, context.PresetConfiguration),
                parametersAccessor,
                context.ChannelConfiguration,
                context.AdjustmentFactory,
                context.Logger,
                context.FactoryOptions.AdaptiveTuning?.SkipUpdatingAdaptiveTuningValues ?? false);
        }
    }
}
