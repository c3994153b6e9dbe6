/*
 * Converts a marketed hearing-aid controller into a cloud session record and back. Serialize
 * collects the virtual hearing aid, the data log, an optional self-check, the live device
 * identification and the configuration key into a CloudSessionEntityV2, then writes it with the
 * injected serialization strategy. Deserialize reads that record and settles the configuration
 * key. It keeps the stored key when the key is complete, and otherwise derives one from the aid's
 * V1 instrument parameters through the instrument configuration provider. It then builds a
 * controller from the aid bytes and restores the data log and self-check state into that
 * controller's services.
 */
using System;
using PRINOZO.Common.Serialization;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.TeldeLia.Definition.ProductStructures;
using PRINOZO.VirtualFitting.HearingAid.Factory.Sessions;
using PRINOZO.VirtualFitting.HearingAid;
using PRINOZO.VirtualFitting.HearingAid.Factory;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.Parameters;
using PRINOZO.VirtualFitting.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.FirmwareMetadataProvider;
using PRINOZO.Fitting.Services.Framework.Discovery;
using PRINOZO.Common.Parameters.PhysicalDefinitions;
using PRINOZO.Fitting.HearingAid;
using PRINOZO.Fitting.Services.DataLog;
using PRINOZO.Fitting.Services.SelfCheck;
using YAXLib.Attributes;
using YAXLib.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using PRINOZO.TeldeLia.DataAccess;

namespace PRINOZO.App.HearingAid
{
    /// <summary>
    /// Record for one cloud session. Protobuf carries the three payloads as raw byte fields 1, 2
    /// and 5. XML and JSON skip those byte fields because they lack the opt-in attributes, and
    /// instead emit the string properties below, which expose the same bytes as UTF-8 text.
    /// </summary>
    [SerializableEntityVersion(2), YAXSerializableType(FieldsToSerialize = YAXSerializationFields.AttributedFieldsOnly)]
    [JsonObject(MemberSerialization.OptIn)]
    [ProtoContract]
    public class CloudSessionEntityV2
    {
        /// <summary>
        /// Filled by Serialize with the output of VirtualHearingAidSerializer. Deserialize reads it
        /// twice: to build the controller and, when the key is incomplete, to reach the aid's
        /// parameter values.
        /// </summary>
        [ProtoMember(1)]
        public byte[] VirtualHearingAidBytes;

        [ProtoMember(2)]
        public byte[] DataLogBytes;

        /// <summary>
        /// Unlike the payload bytes, this is written by all three formats directly.
        /// </summary>
        [YAXSerializableField]
        [JsonProperty]
        [ProtoMember(3)]
        public LiveDeviceIdentification LiveDeviceIdentification;

        /// <summary>
        /// Deserialize treats this key as complete only when CatalogId and MasterMarketingLineId
        /// are not -1 and HearingAidConfigurationId is not 0; otherwise it derives the ids again.
        /// </summary>
        [YAXSerializableField]
        [JsonProperty]
        [ProtoMember(4)]
        public MarketedHearingAidConfigurationKey MarketedHearingAidConfigurationKey;
        
        /// <summary>
        /// Serialize stores an empty array, not null, when the aid has no self-check service, and
        /// Deserialize skips restoring for both empty and null.
        /// </summary>
        [ProtoMember(5)]
        public byte[] SelfCheckBytes;

        [YAXSerializableField]
        [YAXCustomSerializer( typeof(YaxNestedXmlSerializer) )]
        [JsonConverter( typeof( NestedJsonSerializer ) )]
        [JsonProperty]
        public string VirtualHearingAid
        {
            get
            {
                // Null bytes give null text, so an absent payload stays absent in XML or JSON
                // instead of being decoded.
                if (VirtualHearingAidBytes == null)
                {
                    return null;
                }

                return VirtualHearingAidBytes.Utf8ToString();
            }
            set
            {
                // Reading XML or JSON goes through this setter and refills the byte field that the
                // rest of the code uses.
                VirtualHearingAidBytes = value.GetUtf8Bytes();
            }
        }


        [YAXSerializableField]
        [YAXCustomSerializer( typeof(YaxNestedXmlSerializer) )]
        [JsonConverter( typeof( NestedJsonSerializer ) )]
        [JsonProperty]
        public string DataLog
        {
            get
            {
                if (DataLogBytes == null)
                {
                    return null;
                }

                return DataLogBytes.Utf8ToString();
            }
            set
            {
                DataLogBytes = value.GetUtf8Bytes();
            }
        }
        
        [YAXSerializableField]
        [YAXCustomSerializer( typeof(YaxNestedXmlSerializer) )]
        [JsonConverter( typeof( NestedJsonSerializer ) )]
        [JsonProperty]
        public string SelfCheck
        {
            get
            {
                if (SelfCheckBytes == null)
                {
                    return null;
                }

                return SelfCheckBytes.Utf8ToString();
            }
            set
            {
                SelfCheckBytes = value.GetUtf8Bytes();
            }
        }
    }

