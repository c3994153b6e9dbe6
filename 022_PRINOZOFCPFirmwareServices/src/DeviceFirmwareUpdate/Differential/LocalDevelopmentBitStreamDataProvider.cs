/*
 * Builds differential DFU bitstreams between a locally stored source firmware release and a target
 * update package, for development use. The constructor checks that a source location exists and
 * can set up a shared cache. GetAvailableDifferentialDfuBitStreamsAsync finds the source release
 * on disk and picks the source package with the target's build type. It then builds that package's
 * nonvolatile memory map and pairs each source asset with the target asset that has the same
 * incremental DFU identifier, keeping only pairs that pass the diff rules. It diffs the kept pairs
 * in parallel, can write each diff as hex text, and caches the result per source version, target
 * version and build type. GetDeFileBytesAsync is a separate static helper that reads one .de file
 * into a byte array.
 */
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Implementation;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.FCP.Parameters.Interfaces;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FirmwareEncryptionType = PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile.FirmwareEncryptionType;
using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Extensions.System;
using Math = System.Math;
using System.Diagnostics.CodeAnalysis;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;
/// <summary>
/// This class retrieves all available bit-streams on the file-system...but slowly.
/// The purpose of this is to allow developers to create a local folder containing firmware files that are assumed
/// to belong to the Gen2 DFU and that can be used to diff the current firmware update files.
/// This class is provided for simplicity in a development environment and
/// should NOT be used in a released application.
/// </summary>
public class LocalDevelopmentBitStreamDataProvider : IDifferentialDfuBitStreamDataProvider
{
    /// <summary>
    /// Defines the default folder for this provider to try to find packages on the hard drive.
    /// To use this development-only solution, create the directory and place package structured firmware folder logic
    /// within it.
    /// </summary>
    private const string DefaultDevelopmentUpdatePackageLocation = @"%userprofile%\Zenrovio\Packages";

    /// <summary>
    /// The firmware version of the locally stored release that diffs are computed from; it is half
    /// of every cache key and names the release directories searched on disk.
    /// </summary>
    private readonly FirmwareVersion _sourceFirmwareVersion;
    private readonly ICategorizedLogger _log;
    private readonly IDirectoryService _directoryService;
    /// <summary>
    /// Both path fields hold environment-expanded values once the constructor finishes; at least
    /// one of them is non-empty.
    /// </summary>
    private readonly string? _rootPackagePath;
    private readonly string? _specificKnownLocationOfSourceFirmwareRelease;
    /// <summary>
    /// When non-empty, every produced diff is also written under this directory as a text file with
    /// one hex byte per line.
    /// </summary>
    private readonly string? _outputBitstreamRootDirectory;
    private readonly IDigitalParameterAccess _digitalParameterAccess;
    /// <summary>
    /// When true, asset pairs with equal incremental DFU checksums are still diffed instead of
    /// being left to incremental DFU.
    /// </summary>
    private readonly bool _generateDiffsForIncrementalUpdateTargets;
    /// <summary>
    /// Null unless a positive cache size was passed to the constructor, in which case every lookup
    /// and store goes through it.
    /// </summary>
    private readonly IConcurrentCache<CachedBitstreamKey, IReadOnlyCollection<DifferentialDfuNvmBlock>>? _bitstreamCache;

    /// <summary>
    /// Being a record, the key compares by value, so two calls with the same source version, target
    /// version and build type hit the same cache entry.
    /// </summary>
    private record CachedBitstreamKey(FirmwareVersion SourceVersion,
                                          FirmwareVersion TargetVersion,
                                          FirmwareEncryptionType BuildType);
    /// <summary>
    /// Read from the parameter service on the first call that needs it and reused on every later
    /// call of this instance.
    /// </summary>
    private string? _parameterSetStyle;

