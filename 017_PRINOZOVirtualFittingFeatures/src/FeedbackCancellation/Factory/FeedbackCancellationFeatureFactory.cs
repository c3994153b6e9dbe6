/*
 * Offers the feedback cancellation feature only when the feature data holds the "Feedback
 * Canceller" entry. CreateComponent then builds one preset object per product preset and wraps
 * them all in the feature. The capability flag, platform flag and parameter identifier provider
 * are computed once and shared by every preset. The maximum stable gain flags come last. They
 * depend on whether the parameter access holds the identifiers the provider names for this
 * firmware configuration.
 */
using System;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.VirtualFitting.Features.FeedbackCancellation.Implementation;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;

namespace PRINOZO.VirtualFitting.Features.FeedbackCancellation.Factory
{
    /// <summary>
    /// Builds the feedback cancellation feature from its feature data: per preset the mode and, where the data holds
    /// them, the sensitivity, mid-frequency management and motion adaptation maps (keys named as the preset names its
    /// adjustments). The FBC-enable column is the mode map's parameter whose name ends in "Enable"; the maximum stable
    /// gain curves are read where the product's parameters hold them.
    /// </summary>
    public class FeedbackCancellationFeatureFactory : FeatureFactory
    {
        public const string FeedbackCancellationFeatureDataKey = "Feedback Canceller";
        private const string FeedbackCancellationModeAdjustmentKey = "FeedbackCancellationMode";
        private const string FeedbackCancellationSensitivityAdjustmentKey = "FeedbackCancellationSensitivity";
        private const string MidFrequencyManagementEnabledAdjustmentKey = "MidFrequencyManagementEnabled";
        private const string MotionAdaptationEnabledAdjustmentKey = "MotionAdaptationEnabled";
        private const string CanSetLowSensitivityForNonMusicCapabilityKey = "CanSetLowSensitivityForNonMusic";

        public override Type ComponentType => typeof(IFeedbackCancellationFeature);

        /// <summary>
        /// A null context or a null feature data dictionary answers false instead of throwing.
        /// </summary>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            return context?.FeatureDataDictionary?.ContainsKey(FeedbackCancellationFeatureDataKey) ?? false;
        }

        public override object CreateComponent(FeatureFactoryContext context)
        {
            context.ThrowIfNull(nameof(context));

            // The indexer expects the entry to exist, which IsComponentSupportedFor checks, so
            // CreateComponent should run only after it answers true.
            var featureData = context.FeatureDataDictionary[FeedbackCancellationFeatureDataKey];
            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();
            var parameterIdentifierProvider = new FeedbackCancellationFeatureParameterIdentifierProvider(context.FirmwareConfigurationVersion);
            // Only a value equal to "True" in any letter case turns this on. "true" or "TRUE"
            // gives true, while "1", a missing key or missing capabilities give false.
            var canSetLowSensitivityForNonMusic = featureData.Capabilities != null
                && featureData.Capabilities.TryGetValue(CanSetLowSensitivityForNonMusicCapabilityKey, out var canSetLowSensitivity)
                && string.Equals(canSetLowSensitivity, bool.TrueString, StringComparison.OrdinalIgnoreCase);

            var featurePresets = context.PresetConfiguration.ProductPresets.Select(presetIndex =>
            {
                // The mode map is always created; the sensitivity, mid-frequency management and
                // motion adaptation maps use the IfExists variants.
                var modePositionMap = context.PositionMapFactory.CreateStringBasedPositionMap<FeedbackCancellationMode>(featureData, FeedbackCancellationModeAdjustmentKey, context.PresetConfiguration, presetIndex);
                // Null names are skipped and case is ignored. "FbcEnable" matches but "EnableFbc"
                // does not, and with no match the preset gets null.
                var fbcEnableParameterIdentifier = modePositionMap.ParameterIdentifiers.FirstOrDefault(p => p.Name?.EndsWith("Enable", StringComparison.OrdinalIgnoreCase) == true);

                // The cast makes Select yield the interface type, so the list holds
                // IFeedbackCancellationFeaturePreset items.
                return (IFeedbackCancellationFeaturePreset)new FeedbackCancellationFeaturePreset(
                    presetIndex,
                    modePositionMap,
                    context.PositionMapFactory.CreateStringBasedPositionMapIfExists<FeedbackCancellationSensitivity>(featureData, FeedbackCancellationSensitivityAdjustmentKey, context.PresetConfiguration, presetIndex),
                    context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, MidFrequencyManagementEnabledAdjustmentKey, context.PresetConfiguration, presetIndex),
                    context.PositionMapFactory.CreateNonStringBasedPositionMapIfExists<bool>(featureData, MotionAdaptationEnabledAdjustmentKey, context.PresetConfiguration, presetIndex),
                    context.AdjustmentFactory,
                    context.PositionMapFactory,
                    context.HearingAidConfiguration,
                    fbcEnableParameterIdentifier,
                    canSetLowSensitivityForNonMusic,
                    isPiccolo,
                    context.Logger);
            }).ToList();

            var parameterAccess = context.ParameterPropertyAndQuantizationAccess;
            // Each flag is true only when parameter access exists and contains the identifier; a
            // null parameter access makes both false.
            var includeMaxStableGainParameters = parameterAccess?.Contains(parameterIdentifierProvider.FbcMaxStableGainOmniOn) == true;
            var includeMaxStableGainHighFrequencyParameters = parameterAccess?.Contains(parameterIdentifierProvider.FbcMaxStableGainHighFrequencyDirectionalOn) == true;

            return new FeedbackCancellationFeature(featurePresets, context.ParameterValueProviderFactory, includeMaxStableGainParameters,
                includeMaxStableGainHighFrequencyParameters, parameterIdentifierProvider, context.Logger);
        }
    }
}