    public class CloudSessionSerializer : ISessionSerializer
    {
        /// <summary>
        /// One strategy is shared by the outer record and every nested payload, in both directions.
        /// </summary>
        private readonly ISerializationStrategy _serializationStrategy;

        public CloudSessionSerializer( ISerializationStrategy serializationStrategy )
        {
            _serializationStrategy = serializationStrategy;
        }

        public void Serialize(IMarketedHearingAidController marketedHearingAidControllerToSerialize, Stream target)
        {
            // This serializer is used only to write the aid's bytes. Reading goes through
            // LazyMarketedHearingAidControllerFactory with the dependencies the caller supplies.
            ISerializer<IVirtualHearingAid> serializer = VirtualHearingAidSerializer.CreateSerializer(_serializationStrategy, NullVirtualHearingAidFactory.Common, NullParameterPropertyAndQuantizationAccess.Common, NotifyingPatientData.Uninitialized, NotifyingTargetPreferences.Uninitialized);

            IDataLogService dataLogService = marketedHearingAidControllerToSerialize.HearingAidController.GetComponent<IDataLogService>();
            // The data log is required: the method throws here, before anything is written to
            // target.
            if( dataLogService == null ) throw new InvalidOperationException( "A cloud session requires data log information, but this aid has no data log service." );
            // The self-check service is optional, and its absence becomes an empty byte array in
            // the record.
            ISelfCheckService selfCheckService = marketedHearingAidControllerToSerialize.HearingAidController.GetComponent<ISelfCheckService>();
            
            var unencodedEntity = new CloudSessionEntityV2 
            { 
                VirtualHearingAidBytes = serializer.SerializeToBytes( marketedHearingAidControllerToSerialize.HearingAidController.VirtualHearingAid ),
                DataLogBytes = dataLogService.SerializeToBytes( _serializationStrategy ),
                SelfCheckBytes = selfCheckService?.SerializeToBytes( _serializationStrategy ) ?? new byte [0],
                LiveDeviceIdentification = FittingSessionSerializer.GetLiveDeviceDiagnosticData( marketedHearingAidControllerToSerialize.HearingAidController ),
                MarketedHearingAidConfigurationKey = (MarketedHearingAidConfigurationKey)marketedHearingAidControllerToSerialize.MarketedHearingAidConfigurationKey,
            };

            // The known-types array names only the entity type, and Deserialize requests the
            // serializer the same way.
            _serializationStrategy.GetSerializer<CloudSessionEntityV2>(new[] { typeof(CloudSessionEntityV2) })
                .Serialize(unencodedEntity, target);
        }

        public IMarketedHearingAidController Deserialize(Stream source, IVirtualHearingAidFactory virtualHearingAidFactory, IPatientData patientData, ITargetPreferences targetPreferences, ICommonDataPath commonDataPath, Logger logger = null, ISerializer<IVirtualHearingAid> serializerOverride = null, FittingServiceDiscoveryMechanism fittingServiceDiscoveryMechanism = null, IFirmwareMetadataProvider firmwareMetadataProviderOverride = null, IDirectoryService directoryService = null, IQuantizableParametersProvider quantizableParametersProvider = null, IHearingAidControllerFactory hearingAidControllerFactoryOverride = null)
        {
            var serializedEntity = _serializationStrategy.GetSerializer<CloudSessionEntityV2>( new[] { typeof(CloudSessionEntityV2) } )
                .Deserialize( source );
            // When the factory has no DataAccess, this provider is null and the key lookup below
            // throws unless the stored key is complete.
            IInstrumentConfigurationProvider instrumentConfigurationProvider = virtualHearingAidFactory.DataAccess?.GetRepository<IInstrumentConfigurationProvider>();
            // The key is resolved first because controller creation takes it as an argument.
            MarketedHearingAidConfigurationKey configurationKey = GetMarketedHearingAidConfigurationKey( instrumentConfigurationProvider, serializedEntity );
            IMarketedHearingAidController fittingSession = new LazyMarketedHearingAidControllerFactory().CreateFromSerialization(serializedEntity.VirtualHearingAidBytes, _serializationStrategy, virtualHearingAidFactory, patientData, targetPreferences, commonDataPath, configurationKey, logger, serializerOverride, fittingServiceDiscoveryMechanism, firmwareMetadataProviderOverride, directoryService, quantizableParametersProvider, hearingAidControllerFactoryOverride);

            // If the created controller has no data log service, the stored log is not restored.
            IDataLogService dataLogService = fittingSession.HearingAidController.GetComponent<IDataLogService>();
            if( dataLogService != null )
            {
                dataLogService.DeserializeFromBytes( serializedEntity.DataLogBytes, _serializationStrategy );
            }

            // An empty array is what Serialize writes when there was no self-check service, so
            // there is nothing to restore.
            if( (serializedEntity.SelfCheckBytes?.Length ?? 0) > 0 )
            {
                ISelfCheckService selfCheckService = fittingSession.HearingAidController.GetComponent<ISelfCheckService>();
                if( selfCheckService != null )
                {
                    selfCheckService.DeserializeFromBytes( serializedEntity.SelfCheckBytes, _serializationStrategy );
                }
            }
            
            return fittingSession;
        }

