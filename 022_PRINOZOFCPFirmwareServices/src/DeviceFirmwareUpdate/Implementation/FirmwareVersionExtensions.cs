/*
 * Finds a firmware package directory on disk, checks its manifest and image definition, and builds
 * at most two update packages, one for each build type (unencrypted, encrypted) that the image
 * definition declares. The overload taking a common data path only works out the directory and
 * hands off to the overload taking a path. That overload runs its checks in a fixed order:
 * manifest, optional empty-voice image, required dfu.fwi image, the "build" condition, firmware
 * version and optional LPI version. Missing files or no declared build types give an empty
 * collection, while version mismatches throw. A separate helper compares two versions only when
 * platform and program match.
 */
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.ComponentFramework;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation
{
    /// <summary>
    /// Holds no state: every dependency arrives as an argument, and the optional ones get defaults
    /// when they are null.
    /// </summary>
    public static class FirmwareVersionExtensions
    {
        /*
         * {platform}/DSP{DspVersion}.MCU{McuVersion}/v{5DigitFirmwareVersion} (Unencrypted)
         * {platform}/DSP{DspVersion}.MCU{McuVersion}/v{5DigitFirmwareVersion}.enc (Encrypted)
         */
        /// <param name="preferEmptyVoiceDataFile">If true, uses the empty voice data file when it is available; otherwise always uses the non-empty voice data file.</param>
        /// <returns>A list of IDeviceFirmwareUpdatePackage packages that were found at the path.</returns>
        public static IReadOnlyCollection<IDeviceFirmwareUpdatePackage>
            CreateUpdatePackagesFromLocalFirmwareUpdateAssetsPathForVersion(this FirmwareVersion targetFirmwareVersion,
                ICommonDataPath commonDataPath,
                bool preferEmptyVoiceDataFile,
                FirmwareConfigurationVersion? targetFirmwareConfigurationVersion = null,
                ILogicalParameterInterfaceVersion? targetLpiVersion = null,
                IDirectoryService? directoryService = null,
                ICategorizedLogger? logger = null,
                ISerializer<FwiFileEntity>? assetMetadataSerializer = null)
        {
            targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));
            commonDataPath.ThrowIfNull(nameof(commonDataPath));
            logger ??= Logger.Common().BindCategory(nameof(FirmwareVersionExtensions));
            assetMetadataSerializer ??= new YaxSerializer<FwiFileEntity>().WithEncryption();

            // The package directory is the firmware update assets root joined with the directory
            // name that the target version builds for itself.
            var firmwareUpdateAssetsPath = commonDataPath.GetFirmwareUpdateAssetsPath();
            var fwFilePath =
                targetFirmwareVersion.GetFirmwareDirectoryName(true);

            directoryService ??= DirectoryService.Common;

            var firmwarePackagePath = Path.Combine(firmwareUpdateAssetsPath, fwFilePath);
            // Every check and all package building happen in the path-based overload; this
            // overload only resolves the directory.
            return CreateUpdatePackagesFromLocalFirmwareUpdateAssetsPathForVersion(targetFirmwareVersion,
                firmwarePackagePath, preferEmptyVoiceDataFile, targetFirmwareConfigurationVersion, targetLpiVersion,
                directoryService, logger, assetMetadataSerializer);
        }

        /// <remarks>Warning, this code can return multiple IDeviceFirmwareUpdatePackage packages!</remarks>
        public static IReadOnlyCollection<IDeviceFirmwareUpdatePackage>
            CreateUpdatePackagesFromLocalFirmwareUpdateAssetsPathForVersion(this FirmwareVersion targetFirmwareVersion,
                string firmwarePackagePath,
                bool preferEmptyVoiceDataFile,
                FirmwareConfigurationVersion? targetFirmwareConfigurationVersion = null,
                ILogicalParameterInterfaceVersion? targetLpiVersion = null,
                IDirectoryService? directoryService = null,
                ICategorizedLogger? logger = null,
                ISerializer<FwiFileEntity>? assetMetadataSerializer = null)
        {
            targetFirmwareVersion.ThrowIfNull(nameof(targetFirmwareVersion));
            firmwarePackagePath.ThrowIfNullOrEmpty(nameof(firmwarePackagePath));

            // Null collaborators are replaced here too, because callers may reach this overload
            // directly. A null serializer from the provider class also ends up here.
            directoryService ??= DirectoryService.Common;
            logger ??= Logger.Common().BindCategory(nameof(FirmwareVersionExtensions));
            assetMetadataSerializer ??= new YaxSerializer<FwiFileEntity>().WithEncryption();

            var shouldHaveUnencryptedBuild = false;
            var shouldHaveEncryptedBuild = false;

            string? possiblyEmptyDataFile = null;

            bool returnedEmptyDataFile = false;

            // A missing manifest is not an error: it is logged and yields an empty collection, so
            // callers can probe directories that hold no package.
            if (!LocalDeviceFirmwareUpdatePackageAssetsProvider.TryGetPossiblyEncryptedFilePath(firmwarePackagePath,
                    LocalDeviceFirmwareUpdatePackageAssetsProvider.ManifestXmlFileString,
                    directoryService, logger,
                    out var possiblyEncryptedManifestXmlPath))
            {
                logger.Info($"Could not locate the package manifest file {LocalDeviceFirmwareUpdatePackageAssetsProvider.ManifestXmlFileString} in the package directory.");
                return new IDeviceFirmwareUpdatePackage[0];
            }

            // The manifest metadata is built before the image files are checked, but its firmware
            // and LPI versions are only compared further down, after a build type has been found.
            IPackageManifestMetadata packageManifestMetadata = new PackageManifestMetadata(possiblyEncryptedManifestXmlPath, logger, directoryService);

            if (preferEmptyVoiceDataFile)
            {
                // The assignment inside the condition records whether the empty-voice image was
                // found. That flag later chooses which .fwi file is read and is passed on to each
                // package.
                if (!(returnedEmptyDataFile = LocalDeviceFirmwareUpdatePackageAssetsProvider
                    .TryGetPossiblyEncryptedFilePath(firmwarePackagePath,
                        Path.Combine("image_definition", "dfu_no_voice.fwi"), directoryService,
                        logger, out possiblyEmptyDataFile)))
                {
                    logger.Info("Could not find the empty voice data file dfu_no_voice.fwi in the package directory.");
                }
            }

            // dfu.fwi is required even when the empty-voice image exists; without it the package
            // is rejected and an empty collection is returned.
            if (!LocalDeviceFirmwareUpdatePackageAssetsProvider.TryGetPossiblyEncryptedFilePath(firmwarePackagePath,
                Path.Combine("image_definition", "dfu.fwi"),
                directoryService, logger, out var requiredDataFilePath))
            {
                logger.Info("Could not find the required file dfu.fwi in the package directory.");
                return new IDeviceFirmwareUpdatePackage[0];
            }

            // When the empty-voice image was not asked for or not found, the build types are read
            // from dfu.fwi instead.
            if (!returnedEmptyDataFile)
            {
                // fall back to non-empty voice data file
                possiblyEmptyDataFile = requiredDataFilePath;
            }

            // Single throws if the image definition has no condition with id "build" (compared
            // case-insensitively) or has more than one. The null-forgiving operator holds because
            // either the empty-voice lookup succeeded or the path was just set from
            // requiredDataFilePath.
            var buildTypeDefinition =
                FwiFileEntity.Load(possiblyEmptyDataFile!, directoryService, assetMetadataSerializer)
                    .ConditionDefinitions
                    .Single(cond => cond.Id.Equals("build", System.StringComparison.OrdinalIgnoreCase));

            // Both flags can be true. For example, a "build" condition whose values match both
            // build types gives two packages for the same directory.
            shouldHaveUnencryptedBuild =
                buildTypeDefinition.Values.Any(cond =>
                    cond.ConditionValueMatchesBuildType(FirmwareEncryptionType.Unencrypted));
            shouldHaveEncryptedBuild = buildTypeDefinition.Values.Any(cond =>
                cond.ConditionValueMatchesBuildType(FirmwareEncryptionType.Encrypted));

            // A readable image definition that declares neither build type is logged and treated
            // like a missing package.
            if (!shouldHaveUnencryptedBuild && !shouldHaveEncryptedBuild)
            {
                logger.Info(
                    $"The firmware update package for target version {targetFirmwareVersion} has assets available but does not have metadata for any defined build types.");
                return new IDeviceFirmwareUpdatePackage[0];
            }

            // Unlike missing files, a manifest that reports a different firmware version throws,
            // because the directory content does not match the version it was looked up for.
            if (!packageManifestMetadata.FirmwareVersion.Equals(targetFirmwareVersion))
            {
                throw new System.InvalidOperationException(
                    $"{targetFirmwareVersion}'s manifest.xml reported firmware version {packageManifestMetadata.FirmwareVersion}, instead of the expected {targetFirmwareVersion}");
            }

            // The LPI version is only checked when the caller supplies one; a null target accepts
            // any manifest LPI version.
            if (targetLpiVersion != null &&
                !targetLpiVersion.Equals(packageManifestMetadata.LogicalParameterInterfaceVersion))
            {
                logger.Error(
                    $"The LPI version included in a Melverex export for the update to {targetFirmwareVersion} does not match the LPI version in the package's manifest.xml {packageManifestMetadata.LogicalParameterInterfaceVersion}");
                throw new System.ArgumentException(
                    $"The LPI version included in a Melverex export for the update to {targetFirmwareVersion} does not match the LPI version in the package's manifest.xml {packageManifestMetadata.LogicalParameterInterfaceVersion}",
                    nameof(targetLpiVersion));
            }

            // Capacity 2 matches the two build types. Unencrypted is always added before
            // encrypted.
            var packages = new List<IDeviceFirmwareUpdatePackage>(2);

            if (shouldHaveUnencryptedBuild)
            {
                // The empty-voice flag is true only when it was preferred and the file was
                // actually found, so a fallback to dfu.fwi reports false.
                packages.Add(new DeviceFirmwareUpdatePackage(firmwarePackagePath, packageManifestMetadata,
                    preferEmptyVoiceDataFile && returnedEmptyDataFile, targetFirmwareConfigurationVersion,
                    FirmwareEncryptionType.Unencrypted));
            }

            if (shouldHaveEncryptedBuild)
            {
                packages.Add(new DeviceFirmwareUpdatePackage(firmwarePackagePath,
                    packageManifestMetadata, preferEmptyVoiceDataFile && returnedEmptyDataFile,
                    targetFirmwareConfigurationVersion,
                    FirmwareEncryptionType.Encrypted));
            }

            return packages;
        }

        /// <summary>
        /// Returns false with compareResult left at 0 when platform or program differ, so 0 alone
        /// does not mean equal. Otherwise compareResult is the sign-carrying result of CompareTo.
        /// </summary>
        public static bool TryCompareForSamePlatformAndProgram(this FirmwareVersion versionOne,
            FirmwareVersion versionTwo, out int compareResult)
        {
            compareResult = 0;
            if (versionOne.Platform != versionTwo.Platform || versionOne.Program != versionTwo.Program)
            {
                return false;
            }

            compareResult = versionOne.CompareTo(versionTwo);
            return true;
        }
    }
}
