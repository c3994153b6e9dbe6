/*
 * Maps a firmware configuration to its metadata file path, logging through the given logger.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public interface IFirmwareMetadataFilePathProvider
    {
        string GetOrCreateFirmwareMetadataFilePath(FirmwareConfigurationVersion configuration, ICategorizedLogger logger);
    }
}
