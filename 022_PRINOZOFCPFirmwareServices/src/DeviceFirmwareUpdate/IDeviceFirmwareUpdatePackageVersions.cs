/*
 * Pairs the firmware version with the logical parameter interface version; both packages and
 * manifests extend it.
 */
using PRINOZO.Common.Definition.FirmwareStructures;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdatePackageVersions
    {
        FirmwareVersion FirmwareVersion { get; }
        ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion { get; }
    }
}
