/*
 * Decides which parts of a source device's application file system (AFS) can survive a firmware
 * update to a target package, and returns the answer as CompatibilityResults flags. It first
 * checks a cache keyed by source and target version. On a miss it builds attribute queries for the
 * device's voice data, script and context files, plus the optional custom files at ids 0 and 2. It
 * gathers the matching target manifest metadata in the same order, so the two lists pair up by
 * index. A filesystem version mismatch clears every flag. Otherwise each file's checks clear its
 * own flags, and the final result is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility
{
    public class AfsCompatibilityCheck : IAfsCompatibilityCheck
    {
        /// <summary>
        /// Fixed AFS file ids where the source directory is expected to hold the bond key file and
        /// the broadcast records file, each as a Custom file type.
        /// </summary>
        private const int BondKeyFileId = 0;
        private const int BroadcastRecordFildId = 2;

        private readonly IAfsGetVersionV1Command _readApplicationFileSystemVersionCommandFactory;
        private readonly IAfsGetAttributesV1Command _getFileAttributesCommandFactory;
        private readonly IPiccoloCommandProcessor _piccoloCommandProcessor;
        private readonly IApplicationCache _applicationCache;
        private readonly FirmwareVersion _sourceVersion;
        private readonly ICategorizedLogger _log;
        /// <summary>
        /// Maps each AFS file id on the source device to the file types stored at that id.
        /// </summary>
        private readonly IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> _sourceDeviceAfsDirectory;

        public AfsCompatibilityCheck(IReadOnlyDictionary<int, IReadOnlyCollection<FileTypeIds>> sourceDeviceAfsDirectory, IAfsGetVersionV1Command readApplicationFileSystemVersionCommandFactory, IAfsGetAttributesV1Command getFileAttributesCommandFactory, IPiccoloCommandProcessor piccoloCommandProcessor, FirmwareVersion sourceVersion, ICategorizedLogger log, IApplicationCache applicationCacheOverride = null)
        {
            _sourceDeviceAfsDirectory = sourceDeviceAfsDirectory.ThrowIfNull(nameof(sourceDeviceAfsDirectory));
            _readApplicationFileSystemVersionCommandFactory = readApplicationFileSystemVersionCommandFactory.ThrowIfNull(nameof(readApplicationFileSystemVersionCommandFactory));
            _getFileAttributesCommandFactory = getFileAttributesCommandFactory.ThrowIfNull(nameof(getFileAttributesCommandFactory));
            _piccoloCommandProcessor = piccoloCommandProcessor.ThrowIfNull(nameof(piccoloCommandProcessor));
            // With no override, the shared ApplicationCache.Common instance is used, so results
            // for a version pair can be reused by other instances that use it.
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _sourceVersion = sourceVersion.ThrowIfNull(nameof(sourceVersion));
            _log = log.ThrowIfNull(nameof(log));
        }

        public async Task<CompatibilityResults> GetAreSourceAndTargetPackageAfsCompatibleAsync(IDeviceFirmwareUpdatePackage targetFirmwarePackage)
        {
            _log.Info($"Determining AFS compatibility between source version {_sourceVersion} and target version {targetFirmwarePackage.FirmwareVersion}.");

            var cache = _applicationCache.GetCache<(FirmwareVersion Source, FirmwareVersion Target), CompatibilityResults>("AfsCompatible", 2);
            // A hit returns the stored flags without sending any command to the device.
            if (cache.TryGetValue((_sourceVersion, targetFirmwarePackage.FirmwareVersion), out var areCompatible))
            {
                _log.Info($"Source version {_sourceVersion} and target version {targetFirmwarePackage.FirmwareVersion} have already been checked for compatibility; result: {areCompatible}");
                return areCompatible;
            }

            var readApplicationFileSystemVersionCommand = _readApplicationFileSystemVersionCommandFactory.CreateCommand();

            // Single throws when no directory entry, or more than one, holds voice data or script
            // data. The context query uses First, so with several context entries only the first
            // in enumeration order is checked; First still throws if there are none.
            var getSourceVoiceDataFileAttributesCommand = _getFileAttributesCommandFactory.CreateCommand((ushort)_sourceDeviceAfsDirectory.Single(x => x.Value.Contains(FileTypeIds.VoiceData)).Key, FileTypeIds.VoiceData, true);
            var getSourceParameterScriptFileAttributesCommand = _getFileAttributesCommandFactory.CreateCommand((ushort)_sourceDeviceAfsDirectory.Single(x => x.Value.Contains(FileTypeIds.Script)).Key, FileTypeIds.Script, true);
            var getSourceContextFileAttributesCommand = _getFileAttributesCommandFactory.CreateCommand((ushort)_sourceDeviceAfsDirectory.First(x => x.Value.Contains(FileTypeIds.ContextData)).Key, FileTypeIds.ContextData, true);
            // Order matters: results are later read by position and paired with
            // metadataFromManifest. Index 0 is voice data, 1 is script, 2 is context, then bond
            // key and broadcast records when present. Capacity 5 is the three fixed queries plus
            // the two optional ones.
            var allAfsAttributesCommands = new List<IPiccoloCommand<IAfsGetAttributesV1Response>>(5)
            {
                getSourceVoiceDataFileAttributesCommand,
                getSourceParameterScriptFileAttributesCommand,
                getSourceContextFileAttributesCommand
            };

            IPiccoloCommand<IAfsGetAttributesV1Response>? getSourceBondFileAttributesCommand = null;
            IPiccoloCommand<IAfsGetAttributesV1Response>? getSourceBroadcastRecordFileAttributesCommand = null;

            var metadataFromManifest = new List<ManifestAfsFileMetadata>();

            var targetPackageManifest = targetFirmwarePackage.PackageManifest;
            // Single throws unless the target manifest lists exactly one voice data entry and
            // exactly one script entry.
            var voiceDataFileManifestMetadata = targetPackageManifest.AfsFilesMetadataExceptContexts[FileTypeIds.VoiceData].Single();
            var parameterScriptFileManifestMetadata = targetPackageManifest.AfsFilesMetadataExceptContexts[FileTypeIds.Script].Single();

            metadataFromManifest.Add(voiceDataFileManifestMetadata);
            metadataFromManifest.Add(parameterScriptFileManifestMetadata);
            metadataFromManifest.Add(targetPackageManifest.ContextFilesAfsMetadata.First().Value);

            // Position of the bond key file in both lists, or null when the source device lacks
            // it. With both optional files present, bond key is at 3 and broadcast records at 4;
            // with only broadcast records, that file is at 3.
            int? indexOfBondKeyFile = null;
            if (_sourceDeviceAfsDirectory.TryGetValue(BondKeyFileId, out var bondKeyFileDirectoryEntry) && bondKeyFileDirectoryEntry.Contains(FileTypeIds.Custom))
            {
                getSourceBondFileAttributesCommand = _getFileAttributesCommandFactory.CreateCommand(BondKeyFileId, FileTypeIds.Custom, true);
                allAfsAttributesCommands.Add(getSourceBondFileAttributesCommand);

                // Throws if the source has a bond key file but the target manifest has no single
                // Custom entry with id 0.
                metadataFromManifest.Add(targetPackageManifest.AfsFilesMetadataExceptContexts[FileTypeIds.Custom].Single(x => x.Id == BondKeyFileId));
                indexOfBondKeyFile = metadataFromManifest.Count - 1;
            }

            int? indexOfBisRecordFile = null;
            if (_sourceDeviceAfsDirectory.TryGetValue(BroadcastRecordFildId, out var bisRecordFile) && bisRecordFile.Contains(FileTypeIds.Custom))
            {
                getSourceBroadcastRecordFileAttributesCommand = _getFileAttributesCommandFactory.CreateCommand(BroadcastRecordFildId, FileTypeIds.Custom, true);
                allAfsAttributesCommands.Add(getSourceBroadcastRecordFileAttributesCommand);

                metadataFromManifest.Add(targetPackageManifest.AfsFilesMetadataExceptContexts[FileTypeIds.Custom].Single(x => x.Id == BroadcastRecordFildId));
                indexOfBisRecordFile = metadataFromManifest.Count - 1;
            }

            // The AFS version is read before the attribute batch, so a filesystem mismatch returns
            // without sending the file queries.
            var sourceAfsVersion = await _piccoloCommandProcessor.ExecuteCommandAsync(readApplicationFileSystemVersionCommand).ConfigureAwait(false);
            // Starts from All and removes the flags of optional files the source device lacks. For
            // example, with no bond key file the result begins as All with BondKeyFile cleared.
            areCompatible = CompatibilityResults.All &
                ~(
                    (indexOfBondKeyFile == null ? CompatibilityResults.BondKeyFile : CompatibilityResults.None) |
                    (indexOfBisRecordFile == null ? CompatibilityResults.BroadcastIsochronousStreamRecordsFile: CompatibilityResults.None)
                );

            var logPrefix = $"The source version {_sourceVersion} and target version {targetFirmwarePackage.FirmwareVersion} are";
            // Majors must be equal and the target minor must be at least the source minor. Against
            // source 2.3, target 2.4 passes, while 2.2 or 3.0 fails.
            if (targetPackageManifest.AfsVersion.Major != sourceAfsVersion.Major || targetPackageManifest.AfsVersion.Minor < sourceAfsVersion.Minor)
            {
                _log.Warn($"{logPrefix} not compatible due to the AFS filesystem version; source: {sourceAfsVersion}, target: {targetPackageManifest.AfsVersion}");
                areCompatible = CompatibilityResults.None;
                // The failure is cached as well, so later calls for this pair return None straight
                // away.
                cache.AddOrGetExisting((_sourceVersion, targetFirmwarePackage.FirmwareVersion), () => areCompatible);
                return areCompatible;
            }

            var allAfsAttributesResults = await _piccoloCommandProcessor.ExecuteCommandsOfSameResponseTypeAsync<IAfsGetAttributesV1Response>(allAfsAttributesCommands).ConfigureAwait(false);
            // Each key is the set of flags to clear when that scenario fails. The value says which
            // checks run. Voice data appears twice: the combined key checks only the format
            // version and clears both voice flags on failure. The single key checks only the
            // metadata and clears just the save flag. The capacity adds one slot because voice
            // data takes two entries.
            var compatibilityScenariosToCheck = new Dictionary<CompatibilityResults, (ManifestAfsFileMetadata ManifestMetadata, IAfsGetAttributesV1Response ResultsSummary, bool ShouldCheckVersion, bool ShouldCheckMetadata)>(metadataFromManifest.Count + 1)
            {
                { CompatibilityResults.VoiceDataFileCanBeSavedAndIsCompletelyCompatible | CompatibilityResults.VoiceDataFileAfsVersionCompatible, (metadataFromManifest[0], allAfsAttributesResults[0], true, false) },
                { CompatibilityResults.VoiceDataFileCanBeSavedAndIsCompletelyCompatible, (metadataFromManifest[0], allAfsAttributesResults[0], false, true) },
                { CompatibilityResults.ParameterScriptFile, (metadataFromManifest[1], allAfsAttributesResults[1], true, false) },
                { CompatibilityResults.ContextFiles, (metadataFromManifest[2], allAfsAttributesResults[2], true, false) },
            };

            if (indexOfBondKeyFile.HasValue)
            {
                // Optional files get both the version check and the metadata check, using the
                // index recorded when their query was added.
                compatibilityScenariosToCheck[CompatibilityResults.BondKeyFile] = (metadataFromManifest[indexOfBondKeyFile.Value], allAfsAttributesResults[indexOfBondKeyFile.Value], true, true);
            }

            if (indexOfBisRecordFile.HasValue)
            {
                compatibilityScenariosToCheck[CompatibilityResults.BroadcastIsochronousStreamRecordsFile] = (metadataFromManifest[indexOfBisRecordFile.Value], allAfsAttributesResults[indexOfBisRecordFile.Value], true, true);
            }

            // Runs the checks enabled for one scenario and clears all of that key's bits from the
            // captured areCompatible if any check fails. The file version rule matches the
            // filesystem rule: against a device file at 1.2, manifest 1.3 passes and manifest 1.1
            // fails.
            void updateCompatibility(CompatibilityResults scenarioToTestCompatibilityFor)
            {
                var compatibilityScenario = compatibilityScenariosToCheck[scenarioToTestCompatibilityFor];
                var manifestMetadata = compatibilityScenario.ManifestMetadata;
                var resultsSummary = compatibilityScenario.ResultsSummary;
                var shouldCheckVersion = compatibilityScenario.ShouldCheckVersion;
                var shouldCheckMetadata = compatibilityScenario.ShouldCheckMetadata;
                var compatibilityForThisFile = true;

                if (shouldCheckVersion)
                {
                    if (manifestMetadata.FileFormatVersion.Major != resultsSummary.Major || manifestMetadata.FileFormatVersion.Minor < resultsSummary.Minor)
                    {
                        compatibilityForThisFile = false;
                    }
                }

                if (shouldCheckMetadata)
                {
                    // Length, preservability and id must all match the device's file exactly.
                    if (manifestMetadata.Length != resultsSummary.FileLength ||
                    manifestMetadata.CanBePreserved != resultsSummary.Preservable ||
                    manifestMetadata.Id != resultsSummary.Id)
                    {
                        compatibilityForThisFile = false;
                    }
                }

                if (!compatibilityForThisFile)
                {
                    _log.Warn($"{logPrefix} compatible for a DFU, however the AFS versions of {manifestMetadata.FileName} are not compatible. Depending on the file, the DFU may be able to proceed anyways.");
                    areCompatible &= ~scenarioToTestCompatibilityFor;
                }
            }

            // The local function only reads the dictionary, so it is safe to enumerate the keys
            // while it runs.
            foreach (var scenarioToTestCompatibilityFor in compatibilityScenariosToCheck.Keys)
            {
                updateCompatibility(scenarioToTestCompatibilityFor);
            }

            // Stores the final flags for this pair, and the method returns its own computed value
            // whatever the cache call yields.
            cache.AddOrGetExisting((_sourceVersion, targetFirmwarePackage.FirmwareVersion), () => areCompatible);
            return areCompatible;
        }
    }
}
