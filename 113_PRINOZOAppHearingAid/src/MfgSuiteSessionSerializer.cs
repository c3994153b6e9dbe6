/*
 * Saves and restores a manufacturing-suite fitting session as one MfgSuiteSessionEntityV1 written
 * through the injected serialization strategy. Serialize packs the virtual hearing aid bytes, the
 * marketed configuration key, optional live device identification and a separately serialized
 * compatibility blob into that entity. Deserialize reads the same entity type back and hands the
 * hearing aid bytes and key to a lazy controller factory. GetVirtualHearingAidCompatibilityData
 * reads only the compatibility blob, so a caller can inspect it without building a controller.
 */
namespace PRINOZO.App.HearingAid
{
    using System.IO;
    using Common.Extensions.System;
    using FCP.FirmwareControl;
    using Fitting.HearingAid;
    using Fitting.Services.Framework.Discovery;
    using FCP.Parameters.Interfaces;
    using Common.Parameters.PhysicalDefinitions;
    using Common.Parameters;
    using Common.ComponentFramework;
    using Common.ComponentFramework.Data;
    using Common.Parameters.FirmwareMetadataProvider;
    using Common.Logging;
    using Common.Serialization;
    using TeldeLia.Definition.ProductStructures;
    using VirtualFitting.ComponentFramework.Data;
    using VirtualFitting.Features.FittingConfiguration;
    using VirtualFitting.HearingAid;
    using VirtualFitting.HearingAid.Factory;

    /// <summary>
    /// The Mfg Suite <see cref="ISessionSerializer"/> implementation.
    /// </summary>
    public class MfgSuiteSessionSerializer : ISessionSerializer
    {
        private readonly ISerializationStrategy _serializationStrategy;
        private readonly ISerializer<IVirtualHearingAid> _vhaSerializer;

        /// <summary>
        /// Initializes a new instance of the <see cref="MfgSuiteSessionSerializer"/> class.
        /// </summary>
        /// <param name="serializationStrategy">The serialization strategy.</param>
        /// <param name="vhaSerializer">The virtual hearing aid serializer.</param>
        public MfgSuiteSessionSerializer(
            ISerializationStrategy serializationStrategy,
            ISerializer<IVirtualHearingAid> vhaSerializer = null)
        {
            // The strategy is needed by every path, both for the session entity itself and for the
            // nested hearing aid and compatibility serializers.
            _serializationStrategy = serializationStrategy.ThrowIfNull(nameof(serializationStrategy));
            // Without a supplied serializer, a default is built from the strategy with null or
            // uninitialized factory, parameter access, patient data and target preferences. This
            // field is used only when writing; reading goes through the factory with the caller's
            // serializerOverride instead.
            _vhaSerializer = vhaSerializer ?? VirtualHearingAidSerializer.CreateSerializer(
                _serializationStrategy,
                NullVirtualHearingAidFactory.Common,
                NullParameterPropertyAndQuantizationAccess.Common,
                NotifyingPatientData.Uninitialized,
                NotifyingTargetPreferences.Uninitialized);
        }

        /// <inheritdoc />
        public void Serialize(IMarketedHearingAidController marketedHearingAidControllerToSerialize, Stream target)
        {
            var vha = marketedHearingAidControllerToSerialize.HearingAidController.VirtualHearingAid;
            // LiveDeviceIdentification stays null for sessions that are not live fittings.
            var entity = new MfgSuiteSessionEntityV1
            {
                VirtualHearingAidBytes = _vhaSerializer.SerializeToBytes(vha),
                MarketedHearingAidConfigurationKey = (MarketedHearingAidConfigurationKey)marketedHearingAidControllerToSerialize.MarketedHearingAidConfigurationKey,
                MfgSuiteLiveDeviceIdentification =
                    GetMfgSuiteLiveDeviceDiagnosticData(marketedHearingAidControllerToSerialize.HearingAidController)
            };

            var hearingAidConfiguration = vha.HearingAidConfiguration;
            var firmwareConfigurationVersion = vha.FirmwareConfigurationVersion;
            // The fit depth is null when the acoustic options feature is missing or has no fit
            // depth.
            var fitDepth = vha.GetComponent<VirtualFitting.Features.AcousticOptions.IAcousticOptionsFeature>()?.FitDepth?.Position;
            // A missing fitting configuration feature records SCIF as not allowed (false).
            var isScifAllowed = vha.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed ?? default;
            var compatibilityData = new VirtualHearingAidCompatibilityData(hearingAidConfiguration, firmwareConfigurationVersion, fitDepth, isScifAllowed);
            // No hearing aid factory is given when writing, whereas the read path passes the
            // caller's factory to the same kind of serializer.
            var compatibilityDataSerializer = VirtualHearingAidCompatibilityDataSerializer.CreateSerializer(_serializationStrategy, null);
            entity.CompatibilityDataBytes = compatibilityDataSerializer.SerializeToBytes(compatibilityData);

            // The entity is written last, after CompatibilityDataBytes is set, so the blob is
            // included in the output; the type array lists only the V1 entity.
            _serializationStrategy.GetSerializer<MfgSuiteSessionEntityV1>(new[] { typeof(MfgSuiteSessionEntityV1) })
                .Serialize(entity, target);
        }