    public LocalDevelopmentBitStreamDataProvider(FirmwareVersion sourceFirmwareVersion,
                                                 ICategorizedLogger? log,
                                                 IDigitalParameterAccess digitalParameterAccess,
                                                 IDirectoryService? directoryService = null,
                                                 string? specificDirectoryOfSourceFirmwareRelease = null,
                                                 string? rootPackagePath = DefaultDevelopmentUpdatePackageLocation,
                                                 string? writeBitstreamInFirmwareDiffToolCompatibleFormatToThisLocation = null,
                                                 bool generateDiffsEvenForIncrementalTargetFileCandidates = false,
                                                 int cacheSize = 0
        )
    {
        // The constructor only validates and stores settings; no firmware is read until a
        // bitstream request arrives.
        _sourceFirmwareVersion = sourceFirmwareVersion;
        _log = log ?? Logger.Common().BindCategory(nameof(LocalDevelopmentBitStreamDataProvider));
        _directoryService = directoryService ?? DirectoryService.Common;
        _rootPackagePath = rootPackagePath;
        _specificKnownLocationOfSourceFirmwareRelease = specificDirectoryOfSourceFirmwareRelease;
        // The parameter access is the only required dependency; the logger and directory service
        // fall back to shared defaults when null.
        _digitalParameterAccess = digitalParameterAccess.ThrowIfNull(nameof(digitalParameterAccess));
        _outputBitstreamRootDirectory = writeBitstreamInFirmwareDiffToolCompatibleFormatToThisLocation;
        // At least one source location is needed, because the request method resolves the release
        // either from the specific directory or by searching the root package tree.
        if (string.IsNullOrEmpty(_rootPackagePath) && string.IsNullOrEmpty(_specificKnownLocationOfSourceFirmwareRelease))
        {
            _log.Error($"{nameof(LocalDevelopmentBitStreamDataProvider)} was provided a null root package directory and a null specific source version release directory. " +
                $"One must be non-null.");
            throw new ArgumentException("Either the specific source version path or the root package path must be non-null to use this class", nameof(rootPackagePath));
        }
        if (!string.IsNullOrEmpty(_rootPackagePath))
        {
            // Expansion turns the default "%userprofile%" form into a real path before any
            // existence check uses it.
            _rootPackagePath = Environment.ExpandEnvironmentVariables(_rootPackagePath);
        }
        if (!string.IsNullOrEmpty(_specificKnownLocationOfSourceFirmwareRelease))
        {
            _specificKnownLocationOfSourceFirmwareRelease = Environment.ExpandEnvironmentVariables(_specificKnownLocationOfSourceFirmwareRelease);
            // A specific release directory takes precedence, so only it is checked here and the
            // root package path is not required to exist in that case.
            if (!_directoryService.DirectoryExists(_specificKnownLocationOfSourceFirmwareRelease))
            {
                _log.Error($"A specific path to the source firmware version was provided, " +
                    $"but {_specificKnownLocationOfSourceFirmwareRelease} did not exist on the file system.");
                throw new ArgumentException($"A specific path to the source firmware version was provided, " +
                    $"but {_specificKnownLocationOfSourceFirmwareRelease} did not exist on the file system.",
                    nameof(specificDirectoryOfSourceFirmwareRelease));
            }
        }
        else if (!_directoryService.DirectoryExists(_rootPackagePath))
        {
            _log.Error($"The root package path {_rootPackagePath} did not exist on the file system.");
            throw new ArgumentException($"The root package path {_rootPackagePath} did not exist on the file system.", nameof(rootPackagePath));
        }
        _generateDiffsForIncrementalUpdateTargets = generateDiffsEvenForIncrementalTargetFileCandidates;
        // A cache size of zero or less leaves the cache null and every request recomputes. A
        // positive size is raised to at least 256 entries: 10 gives 256, and 1000 stays 1000.
        if (cacheSize > 0)
        {
            _bitstreamCache = ApplicationCache.Common.GetCache<CachedBitstreamKey, IReadOnlyCollection<DifferentialDfuNvmBlock>>(nameof(LocalDevelopmentBitStreamDataProvider), Math.Max(cacheSize, 256));
        }
    }

