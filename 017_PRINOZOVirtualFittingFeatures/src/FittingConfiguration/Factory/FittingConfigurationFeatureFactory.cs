using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.Framework;
using PRINOZO.VirtualFitting.Features.Framework.Data;
using PRINOZO.VirtualFitting.Features.Framework.ParameterValueProviders;
using PRINOZO.VirtualFitting.Features.Framework.PositionMaps;
using PRINOZO.VirtualFitting.Features.FittingConfiguration.Implementation;

namespace PRINOZO.VirtualFitting.Features.FittingConfiguration.Factory
{
    /// <summary>
    /// Feature factory for the <see cref="IFittingConfigurationFeature"/>.
    /// </summary>
    public class FittingConfigurationFeatureFactory : FeatureFactory
    {
        /// <summary>
        /// The fitting configuration feature data dictionary key.
        /// </summary>
        private const string FittingConfigurationFeatureDataKey = "Fitting Configuration";

        /// <summary>
        /// The PrivateFittingMdaFlags adjustment key.
        /// </summary>
        private const string PrivateFittingMdaFlagsAdjustmentKey = "PrivateFittingMdaFlags";

        /// <summary>
        /// The PrivateAudiologyMdaFlags adjustment key.
        /// </summary>
        private const string PrivateAudiologyMdaFlagsAdjustmentKey = "PrivateAudiologyMdaFlags";

        /// <summary>
        /// The fitting formula adjustment key.
        /// </summary>
        private const string FittingFormulaAdjustmentKey = "FittingFormula";

        /// <summary>
        /// The side adjustment key.
        /// </summary>
        private const string SideAdjustmentKey = "Side";

        /// <summary>
        /// The SCIF enabled key.
        /// </summary>
        private const string IsScifEnabledAdjustmentKey = "IsScifEnabled";

        /// <summary>
        /// The Fast Pair enabled key.
        /// </summary>
        private const string IsFastPairEnabledAdjustmentKey = "IsFastPairEnabled";

        /// <summary>
        /// The patient BLE blocked key.
        /// </summary>
        private const string IsPatientBleBlockedAdjustmentKey = "IsPatientBleBlocked";

        /// <summary>
        /// The hearing aid ID adjustment key.
        /// </summary>
        private const string HearingAidIdAdjustmentKey = "HearingAidId";

        /// <summary>
        /// The other hearing aid ID adjustment key.
        /// </summary>
        private const string OtherHearingAidIdAdjustmentKey = "OtherHearingAidId";

        /// <summary>
        /// The Bluetooth address adjustment key.
        /// </summary>
        private const string BluetoothAddressAdjustmentKey = "BluetoothAddress";

        /// <summary>
        /// The other Bluetooth address adjustment key.
        /// </summary>
        private const string OtherBluetoothAddressAdjustmentKey = "OtherBluetoothAddress";

        /// <summary>
        /// The device ID adjustment key.
        /// </summary>
        private const string NearFieldMagneticInductionDeviceIdAdjustmentKey = "NearFieldMagneticInductionDeviceId";

        /// <summary>
        /// The paired device ID adjustment key.
        /// </summary>
        private const string NearFieldMagneticInductionPairedDeviceIdAdjustmentKey = "NearFieldMagneticInductionPairedDeviceId";

        /// <summary>
        /// The brand capability key.
        /// </summary>
        private const string FastPairBrandCapabilitiesKey = "FastPairBrand";

        /// <summary>
        /// The untranslated marketing series capability key.
        /// </summary>
        private const string UntranslatedZenrovioMarketingSeriesCapabilitiesKey = "UntranslatedZenrovioMarketingSeries";

        /// <inheritdoc/>
        public override bool IsComponentSupportedFor(FeatureFactoryContext context)
        {
            // Support depends only on the presence of the feature data entry. CreateComponent
            // indexes that same key directly.
            return context.FeatureDataDictionary.ContainsKey(FittingConfigurationFeatureDataKey);
        }

        /// <inheritdoc/>
        public override System.Type ComponentType => typeof(IFittingConfigurationFeature);

