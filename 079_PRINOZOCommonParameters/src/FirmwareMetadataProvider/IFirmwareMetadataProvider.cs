using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    /// <summary>
    /// Supplies the memory layout (banks, blocks and parameters) of a firmware configuration.
    /// Providers are often chained, each wrapping another and adjusting what it returns.
    /// </summary>
    public interface IFirmwareMetadataProvider
    {
        FirmwareMetadata GetFirmwareMetadata(FirmwareConfigurationVersion firmwareConfig, ICategorizedLogger logger);
    }
}