    /// <summary>
    /// Enumerating all the .de files on disk, decipher, then decompress.
    /// </summary>
    public async Task<IReadOnlyCollection<DifferentialDfuNvmBlock>?> GetAvailableDifferentialDfuBitStreamsAsync(IDeviceFirmwareUpdatePackage targetUpdatePackage,
                                                                                                                 IReadOnlyDictionary<MemoryTargetIdsV1,
                                                                                                                        INonvolatileMemoryAssetsCollection> targetUpdatePackageNvmData)
    {
        // A cache hit returns the stored list at once, skipping all disk access and diffing.
        targetUpdatePackageNvmData.ThrowIfNull(nameof(targetUpdatePackageNvmData));
        if (_bitstreamCache?.TryGetValue(new CachedBitstreamKey(_sourceFirmwareVersion, targetUpdatePackage.FirmwareVersion, targetUpdatePackage.BuildType),
                                         out IReadOnlyCollection<DifferentialDfuNvmBlock>? cachedDifferentialBlocks) == true)
        {
            return cachedDifferentialBlocks;
        }
        // The directory checks are repeated here because the directories can disappear after
        // construction; a missing one yields null, meaning differential DFU cannot be used, rather
        // than an exception.
        var useSpecificLocation = !string.IsNullOrEmpty(_specificKnownLocationOfSourceFirmwareRelease);
        if (useSpecificLocation && !_directoryService.DirectoryExists(_specificKnownLocationOfSourceFirmwareRelease!))
        {
            _log.Info($"Path {_specificKnownLocationOfSourceFirmwareRelease} doesn't exist, can't use differential DFU");
            return null;
        }
        if (!useSpecificLocation && !_directoryService.DirectoryExists(_rootPackagePath!))
        {
            _log.Info($"Path {_rootPackagePath} doesn't exist, can't use differential DFU");
            return null;
        }
        var firmwareReleaseLocation = _specificKnownLocationOfSourceFirmwareRelease;
        // Without a specific directory the release is searched in the order T3, T2, T1, T0 under
        // "firmware", and the first hit wins. For example, root/T3/firmware/<version dir>/<full
        // version dir> is found before root/T2/firmware/... is tried.
        if (!useSpecificLocation && !CheckIfRootPackageDirectoryContainsExpectedLocalFirmwareReleaseFiles(_rootPackagePath!,
            // We have to look through all the possible directories.
            ["T3", "T2", "T1", "T0"],
            "firmware",
            out firmwareReleaseLocation))
        {
            _log.Info($"Could not find {_sourceFirmwareVersion.GetFirmwareDirectoryName(false)} in any of the T0-T3 folders in {_rootPackagePath}.");
            return null;
        }
        // Every package found in the release folder is built here; only the one whose build type
        // matches the target is used below.
        IReadOnlyCollection<IDeviceFirmwareUpdatePackage> sourceFirmwareReleaseHeatSinkCortexDeBundles = _sourceFirmwareVersion.CreateUpdatePackagesFromLocalFirmwareUpdateAssetsPathForVersion(firmwareReleaseLocation!,
                preferEmptyVoiceDataFile: false,
                directoryService: _directoryService);

        // Find the packages that match the types in common between the parameter sets.
        IDeviceFirmwareUpdatePackage? sourcePackage = sourceFirmwareReleaseHeatSinkCortexDeBundles.FirstOrDefault(x => x.BuildType == targetUpdatePackage.BuildType);
        if (sourcePackage is null)
        {
            _log.Info($"The source firmware release at {firmwareReleaseLocation} did not have a Production or Development folder matching " +
                $"the target update package encryption type of {targetUpdatePackage.BuildType}");
            return null;
        }
        // Get the max common version, because Gen2 prod and dev packages may not match, and may support different professional and standard parameter capabilities.
        IHasPackageFormatVersion packageVersion = sourcePackage.PackageManifest.GetMostRecentPackageFormatVersionInCommonWith(targetUpdatePackage.PackageManifest.PackageFormatVersionCapabilityBits);
        if (!packageVersion.GetIsIncrementalDfuSupported())
        {
            _log.Info($"The highest package format version in common between {_sourceFirmwareVersion} and {targetUpdatePackage.FirmwareVersion} is {packageVersion}, which does not support differential DFU.");
            return null;
        }

        var memoryMapFactory = new NonvolatileMemoryMapFactory(_directoryService);
        bool areBothFirmwareTargetsRecentEnoughForAesEncryptionOfFiles;
        bool doDiffsNeedToBeAtLeastAPageSmaller;

        // The parameter set style is only read while the field is still empty; afterwards the
        // stored value is passed straight to the memory map factory.
        if (string.IsNullOrEmpty(_parameterSetStyle))
        {
            _parameterSetStyle = await _digitalParameterAccess.ReadValueAsync<string>(new(PRINOZO.Common.Parameters.ContextId.System.ToString(),
                nameof(PRINOZO.Common.Parameters.ParameterId.ParameterSetStyle)), true, true).ConfigureAwait(false);
        }
        // The resulting map is keyed by memory target, like the target package data passed in, so
        // the two can be matched key by key.
        IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> correspondingPacakgeNonvolatileTargets = await memoryMapFactory.CreateNonvolatileMemoryMapAsync(sourcePackage,
            packageVersion,
            _parameterSetStyle!)
            .ConfigureAwait(false);

        // These two flags depend only on the versions and are fixed before pairing, so the loops
        // below and the final filter use the same values.
        areBothFirmwareTargetsRecentEnoughForAesEncryptionOfFiles = FirmwareUpdatePackageFilesDiffGenerator.AreBothFirmwareVersionsRecentEnoughForSparseEncryption(_sourceFirmwareVersion,
            targetUpdatePackage.FirmwareVersion);
        doDiffsNeedToBeAtLeastAPageSmaller = FirmwareUpdatePackageFilesDiffGenerator.GetMustDiffBeAtLeastTwoFiftySixBytesSmallerThanTargetDeFile(_sourceFirmwareVersion);

        // Create the NonvolatileMemoryDataAssetBlock pairs to diff
        var assetPairs = new List<
                ( // The order of identical asset pairs below is source, then target. We have to follow the order so we don't stream genned target memory to a source .fwi stream.
                    INonvolatileMemoryDataBlockAsset corresponding,
                    INonvolatileMemoryDataBlockAsset target
                )>(16);

        // Memory targets present only in the source map are skipped with a debug log; targets
        // present only in the target data are never visited.
        foreach ((MemoryTargetIdsV1 eachKeyType, INonvolatileMemoryAssetsCollection eachAssetsCollection) in correspondingPacakgeNonvolatileTargets)
        {
            if (!targetUpdatePackageNvmData.TryGetValue(eachKeyType, out INonvolatileMemoryAssetsCollection? targetPackageAssets))
            {
                _log.Debug($"Target and source update package had at least one differing memory type target for .de files, {eachKeyType}");
                continue;
            }
            // When sparse encryption is not available for both versions, only the radio flash
            // firmware target is considered at all.
            if (areBothFirmwareTargetsRecentEnoughForAesEncryptionOfFiles is false && eachKeyType != MemoryTargetIdsV1.RadioFlashFirmware)
            {
                continue;
            }
            foreach (INonvolatileMemoryDataBlockAsset eachSourceAsset in eachAssetsCollection)
            {
                // If the AES encryption won't even create diff-able assets, then don't even bother evaluating if the types in the target->source bundle
                // can be DIFFed.
                if (areBothFirmwareTargetsRecentEnoughForAesEncryptionOfFiles is false)
                {
                    // In that case a source asset must also have an identifier whose converted
                    // value is in the generator's list of unencrypted radio firmware IDs; any
                    // other asset is skipped.
                    if (eachSourceAsset.IncrementalDfuAssetIdentifier is null ||
                        !FirmwareUpdatePackageFilesDiffGenerator.UnencryptedRadioFirmwareIncrementalIdHashes.Contains(eachSourceAsset.IncrementalDfuAssetIdentifier.Value.ToMobileCompliantUInt()))
                    {
                        continue;
                    }
                }

                // Find the matching target package asset to pair with this corresponding immutable asset from the source package
                INonvolatileMemoryDataBlockAsset? correspondingTargetAsset = targetPackageAssets.FirstOrDefault(x => x.GetDoIncrementalDfuIdentifiersMatch(eachSourceAsset));
                if (correspondingTargetAsset is not null)
                {
                    // A matched pair must carry checksums on both sides, since the equality test
                    // below depends on them; a missing one stops the whole request with an
                    // exception.
                    if (correspondingTargetAsset.IncrementalDfuChecksum is null || eachSourceAsset.IncrementalDfuChecksum is null)
                    {
                        _log.Error($"{correspondingTargetAsset.AssetPath} or {eachSourceAsset.AssetPath} had a non-null incremental " +
                            $"DFU ID and a null checksum, something is wrong.");
                        throw new InvalidOperationException($"{correspondingTargetAsset.AssetPath} or {eachSourceAsset.AssetPath} had a non-null incremental " +
                            $"DFU ID and a null checksum, something is wrong.");
                    }
                    // Does one actually have to create a diff block if the data is the same?
                    // Incremental updates does this but parameter encryption dynamically compares the encrypted block data in the parameter update file gen process.
                    if (correspondingTargetAsset.IncrementalDfuChecksum == eachSourceAsset.IncrementalDfuChecksum && !_generateDiffsForIncrementalUpdateTargets)
                    {
                        _log.Debug($"{correspondingTargetAsset.AssetPath} can use incremental DFU, the differential bitstream algorithm "
                            + "will be skipped for this asset.");
                        continue;
                    }
                    // Both addresses must pass the 256-byte alignment check; one misaligned side
                    // is enough to skip the pair.
                    if (!NonvolatileMemoryDataAsset.GetIsAddressAlignedForDifferentialDfu(correspondingTargetAsset.TargetAddress)
                        || !NonvolatileMemoryDataAsset.GetIsAddressAlignedForDifferentialDfu(eachSourceAsset.TargetAddress))
                    {
                        _log.Debug($"{correspondingTargetAsset.AssetPath} is not aligned at a 256 byte boundary, it cannot be diffed.");
                        continue;
                    }
                    // Source and target must use compatible paging attributes, or the pair is
                    // skipped.
                    if (!correspondingTargetAsset.PagedMemoryAttributes.GetArePagedMemoryAttributesCompatible(eachSourceAsset.PagedMemoryAttributes))
                    {
                        _log.Debug($"{correspondingTargetAsset.AssetPath} has a different paging scheme than the source asset, it cannot be diffed.");
                        continue;
                    }
                    // Not sure if this needs to be checked yet, but it's better to check than not.
                    if (correspondingTargetAsset.PagedMemoryAttributes is not null && !packageVersion.GetIsInitializingTargetPartitionWearLevelingSupported())
                    {
                        _log.Debug($"{correspondingTargetAsset.AssetPath} requires a higher package format version to use differential DFU, it cannot be diffed.");
                        continue;
                    }
                    // The source asset goes first in the tuple, matching the order the parallel
                    // step unpacks.
                    assetPairs.Add((eachSourceAsset, correspondingTargetAsset));
                }
            }
        }

        // No usable pairs gives an empty collection, not null, so callers can tell "nothing to
        // diff" apart from "differential DFU unavailable"; this result is not cached.
        if (!assetPairs.Any())
        {
            _log.Info($"No assets with matching incremental IDs and different hashes found between {_sourceFirmwareVersion} and {targetUpdatePackage.FirmwareVersion}");
            return Array.Empty<DifferentialDfuNvmBlock>();
        }

        var differenceBitStreamFactory = new DifferenceBitstreamFactory(_log, 3, 6);
        // A concurrent bag is used because the parallel loop adds from several threads; the order
        // of blocks in it is therefore not defined.
        var diffDfuBlocks = new ConcurrentBag<DifferentialDfuNvmBlock>();

        // Go ahead and compute this comparison stream in parallel or else it just takes too long.
        System.Threading.Tasks.Parallel.ForEach(assetPairs, (assets) =>
        {
            (INonvolatileMemoryDataBlockAsset sourceFirmwareAsset, INonvolatileMemoryDataBlockAsset targetFirmware) = assets;
            // The assets might be compared wrong if the bytes in the device are brick-level/page-level encrypted.
            IdenticalFirmwareImageBytesAndLength sourceTargetByteDiff =  differenceBitStreamFactory.FindFirmwareImageOverlappingRegions(
                sourceFirmwareAsset.NonvolatileDataBytes, targetFirmware.NonvolatileDataBytes);
            IReadOnlyList<byte> diff = differenceBitStreamFactory.CreateDifferentialDfuBitstreamFromSequentialBytesAndTargetBytes(sourceTargetByteDiff, targetFirmware.NonvolatileDataBytes);
            // An empty bitstream produces no block, so that asset pair is absent from the result.
            if (diff.Count > 0)
            {
                // The block takes the source asset's identifier, which matches the target's
                // because the pair was formed on identifier equality.
                diffDfuBlocks.Add(new DifferentialDfuNvmBlock(sourceFirmwareAsset.IncrementalDfuAssetIdentifier!.Value.ToMobileCompliantUInt(),
                    diff,
                    targetFirmware));
                if (!string.IsNullOrEmpty(_outputBitstreamRootDirectory))
                {
                    // The pattern takes the last path segment containing ".de" and captures the
                    // dot-free text before it: "pkg/radio.de" yields "radio".
                    var expectedAllMatchBeginningRegex = @"[\\|/]{0,2}((?<filename>[^\\/\.]+)\.de)[^\\/]*$";
                    var match = Regex.Match(targetFirmware.AssetPath, expectedAllMatchBeginningRegex);
                    if (!match.Success)
                    {
                        _log.Info($"Did not match the expected regex for {targetFirmware.AssetPath}, " +
                            $"firmware may have changed their naming convention or there's a problem with the regex.");
                        // Returning here ends only this pair's iteration; its block was already
                        // added, only the text file is skipped.
                        return;
                    }
                    Group filename = match.Groups["filename"];
                    // For example, it becomes "<source>-<target>_radio-<build type>.diff" in the
                    // output directory.
                    var fileNameAndPath = Path.Combine(_outputBitstreamRootDirectory!, $"{_sourceFirmwareVersion}-{targetUpdatePackage.FirmwareVersion}_{filename.Value}-{targetUpdatePackage.BuildType}.diff");
                    try
                    {
                        // Any earlier file is removed first, and errors from the delete, such as a
                        // missing file, are ignored so the write still happens.
                        _directoryService.DeleteFile(fileNameAndPath);
                    }
                    catch { }
                    using var fs = _directoryService.CreateFile(fileNameAndPath);
                    using var sw  = new StreamWriter(fs);
                    // Should produce 4 characters per line.
                    var sb = new StringBuilder(diff.Count * 4);
                    foreach (byte bye in diff)
                    {
                        // Each byte is written as two uppercase hex digits on its own line; the
                        // byte 10 becomes "0A".
                        sb.AppendLine(string.Format("{0:X2}", bye));
                    }
                    sw.Write(sb);
                    sw.Flush();
                }
            }
        });
        List<DifferentialDfuNvmBlock> returnCollection;
        // For source versions where the flag is set, blocks whose bitstream is not at least 256
        // bytes smaller than the target data are dropped here.
        if (doDiffsNeedToBeAtLeastAPageSmaller)
        {
            // Cannot be used to bit-stream-copy-over incremental encrypted memory in place. This is a late check that would otherwise throw an OOR in the incremental update process.
            // Should only matter for early 4.4 firmwares.
            returnCollection = diffDfuBlocks.Where(x => x.GetIsBitstreamAtLeast256BytesSmallerThanTheNonvolatileDataBlockBytes(x.TargetUpdatePackageNvmFile)).ToList();
        }
        else
        {
            // Otherwise every computed block is returned.
            returnCollection = diffDfuBlocks.ToList();
        }
        // Only a full computed list reaches the cache; the early null and empty returns are not
        // stored, so those cases are recomputed on each call.
        _bitstreamCache?.AddOrGetExisting(new CachedBitstreamKey(_sourceFirmwareVersion, targetUpdatePackage.FirmwareVersion, targetUpdatePackage.BuildType), () => returnCollection);
        return returnCollection;
    }

