/*
 * Adds a GetFirmwareMetadata overload without a logger parameter; it supplies the common logger
 * bound to the provider as category and forwards to the interface method.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.Common.Parameters.FirmwareMetadataProvider
{
    public static class ExtendIFirmwareMetadataProvider
    {
        public static FirmwareMetadata GetFirmwareMetadata( this IFirmwareMetadataProvider provider, FirmwareConfigurationVersion firmwareConfig )
        {
            return provider.GetFirmwareMetadata( firmwareConfig, Logger.Common().BindCategory( provider ) );
        }
    }
}
