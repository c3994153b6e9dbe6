/*
 * Describes one update package. Besides the versions from its base interface, it carries an
 * integer identifier, a file path, the encryption build type, manifest metadata, a firmware
 * configuration version and whether an empty voice data file is preferred.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using FirmwareConfigurationVersion = PRINOZO.Common.Definition.FirmwareStructures.FirmwareConfigurationVersion;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IDeviceFirmwareUpdatePackage : IDeviceFirmwareUpdatePackageVersions
    {
        int PackageIdentifier { get; }
        string PackagePath { get; }
        FirmwareEncryptionType BuildType { get; }
        
        IPackageManifestMetadata PackageManifest { get; }
        FirmwareConfigurationVersion FirmwareConfigurationVersion { get; }
        bool PreferEmptyVoiceDataFile { get; }
    }
}