    /// <summary>
    /// Searches each build-type folder under the root in the order given and returns the first that
    /// contains both nested version directories. The short version directory name is tried first
    /// and the full name inside it, so both must exist.
    /// </summary>
    private bool CheckIfRootPackageDirectoryContainsExpectedLocalFirmwareReleaseFiles(string rootPackageDirectory, string[] buildType, string? remainderOfPathAfterBuildType, [NotNullWhen(true)] out string? returnPath)
    {
        returnPath = null;
        foreach (var eachProductionDevelopmentBuildType in buildType)
        {
            string localFirmwareReleasePathAfterRelease;
            // An empty remainder leaves out the middle folder, giving root/<type>/<short version
            // dir>.
            if (!string.IsNullOrEmpty(remainderOfPathAfterBuildType))
            {
                localFirmwareReleasePathAfterRelease = Path.Combine(rootPackageDirectory, eachProductionDevelopmentBuildType,
                    remainderOfPathAfterBuildType,
                    _sourceFirmwareVersion.GetFirmwareDirectoryName(false));
            }
            else
            {
                localFirmwareReleasePathAfterRelease = Path.Combine(rootPackageDirectory, eachProductionDevelopmentBuildType,
                    _sourceFirmwareVersion.GetFirmwareDirectoryName(false));
            }
            // Check if the Production/0100 folder exists on disk.
            if (_directoryService.DirectoryExists(localFirmwareReleasePathAfterRelease))
            {
                //checks if Production//0100/0100 exists on disk
                localFirmwareReleasePathAfterRelease = Path.Combine(localFirmwareReleasePathAfterRelease, _sourceFirmwareVersion.GetFirmwareDirectoryName(true));
                // A short version directory without the full-name directory inside it does not
                // count, and the search moves on to the next build type.
                if (_directoryService.DirectoryExists(localFirmwareReleasePathAfterRelease))
                {
                    returnPath = localFirmwareReleasePathAfterRelease;
                    return true;
                }
            }

        }
        // No build type matched, so the out path stays null.
        return false;
    }