        /// <inheritdoc />
        public override object CreateComponent(FeatureFactoryContext context)
        {
            var adjustmentFactory = context.AdjustmentFactory;
            var positionMapFactory = context.PositionMapFactory;
            var parameterValueProviderFactory = context.ParameterValueProviderFactory;
            var fittingConfigurationContext = context.FeatureDataDictionary[FittingConfigurationFeatureDataKey];

            // A CROS fitting is decided by the device type of the hearing aid configuration, not
            // by the feature data.
            var isCrosFitting = context.HearingAidConfiguration.CrosDeviceType.IsPartOfCrosSystem();
            // The side map is created unconditionally, so the Side adjustment is expected in every
            // supported context, including the restricted mode.
            var sidePositionMap = positionMapFactory.CreateStringBasedPositionMap<HearingAidSide>(fittingConfigurationContext, SideAdjustmentKey, context.PresetConfiguration);

            var isPiccolo = context.FirmwareConfigurationVersion.FirmwarePlatform.IsPiccolo();

            IPositionMap<FittingFormulaName> fittingFormulaPositionMap = null;
            IPositionMap<bool> isScifEnabledPositionMap = null;
            IPositionMap<bool> isPatientBleBlocked = null;
            List<string> privateFittingMdaFlags = null;
            IParameterValueProvider<string> serialNumberParameterValueProvider = null;
            WirelessConfiguration wirelessConfiguration = null;
            IFittingConfigurationParameterProvider fittingConfigurationParameterProvider = null;
            IParameterValueProvider<string> hearingAidIdParameterValueProvider = null;
            IReadOnlyList<IParameterValueProvider<object>> hybridIdParameterValueProviders = null;
            IParameterValueProvider<System.Collections.Generic.List<byte>> fastPairAntiSpoofingPrivateKeyParameterValueProvider = null;
            IParameterValueProvider<int> fastPairModelIdParamValueProvider = null;
            IParameterValueProvider<bool> fastPairFeatureEnabledParamValueProvider = null;
            Brand fastPairBrand = null;
            string untranslatedZenrovioMarketingSeries = string.Empty;
            // Fast-pair brand and marketing series come from capabilities, not adjustments. When
            // absent, they stay null and empty respectively.
            if (fittingConfigurationContext.Capabilities.ContainsKey(FastPairBrandCapabilitiesKey))
            {
                fastPairBrand = new Brand(fittingConfigurationContext.Capabilities[FastPairBrandCapabilitiesKey]);
            }

            if (fittingConfigurationContext.Capabilities.ContainsKey(UntranslatedZenrovioMarketingSeriesCapabilitiesKey))
            {
                untranslatedZenrovioMarketingSeries = fittingConfigurationContext.Capabilities[UntranslatedZenrovioMarketingSeriesCapabilitiesKey];
            }

            // This must run before CreateWirelessIdentity and the serial number provider. Both
            // reuse this same provider instance, and it may be null if the HearingAidId adjustment
            // has no parameter definition.
            hearingAidIdParameterValueProvider = GetHearingAidNameParameterValueProvider(parameterValueProviderFactory, fittingConfigurationContext, HearingAidIdAdjustmentKey, ParameterPermission.ReadOnly);
            // The last argument is the inverse of OnlyUseSideWirelessAndScifAdjustments. It
            // decides whether the paired aid's wireless identity may be read as well as written.
            wirelessConfiguration = CreateWirelessIdentity(parameterValueProviderFactory, fittingConfigurationContext, isCrosFitting, hearingAidIdParameterValueProvider, isPiccolo, !context.FactoryOptions.FittingConfiguration.OnlyUseSideWirelessAndScifAdjustments);
            // The SCIF and patient BLE maps are built regardless of the restricted mode, but only
            // when their adjustments exist.
            isScifEnabledPositionMap = fittingConfigurationContext.AdjustmentDataDictionary.ContainsKey(IsScifEnabledAdjustmentKey) ? positionMapFactory.CreateNonStringBasedPositionMap<bool>(fittingConfigurationContext, IsScifEnabledAdjustmentKey, context.PresetConfiguration) : null;
            isPatientBleBlocked = fittingConfigurationContext.AdjustmentDataDictionary.ContainsKey(IsPatientBleBlockedAdjustmentKey) ? positionMapFactory.CreateNonStringBasedPositionMap<bool>(fittingConfigurationContext, IsPatientBleBlockedAdjustmentKey, context.PresetConfiguration) : null;
            // The parameter provider implementation is chosen by firmware platform. Only the
            // Piccolo variant receives the adjustment restriction option and quantization access.
            IFittingConfigurationParameterProvider fittingConfigurationParameterProviderCreator = isPiccolo ? new PiccoloFittingConfigurationParameterProvider(
                parameterValueProviderFactory,
                context.FactoryOptions.FittingConfiguration.OnlyUseSideWirelessAndScifAdjustments,
                context.ParameterPropertyAndQuantizationAccess) : new SsiFittingConfigurationParameterProvider(parameterValueProviderFactory);

            fittingConfigurationParameterProvider = fittingConfigurationParameterProviderCreator;
            // Everything inside this block stays null when only side, wireless and SCIF
            // adjustments are used. In that mode the feature receives null for the fitting
            // formula, flags, serial, hybrid id and fast-pair providers.
            if (!context.FactoryOptions.FittingConfiguration.OnlyUseSideWirelessAndScifAdjustments)
            {
                fittingFormulaPositionMap = positionMapFactory.CreateStringBasedPositionMap<FittingFormulaName>(fittingConfigurationContext, FittingFormulaAdjustmentKey, context.PresetConfiguration);
                // The fitting flag names come first and the audiology flag names are appended
                // after them. The list starts empty rather than null, so AddRange always has a
                // target; duplicate names are kept as they are.
                privateFittingMdaFlags = fittingConfigurationContext.AdjustmentDataDictionary.ContainsKey(PrivateFittingMdaFlagsAdjustmentKey) ? fittingConfigurationContext.AdjustmentDataDictionary[PrivateFittingMdaFlagsAdjustmentKey].PositionMapData.ParameterDefinitions.SelectToList(x => x.ParameterName) : new List<string>();
                privateFittingMdaFlags.AddRange(fittingConfigurationContext.AdjustmentDataDictionary.ContainsKey(PrivateAudiologyMdaFlagsAdjustmentKey) ? fittingConfigurationContext.AdjustmentDataDictionary[PrivateAudiologyMdaFlagsAdjustmentKey].PositionMapData.ParameterDefinitions.SelectToList(x => x.ParameterName) : new List<string>());
                // On Piccolo the serial number is read through the same provider as the hearing
                // aid id. Other platforms read the dedicated MDA_SerialNumber parameter.
                serialNumberParameterValueProvider = isPiccolo ? hearingAidIdParameterValueProvider : parameterValueProviderFactory.CreateParameterValueProvider<string>(new ParameterIdentifier("MDA_SerialNumber"), ParameterPermission.ReadOnly);
                // The IsFastPairEnabled adjustment only gates whether these three providers are
                // created; its own value is not read here. Without the key, all three stay null.
                if (fittingConfigurationContext.AdjustmentDataDictionary.ContainsKey(IsFastPairEnabledAdjustmentKey))
                {
                    fastPairAntiSpoofingPrivateKeyParameterValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<System.Collections.Generic.List<byte>>(new ParameterIdentifier("BleGoogleFastPair", "BleGoogleFastPairEncryptedAntiSpoofingPrivateKey"), ParameterPermission.ReadWrite);
                    fastPairModelIdParamValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<int>(new ParameterIdentifier("BleGoogleFastPair", "BleGoogleFastPairModelId"), ParameterPermission.ReadWrite);
                    fastPairFeatureEnabledParamValueProvider = parameterValueProviderFactory.CreateParameterValueProvider<bool>(new ParameterIdentifier("BleSystem", "BleFeatureGoogleFastPairEnable"), ParameterPermission.ReadWrite);
                }

                // Piccolo exposes the hybrid id as a single circuit id parameter, while other
                // platforms split it into three parts, A, B and C. Consumers must therefore accept
                // a list of either one or three providers.
                hybridIdParameterValueProviders = isPiccolo
                                                      ? new[] { parameterValueProviderFactory.CreateParameterValueProvider<object>("DeviceManufacturing.CircuitId", ParameterPermission.ReadOnly) }
                                                      : new[]
                                                        {
                                                            parameterValueProviderFactory.CreateParameterValueProvider<object>("MDA_HybridIdPartA", ParameterPermission.ReadOnly),
                                                            parameterValueProviderFactory.CreateParameterValueProvider<object>("MDA_HybridIdPartB", ParameterPermission.ReadOnly),
                                                            parameterValueProviderFactory.CreateParameterValueProvider<object>("MDA_HybridIdPartC", ParameterPermission.ReadOnly),
                                                        };
            }

            // Argument order must match the FittingConfigurationFeature constructor. Several
            // neighbouring arguments share a type, so a swap would still compile.
            return new FittingConfigurationFeature(
                fittingFormulaPositionMap,
                sidePositionMap,
                isScifEnabledPositionMap,
                isPatientBleBlocked,
                adjustmentFactory,
                parameterValueProviderFactory,
                wirelessConfiguration,
                privateFittingMdaFlags,
                fittingConfigurationParameterProvider,
                serialNumberParameterValueProvider,
                hybridIdParameterValueProviders,
                fastPairAntiSpoofingPrivateKeyParameterValueProvider,
                fastPairModelIdParamValueProvider,
                fastPairFeatureEnabledParamValueProvider,
                fastPairBrand,
                untranslatedZenrovioMarketingSeries,
                isPiccolo,
                context.FactoryOptions.FittingConfiguration.OnlyUseSideWirelessAndScifAdjustments,
                context.Logger);
        }

