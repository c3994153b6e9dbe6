/*
 * Holds one firmware update path as an immutable value: the firmware version the device starts
 * from, the version it is updated to, and the target configuration version.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;

namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    public class FirmwareUpdatePath
    {
        public FirmwareUpdatePath(
            FirmwareVersion sourceFirmwareVersion, 
            FirmwareVersion targetFirmwareVersion,
            FirmwareConfigurationVersion targetFirmwareConfigurationVersion)
        {
            // Each argument is null-checked, so a constructed instance always has all three
            // properties set; a null argument throws instead of producing a partial path.
            SourceFirmwareVersion = sourceFirmwareVersion
                .ThrowIfNull(nameof(sourceFirmwareVersion));
            TargetFirmwareVersion = targetFirmwareVersion
                .ThrowIfNull(nameof(targetFirmwareVersion));
            TargetFirmwareConfigurationVersion = targetFirmwareConfigurationVersion
                .ThrowIfNull(nameof(targetFirmwareConfigurationVersion));
        }

        public FirmwareVersion SourceFirmwareVersion { get; }

        public FirmwareVersion TargetFirmwareVersion { get; }

        public FirmwareConfigurationVersion TargetFirmwareConfigurationVersion { get; }
    }
}