    /// <summary>
    /// Static helper that reads one .de file into memory and returns the bytes produced by the
    /// checksummed ASCII consumer wrapped around it. It does not use any instance state.
    /// </summary>
    public static async Task<byte[]> GetDeFileBytesAsync(string deFilePath, IDirectoryService? directoryService = null)
    {
        directoryService ??= DirectoryService.Common;
        // The path passed in is resolved through the directory service first, so the file actually
        // read can differ from the given one.
        string deFilePathToTry = directoryService.FindEncryptedFilePath(deFilePath);

        // Read it in from the file system.
        var deFileBytes = directoryService.ReadAllBytes(deFilePathToTry);
        // The whole file is loaded into memory before decoding, and both streams are disposed when
        // the method returns.
        using var completeDecryptedBytesStream = new MemoryStream(deFileBytes);
        using var deflatedAsciiStreamBytes = new ReadonlyChecksummedAsciiByteResourceConsumer(completeDecryptedBytesStream);
        // The buffer is sized from the consumer's reported length.
        var decodedBytesFromAscii = new byte[deflatedAsciiStreamBytes.Length];
        // The consumer is asked for exactly its reported length, which fills the buffer sized from
        // that same length.
        await deflatedAsciiStreamBytes.ReadBytesAsync(decodedBytesFromAscii, 0, deflatedAsciiStreamBytes.Length).ConfigureAwait(false);
        return decodedBytesFromAscii;
    }
}
