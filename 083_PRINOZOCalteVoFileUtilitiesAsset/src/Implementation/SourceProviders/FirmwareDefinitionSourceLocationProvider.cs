using System;
using System.IO;
using System.Text.RegularExpressions;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Serialization;

namespace PRINOZO.CalteVo.FileUtilities.AssetsHarvester.Implementation.SourceProviders
{
    /// <summary>
    /// Provides a default implementation of firmware definition source paths
    /// </summary>
    /// <remarks>Locations from which to read firmware definition files</remarks>
    public class FirmwareDefinitionSourceLocationProvider : IFirmwareDefinitionSourceLocationProvider
    {
        /// <summary>
        /// Gets the path to the artifacted firmware definitions
        /// from the build server for the default firmware version check.
        /// </summary>
        public const string MirrorT3Path = @"\\fileserver.example\Dept\Software Engineering\vol1\FirmwareReleasesMirror\Artifacts\T3\Firmware";

        /// <summary>Root path to all firmware definitions</summary>
        private const string StaticLegacyFirmwarePath = @"\\fileserver.example\Dept\Software Engineering\Intermediates\Firmware Definitions\Automated\NextGen\Static Legacy";

        private readonly IDirectoryService _directoryService;
        /// <summary>
        /// Matches the first dotted number run, e.g. "Static Legacy\2.3.1" gives "2.3.1"; a bare
        /// number without a dot does not match.
        /// </summary>
        private readonly Regex _versionRegex = new Regex(@"\d+(\.\d+)+", RegexOptions.Compiled);

        private static IFirmwareDefinitionSourceLocationProvider _common;
        public static IFirmwareDefinitionSourceLocationProvider Common =>
            ThreadSafe.LazyInit(ref _common, () => new FirmwareDefinitionSourceLocationProvider());

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareDefinitionSourceLocationProvider"/> class.
        /// </summary>
        /// <param name="directoryService">The directory service.</param>
        public FirmwareDefinitionSourceLocationProvider(IDirectoryService directoryService = null)
        {
            _directoryService = directoryService ?? DirectoryService.Common;
        }

        /// <inheritdoc />
        public string T3FirmwarePath => MirrorT3Path;

        /// <summary>
        /// Gets the path to the latest legacy firmware directory.
        /// </summary>
        public string GetLatestLegacyFirmwareVersionPath()
        {
            var firmwareVersionDirs = _directoryService.EnumerateDirectories(StaticLegacyFirmwarePath);
            var latestFirmwareVersion = new Version(1, 0, 0, 0);

            foreach (var dir in firmwareVersionDirs)
            {
                var version = GetVersionFromPath(dir);
                // System.Version compares component by component, so 2.10 ranks above 2.9, unlike
                // a string comparison.
                if (latestFirmwareVersion < version)
                    latestFirmwareVersion = version;
            }

            // Version.ToString prints only the components that were parsed, so "2.3" stays "2.3"
            // and matches the folder name.
            return Path.Combine(StaticLegacyFirmwarePath, latestFirmwareVersion.ToString());
        }

        /// <summary>
        /// Retrieves the version from path.
        /// </summary>
        private Version GetVersionFromPath(string path)
        {
            // The match runs over the full path, so digits with dots elsewhere in the path could
            // be picked up before the folder name.
            var versionMatch = _versionRegex.Match(path);
            return !versionMatch.Success
                ? new Version()
                : new Version(versionMatch.ToString());
        }
    }
}
