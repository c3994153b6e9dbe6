using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;

/// <summary>
/// Value equality on this record decides which entries count as duplicates.
/// </summary>
public record DifferenceBitstreamFileMetadata(string FirmwareImageFileName, FirmwareEncryptionType? BuildType, uint IncrementalId,
                                              FirmwareVersion SourceVersion, FirmwareVersion TargetVersion, string DiffDfuFilePath = null);

public class DiffResultData
{
    /// <summary>
    /// These strings feed both the regex alternatives and the switch cases below. Changing one
    /// changes how file names match and map.
    /// </summary>
    public const string ProductionDiffFileNameString = "Prod";
    public const string DevelopmentDiffFileNameString = "Dev";

    public DifferenceBitstreamFileMetadata DifferenceFileMetadata { get; set; }

    public IReadOnlyList<byte> DiffBitstream { get; set; }

    /// <summary>
    /// Attempts to parse all differenece bitstreams available at the provided directory. Diff bitstream files follow the following naming scheme
    /// [SrcPlatform].[SrcProgram].[SrcMilestone].[SrcRevision].[SrcBuild]-[TarPlatform].[TarProgram].[TarMilestone].[TarRevision].[TarBuild]-[DevPartName]-[DevPartRevision]-[ProdDevBuild]-[Version]
    /// with the following rules:
    /// * SrcPlatform, SrcProgram, SrcMilestone, SrcRevision, SrcBuild form the source FirmwareVersion.
    /// * TarPlatform, TarProgram, TarMilestone, TarRevision, TarBuild form the target FirmwareVersion.
    /// * DevPartName and DevPartRevision uniquely identify the element of DeviceDebugPartTarget. These are very stable numbers.
    /// * ProdDevBuild is 'Prod', 'Dev', or absent. Prod means this diff bistream is productionized and may be applied to a product deployed in the field, whereas Dev will only work on
    ///   bootloaders compiled with BOOTLOADER_ENABLE_DEVFW_DFUS = true. Importantly, a Prod difference bitstream may refer to a production image that allows for encrypted firmware to be loaded,
    ///   whereas a Dev image requires unencrypted firmware.
    /// * Version is an 31-bit integer describing the version of the bitstream data itself and how it is interpreted for DFU. This is only incremented if the bitstream layout or semantics
    ///   change and, all things being equal, should be '1'.
    ///
    /// Note that application of difference bitstreams is highly dependent on very specific intermediate bootloader versions within a FirmwareType; see VersionedDfuControlTable for
    /// more details. Expect to work closely with the Bootloader team if you will be producing difference bitstreams for FCP.
    /// </summary>
    public static bool TryParseDiffFilesMetadataFromDirectory(CachedDifferenceFileMetadataKey updatePathKey, string pathToDiffDirectory, IDirectoryService directoryService,
                                                              ICategorizedLogger log, FirmwareEncryptionType? filterByFirmwareEncryptionValue,
                                                              out IReadOnlyCollection<DifferenceBitstreamFileMetadata> metadata)
    {
        // The invariant culture keeps the numbers free of locale formatting, and the escaped dots
        // match only literal dots. For example, version 1.0.0.0.0 becomes 1\.0\.0\.0\.0.
        static string VersionToRegexString(FirmwareVersion version) => string.Format(CultureInfo.InvariantCulture, @"{0}\.{1}\.{2}\.{3}\.{4}", version.Platform, version.Program, version.Milestone,
                                                                                     version.Revision, version.Build);

        // Metadata stays null on every early false return. Callers must check the result before
        // using it.
        metadata = null;
        if (string.IsNullOrEmpty(pathToDiffDirectory))
        {
            return false;
        }

        // If this directory doesn't exist, we have no metadata to parse; return false.
        if (!directoryService.DirectoryExists(pathToDiffDirectory))
        {
            return false;
        }

        var encData = directoryService.EnumerateFiles(pathToDiffDirectory, "*.diff.enc", false);
        var unencData = directoryService.EnumerateFiles(pathToDiffDirectory, "*.diff", false);
        // Count() enumerates each sequence once here, and IterateFiles enumerates it again later.
        var fileCount = encData.Count() + unencData.Count();

        // If no files exist in the target directory, we're done; return false.
        if (fileCount < 1)
        {
            log.Info("No difference files were found in " + pathToDiffDirectory);
            return false;
        }

        // Make up a list (not a dictionary) of all the files we find in our folder.
        // Yeah, it could be a lot of RAM...but it's safer to do this than
        // to assume something about all files we might find in a directory.
        var differenceFiles = new List<DifferenceBitstreamFileMetadata>(fileCount);

        // Example file name: 1.0.0.0.0-1.0.0.0.0-NVI.0.0-1-Prod-1.diff.enc
        // Note that if we don't match, we'll just skip that file and go on to the next one entirely.
        var regexToMatch =
            $@"^{VersionToRegexString(updatePathKey.SourceVersion)}-{VersionToRegexString(updatePathKey.TargetVersion)}-(?<name>[^-]+)-(?<id>[\d]+)-((?<build>({ProductionDiffFileNameString})|({DevelopmentDiffFileNameString}))-)?(?<version>[\d]+)\.diff.*$";

        static bool TryGetRegexGroup(string groupName, out string groupValue, ICategorizedLogger log, string fileNameOnly, string regexToMatch, in Match match)
        {
            groupValue = null;
            var group = match.Groups[groupName];
            if (!group.Success)
            {
                log.Debug($"Did not match group {groupName} for regex {regexToMatch} against file name {fileNameOnly}");
                return false;
            }

            groupValue = group.Value;
            return true;
        }

        static void IterateFiles(IEnumerable<string> files, IDirectoryService directoryService, string regexToMatch, ICategorizedLogger log,
                                 FirmwareEncryptionType? filterByFirmwareEncryptionValue, List<DifferenceBitstreamFileMetadata> differenceFiles,
                                 in CachedDifferenceFileMetadataKey updatePathKey)
        {
            foreach (var fileName in files)
            {
                // Only the bare file name is matched, while the full path is stored in the result.
                var fileNameOnly = directoryService.GetFilename(fileName);
                var match = Regex.Match(fileNameOnly, regexToMatch);
                if (!match.Success)
                {
                    log.Debug("Did not match regex " + regexToMatch + " against file name " + fileNameOnly);
                    continue;
                }

                if (!TryGetRegexGroup("name", out var name, log, fileNameOnly, regexToMatch, match) || !TryGetRegexGroup("id", out var id, log, fileNameOnly, regexToMatch, match))
                {
                    // These are guaranteed by the regex to be matches.
                    continue;
                }

                FirmwareEncryptionType? buildType = null;
                // The build group is optional in the pattern, so a failed group here is normal and
                // leaves buildType null.
                if (TryGetRegexGroup("build", out var build, log, fileNameOnly, regexToMatch, match) && !string.IsNullOrEmpty(build))
                {
                    switch (build)
                    {
                        // Prod maps to Encrypted and Dev to Unencrypted.
                        case ProductionDiffFileNameString:
                            buildType = FirmwareEncryptionType.Encrypted;
                            break;
                        case DevelopmentDiffFileNameString:
                            buildType = FirmwareEncryptionType.Unencrypted;
                            break;
                        // This case cannot be reached through the regex, which only captures Prod
                        // or Dev. It is kept for any other value.
                        default:
                            log.Debug($"Saw unexpected build type string {build} for file {fileName}");
                            break;
                    }
                }

                if (!TryGetRegexGroup("version", out var version, log, fileNameOnly, regexToMatch, match))
                {
                    continue;
                }

                // A file with no Prod or Dev segment has a null build type, so it passes any
                // filter. A null filter lets every file through.
                if (buildType.HasValue && filterByFirmwareEncryptionValue.HasValue && filterByFirmwareEncryptionValue != buildType)
                {
                    log.Debug($"Skipping difference file {fileNameOnly} because its build type {buildType} does not match the filter value {filterByFirmwareEncryptionValue}");
                    continue;
                }

                // The regex allows any number of digits, so an id above uint.MaxValue fails to
                // parse and the file is skipped.
                if (!uint.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out var idInt))
                {
                    log.Debug($"Could not parse incremental ID string {id} matched for group id from regex {regexToMatch} for file {fileNameOnly}");
                    continue;
                }

                // A digit string too large for int fails here, so that file is skipped rather than
                // rejected as a newer version.
                if (!int.TryParse(version, NumberStyles.Integer, CultureInfo.InvariantCulture, out var versionInt))
                {
                    log.Debug($"Could not parse diff file version string {version} matched for group version from regex {regexToMatch} for file {fileNameOnly}");
                    continue;
                }

                // Only format version 1 or lower is accepted. Zero passes this check.
                if (versionInt > 1)
                {
                    log.Info($"Difference bitstream file {fileNameOnly} had a version number in its file name we parsed as {versionInt}, which is greater than the max known version {1}");
                    continue;
                }

                differenceFiles.Add(new DifferenceBitstreamFileMetadata(name, buildType, idInt, updatePathKey.SourceVersion, updatePathKey.TargetVersion, fileName));
            }
        }

        IterateFiles(encData, directoryService, regexToMatch, log, filterByFirmwareEncryptionValue, differenceFiles, updatePathKey);
        IterateFiles(unencData, directoryService, regexToMatch, log, filterByFirmwareEncryptionValue, differenceFiles, updatePathKey);

        // Records compare by value, and DiffDfuFilePath is part of that value, so Distinct only
        // drops entries with the same full path, such as one file returned by both enumerations.
        metadata = differenceFiles.Distinct().ToList();
        if (metadata.Count != differenceFiles.Count)
        {
            log.Info("Duplicate .diff files found in " + pathToDiffDirectory);
        }

        // This tests the list before duplicates were removed. It has the same result, since
        // Distinct leaves at least one entry whenever the list is non-empty.
        return differenceFiles.Count > 0;
    }
}
