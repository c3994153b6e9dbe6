/*
 * Groups a source version, a target version and a build type into one key; the record compares by
 * these three values.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    public record CachedDifferenceFileMetadataKey(FirmwareVersion SourceVersion, FirmwareVersion TargetVersion, FirmwareEncryptionType BuildType);
}
