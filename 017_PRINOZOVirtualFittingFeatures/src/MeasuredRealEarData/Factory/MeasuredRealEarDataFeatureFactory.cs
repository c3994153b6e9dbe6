/*
 * Builds the measured real ear data feature and allows it only on Piccolo firmware platforms for
 * devices that are not CROS receivers. CreateComponent looks up this feature's data under a fixed
 * key. From its capabilities it reads the supported acoustic model optimization type as an
 * integer, and from its adjustment data it resolves parameter identifiers for the inward
 * microphone gains and for five real ear modeling placeholders. The optimization type selects
 * which optimization sub-feature is built, and only V3 receives the inward microphone identifiers.
 * Every part, any of which may be null, is then handed to MeasuredRealEarDataFeature together with
 * an auto real ear measurement tool sub-feature.
 */
namespace PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Factory
{
    using PRINOZO.Common.ComponentFramework.Data;
    using PRINOZO.Common.Definition.FirmwareStructures;
    using PRINOZO.VirtualFitting.Features.Framework;
    using PRINOZO.VirtualFitting.Features.Framework.Data;
    using PRINOZO.VirtualFitting.Features.MeasuredRealEarData.Implementation;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class MeasuredRealEarDataFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// Key for the feature data entry in the context's dictionary; the remaining keys below
        /// name entries inside that entry's capabilities and adjustment data.
        /// </summary>
        public const string MeasuredRealEarDataFeatureDataKey = "Measured Real Ear Data";
        private const string SupportedAMOTypeCapabilityKey = "SupportedAMOType";
        private const string RealEarCouplerDifferenceParameterPlaceholderKey = "RealEarCouplerDifferenceParameterPlaceholder";
        private const string RealEarUnaidedGainParameterPlaceholderKey = "RealEarUnaidedGainParameterPlaceholder";
        private const string ResidualCavityCorrectionParameterPlaceholderKey = "ResidualCavityCorrectionParameterPlaceholder";
        private const string VentInParameterPlaceholderKey = "VentInParameterPlaceholder";
        private const string VentOutParameterPlaceholderKey = "VentOutParameterPlaceholder";
        private const string PrivateInwardMicAmpGainParameterPlaceholderKey = "PrivateInwardMicAmpGainParameterPlaceholder";
        private const string PrivateInwardMicDecimationFilterGainParameterPlaceholderKey = "PrivateInwardMicDecimationFilterGainParameterPlaceholder";

        public override Type ComponentType => typeof(IMeasuredRealEarDataFeature);

