/*
 * Asynchronously lists the versions an update can lead to. Each entry is a tuple of firmware
 * version, firmware configuration version and logical parameter interface version.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.Common.Definition.FirmwareStructures;
using FirmwareConfigurationVersion = PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdatePackageAvailabilityProvider
    {
        Task<IReadOnlyCollection<(FirmwareVersion firmwareVersion,
            FirmwareConfigurationVersion firmwareConfigurationVersion,
            ILogicalParameterInterfaceVersion logicalParameterInterfaceVersion)>> GetAvailableFirmwareUpdateVersionsPathsAsync();
    }
}
