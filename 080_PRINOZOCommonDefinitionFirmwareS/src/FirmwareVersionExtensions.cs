using System;

namespace PRINOZO.Common.Definition.FirmwareStructures
{
    public static class FirmwareVersionExtensions
    {
        /// <summary>
        /// Converts the firmware version to what the directory name should be in the firmware directory,
        /// given the folder structure for how firmware is stored.
        ///
        /// Examples:
        ///  - Firmware 2.3.0.39.51 -> 002_003_000_039_00051
        ///  - Firmware 2.3.0.39.0  -> 002_003_000_039
        /// </summary>
        /// <param name="firmwareVersion">Firmware version in format {major}.{minor}.{milestone}.{build}.{tweak}.</param>
        /// <param name="includeBuildNumber">Include the tweak version on the end of the firmware directory name.</param>
        public static string GetFirmwareDirectoryName(this FirmwareVersion firmwareVersion, bool includeBuildNumber = true)
        {
            // Each part is padded to three digits and Build to five. Longer numbers are written in
            // full, not cut off. For example, 2.3.0.39.51 becomes 002_003_000_039_00051.
            if (!includeBuildNumber)
            {
                // 4 component version format
                return FormattableString.Invariant($"{firmwareVersion.Platform:000}_{firmwareVersion.Program:000}_{firmwareVersion.Milestone:000}_{firmwareVersion.Revision:000}");
            }

            // 5 component version format
            return FormattableString.Invariant($"{firmwareVersion.Platform:000}_{firmwareVersion.Program:000}_{firmwareVersion.Milestone:000}_{firmwareVersion.Revision:000}_{firmwareVersion.Build:00000}");
        }
    }
}
