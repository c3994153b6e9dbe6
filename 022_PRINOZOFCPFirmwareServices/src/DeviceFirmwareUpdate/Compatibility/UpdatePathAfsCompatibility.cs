/*
 * Holds a source device's AFS directory alongside its compatibility flags and resolves the file id
 * and type to use when preserving a candidate file. The bond key and broadcast records files are
 * found at fixed ids 0 and 2 as Custom entries, the same ids AfsCompatibilityCheck queries. The
 * voice data file is found by scanning for the single entry that holds voice data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility
{
    public class UpdatePathAfsCompatibility : IUpdatePathAfsCompatibility
    {
        private const int BondKeyFileId = 0;
        private const int BroadcastRecordsFileId = 2;

        /// <summary>
        /// Maps each AFS file id on the source device to the file types stored at that id.
        /// </summary>
        public IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> SourceDeviceAfsFileDirectory { get; }
        public CompatibilityResults AfsCompatibilityResults { get; }

        public UpdatePathAfsCompatibility(IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> afsFileDirectory, CompatibilityResults compatibilityResults)
        {
            SourceDeviceAfsFileDirectory = afsFileDirectory.ThrowIfNull(nameof(afsFileDirectory));
            AfsCompatibilityResults = compatibilityResults;
        }

        /// <summary>
        /// Returns false, leaving fileInformation at its default tuple, when the file is absent or
        /// the candidate value has no case.
        /// </summary>
        public bool TryGetSourcePreservationCandidateFileIdAndType(PreservableFileCandidates afsFile, out (int fileId, FileTypeIds fileType) fileInformation)
        {
            fileInformation = default;

            switch (afsFile)
            {
                case PreservableFileCandidates.BondKeyFile:
                    if (SourceDeviceAfsFileDirectory.TryGetValue(BondKeyFileId, out var fileEntry) && fileEntry.Contains(FileTypeIds.Custom))
                    {
                        fileInformation = (BondKeyFileId, FileTypeIds.Custom);
                        return true;
                    }
                    
                    break;
                
                case PreservableFileCandidates.BroadcastRecordsFile:
                    if (SourceDeviceAfsFileDirectory.TryGetValue(BroadcastRecordsFileId, out fileEntry) && fileEntry.Contains(FileTypeIds.Custom))
                    {
                        fileInformation = (BroadcastRecordsFileId, FileTypeIds.Custom);
                        return true;
                    }

                    break;
                
                case PreservableFileCandidates.VoiceDataFile:
                    // Only succeeds when exactly one entry holds voice data; otherwise this case
                    // returns false.
                    var voiceDataFiles = SourceDeviceAfsFileDirectory.Where(x => x.Value.Contains(FileTypeIds.VoiceData)).Take(2).ToList();
                    // Take(2) above stops the scan at a second match, which is enough to tell
                    // exactly one entry from several without walking the whole directory.
                    if (voiceDataFiles.Count == 1)
                    {
                        fileInformation = (voiceDataFiles[0].Key, FileTypeIds.VoiceData);
                        return true;
                    }

                    break;
            }

            return false;
        }
    }
}
