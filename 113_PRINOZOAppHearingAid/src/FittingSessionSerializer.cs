/*
 * Packs a marketed hearing aid controller into a versioned container entity and rebuilds a
 * controller from one. Serialize gathers the virtual hearing aid bytes, the configuration key, the
 * live device identity, byte blobs from the LE audio, data log and self-check services, and a
 * separate compatibility record. It then writes the entity through the shared serialization
 * strategy. Deserialize reads the entity, builds a new controller from its hearing aid bytes and
 * key, and only then feeds the stored service blobs back into that controller's components.
 * GetVirtualHearingAidCompatibilityData reads just the compatibility record, falling back to the
 * hearing aid bytes when the entity has none.
 */
using System;
using System.IO;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Common.Serialization;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.Fitting.Services.LEAudioDevice;
using PRINOZO.Fitting.Services.SelfCheck;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.VirtualFitting.Features.AcousticOptions;
using PRINOZO.VirtualFitting.Features.FittingConfiguration;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Session object that containerizes other session components.
    /// </summary>
    public class FittingSessionSerializer : ISessionSerializer
    {
        /// <summary>
        /// The same strategy is used for the container, the compatibility record and every service
        /// blob, so reading must use a matching strategy.
        /// </summary>
        private readonly ISerializationStrategy _serializationStrategy;
        /// <summary>
        /// Only Serialize uses this field. Deserialize passes the hearing aid bytes to
        /// LazyMarketedHearingAidControllerFactory together with the caller's serializerOverride
        /// instead.
        /// </summary>
        private readonly ISerializer<IVirtualHearingAid> _vhaSerializer;

        /// <summary>
        /// Constructs a FittingSession.
        /// </summary>
        /// <param name="serializationStrategy">Serialization strategy for serializers and deserializers.</param>
        /// <param name="vhaSerializer">Virtual hearing aid serializer.</param>
        /// <exception cref="ArgumentNullException">when any provided arguments are null.</exception>
        public FittingSessionSerializer(ISerializationStrategy serializationStrategy,
            ISerializer<IVirtualHearingAid> vhaSerializer = null)
        {
            _serializationStrategy = serializationStrategy.ThrowIfNull(nameof(serializationStrategy));
            // When no serializer is supplied, a default one is built from null factories and
            // uninitialized patient and target data.
            _vhaSerializer = vhaSerializer ?? VirtualHearingAidSerializer.CreateSerializer(_serializationStrategy,
                NullVirtualHearingAidFactory.Common, NullParameterPropertyAndQuantizationAccess.Common,
                NotifyingPatientData.Uninitialized, NotifyingTargetPreferences.Uninitialized);
        }

        /// <inheritdoc/>
        public void Serialize(IMarketedHearingAidController marketedHearingAidControllerToSerialize,
            Stream target)
        {
            IVirtualHearingAid vha = marketedHearingAidControllerToSerialize.HearingAidController.VirtualHearingAid;
            // create container
            var fittingSessionEntity = new FittingSessionEntityV3
            {
                VirtualHearingAidBytes = _vhaSerializer.SerializeToBytes(vha),
                MarketedHearingAidConfigurationKey =
                    (MarketedHearingAidConfigurationKey)marketedHearingAidControllerToSerialize
                        .MarketedHearingAidConfigurationKey,
                LiveDeviceIdentification = GetLiveDeviceDiagnosticData(marketedHearingAidControllerToSerialize
                    .HearingAidController)
            };
            // Each service writes into its own fresh stream. When a component is missing, the ?.
            // call is skipped and the field becomes an empty array, not null.
            using (var memoryStream = new MemoryStream())
            {
                marketedHearingAidControllerToSerialize.HearingAidController
                    .GetComponent<ILEAudioDeviceService>()
                    ?.Serialize(memoryStream, _serializationStrategy);
                fittingSessionEntity.LEAudioAccessoriesBytes = memoryStream.ToArray();
            }
            using (var memoryStream = new MemoryStream())
            {
                marketedHearingAidControllerToSerialize.HearingAidController
                    .GetComponent<IDataLogService>()
                    ?.Serialize(memoryStream, _serializationStrategy);
                fittingSessionEntity.DataLogBytes = memoryStream.ToArray();
            }
            using (var memoryStream = new MemoryStream())
            {
                fittingSessionEntity.GainAcclimationLogBytes = memoryStream.ToArray();
            }
            using (var memoryStream = new MemoryStream())
            {
                marketedHearingAidControllerToSerialize.HearingAidController
                    .GetComponent<ISelfCheckService>()
                    ?.Serialize(memoryStream, _serializationStrategy);
                fittingSessionEntity.SelfCheckHistoryBytes = memoryStream.ToArray();
            }

            // The compatibility record is serialized on its own, so
            // GetVirtualHearingAidCompatibilityData can read it back without the full hearing aid
            // bytes.
            IHearingAidConfiguration config = vha.HearingAidConfiguration;
            FirmwareConfigurationVersion version = vha.FirmwareConfigurationVersion;
            // This is null when the acoustic options feature or its FitDepth is absent.
            FitDepth? fitDepth = vha.GetComponent<IAcousticOptionsFeature>()?.FitDepth?.Position;
            bool? isScifAllowed = vha.GetComponent<IFittingConfigurationFeature>()?.IsScifAllowed;
            // Comparing with true turns a missing fitting configuration feature (null) into false.
            IVirtualHearingAidCompatibilityData compatibilityData = new VirtualHearingAidCompatibilityData(config,
                version, fitDepth, isScifAllowed == true);
            ISerializer<IVirtualHearingAidCompatibilityData> vhaCompatibilityDataSerializer =
                VirtualHearingAidCompatibilityDataSerializer.CreateSerializer(_serializationStrategy, null);
            fittingSessionEntity.CompatibilityDataBytes =
                vhaCompatibilityDataSerializer.SerializeToBytes(compatibilityData);
            // Only the V3 entity type is registered here. The reading paths also register V2 and
            // V1.
            ISerializer<FittingSessionEntityV3> fittingSessionSerializer =
                    _serializationStrategy.GetSerializer<FittingSessionEntityV3>(new[]
                    {
                        typeof(FittingSessionEntityV3)
                    });
            fittingSessionSerializer.Serialize(fittingSessionEntity, target);
        }

        /// <inheritdoc/>
        public IMarketedHearingAidController Deserialize(Stream source,
            IVirtualHearingAidFactory virtualHearingAidFactory, IPatientData patientData,
            ITargetPreferences targetPreferences, ICommonDataPath commonDataPath,
            Logger logger = null, ISerializer<IVirtualHearingAid> serializerOverride = null,
            FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null,
            IFirmwareMetadataProvider firmwareMetadataProviderOverride = null,
            IDirectoryService directoryService = null,
            IQuantizableParametersProvider quantizableParametersProvider = null,
            IHearingAidControllerFactory hearingAidControllerFactoryOverride = null)
        {
            // When no logger is given, Logger.Common() is used for the rest of the call.
            logger = logger ?? Logger.Common();
            ISerializer<FittingSessionEntityV3> fittingSessionSerializer =
                _serializationStrategy.GetSerializer<FittingSessionEntityV3>(new[]
                {
                    typeof(FittingSessionEntityV3),
                    typeof(FittingSessionEntityV2),
                    typeof(FittingSessionEntityV1),
                });
            // The whole container is read from source before any controller is built.
            FittingSessionEntityV3 fittingSessionEntity = fittingSessionSerializer.Deserialize(source);
            var lazyFactory = new LazyMarketedHearingAidControllerFactory();
            // The controller must exist first, because the service blobs below are restored into
            // components of this newly created controller.
            IMarketedHearingAidController result = lazyFactory.CreateFromSerialization(
                fittingSessionEntity.VirtualHearingAidBytes, _serializationStrategy, virtualHearingAidFactory,
                patientData, targetPreferences, commonDataPath,
                fittingSessionEntity
                    .MarketedHearingAidConfigurationKey,
                logger, serializerOverride, fittingServiceDiscoveryMechanism,
                firmwareMetadataProviderOverride, directoryService, quantizableParametersProvider,
                hearingAidControllerFactoryOverride);
            // LE audio data is skipped when its bytes are null. Data log bytes are handed on
            // without such a check.
            if (fittingSessionEntity.LEAudioAccessoriesBytes != null)
            {
                result.HearingAidController.GetComponent<ILEAudioDeviceService>()
                    ?.DeserializeFromBytes(fittingSessionEntity.LEAudioAccessoriesBytes, _serializationStrategy);
            }
            result.HearingAidController.GetComponent<IDataLogService>()
                ?.DeserializeFromBytes(fittingSessionEntity.DataLogBytes, _serializationStrategy);
            // Self-check history is restored only when the entity carries live device
            // identification. Serialize writes that identification only for live fittings.
            if (fittingSessionEntity.LiveDeviceIdentification != null)
            {
                result.HearingAidController.GetComponent<ISelfCheckService>()
                    ?.DeserializeFromBytes(fittingSessionEntity.SelfCheckHistoryBytes, _serializationStrategy);
            }
            return result;

        }

        /// <inheritdoc/>
        public IVirtualHearingAidCompatibilityData GetVirtualHearingAidCompatibilityData(Stream source,
            IVirtualHearingAidFactory virtualHearingAidFactory)
        {
            ISerializer<FittingSessionEntityV3> fittingSessionSerializer =
                _serializationStrategy.GetSerializer<FittingSessionEntityV3>(new[]
                {
                    typeof(FittingSessionEntityV3),
                    typeof(FittingSessionEntityV2),
                    typeof(FittingSessionEntityV1),
                });
            FittingSessionEntityV3 fittingSessionEntity = fittingSessionSerializer.Deserialize(source);
            // When CompatibilityDataBytes is null, CreateSerializerLegacy reads the compatibility
            // data out of the full hearing aid bytes.
            if (fittingSessionEntity.CompatibilityDataBytes == null) // V1 and V2 - fall back to VHA serializer
            {
                ISerializer<IVirtualHearingAidCompatibilityData> vhaCompatibilityDataSerializer =
                    VirtualHearingAidCompatibilityDataSerializer
                        .CreateSerializerLegacy(_serializationStrategy, virtualHearingAidFactory);
                return vhaCompatibilityDataSerializer.DeserializeFromBytes(fittingSessionEntity.VirtualHearingAidBytes);
            }

            // When the entity has its own compatibility record, it is read with the caller's
            // factory.
            ISerializer<IVirtualHearingAidCompatibilityData> compatibilityDataSerializer =
                VirtualHearingAidCompatibilityDataSerializer
                    .CreateSerializer(_serializationStrategy, virtualHearingAidFactory);
            return compatibilityDataSerializer.DeserializeFromBytes(fittingSessionEntity.CompatibilityDataBytes);
        }

        /// <summary>
        /// Non-live controllers get null, which Deserialize later uses to skip restoring the
        /// self-check history.
        /// </summary>
        internal static LiveDeviceIdentification GetLiveDeviceDiagnosticData(IHearingAidController hearingAidController)
        {
            if (!hearingAidController.IsLiveFitting)
            {
                return null;
            }

            IFittingConfigurationFeature fittingConfiguration = hearingAidController.GetComponent<IFittingConfigurationFeature>();
            // Both values are null when the fitting configuration feature is missing.
            string serialNumber = fittingConfiguration?.SerialNumber;
            string udid = fittingConfiguration?.UniqueDeviceId;
            // An empty serial number is stored as null: "" becomes null, while a non-empty value
            // is kept. The unique device id is passed through unchanged.
            return new LiveDeviceIdentification
            {
                UniqueDeviceId = udid,
                SerialNumber = (serialNumber?.Length == 0 ? null : serialNumber)
            }; 
        }
    }
}
