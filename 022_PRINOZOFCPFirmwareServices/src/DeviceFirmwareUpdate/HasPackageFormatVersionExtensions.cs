using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Extension methods for package format support checks.
    /// </summary>
    public static class HasPackageFormatVersionExtensions
    {
        /// <summary>
        /// Checks if the package format version supports compressed application package data blocks.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if package compression is supported. This option is available on newer firmware revisions
        /// only. This option is valid for incremental downloads only.</returns>
        public static bool GetAreCompressedApplicationPackageDataBlocksSupported(
                this IHasPackageFormatVersion packageFormatVersion)
        {
            // Each check below compares one version against its own minimum, so each feature can
            // be turned on by format version on its own; a null argument throws
            // NullReferenceException.
            return packageFormatVersion.PackageFormatVersion >= DfuGetPackageCapabilitiesV1Command.CompressedNvmDataMinimumVersion;
        }

        /// <summary>
        /// Checks if the package format version supports integrity checks.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if integrity checks are supported.</returns>
        public static bool GetIsPackageIntegrityCheckSupported(this IHasPackageFormatVersion packageFormatVersion)
        {
            // Integrity checks start at their own minimum format version, which does not have to
            // match the other features.
            return packageFormatVersion.PackageFormatVersion >= DfuGetPackageCapabilitiesV1Command.IntegrityChecksMinimumVersion;
        }

        /// <summary>
        /// Checks if the package format version supports incremental update.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if incremental update is supported by the package.</returns>
        public static bool GetIsIncrementalDfuSupported(this IHasPackageFormatVersion packageFormatVersion)
        {
            // The incremental check depends only on the package format version, not on device
            // firmware.
            return packageFormatVersion.PackageFormatVersion >= DfuGetPackageCapabilitiesV1Command.IncrementalDfuMinimumVersion;
        }

        /// <summary>
        /// Checks if the package format version supports differential update.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if differential update is supported by the package.</returns>
        public static bool GetIsDifferentialDfuSupported(this IHasPackageFormatVersion packageFormatVersion)
        {
            // The differential check is separate from the incremental one; a package can meet one
            // minimum and not the other.
            return packageFormatVersion.PackageFormatVersion >= DfuGetPackageCapabilitiesV1Command.DifferentialDfuMinimumVersion;
        }

        /// <summary>
        /// Checks if the package format version supports bookmarks.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if bookmarks are supported by the package.</returns>
        public static bool GetAreBookmarksSupported(this IHasPackageFormatVersion packageFormatVersion)
        {
            // Bookmarks follow their own minimum version, in the same way as the checks above.
            return packageFormatVersion.PackageFormatVersion >= DfuGetPackageCapabilitiesV1Command.BookmarkDfuMinimumVersion;
        }

        /// <summary>
        /// Checks if the DFU package format definition supports parameter data script
        /// initialization parcel commands to create a transfer file for the parameter script instead of utilizing
        /// operation parcels.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if parameter script file transfer control parcels are supported by the package.</returns>
        public static bool GetAreParameterScriptFileTransferControlParcelsSupported(
                this IHasPackageFormatVersion packageFormatVersion)
        {
            // Below this version, parameter scripts go through operation parcels instead of file
            // transfer control parcels.
            return packageFormatVersion.PackageFormatVersion >= DfuGetPackageCapabilitiesV1Command.ParameterScriptFileTransferMinimumVersion;
        }

        /// <summary>
        /// Checks if the DFU package format definition is expected to initialize target wear leveled content in the DFU
        /// process, such as the Melverex instead of relying on a bookmark to be added after download.
        /// </summary>
        /// <param name="packageFormatVersion">The DFU package version object.</param>
        /// <returns>True if wear leveling partition initialization optimization is supported.</returns>
        public static bool GetIsInitializingTargetPartitionWearLevelingSupported(
                this IHasPackageFormatVersion packageFormatVersion)
        {
            // No application supporting this yet.
            return false;
        }

        /// <summary>
        /// Converts the version to a package format version representation.
        /// </summary>
        /// <param name="version">The version to turn to a package version with.</param>
        /// <returns>A new package format version.</returns>
        public static HasPackageFormatVersion ToPackageFormatVersion(this Version version)
        {
            // The given version is passed to the HasPackageFormatVersion constructor as it is.
            return new HasPackageFormatVersion(version);
        }
    }
}
