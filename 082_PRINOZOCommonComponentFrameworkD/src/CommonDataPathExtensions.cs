using System.IO;

namespace PRINOZO.Common.ComponentFramework.Data {
    /// <summary>
    /// Provides helpers and sub structure for cross platform development and properly use of data, configurations and
    /// other assets.
    /// </summary>
    public static class CommonDataPathExtensions {
        /// <summary>
        /// Name of the subdirectory that root of the firmware update bit-streams
        /// </summary>
        private const string FirmwareUpdateRootDirectory = "FirmwareUpdate";

        /// <summary>
        /// Name of the subdirectory for the differential differential dfu bit-streams
        /// </summary>
        private const string DifferentialDfuBitstreamAssetsDirectory = "DiffDfu";

        /// <summary>
        /// Return the path to the updateable bit streams
        /// </summary>
        public static string GetFirmwareUpdateAssetsPath(this ICommonDataPath commonDataPath) => Path.Combine(commonDataPath.GetCommonDataPath(), FirmwareUpdateRootDirectory);

        /// <summary>
        /// Returns the path to the differential dfu bit streams
        /// </summary>
        public static string GetDifferentialDfuBitstreamAssetsPath(this ICommonDataPath commonDataPath) => Path.Combine(commonDataPath.GetCommonDataPath(), DifferentialDfuBitstreamAssetsDirectory);
    }
}
