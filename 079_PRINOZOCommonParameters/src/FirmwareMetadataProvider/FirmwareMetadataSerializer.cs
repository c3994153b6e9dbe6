/*
 * Binds the firmware metadata data unit definition to an interchangeable type serializer through
 * DataUnitSerializer. Two factories wrap it with encryption, one over the GPB serializer, which
 * DefaultFirmwareMetadataProvider uses by default, and one over the YAX XML serializer.
 */
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public class FirmwareMetadataSerializer : DataUnitSerializer<FirmwareMetadata>
    {
        public FirmwareMetadataSerializer( ISerializer<FirmwareMetadata> typeSerializer, ICategorizedLogger logger ) : base( FirmwareMetadataDataUnitDefinition.Common, typeSerializer, logger )
        {
        }

        public static ISerializer<FirmwareMetadata> CreateForEncryptedGpbSerialization( ICategorizedLogger logger )
        {
            return new FirmwareMetadataSerializer( new GpbSerializer<FirmwareMetadata>(), logger ).WithEncryption();
        }

        public static ISerializer<FirmwareMetadata> CreateForEncryptedXmlSerialization( ICategorizedLogger logger )
        {
            return new FirmwareMetadataSerializer( new YaxSerializer<FirmwareMetadata>(), logger ).WithEncryption();
        }
    }
}
