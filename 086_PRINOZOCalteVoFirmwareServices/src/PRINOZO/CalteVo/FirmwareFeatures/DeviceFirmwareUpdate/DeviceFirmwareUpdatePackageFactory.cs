/*
 * Turns a local firmware release folder into device firmware update packages. It validates the
 * path, strips one trailing separator, and derives the firmware version from the folder path. It
 * then builds the packages from the assets in that folder for that version.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;

namespace PRINOZO.CalteVo.FirmwareFeatures.DeviceFirmwareUpdate
{
    [PublicAPI]
    public static class DeviceFirmwareUpdatePackageFactory
    {
        public static IReadOnlyCollection<IDeviceFirmwareUpdatePackage> CreateDeviceFirmwareUpdatePackageFromPath([NotNull] string updatePackagePath,
            bool preferEmptyVoiceDataFile = false,
            [CanBeNull] FirmwareConfigurationVersion targetFirmwareConfigurationVersion = null,
            IDirectoryService directoryService = null /* null = default */ )
        {
            // A null or empty path throws here, before the Last() call below, which would fail on
            // an empty string.
            updatePackagePath.ThrowIfNullOrEmpty(nameof(updatePackagePath));
            // A null directory service falls back to DirectoryService.Common.
            directoryService = directoryService ?? DirectoryService.Common;

            // Remove trailing slash if any
            if (updatePackagePath.Last().Equals(Path.DirectorySeparatorChar))
            {
                // Only a single trailing Path.DirectorySeparatorChar is removed; other separator
                // characters and repeated separators stay.
                updatePackagePath = updatePackagePath.Substring(0, updatePackagePath.Length - 1);
            }

            // Identify the firmware version from the release package path.
            var firmwareVersion = LocalDeviceFirmwareUpdatePackageAssetsProvider.GetFirmwareVersionFromFiveDigitFirmwareReleasePackagePath(updatePackagePath);

            // Create the update packages from the locally available firmware release
            var packages = firmwareVersion.CreateUpdatePackagesFromLocalFirmwareUpdateAssetsPathForVersion(updatePackagePath,
                preferEmptyVoiceDataFile, targetFirmwareConfigurationVersion, directoryService: directoryService);

            return packages;
        }
    }
}
