/*
 * Converts legacy fwdef firmware definition files into FirmwareMetadata. The file is deserialized
 * with an injected or default XML serializer, wrapped, and mapped using the version supplied by
 * the conversion source.
 */
#region Using Directives

using System.Linq;
using PRINOZO.Common.Parameters.MemoryModel.Entity;
using PRINOZO.Common.Serialization;
using PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.Entities;

#endregion

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.FileConverters
{
    public class LegacyFirmwareDefinitionConverter : IFirmwareDefinitionConverter
    {
        private readonly ISerializer<LegacyFirmwareDefinitionEntity>? _serializer;

        public LegacyFirmwareDefinitionConverter()
            : this(null)
        { }

        public LegacyFirmwareDefinitionConverter(ISerializer<LegacyFirmwareDefinitionEntity>? serializer)
        {
            this._serializer = serializer ?? new XmlSerializer<LegacyFirmwareDefinitionEntity>();
        }

        /// <summary>
        /// Claims only the Fwdef format.
        /// </summary>
        public bool IsCompatibleWithFormat(SupportedSourceFormat format) => format == SupportedSourceFormat.Fwdef;

        public FirmwareMetadata CreateFirmwareMetadata(IFirmwareConversionSource source)
        {
            // Only the first source path is read; any further paths are ignored. The constructor
            // always assigns a serializer, so the field is never null here.
            var entity = this._serializer!.DeserializeFromFile(source.SourcePaths.First());

            var wrapper = new LegacyFirmwareDefinitionEntityWrapper(entity);

            return wrapper.ToFirmwareMetadata(source.Version);
        }
    }
}
