/*
 * Serializes manufacturer data area MemoryBlock definitions as a data unit described by
 * ManufacturerDataAreaDataUnitDefinition.Common, using a supplied type serializer.
 */
namespace PRINOZO.TeldeLia.Parameters.ManufacturerDataArea
{
    using PRINOZO.Common.DataAccess.DataUnits;
    using PRINOZO.Common.Logging;
    using PRINOZO.Common.Parameters.MemoryModel.Entity;
    using PRINOZO.Common.Serialization;

    public class ManufacturerDataAreaDefinitionSerializer : DataUnitSerializer<MemoryBlock>
    {
        public ManufacturerDataAreaDefinitionSerializer(ISerializer<MemoryBlock> typeSerializer, ICategorizedLogger logger)
            : base(ManufacturerDataAreaDataUnitDefinition.Common, typeSerializer, logger)
        {
        }

        public static ISerializer<MemoryBlock> CreateForEncryptedGpbSerialization(ICategorizedLogger logger)
        {
            // Wraps a protocol-buffer serializer for MemoryBlock in this data unit serializer,
            // then adds encryption on top.
            return new ManufacturerDataAreaDefinitionSerializer(new GpbSerializer<MemoryBlock>(), logger).WithEncryption();
        }
    }
}
