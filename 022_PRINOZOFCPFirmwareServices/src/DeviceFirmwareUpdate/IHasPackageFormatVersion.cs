/*
 * Reports the package format version as a System.Version.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IHasPackageFormatVersion
    {
        Version PackageFormatVersion { get; }
    }
}