        /// <summary>
        /// Gets a parameter value provider for the specified <paramref name="adjustmentName"/>.
        /// </summary>
        /// <param name="parameterValueProviderFactory">
        /// The parameter value provider factory to use for creating the parameter value provider.
        /// </param>
        /// <param name="fittingConfigurationContext">
        /// The context to retrieve the parameter name from.
        /// </param>
        /// <param name="adjustmentName">
        /// The name of the adjustment to obtain the parameter name for.
        /// </param>
        /// <param name="parameterPermission">
        /// The <see cref="ParameterPermission"/> required for the parameter. If parameter name resolves to NULL, this value will not be used.
        /// </param>
        /// <returns>
        /// The parameter value provider if the fitting configuration context contains a parameter definition for the specified adjustment; <code>null</code> otherwise.
        /// </returns>
        private static IParameterValueProvider<string> GetHearingAidNameParameterValueProvider(IParameterValueProviderFactory parameterValueProviderFactory, Framework.Data.FeatureData fittingConfigurationContext, string adjustmentName, ParameterPermission parameterPermission = ParameterPermission.ReadWrite)
        {
            string parameterName = GetParameterNameFromFeatureData(fittingConfigurationContext, adjustmentName);

            // A null name means the adjustment or its parameter definitions are absent. In that
            // case no provider is created and the caller receives null, so the hearing aid id
            // provider may be null.
            if (parameterName != null)
            {
                return parameterValueProviderFactory.CreateParameterValueProvider<string>(ParameterIdentifier.Parse(parameterName), parameterPermission);
            }

            return null;
        }