        /// <inheritdoc />
        public IMarketedHearingAidController Deserialize(
            Stream source,
            IVirtualHearingAidFactory virtualHearingAidFactory,
            IPatientData patientData,
            ITargetPreferences targetPreferences,
            ICommonDataPath commonDataPath,
            Logger logger = null,
            ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            IHearingAidControllerFactory hearingAidControllerFactoryOverride = null)
        {
            // Falls back to the common logger so the factory always receives a logger.
            logger = logger ?? Logger.Common();
            var entity = _serializationStrategy.GetSerializer<MfgSuiteSessionEntityV1>(new[] { typeof(MfgSuiteSessionEntityV1) })
                .Deserialize(source);

            // A fresh factory is used for each call, and every optional override is passed through
            // unchanged, with null meaning the factory's own default.
            var lazyMarketedHearingAidControllerFactory = new LazyMarketedHearingAidControllerFactory();
            var result = lazyMarketedHearingAidControllerFactory.CreateFromSerialization(
                entity.VirtualHearingAidBytes,
                _serializationStrategy,
                virtualHearingAidFactory,
                patientData,
                targetPreferences,
                commonDataPath,
                entity.MarketedHearingAidConfigurationKey,
                logger,
                serializerOverride,
                fittingServiceDiscoveryMechanism,
                firmwareMetadataProviderOverride,
                directoryService,
                quantizableParametersProvider,
                hearingAidControllerFactoryOverride);
            return result;
        }

        /// <inheritdoc />
        public IVirtualHearingAidCompatibilityData GetVirtualHearingAidCompatibilityData(
            Stream source,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            // The whole entity is read, including the hearing aid bytes, but only the
            // compatibility blob is decoded.
            var entity = _serializationStrategy.GetSerializer<MfgSuiteSessionEntityV1>(new[] { typeof(MfgSuiteSessionEntityV1) })
                .Deserialize(source);
            var compatibilityDataSerializer = VirtualHearingAidCompatibilityDataSerializer.CreateSerializer(_serializationStrategy, virtualHearingAidFactory);
            return compatibilityDataSerializer.DeserializeFromBytes(entity.CompatibilityDataBytes);
        }

        /// <summary>
        /// Gets the live device identification if the controller is for a live fitting; otherwise null.
        /// </summary>
        /// <param name="hearingAidController">The hearing aid controller.</param>
        /// <returns>The live device identification, or null when the fitting is not live.</returns>
        public static MfgSuiteLiveDeviceIdentification GetMfgSuiteLiveDeviceDiagnosticData(IHearingAidController hearingAidController)
        {
            // Offline fittings return null here, which leaves the entity's identification field
            // null.
            if (!hearingAidController.IsLiveFitting) return null;

            var fittingConfigurationFeature = hearingAidController.GetComponent<IFittingConfigurationFeature>();
            // Null when the controller has no fitting configuration feature.
            string uniqueDeviceId = fittingConfigurationFeature?.UniqueDeviceId;

            string serialNumber = fittingConfigurationFeature?.SerialNumber;

            // Either a missing firmware control or a missing parameter access component leaves the
            // flex circuit code null.
            var digitalParameterAccess = hearingAidController.FirmwareControl?.GetComponent<IDigitalParameterAccess>();
            var parameterIdentifier = new ParameterIdentifier("DeviceManufacturing", "FlexCircuitCode");
            // Blocks the calling thread until the asynchronous parameter read completes.
            string flexCircuitCode = digitalParameterAccess?.ReadValueAsync<string>(parameterIdentifier, true, true).AwaitSynchronously();

            // Empty strings are stored as null so that absent and blank values look the same. For
            // the serial number, 0 == serialNumber?.Length is true only for an empty string; a
            // null serial gives a null length, fails the comparison and stays null.
            return new MfgSuiteLiveDeviceIdentification
            {
                UniqueDeviceId = string.IsNullOrEmpty(uniqueDeviceId) ? null : uniqueDeviceId,
                SerialNumber = 0 == serialNumber?.Length ? null : serialNumber,
                FlexCircuitCode = string.IsNullOrEmpty(flexCircuitCode) ? null : flexCircuitCode,
            };
        }
    }
}
