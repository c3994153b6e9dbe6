using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static PRINOZO.Common.Extensions.System.ArrayExtensions;
using static PRINOZO.Common.Extensions.System.EnumExtensions;
using static PRINOZO.Common.Extensions.System.EnumerableExtensions;
using static PRINOZO.Common.Extensions.System.IntExtensions;
using static PRINOZO.Common.Extensions.System.ObjectExtensions;
using static System.Enum;
using static System.String;
#nullable enable

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
	/// <summary>Provides methods to read and decode the incremental copy history from this or a prior transfer, via the
	/// originating device's control parcel log file.
	/// </summary>
	public class PackageTransferHistoryReader : IPackageTransferHistoryReader, IHasPackageId
	{
		/// <summary>Reads the ID of the package being transferred.</summary>
		public int PackageId { get; }
		
		/// <summary>Creates an instance of this class.</summary>
		/// <param name="packageId">The AFS ID of the DFU package being transferred.</param>
		/// <param name="packageAssetsByTargetMemoryId">The non-volatile memory assets comprising the package being
		/// transferred.</param>
		/// <param name="imageSegmentsToCopy">Provides a method to generate the incremental DFU image segment log based on
		/// comparing the source and target fingerprints.</param>
		/// <param name="parcelLogFileReader">Used to read, decode, and construct AFS record objects from the individual
		/// parcels from the DFU control parcel log file already on the device at the time of the call.</param>
		/// <param name="supportsBookmarks">Whether the device includes bookmarks in the DFU package control parcel
		/// file.</param>
		/// <param name="maximumParcelDataByteLength">The maximum size of a parcel data field in bytes.</param>
		/// <param name="logger">Logger to use.</param>
		/// <exception cref="ArgumentNullException"><paramref name="packageAssetsByTargetMemoryId"/>,
		/// <paramref name="imageSegmentsToCopy"/>, or <paramref name="parcelLogFileReader"/> is null.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="maximumParcelDataByteLength"/> is an undefined
		/// value.</exception>
		public PackageTransferHistoryReader(
			int packageId, IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> packageAssetsByTargetMemoryId,
			IDetermineImageSegmentsToCopy imageSegmentsToCopy, IReadAndParseDfuControlPackageLogFile parcelLogFileReader,
			bool supportsBookmarks, ParcelDataByteLength maximumParcelDataByteLength, ICategorizedLogger logger)
		{
			_imageSegmentsToCopy = imageSegmentsToCopy.ThrowIfNull(nameof(imageSegmentsToCopy));
			_parcelLogFileReader = parcelLogFileReader.ThrowIfNull(nameof(parcelLogFileReader));
			_packageAssetsByTargetMemoryId = packageAssetsByTargetMemoryId.ThrowIfNull(nameof(packageAssetsByTargetMemoryId));
			_supportsBookmarks = supportsBookmarks;
			_maximumParcelDataByteLength = maximumParcelDataByteLength.ThrowIfValueIsUndefined(nameof(maximumParcelDataByteLength));
			_categorizedLogger = logger.ThrowIfNull(nameof(logger));
			PackageId = packageId;
		}

		/// <summary>Reads, decodes, and constructs AFS records from the individual parcels from the DFU control parcel
		/// log file already on the device at the time of the call. Its purpose is to compare the fingerprints of source
		/// and target NVM assets, and its primary result is an ordered set of records that represents only the source
		/// image segments that are stale in the target package, and the corresponding target memory assets to which
		/// they should be copied to fast-forward the device to the new firmware.</summary>
		/// <param name="controlParcelCountInLogFile">The number of control parcels in the capacitor from the device.</param>
		/// <param name="differentialDfuApplicationAssets">If not null, enumerates the differential DFU assets (.pnv)
		/// applicable to this DFU. We will use these to determine the success decision of a potential differential DFU
		/// continuation.</param>
		/// <returns>The decoded results of the control parcel log file.</returns>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="controlParcelCountInLogFile"/> is negative.</exception>
		public async Task<ControlParcelLogFileState> ReadPackageTransferHistoryFromControlParcelLogFileAsync(
			int controlParcelCountInLogFile, IReadOnlyCollection<DifferentialDfuNvmBlock>? differentialDfuApplicationAssets)
		{
			// This is an empty placeholder used when the log holds no parcels. Its capacity comes
			// from the count, so a negative count throws here.
			IReadOnlyList<DfuImageSegmentControlParcelRecord> incrementalDfuRecordsFromDeviceLogFile 
				= new List<DfuImageSegmentControlParcelRecord>(controlParcelCountInLogFile);
			AfsControlParcelLogRecord? readResults = null;
			Dictionary<int, ParcelDataByteLength>? dataLengthBookmarks = null;
			// The image segment log and the first-tier checksum are read before the parcel log.
			// They are needed even when the parcel log is empty.
			IReadOnlyCollection<ImageSegmentLogFileRecord> sourceSegmentLogRecords //read the image segment log file from the updater
				= await _imageSegmentsToCopy.ReadImageSegmentLogFileFromDeviceAsync(_packageAssetsByTargetMemoryId).ConfigureAwait(false);
			IReadOnlyCollection<DfuImageSegmentControlParcelRecord> secondTierChecksumTargets
				= await _imageSegmentsToCopy.PerformFirstTierImageSegmentChecksumAsync(_packageAssetsByTargetMemoryId)
				                            .ConfigureAwait(false);
			// The first-tier targets are keyed by target asset. Later sources overwrite or skip
			// entries by that key, which keeps one record per asset.
			Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>
				incrementalOrDifferentialSecondTierChecksumTargets =
				StandardizeBeginEndControlParcelPairsReadFromLogFile(
					secondTierChecksumTargets, sourceSegmentLogRecords, ControlParcelNvmCopyMode.Incremental);
			Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>?
				nvmDataImageSegmentsFromLogFile = null;
			// With zero parcels nothing is read, and no bookmarks or NVM data records are
			// produced.
			if (controlParcelCountInLogFile > 0)
			{
				try
				{
					readResults = await _parcelLogFileReader
					                   .ReadBlockCopyDiffAndBookmarkControlParcelsAsync(controlParcelCountInLogFile, PackageId.ToMobileCompliantUInt())
					                   .ConfigureAwait(false);
					// If the reader returns no incremental records, this becomes null despite the
					// ! operator.
					incrementalDfuRecordsFromDeviceLogFile
						= readResults.IncrementalImageSegmentCopyRecords?.AsReadOnlyList()!;

					// Only standardize the NVM data parcels if they are present
					if (readResults.NvmDataImageSegmentCopyRecords?.Count > 0)
					{
						nvmDataImageSegmentsFromLogFile = StandardizeBeginEndControlParcelPairsReadFromLogFile(
							readResults.NvmDataImageSegmentCopyRecords.AsReadOnlyList(), sourceSegmentLogRecords,
							null); // don't filter on copy mode since they're all differential DFU NVM data bitstreams

						// NVM data image segments differential updates don't need to pass through the two-tier checksum
						// mechanism because the BitstreamPrefetcher did it for us before the DFU process was started.
						// We need to avoid duplicating parcels that are already present in the incremental/diff sets.
						foreach (KeyValuePair<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>
							kvp in nvmDataImageSegmentsFromLogFile
							      .Where(x => x.Value.CopyMode == ControlParcelNvmCopyMode.Differential))
						{
							// Differential NVM data records from the log replace any first-tier
							// record for the same asset. They were already checked before the
							// transfer began.
							incrementalOrDifferentialSecondTierChecksumTargets[kvp.Key] = kvp.Value;
						}

						// The differential DFU control parcel log file provides us with the device's differential
						// reconstruction parcels for the NVM bitstream. If our differential DFU NVM asset doesn't match
						// the device's logfile, there will be missing parcels. Check here if the differential DFU
						// available to the application can reconstruct the differential DFU log file. If it can, we
						// will end up overwriting this FirstOrDefault match with a comparison of source::target NVM
						// assets and parcels, deeper in the control flow.
						KeyValuePair<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord> diffDfuLogFileNvmAsset = nvmDataImageSegmentsFromLogFile
						                                                                                                            .Where(x => x.Value.CopyMode == ControlParcelNvmCopyMode.Differential)
						                                                                                                            .FirstOrDefault(x => differentialDfuApplicationAssets?.Any(y => y.IncrementalId
						                                                                                                                                                                           == x.Key.IncrementalDfuAssetIdentifier.Value.ToMobileCompliantUInt()) != true);
						// Key is null only when every differential record has a usable application
						// asset. Otherwise resuming is refused, but the NVM data records are still
						// returned.
						if (diffDfuLogFileNvmAsset.Key != null)
						{
							string errorMessage = Format(
								"None of the {0} diff DFU assets available to the application can be used to reconstruct the already-transferred diff parcels for {1}",
								differentialDfuApplicationAssets?.Count ?? 0, diffDfuLogFileNvmAsset.Key.AssetPath);
							_categorizedLogger.Info(errorMessage);
							return new ControlParcelLogFileState(
								false, null, null, null, null, nvmDataImageSegmentsFromLogFile);
						}
					}

					// Bookmarks are rebuilt only when the log contains some. A failed rebuild
					// refuses resumption.
					if (readResults.Bookmarks?.Count > 0 &&
					    !TryReconstructParcelDataLengthBookmarks(readResults.Bookmarks, out dataLengthBookmarks))
					{
						return new ControlParcelLogFileState(
							false, null, null, null, null, nvmDataImageSegmentsFromLogFile);
					}
				}
				catch (MalformedDfuControlParcelPackageFileException e)
				{
					_categorizedLogger.Error(
						Format("We failed to successfully parse the DFU package control parcel log file for package ID {0}, or it otherwise cannot be used to resume the DFU. The DFU needs to be reset and started over.", PackageId),
						e);
					return new ControlParcelLogFileState(
						false, null, null, null, null, null);
				}
			}

			// When differential DFU assets have been provided by the application, we need to always add them to the
			// incrementalOrDifferentialSecondTierChecksumTargets set.
			if (!(differentialDfuApplicationAssets is null))
			{
				foreach (DifferentialDfuNvmBlock differentialDfuNvmBlock in differentialDfuApplicationAssets)
				{
					INonvolatileMemoryDataBlockAsset targetNvmDataBlock = differentialDfuNvmBlock.TargetUpdatePackageNvmFile;
					// The lookup uses the asset ID and memory space, as in
					// StandardizeBeginEndControlParcelPairsReadFromLogFile.
					ImageSegmentLogFileRecord? logFileForDiffDfuSource = sourceSegmentLogRecords.FirstOrDefault(x =>
						x.Id == targetNvmDataBlock.IncrementalDfuAssetIdentifier!.Value && x.TargetMemorySpace == targetNvmDataBlock.TargetMemoryId);

					// The DFU must have been transitioned out of incremental during device connection if this null
					// check is true. If we find no corresponding image segment log entry for a differential DFU, then
					// something is terribly wrong.
					if (logFileForDiffDfuSource is null)
					{
						// An empty or missing segment log means incremental mode was left earlier,
						// so a missing entry is skipped. A non-empty log without the entry throws.
						if (sourceSegmentLogRecords?.Any() == true)
						{
							string exceptionMessage = "Differential DFU bitstream asset for " + targetNvmDataBlock.AssetPath
							                          + " didn't have a matching entry in the device's image segment logfile.";
							_categorizedLogger.Error(exceptionMessage);
							throw new ArgumentException(exceptionMessage, nameof(differentialDfuApplicationAssets));
						}
					}
					else if (!incrementalOrDifferentialSecondTierChecksumTargets.ContainsKey(
						targetNvmDataBlock)) // avoid overwriting source::target parcels
					{
						incrementalOrDifferentialSecondTierChecksumTargets[targetNvmDataBlock]
							= DfuImageSegmentControlParcelRecord
								.CreateFromImageSegmentLogFileRecord(
									PackageId, targetNvmDataBlock.TargetMemoryId, targetNvmDataBlock.TargetAddress,
									logFileForDiffDfuSource.Length, logFileForDiffDfuSource.Address,
									targetNvmDataBlock
										.NonvolatileDataChecksum, // if we're here, the target NVM block's fingerprint doesn't match an available diff DFU (.pnv) file.
									logFileForDiffDfuSource.IncrementalDfuChecksum, ControlParcelNvmCopyMode.Differential);
					}
				}
			}

			// We've fully consumed the source logfile, and the results of the second-tier NVM block checksum,
			// including diff logfile reconstruction, if applicable, and can return the results to the caller.
			(bool wasBeginCopyParcelPairCorrectlyReadFromLogFile,
				IReadOnlyCollection<DfuImageSegmentControlParcelRecord>
					imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue)
				= await ChecksumNvmBlocksAndDetermineWhichAreUnchangedAsync(
						incrementalOrDifferentialSecondTierChecksumTargets.Values,
						nvmDataImageSegmentsFromLogFile?
							.Where(x => x.Value.CopyMode == ControlParcelNvmCopyMode.Differential)
							.ToDictionary(x => x.Key, x => x.Value),
						incrementalDfuRecordsFromDeviceLogFile)
					.ConfigureAwait(false);
			if (!wasBeginCopyParcelPairCorrectlyReadFromLogFile)
			{
				return new ControlParcelLogFileState(
					false, null, null, null, null, null);
			}

			return ConstructAndReturnControlParcelLogFileState(
				incrementalDfuRecordsFromDeviceLogFile, sourceSegmentLogRecords,
				imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue, dataLengthBookmarks,
				nvmDataImageSegmentsFromLogFile);
		}

		#region Private methods:

		private ControlParcelLogFileState ConstructAndReturnControlParcelLogFileState(
			IReadOnlyList<DfuImageSegmentControlParcelRecord> incrementalDfuRecordsFromDeviceLogFile,
			IReadOnlyCollection<ImageSegmentLogFileRecord> sourceSegmentLogRecords,
			IReadOnlyCollection<DfuImageSegmentControlParcelRecord> imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue,
			Dictionary<int, ParcelDataByteLength>? dataLengthBookmarks,
			Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>?
				nvmDataParcelImageSegments)
		{
			try
			{
				// Standardizing can throw MalformedDfuControlParcelPackageFileException. The catch
				// below turns that into a "start over" result.
				Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>
					imageSegmentCopyRecords =
						StandardizeBeginEndControlParcelPairsReadFromLogFile(incrementalDfuRecordsFromDeviceLogFile,
							sourceSegmentLogRecords, ControlParcelNvmCopyMode.Incremental),
					imageSegmentsThatRequireSecondTierChecksum
						= StandardizeBeginEndControlParcelPairsReadFromLogFile(
							imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue, sourceSegmentLogRecords, null);

				// The reconstructed DFU log file can be null when resuming a DFU that was transferred
				// with an earlier appliance firmware version
				// that did not have this feature. Always use the latest parcel data length in this case.
				if (dataLengthBookmarks == null && _supportsBookmarks)
				{
					dataLengthBookmarks = new Dictionary<int, ParcelDataByteLength>
						{{1, _maximumParcelDataByteLength}};
				}

				return new ControlParcelLogFileState(
					true, dataLengthBookmarks, sourceSegmentLogRecords, imageSegmentsThatRequireSecondTierChecksum,
					imageSegmentCopyRecords, nvmDataParcelImageSegments);
			}
			catch (MalformedDfuControlParcelPackageFileException e)
			{
				_categorizedLogger.Error(
					Format("We failed to successfully parse the DFU package control parcel log file for package ID {0}, or it otherwise cannot be used to resume the DFU. The DFU needs to be reset and started over.", PackageId),
					e);
				return new ControlParcelLogFileState(
					false, null, null, null, null, null);
			}
		}

		private async Task<(bool wasSourceNvmAssetIntegrityCheckedSuccessfully,
			IReadOnlyCollection<DfuImageSegmentControlParcelRecord>
				imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue)>
			ChecksumNvmBlocksAndDetermineWhichAreUnchangedAsync(
				IReadOnlyCollection<DfuImageSegmentControlParcelRecord> sourceNvmBlocksToChecksum,
				IReadOnlyDictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>?
					existingDifferentialDfuControlParcelsAndTargetPackageAssets,
				IReadOnlyList<DfuImageSegmentControlParcelRecord> existingIncrementalDfuControlParcels)
		{
			// The second-tier checksum above only includes image segments, except for NVM data.
			// All other factors being equal, we need to ensure that the byte ranges now in NVM
			// actually match what we would copy from the incremental file.

			// Do checksumming of all NVM regions in the firmware package vs. the original image segment logfile.
			IReadOnlyCollection<DfuImageSegmentControlParcelRecord>
				imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue
					= await _imageSegmentsToCopy.PerformSecondTierImageSegmentChecksumAsync(sourceNvmBlocksToChecksum)
					                            .ConfigureAwait(false);

			// Identify whether the device's DFU log file contains an incomplete NVM block difference in between its
			// begin and end parcels.
			if (TryIdentifyIncompleteNonvolatileBlockCopy(
				    existingIncrementalDfuControlParcels, out var incompleteAsset))
			{
				// If the second-tier checksum indicates that the asset with an incomplete copy didn't match, we can't
				// accept this DFU log file as legitimate.
				if (!imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue.Any(x =>
					x.TargetAddress == incompleteAsset.targetPackageNvmAsset.TargetAddress &&
					x.TargetMemoryId == incompleteAsset.targetPackageNvmAsset.TargetMemoryId))
				{
					// Abort DFU and fall back to incremental reset
					_categorizedLogger.Warn("Asset " + incompleteAsset.targetPackageNvmAsset.AssetPath + " was partially copied in an interrupted DFU, but has changed on the source device. The DFU needs to be reset.");
					return (false, imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue);
				}
			}

			// Because there's no mechanism to include the original source NVM data block's precise byte length, we may
			// be ready for the second tier checksums in between the begin and end DFU parcels. We can only surmise that
			// the original checksum has mismatched or the file doesn't contain such a difference, however, we can safely
			// abort the DFU continuation.
			if (existingDifferentialDfuControlParcelsAndTargetPackageAssets?.Keys
				    .FirstOrDefault(diffDfuLogSegment => !imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue.Any(segmentsWithOriginalChecksumValues => 
					    segmentsWithOriginalChecksumValues.TargetAddress 
					    == diffDfuLogSegment.TargetAddress
					    && segmentsWithOriginalChecksumValues.TargetMemoryId 
					    == diffDfuLogSegment.TargetMemoryId)) is { } nvmBlockWithChangedSourceBlock)
			{
				_categorizedLogger.Warn("Asset " + nvmBlockWithChangedSourceBlock.AssetPath + " had at least one Begin NVM Block Difference control parcel written previously, but its checksum no longer matches its original value. The DFU needs to be reset");
				return (false, imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue);
			}

			return (true, imageSegmentsWithChecksumsThatMatchTheOriginalSegmentLogValue);
		}

		private bool TryReconstructParcelDataLengthBookmarks(
			IReadOnlyList<IAfsReadDfuPackageV1BookmarkFrame> bookmarkControlParcelLogFrames,
			out Dictionary<int, ParcelDataByteLength> bookmarksBySequenceNumber)
		{
			// Capacity is the frame count because each valid frame adds exactly one entry.
			bookmarksBySequenceNumber = new Dictionary<int, ParcelDataByteLength>(bookmarkControlParcelLogFrames.Count);
			long
				previousBookmarkSequenceNumber
					= 0; // first bookmark should have sequence number 1, so this initial value is safe.
			for (int i = 0; i < bookmarkControlParcelLogFrames.Count; i++)
			{
				// The check is skipped for the first frame because previousBookmarkSequenceNumber
				// starts at 0. After that, sequence numbers must strictly increase, so sequence
				// numbers 1, 3, 3 fail at index 2.
				if (previousBookmarkSequenceNumber > 0
				    && bookmarkControlParcelLogFrames[i].SequenceNumber <= previousBookmarkSequenceNumber)
				{
					_categorizedLogger.Error(
						Format("A malformed bookmark control parcel was read at bookmark index {0}. It has a sequence number of {1}, which was not greater than the previous bookmark sequence number {2}",
							i, bookmarkControlParcelLogFrames[i].SequenceNumber, previousBookmarkSequenceNumber));
					// Callers must not use the out value after a false return.
					bookmarksBySequenceNumber = null!;
					return false;
				}

				// Only the first four data bytes are read, as a big-endian unsigned value. Bytes
				// 00 00 01 00 give 256, which is accepted only if 256 is a defined
				// ParcelDataByteLength value.
				uint maxParcelDataLength = bookmarkControlParcelLogFrames[i].Data.Take(4).ToArray().ToUIntBigEndian();
				// The set of allowed lengths is every defined ParcelDataByteLength value except 0.
				// A zero length is therefore rejected even if the enum defines it.
				if (!GetValues(typeof(ParcelDataByteLength)).Cast<uint>().Except(new uint[] {0}).ToHashSet()
					.Contains(maxParcelDataLength))
				{
					_categorizedLogger.Error(
						Format("A malformed bookmark control parcel was read at bookmark index {0}. It has an invalid max parcel data length of {1}",
							i, maxParcelDataLength));
					bookmarksBySequenceNumber = null!;
					return false;
				}

				var parcelDataLength = (ParcelDataByteLength) maxParcelDataLength;
				// The sequence number is cast from long to int as a key. Since numbers strictly
				// increase, no key is written twice.
				bookmarksBySequenceNumber[(int) bookmarkControlParcelLogFrames[i].SequenceNumber] = parcelDataLength;
				previousBookmarkSequenceNumber = bookmarkControlParcelLogFrames[i].SequenceNumber;
			}

			return true;
		}

		private Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>
			StandardizeBeginEndControlParcelPairsReadFromLogFile(
				IReadOnlyCollection<DfuImageSegmentControlParcelRecord> imageSegmentCopyRecords,
				IReadOnlyCollection<ImageSegmentLogFileRecord> sourceSegmentLogRecords,
				ControlParcelNvmCopyMode? copyMode)
		{
			Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord> result
				= new Dictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord>(
					imageSegmentCopyRecords.Count);
			foreach (DfuImageSegmentControlParcelRecord controlParcelFilePair in imageSegmentCopyRecords)
			{
				// Every record must belong to this package. One foreign ID throws, and the callers
				// turn that into a "start over" result.
				if (controlParcelFilePair.PackageId != PackageId)
				{
					_categorizedLogger.Error(
						Format("An unexpected package ID {0} was found in a control parcel read from the package control parcel logfile. Expected {1}.",
							controlParcelFilePair.PackageId, PackageId));
					throw new MalformedDfuControlParcelPackageFileException(
						Format("The control parcels in the package control parcel logfile do not match the expected package ID {0}. The DFU must be reset.", PackageId),
						0, false);
				}

				INonvolatileMemoryDataBlockAsset targetPackageNvmAsset
					= GetAssociatedNvmBlockForImageSegmentCopyRecord(controlParcelFilePair);
				ImageSegmentLogFileRecord? firstMatchingSourceEntry =
					sourceSegmentLogRecords.FirstOrDefault(x =>
						x.Id == targetPackageNvmAsset.IncrementalDfuAssetIdentifier &&
						x.TargetMemorySpace == targetPackageNvmAsset.TargetMemoryId);
				// A null copyMode means each record keeps its own mode. That is how the NVM data
				// parcels, which are all differential, are standardized without being forced to
				// Incremental.
				ControlParcelNvmCopyMode currentCopyMode = copyMode ?? controlParcelFilePair.CopyMode;
				// A missing source log entry is tolerated only for records whose mode is None. Any
				// copying mode needs the source address and checksum from the log.
				if (firstMatchingSourceEntry == null && currentCopyMode != ControlParcelNvmCopyMode.None)
				{
					// Fall back to an incremental reset
					string errorMessage = Format(
						"NVM data block asset {0} qualifies for {1} DFU but did not have an entry in the source device's image segment logfile.",
						targetPackageNvmAsset.AssetPath, currentCopyMode);
					_categorizedLogger.Error(errorMessage);
					throw new MalformedDfuControlParcelPackageFileException(errorMessage, 0, false);
				}

				// Sometimes there will be a mismatch in NVM data block between source and target, such as when a model
				// has fewer compensation tones or hearing aid settings in DSP memory than the other models that it
				// ships with. We can skip these.

				DfuImageSegmentControlParcelRecord? imageSegmentRecord = null;
				if (firstMatchingSourceEntry == null)
				{
					imageSegmentRecord
						= CreateControlParcelRecordForNvmDataBlockWithoutImageSegmentLogEntry(
							targetPackageNvmAsset,
							controlParcelFilePair);
				}
				else
				{
					bool isSourceAssetPaged
						= !(firstMatchingSourceEntry.PagedMemoryAttributes is null),
						isTargetAssetPaged =
							!(targetPackageNvmAsset.PagedMemoryAttributes is null);
					// Paged assets may never have a copying begin parcel already logged. This
					// holds whether the source side or the target side is paged.
					if (controlParcelFilePair.IsThisRecordInTheControlParcelLogFile
						&& currentCopyMode != ControlParcelNvmCopyMode.None
						&& (isSourceAssetPaged || isTargetAssetPaged))
					{
						string
							errorMessage =
								Format("A DFU control parcel to begin a {0} transfer for paged asset {1} was found in the control parcel logfile, this is illegal. Source paging: {2}, Target paging: {3}",
									copyMode, targetPackageNvmAsset.AssetPath, isSourceAssetPaged, isTargetAssetPaged);
						_categorizedLogger.Error(errorMessage);
						throw new MalformedDfuControlParcelPackageFileException(errorMessage, 0, false);
					}

					imageSegmentRecord
						= CreateImageSegmentControlParcelRecordWithAllSourceAndTargetInformation(
							targetPackageNvmAsset, firstMatchingSourceEntry, currentCopyMode, controlParcelFilePair);
				}

				// The asset is the key, so a later record for the same asset replaces an earlier
				// one.
				result[targetPackageNvmAsset] = imageSegmentRecord;
			}

			return result;
		}

		private INonvolatileMemoryDataBlockAsset GetAssociatedNvmBlockForImageSegmentCopyRecord(
			DfuImageSegmentControlParcelRecord copyRecord)
		{
			// A record pointing at a memory target absent from the package is treated as an
			// argument error, not as a malformed log.
			if (!_packageAssetsByTargetMemoryId.TryGetValue(copyRecord.TargetMemoryId,
				out INonvolatileMemoryAssetsCollection nvmAssetsInMemory))
			{
				throw new ArgumentOutOfRangeException(nameof(copyRecord));
			}

			// Find the asset with an exact match on the start address.
			return nvmAssetsInMemory.Single(x => x.TargetAddress == copyRecord.TargetAddress);
		}

		private DfuImageSegmentControlParcelRecord CreateImageSegmentControlParcelRecordWithAllSourceAndTargetInformation(
			INonvolatileMemoryDataBlockAsset asset, ImageSegmentLogFileRecord logFileRecord,
			ControlParcelNvmCopyMode copyMode,
			DfuImageSegmentControlParcelRecord existingControlParcelPairWithPotentialKnowledgeGap)
		{
			logFileRecord.ThrowIfNull(nameof(logFileRecord));
			// Length, source address and incremental checksum come from the device log. The log
			// flags, compression and index are kept from the parcel pair.
			var imageSegmentRecord = new DfuImageSegmentControlParcelRecord(
				PackageId, asset.TargetMemoryId, asset.TargetAddress, logFileRecord.Length, logFileRecord.Address,
				asset.NonvolatileDataChecksum, logFileRecord.IncrementalDfuChecksum,
				existingControlParcelPairWithPotentialKnowledgeGap.IsThisRecordInTheControlParcelLogFile,
				existingControlParcelPairWithPotentialKnowledgeGap.IsIncompleteBeginEndControlParcelPair, copyMode,
				existingControlParcelPairWithPotentialKnowledgeGap.UsesRunLengthCompression,
				existingControlParcelPairWithPotentialKnowledgeGap.ParcelLogFileImageSegmentIndex);
			return imageSegmentRecord;
		}

		private DfuImageSegmentControlParcelRecord CreateControlParcelRecordForNvmDataBlockWithoutImageSegmentLogEntry(
			INonvolatileMemoryDataBlockAsset asset, DfuImageSegmentControlParcelRecord imageSegmentRecord)
		{
			// If there's no corresponding image segment log entry for an NVM data block asset, skip its copy system phase.
			var imageSegmentControlParcelRecord = new DfuImageSegmentControlParcelRecord(
				PackageId, asset.TargetMemoryId, asset.TargetAddress, asset.LengthInBytes, null,
				asset.NonvolatileDataChecksum, null, imageSegmentRecord.IsThisRecordInTheControlParcelLogFile,
				imageSegmentRecord.IsIncompleteBeginEndControlParcelPair, ControlParcelNvmCopyMode.None,
				imageSegmentRecord.UsesRunLengthCompression, imageSegmentRecord.ParcelLogFileImageSegmentIndex);
			return imageSegmentControlParcelRecord;
		}

		private bool TryIdentifyIncompleteNonvolatileBlockCopy(
			IReadOnlyList<DfuImageSegmentControlParcelRecord> recordsFromAid,
			out (INonvolatileMemoryDataBlockAsset targetPackageNvmAsset, DfuImageSegmentControlParcelRecord incompleteRecords)
				incompleteRecords)
		{
			incompleteRecords = default;
			// SingleOrDefault throws if more than one incomplete incremental record exists. At
			// most one incomplete begin/end pair is expected in a log.
			DfuImageSegmentControlParcelRecord? incompleteNvmCopyRecord = recordsFromAid.SingleOrDefault(x =>
				x.IsIncompleteBeginEndControlParcelPair && x.CopyMode == ControlParcelNvmCopyMode.Incremental);
			if (incompleteNvmCopyRecord == null)
			{
				return false;
			}

			// GetAssociatedNvmBlockForImageSegmentCopyRecord throws instead of returning null. An
			// unknown memory ID or an address with no asset ends as an exception there, not in the
			// branch below.
			INonvolatileMemoryDataBlockAsset? targetMemoryAsset
				= GetAssociatedNvmBlockForImageSegmentCopyRecord(incompleteNvmCopyRecord);
			if (targetMemoryAsset == null)
			{
				string errorMessage = Format(
					"The DFU package log file contained an incremental DFU control parcel which doesn't point to any known target firmware asset in its target address field of {0}",
					incompleteNvmCopyRecord.TargetAddress);
				_categorizedLogger.Error(errorMessage);
				throw new MalformedDfuControlParcelPackageFileException(errorMessage, recordsFromAid.Count, true);
			}

			incompleteRecords.targetPackageNvmAsset = targetMemoryAsset;
			incompleteRecords.incompleteRecords = incompleteNvmCopyRecord;
			return true;
		}
		#endregion

		#region Private fields:
		private readonly IDetermineImageSegmentsToCopy _imageSegmentsToCopy;
		private readonly IReadAndParseDfuControlPackageLogFile _parcelLogFileReader;
		private readonly ICategorizedLogger _categorizedLogger;
		private readonly IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> _packageAssetsByTargetMemoryId;
		private readonly ParcelDataByteLength _maximumParcelDataByteLength;
		private readonly bool _supportsBookmarks;
		#endregion
	}
}
