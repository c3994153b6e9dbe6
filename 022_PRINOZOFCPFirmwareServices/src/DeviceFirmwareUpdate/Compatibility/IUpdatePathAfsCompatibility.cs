/*
 * Exposes the source device's AFS file directory, keyed by an integer file id with the file types
 * for each id, together with the compatibility flags for an update path.
 * TryGetSourcePreservationCandidateFileIdAndType maps a preservation candidate to a source file id
 * and type.
 */
using System;
using System.Collections.Generic;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility
{
    public interface IUpdatePathAfsCompatibility
    {
        IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> SourceDeviceAfsFileDirectory { get; }
        CompatibilityResults AfsCompatibilityResults { get; }

        bool TryGetSourcePreservationCandidateFileIdAndType(
            PreservableFileCandidates afsFile,
            out (int fileId, FileTypeIds fileType) fileInformation);
    }

    /// <summary>
    /// The values combine with bitwise OR. All sets each of the seven non-zero bits, which is 0x7F,
    /// so (result &amp; All) == All holds only when every listed flag is set.
    /// </summary>
    [Flags]
    public enum CompatibilityResults
    {
        None = 0x00,
        AfsFileSystem = 0x01,
        VoiceDataFileCanBeSavedAndIsCompletelyCompatible = 0x02,
        VoiceDataFileAfsVersionCompatible = 0x04,
        ParameterScriptFile = 0x08,
        ContextFiles = 0x10,
        BondKeyFile = 0x20,
        BroadcastIsochronousStreamRecordsFile = 0x40,
        All = AfsFileSystem | VoiceDataFileCanBeSavedAndIsCompletelyCompatible | VoiceDataFileAfsVersionCompatible | ParameterScriptFile | BondKeyFile | ContextFiles | BroadcastIsochronousStreamRecordsFile
    }
}
