/*
 * Lists firmware update packages for the connected device by matching the update paths reported by
 * an availability provider against package assets on local disk.
 * GetAvailableFirmwarePackageAssetsAsync reads the allowed paths and checks that their rows are
 * consistent. It groups the rows by target firmware version and, for each firmware configuration
 * and LPI pair, calls FirmwareVersionExtensions to build packages, keeping only encrypted builds
 * by default. The static helpers resolve a file path that may exist in encrypted form and parse a
 * version from a package directory name. FirmwareVersionExtensions uses the first helper for every
 * file lookup.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.ComponentFramework.Data;
using System.IO;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    public class LocalDeviceFirmwareUpdatePackageAssetsProvider : IDeviceFirmwareUpdatePackageAssetsProvider
    {
        /// <summary>
        /// Shared with FirmwareVersionExtensions, which looks up this file name in each package
        /// directory.
        /// </summary>
        public const string ManifestXmlFileString = "manifest.xml";

        private readonly IDirectoryService _directoryService;
        private readonly IDevGetFittingCompatibilityV1Command _firmwareConfigurationCommand;
        private readonly IDevGetFirmwareVersionV1Command _firmwareVersionCommand;
        private readonly ICategorizedLogger _logger;
        private readonly ISerializer<FwiFileEntity> _packageMetadataSerializer;

        /// <summary>
        /// The constructor does not assign this field or the next one. Both must hold values before
        /// GetAvailableFirmwarePackageAssetsAsync runs, since that method dereferences them.
        /// </summary>
        [NeedsDependency]
        private readonly ICommonDataPath _commonDataPath;

        [NeedsDependency]
        private readonly IDeviceFirmwareUpdatePackageAvailabilityProvider _packageAvailabilityProvider;

        public LocalDeviceFirmwareUpdatePackageAssetsProvider(
            IDevGetFittingCompatibilityV1Command firmwareConfigurationCommand,
            IDevGetFirmwareVersionV1Command firmwareVersionCommand,
            IDirectoryService directoryService,
            ISerializer<FwiFileEntity>? packageMetadataSerializer = null,
            ICategorizedLogger? logger = null)
        {
            _firmwareConfigurationCommand = firmwareConfigurationCommand.ThrowIfNull(nameof(firmwareConfigurationCommand));
            _firmwareVersionCommand = firmwareVersionCommand.ThrowIfNull(nameof(firmwareVersionCommand));
            _directoryService = directoryService.ThrowIfNull(nameof(directoryService));
            _logger = logger ?? Logger.Common().BindCategory(nameof(LocalDeviceFirmwareUpdatePackageAssetsProvider));
            // May stay null; FirmwareVersionExtensions then substitutes its default encrypted
            // serializer.
            _packageMetadataSerializer = packageMetadataSerializer;
        }

        public async Task<IReadOnlyCollection<IDeviceFirmwareUpdatePackage>> GetAvailableFirmwarePackageAssetsAsync(bool onlyReturnEncryptedBuilds = true)
        {
            var allowedUpdatePathsFromDataAccess = await _packageAvailabilityProvider
                .GetAvailableFirmwareUpdateVersionsPathsAsync().ConfigureAwait(false);
            // With no enabled update paths, the method returns an empty collection before any
            // device command is sent.
            if (allowedUpdatePathsFromDataAccess.Count == 0)
            {
                _logger.Info("The Melverex export does not contain any enabled update paths for this device configuration. " +
                             "Internal Zenrovio tools can manually create an update package by using class " +
                             "DeviceFirmwareUpdatePackageFactory.");
                return Array.Empty<IDeviceFirmwareUpdatePackage>();
            }

            await _firmwareConfigurationCommand.GetFittingCompatibilityAsync(false).ConfigureAwait(false);
            // The current version is only used in log and exception messages below.
            var currentFirmwareVersion = await _firmwareVersionCommand.GetFirmwareVersionAsync(false).ConfigureAwait(false);

            var localDiscoveredPackageAssets =
                new List<IDeviceFirmwareUpdatePackage>(allowedUpdatePathsFromDataAccess.Count * 2);

            // Rows must agree on whether a firmware configuration version is present. For example,
            // 3 rows with 1 null is rejected, while 0 or 3 nulls is accepted.
            int nullOnFwCount = allowedUpdatePathsFromDataAccess.Count(x => x.firmwareConfigurationVersion == null);
            if (nullOnFwCount != 0 && nullOnFwCount != allowedUpdatePathsFromDataAccess.Count)
            {
                string errorMessage =
                    $"There were {allowedUpdatePathsFromDataAccess.Count} update paths returned from the query, but {nullOnFwCount} " +
                    $"had a null firmware config instead of all or none.";
                _logger.Error(errorMessage);
                throw new InvalidOperationException(errorMessage);
            }

            // Each group key is a target firmware version. Each group element is the configuration
            // and LPI pair from one row, so one version can produce several package lookups.
            foreach (var availablePackageRowGrouping in allowedUpdatePathsFromDataAccess
                .GroupBy(row => row.firmwareVersion,
                    row => (fwConfigVersion: row.firmwareConfigurationVersion, lpiVersion: row.logicalParameterInterfaceVersion))
                .Distinct().ToList())
            {
                var updatePathFirmwareVersion = availablePackageRowGrouping.Key;
                var possibleTargetVersions = availablePackageRowGrouping.ToList();

                if (possibleTargetVersions.Count > 1)
                {
                    // all LPI versions for a firmware version should be the same.
                    var firstLpiVersion = possibleTargetVersions.FirstOrDefault().lpiVersion;
                    // The null-conditional handles null LPI versions. A null entry matches only
                    // when the first entry is also null, so a mix of null and non-null LPI
                    // versions throws.
                    if (!possibleTargetVersions.All(x => x.lpiVersion?.Equals(firstLpiVersion) ?? firstLpiVersion == null))
                    {
                        string errorMessage =
                            $"There were differing LPI versions returned for the same target firmware version for" +
                            $" the update path from {currentFirmwareVersion} to {updatePathFirmwareVersion}";
                        _logger.Error(errorMessage);
                        throw new InvalidOperationException(errorMessage);
                    }

                    _logger.Debug($"The update from {currentFirmwareVersion} to {updatePathFirmwareVersion} on this aid has {possibleTargetVersions.Count} eligible firmware configuration versions in the export.");
                }

                possibleTargetVersions.ForEach(x =>
                {
                    // The same directory is read once for each configuration and LPI pair, and
                    // each call can return up to two packages. Item1 and Item2 are the
                    // configuration and LPI versions, passed in their positional slots.
                    foreach (var package in updatePathFirmwareVersion.CreateUpdatePackagesFromLocalFirmwareUpdateAssetsPathForVersion(
                        _commonDataPath,
                        preferEmptyVoiceDataFile: true, // always prefer an empty data file
                        x.Item1,
                        x.Item2,
                        _directoryService,
                        _logger,
                        _packageMetadataSerializer))
                    {
                        // By default only encrypted packages are kept; passing false keeps every
                        // build type found.
                        if (!onlyReturnEncryptedBuilds ||
                            package.BuildType == FirmwareEncryptionType.Encrypted)
                        {
                            localDiscoveredPackageAssets.Add(package);
                        }
                    }

                });
            }

            return localDiscoveredPackageAssets;
        }

        /*
         * {platform}/DSP{DspVersion}.MCU{McuVersion}/v{5DigitFirmwareVersion} (Unencrypted)
         * {platform}/DSP{DspVersion}.MCU{McuVersion}/v{5DigitFirmwareVersion}.enc (Encrypted)
         */
        public static bool TryGetPossiblyEncryptedFilePath(string firmwarePackagePath, string fileName, IDirectoryService directoryService,
            ICategorizedLogger logger, out string? possiblyEncryptedFilePath)
        {
            possiblyEncryptedFilePath = null;
            var logicalFilePath = Path.Combine(firmwarePackagePath, fileName);
            try
            {
                possiblyEncryptedFilePath = directoryService.FindEncryptedFilePath(logicalFilePath);
            }
            catch (FileNotFoundException)
            {
                logger.Info($"Could not find the file {logicalFilePath}.");
                return false;
            }

            return true;
        }

        public static FirmwareVersion GetFirmwareVersionFromFiveDigitFirmwareReleasePackagePath(string packagePath)
        {
            // Splits on the platform's primary directory separator only, takes the last segment
            // and turns underscores into dots before parsing. For example, a last segment "1_2_3"
            // is parsed as "1.2.3", and a trailing separator leaves an empty segment to parse.
            return FirmwareVersion.Parse(packagePath.Split(Path.DirectorySeparatorChar).Last().Replace('_', '.'));
        }
    }
}
