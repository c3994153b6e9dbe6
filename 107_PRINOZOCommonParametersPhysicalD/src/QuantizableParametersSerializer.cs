using PRINOZO.Common.DataAccess.DataUnits;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.PhysicalDefinitions.Entity;
using PRINOZO.Common.Serialization;

namespace PRINOZO.Common.Parameters.PhysicalDefinitions
{
    /// <summary>
    ///     Represents a way to serialize physical storage files.
    /// </summary>
    public class QuantizableParametersSerializer : DataUnitSerializer<QuantizableParameterCollectionEntity>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="QuantizableParametersSerializer" /> class.
        /// </summary>
        /// <param name="typeSerializer">The <see cref="ISerializer{T}" /> to use.</param>
        /// <param name="logger">The <see cref="ICategorizedLogger" /> logger to use.</param>
        public QuantizableParametersSerializer(ISerializer<QuantizableParameterCollectionEntity> typeSerializer, ICategorizedLogger logger)
            : base(QuantizableParametersDataUnitDefinition.Common, typeSerializer, logger)
        { }

        /// <summary>
        ///     Instantiates a new <see cref="QuantizableParametersSerializer" /> with the default encryption serializer.
        /// </summary>
        /// <param name="logger">The <see cref="ICategorizedLogger" /> logger to use.</param>
        /// <returns>The <see cref="ISerializer{T}" />.</returns>
        public static ISerializer<QuantizableParameterCollectionEntity> CreateForEncryptedGpbSerialization(ICategorizedLogger logger)
        {
            // The protobuf serializer is wrapped so the file is decrypted before it is decoded.
            return new QuantizableParametersSerializer(new GpbSerializer<QuantizableParameterCollectionEntity>(), logger)
                .WithEncryption<QuantizableParameterCollectionEntity>();
        }
    }
}
