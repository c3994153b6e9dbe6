/*
 * Describes a package manifest. Besides the versions from its base interface, it offers
 * negotiation helpers that intersect the package's format versions and script opcodes with
 * capability integers reported by the source, and it reports whether integrity checks are
 * supported. It also carries the AFS and context file format versions, per-file AFS metadata
 * (context files keyed by integer id, other files by file type) and the manifest's path.
 */
using System;
using System.Collections.Generic;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Scripts.Preservation;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate
{
    public interface IPackageManifestMetadata : IDeviceFirmwareUpdatePackageVersions
    {
         /// <summary>
         /// Returns the newest format version that the package shares with the source capabilities.
         /// </summary>
         IHasPackageFormatVersion
             GetMostRecentPackageFormatVersionInCommonWith(IReadOnlyCollection<int> sourcePackageFormatCapabilities);

        IReadOnlyCollection<DfuGetScriptCapabilities>
            GetSupportedScriptOpcodesInCommonWith(IReadOnlyCollection<int> sourceScriptCapabilities);

        bool SupportsIntegrityChecks { get; }

        IReadOnlyCollection<int> PackageFormatVersionCapabilityBits { get; }

        
        Version AfsVersion { get; }
        Version ContextFilesMajorMinorFormatVersion { get; }

        IReadOnlyDictionary<int, ManifestAfsFileMetadata> ContextFilesAfsMetadata { get; }
        
        IReadOnlyDictionary<FileTypeIds, IReadOnlyCollection<ManifestAfsFileMetadata>>
            AfsFilesMetadataExceptContexts { get; }

        string ManifestFilePath { get; }
    }
}
