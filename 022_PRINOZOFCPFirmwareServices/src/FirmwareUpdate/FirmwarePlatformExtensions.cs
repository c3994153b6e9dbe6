/*
 * Builds the directory that holds protocol data for a firmware platform by joining the firmware
 * update assets path with the platform's own data directory name.
 */
using System.IO;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PlatformExtensions = PRINOZO.Common.Definition.FirmwareStructures.FirmwarePlatformExtensions;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public static class FirmwarePlatformExtensions
    {
        public static string ProtocolDataDirectory(
            this FirmwarePlatform firmwarePlatform, ICommonDataPath commonDataPath)
        {
            // A null commonDataPath throws here, before GetFirmwareUpdateAssetsPath is called on
            // it.
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            return Path.Combine(
                commonDataPath.GetFirmwareUpdateAssetsPath(),
                PlatformExtensions.DataDirectory(firmwarePlatform)
            );
        }
    }
}
