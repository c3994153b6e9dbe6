/*
 * Computes differential firmware update bitstreams between two firmware release folders, one per
 * incremental segment ID that both releases' application images share. The public method reads
 * each package's manifest to confirm that differential DFU is supported, then loads the image
 * definition file of each package and gathers each aligned incremental segment ID together with
 * its build type. It diffs each shared candidate in parallel. A diff is kept only when the
 * segment's hash changed, standard compression does not beat it, and the optional 256-byte size
 * margin is met. Parsed image definitions and finished result sets can be held in named
 * application caches, enabled by a positive cache size.
 */
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Encryption;
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
    /// <summary>
    /// Produces diff results keyed by segment ID and build type; all collaborators can be replaced
    /// through the constructor, and otherwise the shared common instances are used.
    /// </summary>
    public class FirmwareUpdatePackageFilesDiffGenerator : IFirmwareUpdatePackageFilesDiffGenerator
    {
        /// <summary>
        /// The Id of the image that holds the diffable segments; it is compared with a
        /// case-sensitive ==, and each package must contain exactly one image with this Id, or
        /// Single throws.
        /// </summary>
        private const string ApplicationImageName = "ezairo-application";
        /// <summary>
        /// Incremental segment IDs that stay eligible when the two versions do not both support
        /// sparse encryption; in that case only segments with these IDs that target flash memory
        /// are considered.
        /// </summary>
        public static readonly IReadOnlyCollection<uint> UnencryptedRadioFirmwareIncrementalIdHashes = new HashSet<uint>
            {
                3330521134,
                2192120115,
                3708883727,
                2570826258
            };
        /// <summary>
        /// Both source and target must be at or above this version before segments outside the
        /// radio ID set are diffed.
        /// </summary>
        private static readonly FirmwareVersion _minimumFirmwareVersionWithSparseEncryption = FirmwareVersion.Parse("10.1.0.9.0");
        /// <summary>
        /// Any source version that compares below this value with &lt; must meet the 256-byte
        /// margin before its diff is kept.
        /// </summary>
        private static readonly FirmwareVersion _minimumFirmwareVersionWithBugfixForDiffingSmallTargetImageFiles = FirmwareVersion.Parse("255.255.255.255.65535");
        private readonly IApplicationCache _applicationCache;
        private readonly IDirectoryService _directoryService;
        private readonly ICategorizedLogger _log;
        private readonly ISerializer<FwiFileEntity> _serializer;
        /// <summary>
        /// Validated to the range 0 to 1 in the constructor.
        /// </summary>
        private readonly double _minimumDiffBitstreamCompressionRatio;
        /// <summary>
        /// Zero or less disables both caches used by the diff method.
        /// </summary>
        private readonly int _cacheSize;
        /// <summary>
        /// Used to check whether plain compression of the target segment is smaller than the diff,
        /// in which case no diff is produced.
        /// </summary>
        private readonly INonvolatileMemoryBlockCompressionAlgorithm _standardCompressionAlgorithm;

        /// <summary>
        /// Each optional dependency falls back to a common shared instance when it is null, so
        /// callers normally pass only the logger.
        /// </summary>
        public FirmwareUpdatePackageFilesDiffGenerator(
            ICategorizedLogger log,
            double minimumRequiredCompressionRatioOfDiff = 0.9,
            int updatePackageCacheSize = 0,
            IApplicationCache applicationCacheOverride = null,
            IDirectoryService directoryServiceOverride = null,
            ISerializer<FwiFileEntity> serializerOverride = null,
            INonvolatileMemoryBlockCompressionAlgorithm compressionAlgorithmOverride = null
            )
        {
            _log = log ?? Logger.Common().BindCategory(nameof(FirmwareUpdatePackageFilesDiffGenerator));
            // Throws when the ratio lies outside 0 to 1, so a value such as 1.5 fails
            // construction.
            _minimumDiffBitstreamCompressionRatio = minimumRequiredCompressionRatioOfDiff.ThrowIfOutOfBounds(nameof(minimumRequiredCompressionRatioOfDiff), 0, 1);
            _applicationCache = applicationCacheOverride ?? ApplicationCache.Common;
            _cacheSize = updatePackageCacheSize;
            _directoryService = directoryServiceOverride ?? DirectoryService.Common;
            // The default serializer reads image definition files that may be encrypted.
            _serializer = serializerOverride ?? new YaxSerializer<FwiFileEntity>().WithEncryption();
            _standardCompressionAlgorithm = compressionAlgorithmOverride ?? NonvolatileMemoryBlockCompressionAlgorithm.Common;
        }

        /// <summary>
        /// Returns null when the packages share no package format that supports differential DFU;
        /// otherwise returns one entry per segment whose diff passed every check, possibly none.
        /// Exceptions are logged and rethrown.
        /// </summary>
        public IReadOnlyCollection<DiffResultData> GetAvailableDifferenceBitstreamsBetweenFirmwareReleases(string pathToFiveDigitFirmwareFolderTarget, string pathToFiveDigitFirmwareFolderSource, FirmwareEncryptionType? encryptionTypeToDiff = null)
        {
            // Both caches stay null unless a positive cache size was configured, and every later
            // use checks for null.
            IConcurrentCache<string, FwiFileEntity> updatePackageAtPathCache = null;
            IConcurrentCache<(FirmwareVersion sourceFirmwareVersion, FirmwareVersion targetFirmwareVersion, FirmwareEncryptionType? encryptionTypeToDiff), IReadOnlyCollection<DiffResultData>> firmwareUpdateCache = null;

            if (_cacheSize > 0)
            {
                // Parsed image definitions are cached by package path, so each folder is parsed
                // only once per cache lifetime.
                updatePackageAtPathCache = _applicationCache.GetCache<string, FwiFileEntity>("FirmwareFileEntities", _cacheSize);
                // Finished result sets are cached by source version, target version and requested
                // build type, so the key ignores the folder paths.
                firmwareUpdateCache = _applicationCache.GetCache<(FirmwareVersion sourceFirmwareVersion, FirmwareVersion targetFirmwareVersion, FirmwareEncryptionType? encryptionTypeToDiff), IReadOnlyCollection<DiffResultData>>("FirmwareDiffFiles", _cacheSize);
            }

            // A concurrent bag is needed because the parallel loop below adds results from several
            // threads.
            var results = new ConcurrentBag<DiffResultData>();

            _log.Info($"{nameof(GetAvailableDifferenceBitstreamsBetweenFirmwareReleases)} called for " +
                $"{pathToFiveDigitFirmwareFolderTarget} and {pathToFiveDigitFirmwareFolderSource}");
            try
            {
                var targetVersion = LocalDeviceFirmwareUpdatePackageAssetsProvider.GetFirmwareVersionFromFiveDigitFirmwareReleasePackagePath(pathToFiveDigitFirmwareFolderTarget);
                var sourceVersion = LocalDeviceFirmwareUpdatePackageAssetsProvider.GetFirmwareVersionFromFiveDigitFirmwareReleasePackagePath(pathToFiveDigitFirmwareFolderSource);

                // A cache hit returns the earlier result set without reading any file.
                if (firmwareUpdateCache != null && firmwareUpdateCache.TryGetValue((sourceVersion, targetVersion, encryptionTypeToDiff), out var filesAlreadyComputedForDue))
                {
                    return filesAlreadyComputedForDue;
                }

                var target = GetPackageManifest(pathToFiveDigitFirmwareFolderTarget);
                var source = GetPackageManifest(pathToFiveDigitFirmwareFolderSource);

                // Differential DFU and compressed blocks are only used when the best package
                // format both packages support allows them.
                var commonPackageFormat = target.GetMostRecentPackageFormatVersionInCommonWith(source.PackageFormatVersionCapabilityBits);
                if (!commonPackageFormat.GetIsDifferentialDfuSupported())
                {
                    _log.Info($"The highest package format version in common is {commonPackageFormat.PackageFormatVersion}, which doesn't support differential DFU.");
                    return null;
                }

                var targetFwiFileEntity = GetFwiFileForPackage(pathToFiveDigitFirmwareFolderTarget, updatePackageAtPathCache);
                var sourceFwiFileEntity = GetFwiFileForPackage(pathToFiveDigitFirmwareFolderSource, updatePackageAtPathCache);

                var targetApplicationImage = targetFwiFileEntity.Images.Single(x => x.Id == ApplicationImageName);
                var sourceApplicationImage = sourceFwiFileEntity.Images.Single(x => x.Id == ApplicationImageName);

                // When false, only the radio segment IDs on flash are enumerated from both images.
                var allowEncryptedAndroid = AreBothFirmwareVersionsRecentEnoughForSparseEncryption(sourceVersion, targetVersion);
                var requireBitstreamToBe256BytesSmallerThanTarget = GetMustDiffBeAtLeastTwoFiftySixBytesSmallerThanTargetDeFile(sourceVersion);

                // Distinct removes repeated pairs of ID and build type, since several segments can
                // share an ID; intersecting with the target's pairs keeps only candidates that
                // exist in both releases.
                var listOfAllIds = GetAllIncrementalIdsOfImage(sourceApplicationImage, limitToRadioImages: !allowEncryptedAndroid).Distinct().ToList();
                var listOfAllIdsOnTargetImage = GetAllIncrementalIdsOfImage(targetApplicationImage, limitToRadioImages: !allowEncryptedAndroid).Distinct().ToList();

                Parallel.ForEach(
                    listOfAllIds
                        .Intersect(listOfAllIdsOnTargetImage)
                        .Where(x => x.encryptedFlag == null || encryptionTypeToDiff == null || encryptionTypeToDiff.Equals(x.encryptedFlag))
                        .ToList(),
                    (eachCandidate) =>
                    {
                        if (encryptionTypeToDiff != null && eachCandidate.encryptedFlag != null && !eachCandidate.encryptedFlag.Equals(encryptionTypeToDiff))
                        {
                            return;
                        }

                        // The log text is written exactly once per candidate: after both files are
                        // read, or in the finally block if the body exits earlier.
                        bool loggedTheFileNamesAtAMinimum = false;
                        StringBuilder sb = new StringBuilder($"Checking {targetVersion} for (ID: {eachCandidate.incrementalId}, Build type: {eachCandidate.encryptedFlag})");
                        try
                        {
                            // Returns null when no segment satisfies the build conditions, and
                            // throws when the matching segments disagree on hash, memory or
                            // offset.
                            var targetImageSegment = FindMatchingImageSegmentsById(pathToFiveDigitFirmwareFolderTarget, targetApplicationImage, eachCandidate.incrementalId, eachCandidate.encryptedFlag);

                            sb.AppendLine($"Checking {sourceVersion} (ID: {eachCandidate.incrementalId}, Build type: {eachCandidate.encryptedFlag})");
                            var sourceImageSegment = FindMatchingImageSegmentsById(pathToFiveDigitFirmwareFolderSource, sourceApplicationImage, eachCandidate.incrementalId, eachCandidate.encryptedFlag);

                            if (targetImageSegment == null)
                            {
                                sb.AppendLine($"Target {targetVersion} did not have an image segment for {eachCandidate.incrementalId} available of build type {eachCandidate.encryptedFlag}.");
                            }
                            else if (sourceImageSegment == null)
                            {
                                sb.AppendLine($"Source {sourceVersion} did not have an image segment for {eachCandidate.incrementalId} available of build type {eachCandidate.encryptedFlag}.");
                            }

                            if (targetImageSegment == null || sourceImageSegment == null)
                            {
                                return;
                            }

                            // Equal non-null hashes mean the segment did not change, so no diff is
                            // produced for it.
                            if (targetImageSegment.IncrementalDfuHash != null && sourceImageSegment.IncrementalDfuHash != null && targetImageSegment.IncrementalDfuHash == sourceImageSegment.IncrementalDfuHash)
                            {
                                return;
                            }

                            var diffFactory = new DifferenceBitstreamFactory(_log);

                            // The async file reads are waited on synchronously because this runs
                            // inside a Parallel.ForEach body.
                            var sourceFile = LocalDevelopmentBitStreamDataProvider.GetDeFileBytesAsync(Path.Combine(pathToFiveDigitFirmwareFolderSource, "image_definition", sourceImageSegment.File)).ConfigureAwait(false).GetAwaiter().GetResult();
                            var targetFile = LocalDevelopmentBitStreamDataProvider.GetDeFileBytesAsync(Path.Combine(pathToFiveDigitFirmwareFolderTarget, "image_definition", targetImageSegment.File)).ConfigureAwait(false).GetAwaiter().GetResult();

                            _log.Info(sb.ToString());
                            loggedTheFileNamesAtAMinimum = true;

                            // The overlap analysis of source and target yields the bitstream
                            // length that the compression check compares against.
                            var overlappedFreeSourceRegions = diffFactory.FindFirmwareImageOverlappingRegions(sourceFile, targetFile);

                            // Compression is only considered when the target segment allows it and
                            // the common package format supports compressed data blocks; the diff
                            // is skipped when the compressed size is strictly smaller.
                            if (targetImageSegment.CompressIfSupported &&
                                commonPackageFormat.GetAreCompressedApplicationPackageDataBlocksSupported() &&
                                _standardCompressionAlgorithm.CompressNonvolatileMemoryDataAsset(targetFile).Count < overlappedFreeSourceRegions.BitstreamLengthInBytes)
                            {
                                _log.Info("The standard NVM data compression algorithm reduces the NVM block data length at least as well or better than the diff algorithm for " + targetImageSegment.File);
                                return;
                            }

                            // Only the text after the last backslash is used, so the directory
                            // part of the segment's file path is dropped.
                            var targetSegmentFileName = targetImageSegment.File.Split('\\').Last();
                            // The last three characters are removed, so a 10-character name keeps
                            // its first 7; a name shorter than three characters makes Substring
                            // throw.
                            var diffFileName = targetSegmentFileName.Substring(0, targetSegmentFileName.Length - 3);

                            var diffBitstream = diffFactory.CreateDifferentialDfuBitstreamFromSequentialBytesAndTargetBytes(overlappedFreeSourceRegions, targetFile);
                            DiffResultData result = new DiffResultData
                            {
                                DifferenceFileMetadata = new DifferenceBitstreamFileMetadata(diffFileName, eachCandidate.encryptedFlag, targetImageSegment.IncrementalDfuSegmentId!.Value, sourceVersion, targetVersion),
                                DiffBitstream = diffBitstream
                            };

                            // With the margin required, a 1000-byte target and an 800-byte diff
                            // save 200 bytes, which is at most 256, so the diff is dropped; a
                            // 700-byte diff saves 300 and is kept.
                            if (requireBitstreamToBe256BytesSmallerThanTarget && targetFile.Length - diffBitstream.Count <= 2 * 128)
                            {
                                return;
                            }

                            results.Add(result);
                        }
                        finally
                        {
                            if (!loggedTheFileNamesAtAMinimum)
                            {
                                _log.Info(sb.ToString());
                            }
                        }
                    });

                // Stores the same bag that is returned, and only after every parallel body has
                // finished; the early null return above is never cached.
                firmwareUpdateCache?.AddOrGetExisting((sourceVersion, targetVersion, encryptionTypeToDiff), () => results);
            }
            catch (Exception e)
            {
                // Any failure, including one thrown inside a parallel body, is logged before being
                // rethrown to the caller.
                _log.Error($"Caught {e.Message}", e);
                throw;
            }

            return results;
        }

        /// <summary>
        /// Reads the image definition file under the package's image_definition folder, using the
        /// path cache when one is given.
        /// </summary>
        private FwiFileEntity GetFwiFileForPackage(string packagePath, IConcurrentCache<string, FwiFileEntity> updatePackageAtPathCache)
        {
            if (updatePackageAtPathCache != null && updatePackageAtPathCache.TryGetValue(packagePath, out var packageFileEntity))
            {
                return packageFileEntity;
            }
            var possiblyEncryptedFilePath = Path.Combine(packagePath, "image_definition", "dfu.fwi");

            // Resolves the path to the form of the file that is actually on disk, which may be
            // encrypted.
            possiblyEncryptedFilePath = _directoryService.FindEncryptedFilePath(possiblyEncryptedFilePath);

            packageFileEntity = FwiFileEntity.Load(possiblyEncryptedFilePath, _directoryService, _serializer);
            // If another thread cached this path first, that entry is kept in the cache, but this
            // call still returns its own loaded instance.
            updatePackageAtPathCache?.AddOrGetExisting(packagePath, () => packageFileEntity);
            return packageFileEntity;
        }

        private IPackageManifestMetadata GetPackageManifest(string packagePath)
        {
            // Throws FileNotFoundException when the manifest cannot be located, so a package
            // folder without a manifest stops the whole diff.
            if (!LocalDeviceFirmwareUpdatePackageAssetsProvider.TryGetPossiblyEncryptedFilePath(
                    packagePath,
                    "manifest.xml",
                    _directoryService,
                    _log,
                    out var possiblyEncryptedFilePath))
            {
                _log.Error($"Could not retrieve manifest.xml for {packagePath}");
                throw new FileNotFoundException(nameof(packagePath));
            }

            return new PackageManifestMetadata(possiblyEncryptedFilePath, _log, _directoryService);
        }

        /// <summary>
        /// Picks the segment for one incremental ID and build type, and requires that every
        /// accepted segment agrees on hash, target memory and offset, so that whichever one is
        /// returned stands for all of them.
        /// </summary>
        private ImageSegment FindMatchingImageSegmentsById(string pathToFiveDigitFirmwareFolderTarget, Image image, uint incrementalId, FirmwareEncryptionType? firmwareEncryptionType)
        {
            var matchingImages = image.ImageSegments.Where(x => x.IncrementalDfuSegmentId == incrementalId).ToList();
            
            // A segment is treated as build-independent when it has no conditions or none of its
            // condition Ids is "build", compared without case.
            var noBuildTypeCondition = matchingImages.Where(x => x.Conditions is null || x.Conditions.All(c => !c.Id.Equals("build", StringComparison.OrdinalIgnoreCase))).ToList();
            // Segments that carry a build condition are also accepted when one of their conditions matches the requested build type.
            if (firmwareEncryptionType != null)
            {
                var considerLegacy11InterpretationOfUnprefixedImageAsValid = matchingImages.Except(noBuildTypeCondition).Where(x => x.Conditions.Any(c => c.ConditionMatchesBuildType(firmwareEncryptionType.Value))).ToList();
                noBuildTypeCondition.AddRange(considerLegacy11InterpretationOfUnprefixedImageAsValid);
            }
            // The checks run only when at least one segment was accepted; with none, the method
            // returns null and the caller skips the candidate.
            if (noBuildTypeCondition.Count > 0)
            {
                // A segment with an incremental ID but no hash cannot be compared with the other
                // release, so this is treated as an invalid package.
                if (noBuildTypeCondition.FirstOrDefault(x => x.IncrementalDfuHash == null) is { } noIncrementalHashSpecified)
                { 
                    var msg = $"A file {noIncrementalHashSpecified.File} was found which has an incremental DFU ID but no incremental DFU hash. Something is wrong.";
                    _log.Error(msg);
                    throw new ArgumentException(msg, nameof(pathToFiveDigitFirmwareFolderTarget));
                }

                // The first segment's hash is the reference value for the check on the next line.
                var hashValue = noBuildTypeCondition.First().IncrementalDfuHash!.Value;
                if (noBuildTypeCondition.FirstOrDefault(x => x.IncrementalDfuHash != hashValue) is { } differentIncrementalHash)
                {
                    var msg = $"A file {differentIncrementalHash.File} was found with incremental hash value {differentIncrementalHash.IncrementalDfuHash}, which doesn't match the other image segments.";
                    _log.Error(msg);
                    throw new ArgumentException(msg, nameof(pathToFiveDigitFirmwareFolderTarget));
                }

                // Target memory names are compared without case, but offsets must match exactly.
                var (targetMemory, offset) = noBuildTypeCondition.Select(x => (x.TargetMemory, x.Offset)).First();
                if (noBuildTypeCondition.FirstOrDefault(x => x.Offset != offset || !x.TargetMemory.Equals(targetMemory, StringComparison.OrdinalIgnoreCase)) is { } differentOffset)
                {
                    var msg = $"A file {differentOffset.File} was found with target memory type/offset {differentOffset.TargetMemory} and {differentOffset.Offset}, which doesn't match {targetMemory} and {offset}.";
                    _log.Error(msg);
                    throw new ArgumentException(msg, nameof(pathToFiveDigitFirmwareFolderTarget));
                }
            }

            return noBuildTypeCondition.FirstOrDefault();
        }

        /// <summary>
        /// Enumerates lazily, yielding one pair per eligible segment; a segment with no build
        /// condition yields a null build type, so it matches any requested type.
        /// </summary>
        private IEnumerable<(uint incrementalId, FirmwareEncryptionType? encryptedFlag)> GetAllIncrementalIdsOfImage(Image image, bool limitToRadioImages)
        {
            // Only segments that carry an incremental DFU segment ID can be diffed.
            var imageSegments = image.ImageSegments.Where(x => x.IncrementalDfuSegmentId != null);

            if (limitToRadioImages)
            {
                imageSegments = imageSegments.Where(x => UnencryptedRadioFirmwareIncrementalIdHashes.Contains(x.IncrementalDfuSegmentId!.Value) && (x.TargetMemory?.Equals("flash", StringComparison.OrdinalIgnoreCase) ?? false));
            }

            foreach (var segment in imageSegments)
            {
                var buildTypeCondition = segment.Conditions?.FirstOrDefault(x => x.Id?.Equals("build", StringComparison.OrdinalIgnoreCase) ?? false);
                // Segments whose offset is not aligned for differential DFU are skipped entirely.
                if (!NonvolatileMemoryDataAsset.GetIsAddressAlignedForDifferentialDfu(segment.Offset))
                {
                    continue;
                }

                if (buildTypeCondition == null)
                {
                    yield return (segment.IncrementalDfuSegmentId!.Value, null);
                }
                else
                {
                    // A build condition that matches Encrypted yields Encrypted; any other build
                    // condition yields Unencrypted.
                    var wasBuildTypeNull = buildTypeCondition.ConditionMatchesBuildType(FirmwareEncryptionType.Encrypted);
                    yield return (segment.IncrementalDfuSegmentId!.Value, wasBuildTypeNull ? FirmwareEncryptionType.Encrypted : FirmwareEncryptionType.Unencrypted);
                }
            }
        }

        /// <summary>
        /// Returns whether both firmware versions are at least the minimum version that supports sparse encryption.
        /// </summary>
        public static bool AreBothFirmwareVersionsRecentEnoughForSparseEncryption(FirmwareVersion sourceFirmware, FirmwareVersion targetFirmware)
        {
            // Both versions must reach the threshold; if only one of them does, the radio-only
            // restriction still applies.
            return sourceFirmware >= _minimumFirmwareVersionWithSparseEncryption && targetFirmware >= _minimumFirmwareVersionWithSparseEncryption;
        }

        /// <summary>
        /// Returns whether the source firmware predates the fix for diffing small target image files, in which case
        /// a diff is only kept when it is more than 256 bytes smaller than the target file.
        /// </summary>
        public static bool GetMustDiffBeAtLeastTwoFiftySixBytesSmallerThanTargetDeFile(FirmwareVersion sourceFirmware)
        {
            // Uses a strict comparison, so a source exactly equal to the threshold does not need
            // the margin.
            return sourceFirmware < _minimumFirmwareVersionWithBugfixForDiffingSmallTargetImageFiles;
        }
    }
}
