using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.Common.Parameters.FirmwareVersioning
{
    /// <summary>
    /// Finds the firmware files installed for each fitting configuration version.
    /// </summary>
    public interface IFirmwareConfigurationVersionMappingProvider
    {
        IEnumerable<FirmwareConfigurationVersionMapping> GetFirmwareConfigurationVersionMappingsAscending(string filePattern = "*_*_*_*_*.*");

        FirmwareConfigurationVersionMapping GetFirmwareConfigurationVersionMapping(FirmwareConfigurationVersion firmwareConfigurationVersion);
    }
}
