/*
 * Turns a firmware conversion source into logical firmware metadata by passing only its first
 * source path to a per-file converter, which is a new LogicalFirmwareDefinitionConverter when none
 * is supplied. It accepts the Shaw source format and no other.
 */
using System.Linq;
using PRINOZO.Common.Parameters.LogicalModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    public class DefaultLogicalFirmwareMetadataConverter : ILogicalFirmwareMetadataConverter
    {
        private readonly ILogicalParameterFirmwareMetadataConverter _firmwareDefinitionConverter;

        public DefaultLogicalFirmwareMetadataConverter() : this(null)
        {
        }

        public DefaultLogicalFirmwareMetadataConverter(ILogicalParameterFirmwareMetadataConverter firmwareDefinitionConverter = null)
        {
            _firmwareDefinitionConverter = firmwareDefinitionConverter ?? new LogicalFirmwareDefinitionConverter();
        }

        public ILogicalFirmwareMetadata CreateLogicalFirmwareMetadata(IFirmwareConversionSource source)
        {
            // First() throws when SourcePaths is empty, and any paths after the first are ignored.
            return _firmwareDefinitionConverter.ToLogicalFirmwareDefinition(source.SourcePaths.First());
        }

        public bool IsCompatibleWithFormat(SupportedSourceFormat format)
        {
            return format == SupportedSourceFormat.Shaw;
        }
    }
}
