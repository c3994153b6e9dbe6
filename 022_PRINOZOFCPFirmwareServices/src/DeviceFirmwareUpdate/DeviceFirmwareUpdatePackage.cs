using PRINOZO.Common.Definition.FirmwareStructures;
using System;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using System.Text;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    /// <summary>
    /// Identifies a single firmware update package. Packages are immutable and expose the path to the package, its
    /// Firmware product version, its build type and the metadata of its manifest.
    /// </summary>
    public class DeviceFirmwareUpdatePackage : IDeviceFirmwareUpdatePackage, IDeviceFirmwareUpdatePackageVersions
    {
        /// <summary>
        /// Constructs a new instance of this class with the specified Firmware
        /// package version, and optional other parameters.
        /// </summary>
        /// <param name="packagePath">The package file path to use.</param>
        /// <param name="packageManifest">The metadata from the package manifest and other identifying properties.
        /// </param>
        /// <param name="preferEmptyVoiceDataFile">If the empty voice data file should be used from the Firmware
        /// resolver results instead of the default, if it contains the file in question.</param>
        /// <param name="firmwareConfigurationVersion">The (prior)
        /// configuration that the update file is attempting to setup as the new
        /// configuration to have running after the update completes (optional).
        /// </param>
        /// <param name="buildType">The build type this package is.</param>
        public DeviceFirmwareUpdatePackage(string packagePath,
                IPackageManifestMetadata packageManifest,
                bool preferEmptyVoiceDataFile,
                FirmwareConfigurationVersion firmwareConfigurationVersion = null,
                FirmwareEncryptionType buildType = FirmwareEncryptionType.Encrypted)
        {
            // Enum.IsDefined rejects cast integers outside the declared members, since the value
            // is later hashed and logged as a build type.
            if (!System.Enum.IsDefined(typeof(FirmwareEncryptionType), buildType))
            {
                throw new ArgumentOutOfRangeException(nameof(buildType),
                        string.Format("The buildType value {0} is not defined.", buildType));
            }
            // Both the path and the manifest are required; an empty path is rejected as well as
            // null.
            this.PackagePath = packagePath.ThrowIfNullOrEmpty(nameof(packagePath));
            this.PackageManifest = packageManifest.ThrowIfNull(nameof(packageManifest));
            this.BuildType = buildType;
            // A null configuration version is allowed and means no new configuration is named.
            this.FirmwareConfigurationVersion = firmwareConfigurationVersion;
            this.PreferEmptyVoiceDataFile = preferEmptyVoiceDataFile;

            // The identifier is a hash of the firmware version taken once at construction, so
            // packages with equal versions share it; it is read from the manifest, so the manifest
            // must already be set.
            this.PackageIdentifier = this.FirmwareVersion.GetHashCode();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("Firmware Version: {0}", this.FirmwareVersion));
            sb.AppendLine(string.Format("LPI Version: {0}", this.LogicalParameterInterfaceVersion));
            sb.AppendLine(string.Format("Build Type: {0}", this.BuildType));
            sb.AppendLine("Path: " + this.PackagePath);
            sb.AppendLine(string.Format("Identifier: {0}", this.PackageIdentifier));
            return sb.ToString();
        }

        /// <summary>
        /// Gets the full file path of this package.
        /// </summary>
        public string PackagePath { get; }

        /// <summary>
        /// Gets the <see cref="FirmwareVersion"/> from the file.
        /// </summary>
        public FirmwareVersion FirmwareVersion => this.PackageManifest.FirmwareVersion;

        /// <summary>
        /// Gets the <see cref="FirmwareConfigurationVersion"/> from the
        /// file, which specifies the new configuration version which will be
        /// running after the update completes or null.
        /// </summary>
        public FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }

        /// <summary>
        /// Gets the <see cref="ILogicalParameterInterfaceVersion"/> from the file.
        /// </summary>
        public ILogicalParameterInterfaceVersion LogicalParameterInterfaceVersion => this.PackageManifest.LogicalParameterInterfaceVersion;

        /// <summary>
        /// Gets the <see cref="FirmwareEncryptionType"/> of the package, identifying the packaged executable's encryption
        /// method before packaging or decryption.
        /// </summary>
        public FirmwareEncryptionType BuildType { get; }

        /// <summary>
        /// Gets the package identifier for the particular package, derived from
        /// its firmware version.
        /// </summary>
        public int PackageIdentifier { get; }

        /// <summary>
        /// Gets the metadata which identifies this package.
        /// </summary>
        public IPackageManifestMetadata PackageManifest { get; }

        /// <summary>
        /// Gets a value indicating whether DFU should default to using an empty voice data file if it is available.
        /// </summary>
        public bool PreferEmptyVoiceDataFile { get; }
    }
}
