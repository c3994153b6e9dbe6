/*
 * Builds differential DFU blocks for an update from pre-generated difference files. When the
 * source and target build types differ, it returns an empty list at once. Otherwise it gets the
 * difference file metadata for the source version, target version and build type from a shared
 * application cache, using a factory that scans the difference assets folder. For each metadata
 * entry it finds the target package's memory asset that fits, reads the JSON file holding the hex
 * bitstream, and keeps the block only if it is small enough and its address is aligned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using PRINOZO.Common.ComponentFramework.Data;
using PRINOZO.Common.ComponentFramework.Utils;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.Common.Serialization;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Serialization.FwiFile;
using PRINOZO.Common.DataAccess;

using PRINOZO.FCP.Protocols.Piccolo.Generated;
using Newtonsoft.Json;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential
{
	/// <summary>
	/// This class retrieves bitstreams for a differential DFU request based on the
	/// data stored in the Common.Data directory. It's called like this since we use a .sdif file along
	/// with the existing bitstream data.
	/// </summary>
	public class PreGeneratedDifferenceBitstreamFilesProvider : IDifferentialDfuBitStreamDataProvider
	{
		/// <summary>
		/// Highest Version value accepted in a difference file. A file with a greater value makes
		/// GetAvailableDifferentialDfuBitStreamsAsync throw.
		/// </summary>
		public const int DiffFileVersion = 1;

		/// <summary>
		/// Cache name under which metadata lists are stored, keyed by source version, target
		/// version and source build type.
		/// </summary>
		private const string AvailableFilesCacheName = "AvailableDifferenceFiles";
		private readonly ICommonDataPath           _commonDataPath;
		private readonly ICategorizedLogger        _log;
		private readonly IApplicationCache         _availableDifferenceFilesCache;
		private readonly FirmwareVersion           _sourceFirmwareVersion;
		private readonly FirmwareEncryptionType    _sourceFirmwareBuildType;
		private readonly IDirectoryService         _directoryService;
		/// <summary>
		/// When true, an asset must match by incremental ID alone, and metadata is filtered to the
		/// source build type. When false, a file-name match is the fallback and no build type
		/// filter is applied.
		/// </summary>
		private readonly bool                      _requireDifferenceFilesToHaveMatchingIncrementalId;

		/// <summary>
		/// Creates a new provider that gets named differences between two builds
		/// </summary>
		public PreGeneratedDifferenceBitstreamFilesProvider(ICommonDataPath      commonDataPath,
		                                                    FirmwareVersion      sourceFirmwareVersion,
		                                                    FirmwareEncryptionType sourceFirmwareBuildType,
		                                                    bool                 requireDifferenceFilesToHaveMatchingIncrementalId,
		                                                    ICategorizedLogger   log,
		                                                    IDirectoryService    directoryService  = null,
		                                                    IApplicationCache    applicationCache  = null)
		{
			// The data path and source version must not be null. A null logger, directory service
			// or cache falls back to the shared common instance.
			_commonDataPath    = commonDataPath.ThrowIfNull(nameof(commonDataPath));
			_sourceFirmwareVersion       = sourceFirmwareVersion.ThrowIfNull(nameof(sourceFirmwareVersion));
			_sourceFirmwareBuildType     = sourceFirmwareBuildType;
			_requireDifferenceFilesToHaveMatchingIncrementalId = requireDifferenceFilesToHaveMatchingIncrementalId;
			_log               = (log ?? Logger.Common().BindCategory(nameof(PreGeneratedDifferenceBitstreamFilesProvider)));
			_availableDifferenceFilesCache = applicationCache ?? ApplicationCache.Common;
			_directoryService  = directoryService ?? DirectoryService.Common;
		}


		/// <inheritdoc />
		public async Task<IReadOnlyCollection<DifferentialDfuNvmBlock>> GetAvailableDifferentialDfuBitStreamsAsync(
			IDeviceFirmwareUpdatePackage targetUpdatePackage, IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> targetUpdatePackageNvmData)
		{
			targetUpdatePackage.ThrowIfNull(nameof(targetUpdatePackage));

			// The build type check runs before the null check on the NVM data, so a mismatch
			// returns an empty list even when that argument is null.
			if (_sourceFirmwareBuildType != targetUpdatePackage.BuildType)
			{
				_log.Info($"Source firmware {_sourceFirmwareVersion} build type {_sourceFirmwareBuildType} and target {targetUpdatePackage.FirmwareVersion} build type {targetUpdatePackage.BuildType} don't match, no diff files available.");
				return new List<DifferentialDfuNvmBlock>();
			}
			targetUpdatePackageNvmData.ThrowIfNull(nameof(targetUpdatePackageNvmData));
			var availableFiles = this._availableDifferenceFilesCache.GetCache<CachedDifferenceFileMetadataKey, IReadOnlyCollection<DifferenceBitstreamFileMetadata>>(AvailableFilesCacheName);
			// The key pairs this provider's source version and build type with the target
			// package's version, so each update path gets its own cache entry.
			var newLookupKey = new CachedDifferenceFileMetadataKey(_sourceFirmwareVersion, targetUpdatePackage.FirmwareVersion, _sourceFirmwareBuildType);
			// ReSharper disable once InvokeAsExtensionMethod
			var availableDifferenceFiles = availableFiles.AddOrGetExisting(newLookupKey,
			                                                            () => GetMetadataOfAvailableDifferenceFilesForUpdatePath(newLookupKey));

			// Null comes from GetMetadataOfAvailableDifferenceFilesForUpdatePath when parsing the
			// folder failed, and it is treated as no files.
			if (availableDifferenceFiles == null)
			{
				return new List<DifferentialDfuNvmBlock>();
			}

			// foreach of these, deserialize from DiffDfuFilePath values
			// foreach of these, look at all the data assets from \Common.Data\Images and find one with a matching incremental ID
			// if found resolve the address of the nvm and difference bit stream from the file, get the bits and assemble an NvmDataBlock

			var foundBlocks = new List<DifferentialDfuNvmBlock>(availableDifferenceFiles.Count);
			if (availableDifferenceFiles != null && availableDifferenceFiles.Count > 0)
			{
				foreach (var eachResult in availableDifferenceFiles)
				{
					INonvolatileMemoryDataBlockAsset matchingAsset = null;
					// ReSharper disable once LoopCanBeConvertedToQuery - typical LINQ generated output is difficult to follow.
					foreach (var eachTarget in targetUpdatePackageNvmData)
					{
						// The asset's incremental identifier, converted with
						// ToMobileCompliantUInt, is compared to the metadata's IncrementalId.
						// Assets with no identifier give null and never match here.
						matchingAsset = eachTarget.Value.NonVolatileMemoryFilePathsByOffset.FirstOrDefault(x => x.IncrementalDfuAssetIdentifier?.ToMobileCompliantUInt() ==
						                                                                                        eachResult.IncrementalId);
						if (matchingAsset == null && this._requireDifferenceFilesToHaveMatchingIncrementalId == false)
						{
							// The fallback compares the last path segment, split on the platform
							// separator, with the image file name plus a dot, ignoring case. For
							// example, the name "main" matches "main.de" and "Main.x.de" but not
							// "mainboard.de".
							matchingAsset = eachTarget.Value.NonVolatileMemoryFilePathsByOffset.FirstOrDefault(x => x.AssetPath.
							                                                                                       Split(Path.DirectorySeparatorChar).
							                                                                                    Last().
							                                                                                    StartsWith(eachResult.FirmwareImageFileName + ".",
							                                                                                               StringComparison.OrdinalIgnoreCase));
							if (matchingAsset != null)
							{
								this._log.Info(
									$"Found a matching file for {eachResult.FirmwareImageFileName} at {matchingAsset.AssetPath} with differing incremental IDs {eachResult.IncrementalId} and {matchingAsset.IncrementalDfuAssetIdentifier?.ToMobileCompliantUInt()}. Contact a PRINOZO developer if an exception is thrown because of this.");
							}
						}

						// found it
						if (matchingAsset != null)
						{
							// The first target memory collection that yields a match wins, and the
							// remaining targets are not searched.
							break;
						}
					}

					// found a match in one of the .de files in the available assets, start deserializing!
					if (matchingAsset != null)
					{
						// The anonymous template only fixes the expected JSON shape for
						// DeserializeAnonymousType: an integer Version and a string bitstream.
						var def = new { Version = 1, DfuDifferenceBitStream = string.Empty };
						using (Stream contents = this._directoryService.OpenReadFile(eachResult.DiffDfuFilePath))
						using (var reader = new StreamReader(contents))
						{
							// The whole file is read into a string before it is parsed.
							var resultObject = JsonConvert.DeserializeAnonymousType((await reader.ReadToEndAsync().ConfigureAwait(false)), def);
							// Versions up to DiffFileVersion are accepted. A newer version aborts
							// the entire call with an exception rather than skipping just that
							// file.
							if (resultObject.Version > DiffFileVersion)
							{
								this._log.Error($"Contents of deserialized file {eachResult.DiffDfuFilePath} had a version attribute greater than {DiffFileVersion}");
								throw new InvalidOperationException($"Contents of deserialized file {eachResult.DiffDfuFilePath} had a version attribute greater than {DiffFileVersion}");
							}

							var bitStreamAsBytes = resultObject.DfuDifferenceBitStream.GetBytesFromHexString();

							// The block carries the metadata's incremental ID and the matched
							// asset, so later size and address checks refer to that asset.
							var blockToAdd = new DifferentialDfuNvmBlock(eachResult.IncrementalId, bitStreamAsBytes.ToList(), matchingAsset);

							// A bitstream that saves fewer than 256 bytes against the asset is
							// logged and skipped. The continue moves on to the next metadata
							// entry, and the using blocks still dispose the stream and reader.
							if (blockToAdd.GetIsBitstreamAtLeast256BytesSmallerThanTheNonvolatileDataBlockBytes(matchingAsset) == false)
							{
								this._log.Info($"The bitstream length for {matchingAsset.AssetPath} is not at least 256 bytes smaller than the nonvolatile data block .de file bytes ({blockToAdd.DifferentialDfuBitStream.Count} versus {matchingAsset.LengthInBytes} bytes)");
								continue;
							}

							// As the log text states, the asset's target address must lie on a
							// 256-byte boundary for differential DFU, otherwise the block is
							// dropped.
							if (NonvolatileMemoryDataAsset.GetIsAddressAlignedForDifferentialDfu(matchingAsset.TargetAddress) == false)
							{
								this._log.Info($"The nonvolatile data block {matchingAsset.AssetPath} has an address {matchingAsset.TargetAddress} that is not aligned to a 256 byte boundary and cannot be used with differential DFU.");
								continue;
							}

							foundBlocks.Add(blockToAdd);
						}
					}

					matchingAsset = null;
				}
			}

			// The result may be empty. Blocks appear in the order the metadata collection
			// enumerates them.
			return foundBlocks;
		}

		/// <summary>
		/// Cache factory for one update path. It asks DiffResultData to parse the difference assets
		/// folder for files matching the key, and returns null when that parse fails.
		/// </summary>
		private IReadOnlyCollection<DifferenceBitstreamFileMetadata> GetMetadataOfAvailableDifferenceFilesForUpdatePath(CachedDifferenceFileMetadataKey key)
		{
			var diffAssetsFolder = _commonDataPath.GetDifferentialDfuBitstreamAssetsPath();
			
			// A null filter lets difference files of any source build type through. It is only set
			// when incremental IDs must match.
			FirmwareEncryptionType? sourceBuildTypeFilter = _requireDifferenceFilesToHaveMatchingIncrementalId ? _sourceFirmwareBuildType : (FirmwareEncryptionType?) null;
			
			if (DiffResultData.TryParseDiffFilesMetadataFromDirectory(key, 
			                                                          diffAssetsFolder, 
			                                                          _directoryService, 
			                                                          _log, 
			                                                          sourceBuildTypeFilter, 
			                                                          out var foundFiles))
			{
				return foundFiles;
			}

			// Null rather than an empty collection lets the caller tell a failed parse from a
			// folder with no matching files, although both end in an empty result.
			return null;
		}
	}
}