        public override object CreateComponent(FeatureFactoryContext context)
        {
            // These defaults stay when the feature data or the capability is missing: the type
            // stays None and no optimization sub-feature is built.
            string acousticModelOptimizationTypeValue = null;
            var acousticModelOptimizationType = AcousticModelOptimizationType.None;
            IAcousticModelOptimizationSubFeature acousticModelOptimizationSubFeature = null;
            if (context.FeatureDataDictionary.TryGetValue(MeasuredRealEarDataFeatureDataKey, out FeatureData featureData))
            {
                // The null-conditional chain yields false if featureData or its Capabilities is
                // null. The string is parsed as an integer with the invariant culture, so "3"
                // becomes the enum member whose underlying value is 3. A non-numeric string
                // throws, and no check is made that the number matches a defined member.
                if (featureData?.Capabilities?.TryGetValue(SupportedAMOTypeCapabilityKey, out acousticModelOptimizationTypeValue) ?? false)
                {
                    acousticModelOptimizationType = (AcousticModelOptimizationType)Convert.ToInt32(acousticModelOptimizationTypeValue, CultureInfo.InvariantCulture);
                }

                // This stays null unless both inward microphone keys are present; in that case V3
                // receives null.
                IInwardMicGainParameterIdentifierProvider inwardMicGainParameterIdentifierProvider = null;

                if (featureData.AdjustmentDataDictionary != null &&
                    featureData.AdjustmentDataDictionary.TryGetValue(PrivateInwardMicAmpGainParameterPlaceholderKey, out AdjustmentData privateInwardMicAmpGainAdjustmentValue) &&
                    featureData.AdjustmentDataDictionary.TryGetValue(PrivateInwardMicDecimationFilterGainParameterPlaceholderKey, out AdjustmentData privateInwardMicDecimationFilterGainAdjustmentValue))
                {
                    // Only the first parameter definition of each adjustment entry is used, turned
                    // into a single identifier with no applicable preset.
                    var privateInwardMicAmpGain = privateInwardMicAmpGainAdjustmentValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();
                    var privateInwardMicDecimationFilterGain = privateInwardMicDecimationFilterGainAdjustmentValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();
                    inwardMicGainParameterIdentifierProvider = new InwardMicGainParameterIdentifierProvider(privateInwardMicAmpGain, privateInwardMicDecimationFilterGain);
                }

                // None, or any value without a case, leaves the sub-feature null.
                switch (acousticModelOptimizationType)
                {
                    case AcousticModelOptimizationType.AcousticModelOptimizationV1:
                        acousticModelOptimizationSubFeature = new AcousticModelOptimizationV1SubFeature(context.ParameterValueProviderFactory);
                        break;
                    case AcousticModelOptimizationType.AcousticModelOptimizationV2:
                        acousticModelOptimizationSubFeature = new AcousticModelOptimizationV2SubFeature(context.ParameterValueProviderFactory);
                        break;
                    case AcousticModelOptimizationType.AcousticModelOptimizationV3:
                        acousticModelOptimizationSubFeature = new AcousticModelOptimizationV3SubFeature(context.ParameterValueProviderFactory, inwardMicGainParameterIdentifierProvider);
                        break;
                }
            }

            // If any of the five modeling keys is missing, these defaults remain: no modeling
            // identifier provider, and a minimum and maximum of 0.
            IRealEarModelingParameterIdentifierProvider realEarRealEarModelingParameterIdentifierProvider = null;
            double minimumValue = 0;
            double maximumValue = 0;

            // The null-conditional is needed here because featureData is null when the feature
            // data key was not found.
            if (featureData?.AdjustmentDataDictionary != null &&
                featureData.AdjustmentDataDictionary.TryGetValue(RealEarCouplerDifferenceParameterPlaceholderKey, out AdjustmentData realEarCouplerDifferenceValue) &&
                featureData.AdjustmentDataDictionary.TryGetValue(RealEarUnaidedGainParameterPlaceholderKey, out AdjustmentData realEarUnaidedGainValue) &&
                featureData.AdjustmentDataDictionary.TryGetValue(ResidualCavityCorrectionParameterPlaceholderKey, out AdjustmentData residualCavityCorrectionValue) &&
                featureData.AdjustmentDataDictionary.TryGetValue(VentInParameterPlaceholderKey, out AdjustmentData ventInValue) &&
                featureData.AdjustmentDataDictionary.TryGetValue(VentOutParameterPlaceholderKey, out AdjustmentData ventOutValue))
            {
                var realEarCouplerDifference = realEarCouplerDifferenceValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();
                var realEarUnaidedGain = realEarUnaidedGainValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();
                var residualCavityCorrection = residualCavityCorrectionValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();
                var ventIn = ventInValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();
                var ventOut = ventOutValue.PositionMapData.ParameterDefinitions[0].CreateSingleParameterIdentifierWithNoApplicablePreset();

                // Both limits come from the coupler difference parameter alone. A missing minimum
                // or maximum throws InvalidOperationException instead of falling back to 0.
                if (!context.ParameterPropertyAndQuantizationAccess.TryGetMinValue<IReadOnlyList<double>>(realEarCouplerDifference, out var realEarCouplerDifferenceValues))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Could not find minimum values for {realEarCouplerDifference}"));
                }

                if (!context.ParameterPropertyAndQuantizationAccess.TryGetMaxValue<IReadOnlyList<double>>(realEarCouplerDifference, out var realEarCouplerDifferenceValues2))
                {
                    throw new InvalidOperationException(FormattableString.Invariant($"Could not find maximum values for {realEarCouplerDifference}"));
                }

                // Only the first element of each list is kept. For example, a minimum list of {-5,
                // -3} yields -5; an empty list makes First() throw.
                minimumValue = realEarCouplerDifferenceValues.First();
                maximumValue = realEarCouplerDifferenceValues2.First();
                realEarRealEarModelingParameterIdentifierProvider = new RealEarModelingParameterIdentifierProvider(realEarCouplerDifference, realEarUnaidedGain, residualCavityCorrection, ventIn, ventOut);
            }

            // The auto measurement tool sub-feature is always created, whatever the feature data
            // held.
            return new MeasuredRealEarDataFeature(
                new AutoRealEarMeasurementToolDataSubFeature(context.ParameterValueProviderFactory, context.Logger),
                acousticModelOptimizationSubFeature,
                acousticModelOptimizationType,
                realEarRealEarModelingParameterIdentifierProvider,
                context.ParameterValueProviderFactory,
                minimumValue,
                maximumValue
            );
        }

        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Both conditions must hold: a Piccolo platform, and a CROS device type other than
            // receiver.
            return context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo() && context.HearingAidConfiguration.CrosDeviceType != CrosDeviceType.CrosReceiver;
        }
    }
}