        /// <summary>
        /// Creates an identity for the current fitting side.
        /// </summary>
        /// <param name="parameterValueProviderFactory">
        /// The parameter value provider factory to use for creating the parameter value provider.
        /// </param>
        /// <param name="fittingConfigurationContext">
        /// The fitting configuration context to retrieve the parameter names from.
        /// </param>
        /// <param name="isCrosFitting">
        /// Indicates whether the fitting is a CROS fitting.
        /// </param>
        /// <param name="hearingAidNameParameterValueProvider">
        /// An optional <see cref="IParameterValueProvider" /> to reuse when resolving the hearing aid id or <code>null</code> if a new one is needed.
        /// </param>
        /// <param name="isPiccolo">
        /// Whether fitting Piccolo or not.
        /// </param>
        /// <param name="allowModifyingOtherAidWirelessIdentity">
        /// Indicates whether attempts to modify the other side's wireless identity should be allowed (<code>true</code>) or not (<code>false</code>).
        /// </param>
        /// <returns>
        /// The identity for selected fitting side.
        /// </returns>
        private static WirelessConfiguration CreateWirelessIdentity(IParameterValueProviderFactory parameterValueProviderFactory, Framework.Data.FeatureData fittingConfigurationContext, bool isCrosFitting, IParameterValueProvider<string> hearingAidNameParameterValueProvider, bool isPiccolo, bool allowModifyingOtherAidWirelessIdentity)
        {
            string bluetoothAddressParameterName = GetParameterNameFromFeatureData(fittingConfigurationContext, BluetoothAddressAdjustmentKey);
            string deviceIdParameterName = GetParameterNameFromFeatureData(fittingConfigurationContext, NearFieldMagneticInductionDeviceIdAdjustmentKey);
            // The own side's identity is always created with WriteOnly permission, whatever the
            // factory options say.
            WirelessIdentity wirelessIdentity = new WirelessIdentity(parameterValueProviderFactory, hearingAidNameParameterValueProvider, bluetoothAddressParameterName, deviceIdParameterName, isPiccolo, ParameterPermission.WriteOnly);
            // The other aid's name provider uses the default ReadWrite permission, unlike the own
            // side's provider, which the caller requests as ReadOnly.
            IParameterValueProvider<string> otherHearingAidNameParameterValueProvider = GetHearingAidNameParameterValueProvider(parameterValueProviderFactory, fittingConfigurationContext, OtherHearingAidIdAdjustmentKey);
            string pairedBluetoothAddressParameterName = GetParameterNameFromFeatureData(fittingConfigurationContext, OtherBluetoothAddressAdjustmentKey);
            string pairedDeviceIdParameterName = GetParameterNameFromFeatureData(fittingConfigurationContext, NearFieldMagneticInductionPairedDeviceIdAdjustmentKey);
            // The other aid's identity is ReadWrite only when full adjustments are in use. In
            // side, wireless and SCIF only mode it falls back to WriteOnly, matching the own side.
            WirelessIdentity pairedWirelessIdentity = new WirelessIdentity(parameterValueProviderFactory, otherHearingAidNameParameterValueProvider, pairedBluetoothAddressParameterName, pairedDeviceIdParameterName, isPiccolo, allowModifyingOtherAidWirelessIdentity ? ParameterPermission.ReadWrite : ParameterPermission.WriteOnly);

            return new WirelessConfiguration(wirelessIdentity, pairedWirelessIdentity, isCrosFitting);
        }