        /// <summary>
        /// Returns the stored key if it is complete. Otherwise it requires a provider, converts the
        /// aid's V1 values and builds a new key. If conversion yields null, it returns the
        /// incomplete stored key unchanged.
        /// </summary>
        private MarketedHearingAidConfigurationKey GetMarketedHearingAidConfigurationKey( IInstrumentConfigurationProvider instrumentConfigurationProvider, CloudSessionEntityV2 cloudSessionEntityV2 )
        {
            cloudSessionEntityV2.ThrowIfNull( nameof(cloudSessionEntityV2) );

            MarketedHearingAidConfigurationKey marketedHearingAidConfigurationKey = cloudSessionEntityV2.MarketedHearingAidConfigurationKey;
            // Example: a stored key with CatalogId 5, MasterMarketingLineId 7 and
            // HearingAidConfigurationId 0 fails this test on the zero, so it goes on to the
            // provider lookup.
            if( marketedHearingAidConfigurationKey.CatalogId != -1 &&
                marketedHearingAidConfigurationKey.MasterMarketingLineId != -1 &&
                marketedHearingAidConfigurationKey.HearingAidConfigurationId != 0 )
            {
                return marketedHearingAidConfigurationKey;
            }

            instrumentConfigurationProvider.ThrowIfNull( nameof(instrumentConfigurationProvider) );
            var serializedVirtualHearingAid = DeserializeVirtualHearingAidEntity( cloudSessionEntityV2.VirtualHearingAidBytes );
            HearingAidConfigurationV2Data hearingAidConfigurationV2Data = GetHearingAidConfigurationV2Data( serializedVirtualHearingAid, instrumentConfigurationProvider );
            if( hearingAidConfigurationV2Data == null )
            {
                return marketedHearingAidConfigurationKey;
            }
            // Only the three ids come from the converted data, and CrosDeviceType is carried over
            // from the stored key.
            return new MarketedHearingAidConfigurationKey( hearingAidConfigurationV2Data.CatalogId, hearingAidConfigurationV2Data.MasterMarketingLineId, hearingAidConfigurationV2Data.HearingAidConfigurationId, cloudSessionEntityV2.MarketedHearingAidConfigurationKey.CrosDeviceType );
        }

        private SerializedVirtualHearingAidV1 DeserializeVirtualHearingAidEntity( byte[] data )
        {
            // Reads the aid bytes as the V1 entity only to reach its ParameterValues, using the
            // same strategy that wrote them.
            var serializer = _serializationStrategy.GetSerializer<SerializedVirtualHearingAidV1>(new[] { typeof(SerializedVirtualHearingAidV1) });
            return serializer.DeserializeFromBytes( data );
        }

        /// <summary>
        /// Returns null when a required parameter is missing or any V1 value is not positive, and
        /// the caller then keeps the stored key.
        /// </summary>
        private static HearingAidConfigurationV2Data GetHearingAidConfigurationV2Data( SerializedVirtualHearingAidV1 entity, IInstrumentConfigurationProvider instrumentConfigurationProvider )
        {
            HearingAidConfigurationV2Data config = null;
            List<ParameterIdentifier> requiredParameters = new List<ParameterIdentifier>
            {
                new ParameterIdentifier( "MDA_ProductFamilyId" ),
                new ParameterIdentifier( "MDA_StyleId" ),
                new ParameterIdentifier( "MDA_MatrixGain" ),
                new ParameterIdentifier( "MDA_MatrixPeakOutput" ),
                new ParameterIdentifier( "MDA_DesignGroupId" ),
                new ParameterIdentifier( "MDA_CircuitFeaturePackageId" ),
                new ParameterIdentifier( "MDA_ProductLineId" )
            };
            // Conversion is tried only when the parameter values contain these seven identifiers.
            if( entity.ParameterValues.Contains( requiredParameters ) )
            {
                var config1 = HearingAidConfigurationV1Serialization.FromInstrumentValues( entity.ParameterValues );
                // Each value is checked to be positive before the int casts below.
                if( config1 != null && config1.ProductFamilyID > 0 && config1.StyleID > 0 && config1.MatrixOutput > 0 && config1.MatrixGain > 0 && config1.CircuitFeaturePackageID > 0 && config1.ProductLineIncludeID > 0 )
                {
                    // Arguments follow the provider's order: family, style, output, gain, package,
                    // then product line. Output comes before gain here, although the required list
                    // names gain first.
                    config = instrumentConfigurationProvider.ConvertV1ConfigurationValuesIntoV2Values( (int)config1.ProductFamilyID, (int)config1.StyleID, (int)config1.MatrixOutput, (int)config1.MatrixGain, (int)config1.CircuitFeaturePackageID, (int)config1.ProductLineIncludeID );
                }
            }

            return config;
        }
    }
}
