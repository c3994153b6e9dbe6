/*
 * Builds a data-unit serializer for logical firmware metadata around a caller-supplied type
 * serializer, tying it to the metadata's data-unit definition and exposing it as version
 * reporting. The static factories wrap a protocol-buffer type serializer, either plain or with
 * encryption layered on.
 */
using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.LogicalModel.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public class LogicalFirmwareMetadataSerializer : DataUnitSerializer<LogicalFirmwareMetadata>, IVersionReportingSerializer<LogicalFirmwareMetadata>
    {
        public LogicalFirmwareMetadataSerializer(ISerializer<LogicalFirmwareMetadata> typeSerializer, ICategorizedLogger logger)
            : base(LogicalFirmwareMetadataDataUnitDefinition.Common, typeSerializer, logger)
        {
        }

        public static IVersionReportingSerializer<LogicalFirmwareMetadata> CreateForGpbSerialization(ICategorizedLogger logger)
        {
            return new LogicalFirmwareMetadataSerializer(new GpbSerializer<LogicalFirmwareMetadata>(), logger);
        }

        /// <summary>
        /// Builds the same serializer as CreateForGpbSerialization and adds the encryption layer
        /// through WithEncryption.
        /// </summary>
        public static IVersionReportingSerializer<LogicalFirmwareMetadata> CreateForEncryptedGpbSerialization(ICategorizedLogger logger)
        {
            return new LogicalFirmwareMetadataSerializer(new GpbSerializer<LogicalFirmwareMetadata>(), logger).WithEncryption();
        }
    }
}