        /// <summary>
        /// Gets the name of the parameter from the fitting configuration context.
        /// </summary>
        /// <param name="fittingConfigurationContext">
        /// The fitting configuration context to retrieve the parameter name from.
        /// </param>
        /// <param name="adjustmentName">
        /// The name of the adjustment to obtain the parameter name for.
        /// </param>
        /// <returns>
        /// The parameter name from the fitting configuration context.
        /// </returns>
        private static string GetParameterNameFromFeatureData(Framework.Data.FeatureData fittingConfigurationContext, string adjustmentName)
        {
            // An adjustment missing from the context yields null rather than an exception.
            // CreateWirelessIdentity then passes that null parameter name straight into
            // WirelessIdentity for that side.
            if (!fittingConfigurationContext.AdjustmentDataDictionary.ContainsKey(adjustmentName))
            {
                return null;
            }

            var parameters = fittingConfigurationContext.AdjustmentDataDictionary[adjustmentName].PositionMapData.ParameterDefinitions;
            if (parameters == null)
            {
                return null;
            }

            // Only the first parameter definition of the adjustment is used, and any leading '#'
            // characters are stripped, so "#Foo.Bar" resolves to "Foo.Bar". An empty definition
            // list also yields null.
            return parameters.FirstOrDefault()?.ParameterName.TrimStart('#');
        }
    }
}
