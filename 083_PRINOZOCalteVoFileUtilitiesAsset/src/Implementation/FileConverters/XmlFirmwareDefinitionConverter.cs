/*
 * Deserializes an XML firmware definition file and turns it into FirmwareMetadata through
 * XmlFirmwareDefinitionEntityWrapper, and it accepts only the Xml source format.
 */
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;
using System.Linq;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    public class XmlFirmwareDefinitionConverter : IFirmwareDefinitionConverter
    {
        private readonly ISerializer<FwdefXmlFirmwareConfigurationEntity> _serializer;

        public XmlFirmwareDefinitionConverter()
            : this(null)
        {
        }

        /// <summary>
        /// A null serializer, which the parameterless constructor passes, falls back to a new
        /// XmlSerializer.
        /// </summary>
        public XmlFirmwareDefinitionConverter(ISerializer<FwdefXmlFirmwareConfigurationEntity> serializer)
        {
            _serializer = serializer ?? new XmlSerializer<FwdefXmlFirmwareConfigurationEntity>();
        }

        public bool IsCompatibleWithFormat(SupportedSourceFormat format)
        {
            return format == SupportedSourceFormat.Xml;
        }

        public FirmwareMetadata CreateFirmwareMetadata(IFirmwareConversionSource source)
        {
            // Only the first source path is read, and First throws if SourcePaths is empty.
            var entity = _serializer.DeserializeFromFile(source.SourcePaths.First());
            var wrapper = new XmlFirmwareDefinitionEntityWrapper(entity);

            return wrapper.ToFirmwareMetadata();
        }
    }
}
