/*
 * Declares one void method that receives firmware metadata together with a firmware platform
 * value.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Parameters.MemoryModel.Entity;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester
{
    public interface IMetadataPostProcessor
    {
        void UpdateMetadataProperties(
            FirmwareMetadata metadata, 
            FirmwarePlatform platform);
    }
}
