using System;
using System.Collections.Generic;
using System.Linq;
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Differential;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization.Parcelizers;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.ParcelTransfer.Parcels;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using Newtonsoft.Json;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization;

/// <summary>
/// For the given application package step, produce <see cref="IContentParcelizer"/>s to cover all the package content elements.
/// </summary>
public class ApplicationPackageContentParcelizersFactory : IApplicationPackageNvmDataParcelizersFactory
{
    private readonly bool _preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption;
    private const int BitstreamSizeDifferenceFromNvmDataMinimumThreshold = 256;

    private readonly IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> _applicationPackageAssets;
    private readonly bool _updatePathSupportsIncrementalDfu;
    private readonly bool _supportDifferentialDfu;
    private readonly bool _supportBookmarks;
    private readonly ParcelDataByteLength _preferredMaximumDataParcelLength;
    private readonly IDeviceFirmwareUpdateParcelFactory _parcelFactory;
    private readonly ICrc32ChecksumTracker _checksumTracker;
    private readonly ICategorizedLogger _log;

    /// <summary>
    /// Constructor for <see cref="ApplicationPackageContentParcelizersFactory"/>.
    /// </summary>
    /// <param name="applicationPackageAssets">Collection of memory assets that need to be transferred to the device.</param>
    /// <param name="supportIncrementalDfu">If therealready exists application code on the device, this should be true,
    /// if is an installation from a blank processor then it should be false.</param>
    /// <param name="supportDifferentialDfu">Include support for differential DFU. In the case that there is already some
    /// application code on the device, additionally differential DFU is supported.</param>
    /// <param name="supportBookmarks">Support for bookmarks. If incremental DFU is supported then this should also be true. 
    /// In the case of general programming to a blank device, this should be false.</param>
    /// <param name="preferredMaximumDataParcelLength">The preferred maximum length of the parcels for this instance.</param>
    /// <param name="parcelFactory">Parcel factory that knows the device max supported parcel length, as well as
    /// having the proper communications handshake of magic number/echo info, and has been validated against the device.</param>
    /// <param name="checksumTracker">Realtime tracker of the calculated fully decompressed and any other decodings
    /// necessary to get to the original NVM data chunk.</param>
    /// <param name="log">Logger instance.</param>
    /// <param name="preferDifferentialDfuToIncrementalWhenBothAreAnOption">When incremental DFU is supported by the device and application
    /// and we determine that differential DFU is the more efficient encoding scheme for a bitstream, but differential DFU is slower than incremental
    /// for that block copy/storage for other reasons, use incremental DFU anyway. Defaults to false.</param>
    /// <exception cref="ArgumentException">Bookmark support was set to false, but it is required for differential DFU support.</exception>
    public ApplicationPackageContentParcelizersFactory(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> applicationPackageAssets,
        bool supportIncrementalDfu, bool supportDifferentialDfu, bool supportBookmarks, ParcelDataByteLength preferredMaximumDataParcelLength,
        IDeviceFirmwareUpdateParcelFactory parcelFactory, ICrc32ChecksumTracker checksumTracker, ICategorizedLogger log = default, bool preferDifferentialDfuToIncrementalWhenBothAreAnOption = false)
    {
        _applicationPackageAssets = applicationPackageAssets.ThrowIfNull(nameof(applicationPackageAssets));
        _updatePathSupportsIncrementalDfu = supportIncrementalDfu;
        _supportDifferentialDfu = supportDifferentialDfu;
        _supportBookmarks = supportBookmarks;
        _parcelFactory = parcelFactory.ThrowIfNull(nameof(parcelFactory));
        _preferredMaximumDataParcelLength = preferredMaximumDataParcelLength.ThrowIfValueIsUndefined(nameof(preferredMaximumDataParcelLength));
        _checksumTracker = checksumTracker.ThrowIfNull(nameof(checksumTracker));

        _preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption = preferDifferentialDfuToIncrementalWhenBothAreAnOption;

        _log = log ?? Logger.Common().BindCategory(nameof(ApplicationPackageContentParcelizersFactory));

        // Differential DFU depends on bookmark support, so enabling it without bookmarks is
        // rejected at construction.
        if (_supportDifferentialDfu && !_supportBookmarks)
        {
            _log.Info($"{nameof(ApplicationPackageContentParcelizersFactory)} was constructed with a combination of bookmark support: {_supportBookmarks} and differential DFU support: {_supportDifferentialDfu}. Differential DFU is a later feature than bookmark support.");
            throw new ArgumentException($"{nameof(ApplicationPackageContentParcelizersFactory)} was constructed with an invalid combination of bookmark support: {_supportBookmarks} and differential DFU support: {_supportDifferentialDfu}. Differential DFU is a later feature than bookmark support.", nameof(supportBookmarks));
        }
    }

    /// <inheritdoc />
    public bool TryCreateParcelizersForApplicationPackage(ControlParcelLogFileState controlParcelState, IReadOnlyCollection<DifferentialDfuNvmBlock> differentialDfuAssets,
        int nextSequenceNumberExpectedByDevice, out IReadOnlyList<IContentParcelizer> contentParcelizers)
    {
        // A control parcel state is required whenever bookmarks, differential or incremental DFU
        // is enabled. Without any of them it may be null, and the later reads use null-conditional
        // access.
        if (_supportBookmarks || _supportDifferentialDfu || _updatePathSupportsIncrementalDfu)
        {
            controlParcelState.ThrowIfNull(nameof(controlParcelState));
        }
        contentParcelizers = null;

        // If the device log records a block copy but this path cannot produce one, the update
        // cannot resume consistently.
        if (!_updatePathSupportsIncrementalDfu && controlParcelState?.IncrementalDfuImageSegmentsFromAfsPackageLogFile?.Any() == true)
        {
            _log.Error($"Incremental DFU is not supported/enabled for this update path, but the device's control parcel log file had at least one Begin NVM Block Copy control parcel written to it.");
            return false;
        }

        if (!_supportDifferentialDfu && controlParcelState?.NvmDataImageSegmentsFromAfsPackageLogFile?.Any(x => x.Value?.CopyMode == ControlParcelNvmCopyMode.Differential) == true)
        {
            _log.Error($"Differential DFU is not supported/enabled for this update path, but the device's control parcel log file had at least one Begin NVM Block Diff control parcel written to it.");
            return false;
        }

        var currentParcelDataLength = _preferredMaximumDataParcelLength;
        // When bookmarks were recorded by an earlier attempt, the resumed package has to start
        // with the maximum data length stored for sequence number 1, the first parcel after
        // nothing has been sent. A bookmark set without an entry for 1 cannot be replayed, so the
        // DFU has to be reset.
        if (_supportBookmarks && controlParcelState.BookmarkSequenceNumbersAndMaxDataLengths is { Count: > 0 } bookmarks
            && !bookmarks.TryGetValue(1, out currentParcelDataLength))
        {
            _log.Error($"The DFU needs to be reset; there was at least one bookmark in the DFU control parcel log file but the first bookmark should have been at sequence number 1.");
            return false;
        }

        // Capacity is one parcelizer per asset plus the begin and end package parcelizers; the
        // count check near the end expects exactly this total.
        var applicationPackageParcelizers = new List<IContentParcelizer>((_applicationPackageAssets.Sum(kvp => kvp.Value.Count)) + 2)
        {
            new BeginApplicationOrScriptPackageParcelizer(_parcelFactory, true, includeFirstBookmarkParcelDataLength: _supportBookmarks ? currentParcelDataLength : null)
        };

        // Sequence numbers continue from the parcels of the begin parcelizer, so the first block's
        // parcels follow straight after them.
        var currentSequenceNumber = applicationPackageParcelizers.First().TotalParcelCount;

        var planningMetadataForEachImageSegment = new List<BlockPlanningMetadata>(_applicationPackageAssets.Sum(x => x.Value.Count));
        foreach (var assetTypeWithAssetsCollection in _applicationPackageAssets)
        {
            foreach (var nvmDataBlock in assetTypeWithAssetsCollection.Value)
            {
                if (!TryPlanForBlock(nvmDataBlock, controlParcelState, differentialDfuAssets, out var metadata))
                {
                    _log.Error($"Cannot resume the DFU for package ID {_parcelFactory.PackageId}, the DFU agent must be reset and the DFU started over.");
                    return false;
                }

                planningMetadataForEachImageSegment.Add(metadata);
            }
        }

        var incrementalUpdates = planningMetadataForEachImageSegment.Where(x => x.UseIncrementalBlockCopy);

        var remainingImageSegments = planningMetadataForEachImageSegment.Except(incrementalUpdates).ToList();

        // Non-incremental for now.
        var differentialUpdates = remainingImageSegments.FindIndex(0, x => x.ProcessingMode == NvmParcelDataEncoding.Differential && x.CanChangeOrder);
        // Blocks before the first reorderable differential block keep their planned order. When no
        // such block exists, every non-incremental block falls in this leading group.
        var idxOfLastDeviceLogFileImageSegmentProcessed = differentialUpdates < 0 ? remainingImageSegments.Count : differentialUpdates;

        AddParcelizersToPackageByDeviceLogFileOrderFirst(remainingImageSegments.Take(idxOfLastDeviceLogFileImageSegmentProcessed));

        if (differentialUpdates >= 0)
        {
            /*
             * This tries to get the block ordering to match the device control parcel log file order to the degree possible.
             */
            var stragglersReadyToCopy = remainingImageSegments.QuickSkip(differentialUpdates);
            var differentialBlocks = stragglersReadyToCopy.Where(x => x.CanChangeOrder && x.ProcessingMode == NvmParcelDataEncoding.Differential);
            var blocksUpdatedForFirstTime = stragglersReadyToCopy.Except(differentialBlocks);
            
            AddParcelizersToPackage(blocksUpdatedForFirstTime);
            AddParcelizersToPackage(differentialBlocks);
        }

        // Block copies always come last, after every block that carries data parcels.
        AddParcelizersToPackage(incrementalUpdates);

        void AddParcelizersToPackageByDeviceLogFileOrderFirst(IEnumerable<BlockPlanningMetadata> blockPlans)
        {
            // Blocks that already have a control parcel record with an image segment index go
            // first, so the rebuilt sequence lines up with what the device already logged.
            var imageSegmentUpdateFoundInDeviceLogFile = blockPlans.Where(static x => x?.ImageSegmentControlParcelLogRecord?.ParcelLogFileImageSegmentIndex != null);
            var imageSegmentUpdateNotFoundInDeviceLogFile = blockPlans.Except(imageSegmentUpdateFoundInDeviceLogFile);

            AddParcelizersToPackage(imageSegmentUpdateFoundInDeviceLogFile);
            AddParcelizersToPackage(imageSegmentUpdateNotFoundInDeviceLogFile);
        }

        void AddParcelizersToPackage(IEnumerable<BlockPlanningMetadata> blockPlans)
        {
            foreach (var blockPlan in blockPlans)
            {
                // Each block starts at the sequence number and parcel length left by the block
                // before it. For that reason the calls must run in the final package order, and
                // the two values must be updated after each block.
                var (parcelizer, mostRecentParcelLengthUsedAtEndOfBlock) = CreateParcelizerFromBlockMetadata(
                    blockPlan, currentParcelDataLength,
                    currentSequenceNumber, nextSequenceNumberExpectedByDevice, controlParcelState?.BookmarkSequenceNumbersAndMaxDataLengths);

                currentSequenceNumber += parcelizer.TotalParcelCount;
                currentParcelDataLength = mostRecentParcelLengthUsedAtEndOfBlock;

                applicationPackageParcelizers.Add(parcelizer);
            }
        }

        applicationPackageParcelizers.Add(new EndApplicationOrScriptPackageParcelizer(_parcelFactory, _checksumTracker, true));

        contentParcelizers = applicationPackageParcelizers;

        // Every asset must yield exactly one parcelizer, framed by one begin and one end
        // parcelizer. With 3 assets the list must hold 5 entries. Any other count means a planning
        // path skipped or duplicated a block, so the method throws instead of returning false.
        if (contentParcelizers.Count != (_applicationPackageAssets.Sum(kvp => kvp.Value.Count)) + 2)
        {
            var error = $"{contentParcelizers.Count} parcelizers were created for {_applicationPackageAssets.Sum(kvp => kvp.Value.Count)} .de files in {nameof(TryCreateParcelizersForApplicationPackage)}, there is a bug, contact a developer.";
            _log.Error(error);
            throw new InvalidOperationException(error);
        }

        return true;
    }

    private bool TryPlanForBlock(INonvolatileMemoryDataBlockAsset nvmDataBlock, ControlParcelLogFileState controlParcelLog,
        IReadOnlyCollection<DifferentialDfuNvmBlock> differentialDfuAssets, out BlockPlanningMetadata blockPlanningMetadata)
    {
        blockPlanningMetadata = null;

        var differentialDfuAssetAvailableForThisBlock = differentialDfuAssets?.FirstOrDefault(x => x.TargetUpdatePackageNvmFile.Equals(nvmDataBlock));

        DfuImageSegmentControlParcelRecord parcelLogFileRecord = default;
        // This record, when present, is only passed through to the plan. It is not used to choose
        // a mode.
        var segmentLogFileRecordIfPresent = controlParcelLog?.SourceDeviceImageSegmentLogFileRecords?.FirstOrDefault(x => x.Id == nvmDataBlock.IncrementalDfuAssetIdentifier);

        bool differentialDfuParcelWritten = false, incrementalDfuParcelWritten = false, noneModeParcelWritten = false;

        // A None copy mode in the log means a data block parcel was already started for this
        // block. The block must then keep plain data transfer, which is enforced further down.
        if (controlParcelLog?.NvmDataImageSegmentsFromAfsPackageLogFile?.TryGetValue(nvmDataBlock, out parcelLogFileRecord) == true)
        {
            noneModeParcelWritten = parcelLogFileRecord.CopyMode == ControlParcelNvmCopyMode.None;
            if (noneModeParcelWritten)
            {
                _log.Info($"NVM Data Asset {nvmDataBlock.AssetPath} has a Begin NVM Data Block control parcel in the DFU package log file, incremental/differential DFU won't be used for it.");
            }
        }

        var canUseIncremental = false;
        var canUseDifferential = false;
        DfuImageSegmentControlParcelRecord incrementalBlockCopyParcelFoundInDeviceLog = default;
        DfuImageSegmentControlParcelRecord sourceDeviceImageSegmentLogRecord = default;
        if (controlParcelLog?.SourceDeviceImageSegmentsThatMatchTheirOriginalPackageChecksum?.TryGetValue(nvmDataBlock, out sourceDeviceImageSegmentLogRecord) == true)
        {
            _log.Debug($"Source device NVM data block {nvmDataBlock.AssetPath} still has its original checksum value, will be considered for incremental DFU: {_updatePathSupportsIncrementalDfu}, differential DFU: {_supportDifferentialDfu}, prefer differential to incremental: {_preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption}.");
            // A block copy is only possible when the device block still holds its original
            // checksum and that checksum is equal to the package's non-null incremental checksum.
            canUseIncremental = _updatePathSupportsIncrementalDfu && nvmDataBlock.IncrementalDfuChecksum == sourceDeviceImageSegmentLogRecord.IncrementalDfuChecksum && nvmDataBlock.IncrementalDfuChecksum != null;

            // A differential stream needs a difference asset for this block, and both the target
            // address and the source address on the device must be aligned for differential DFU.
            canUseDifferential = _supportDifferentialDfu && differentialDfuAssetAvailableForThisBlock != default
                                                          && NonvolatileMemoryDataAsset.GetIsAddressAlignedForDifferentialDfu(nvmDataBlock.TargetAddress)
                                                          && NonvolatileMemoryDataAsset.GetIsAddressAlignedForDifferentialDfu(sourceDeviceImageSegmentLogRecord.SourceAddress.Value);
        }

        if (controlParcelLog?.IncrementalDfuImageSegmentsFromAfsPackageLogFile?.TryGetValue(nvmDataBlock, out incrementalBlockCopyParcelFoundInDeviceLog) == true)
        {
            if (!_updatePathSupportsIncrementalDfu)
            {
                _log.Error($"Incremental DFU is not available for this upgrade path, but there was a Begin NVM Block Copy control parcel written for asset {nvmDataBlock.AssetPath}");
                return false;
            }

            // A block copy parcel in the log conflicts with any other copy mode logged for the
            // same block.
            if (parcelLogFileRecord != null && parcelLogFileRecord.CopyMode != ControlParcelNvmCopyMode.Incremental)
            {
                _log.Error($"There were conflicting entries parsed from the DFU package control parcel log file for {nvmDataBlock.AssetPath}.");
                return false;
            }

            incrementalDfuParcelWritten = true;
        }

        // If a diff parcel was already logged, the block has to resume as differential. Block copy
        // is turned off so the data parcel path picks the differential stream.
        if (parcelLogFileRecord?.CopyMode == ControlParcelNvmCopyMode.Differential)
        {
            if (!canUseDifferential)
            {
                _log.Error($"Differential DFU is not supported and/or the application doesn't have difference file assets for {nvmDataBlock.AssetPath}, but it has a Begin NVM Block Diff control parcel in its package log file for this asset.");
                return false;
            }

            differentialDfuParcelWritten = true;

            // Let the incremental parcel or encoding mode selection logic handle it now.
            canUseIncremental = false;
        }

        if (differentialDfuParcelWritten && incrementalDfuParcelWritten)
        {
            _log.Error($"Target update package NVM data block asset {nvmDataBlock.AssetPath} had both an incremental and differential DFU control parcel in the device's control parcel log file.");
            return false;
        }

        // Incremental DFU is much faster to carry out than differential DFU, so if both are options we
        // should let incremental DFU have a chance to go first initially. 256 byte minimum threshold.
        var useDifferentialOverIncrementalDfuForPerformanceReasons =
            !incrementalDfuParcelWritten 
            && !differentialDfuParcelWritten
            && canUseDifferential
            && canUseIncremental
            && _preferDifferentialDfuToIncrementalDfuWhenBothAreAnOption
            && nvmDataBlock.LengthInBytes - differentialDfuAssetAvailableForThisBlock.DifferentialDfuBitStream.Count > BitstreamSizeDifferenceFromNvmDataMinimumThreshold;

        // This is applied after the check above, so a block whose data parcel was already started
        // never switches to block copy or differential.
        if (noneModeParcelWritten)
        {
            canUseDifferential = canUseIncremental = false;
        }

        if (incrementalDfuParcelWritten || (canUseIncremental && !useDifferentialOverIncrementalDfuForPerformanceReasons))
        {
            // For a block copy, the log record of the block copy parcel takes priority over the
            // record of the source device segment.
            blockPlanningMetadata = new BlockPlanningMetadata(true, NvmParcelDataEncoding.None, default, false, segmentLogFileRecordIfPresent, incrementalBlockCopyParcelFoundInDeviceLog ?? sourceDeviceImageSegmentLogRecord, nvmDataBlock);
        }
        else
        {
            blockPlanningMetadata = GetMetadataForBlockWithAtLeastOneDataParcel(differentialDfuParcelWritten, canUseDifferential, nvmDataBlock, differentialDfuAssetAvailableForThisBlock, segmentLogFileRecordIfPresent,
                                                                                parcelLogFileRecord ?? sourceDeviceImageSegmentLogRecord);
        }

        return true;
    }

    //Do not remove /// <returns>, needed for Visual Studio tooltip intellisense.
    /// <returns>Pass both the output of <paramref name="segmentLogFileRecordIfPresent"/> and <see cref="DfuImageSegmentControlParcelRecord.SourceAddress"/> so we can
    /// save that RAM address in the final DFU control parcel log file for any future resumption. This way
    /// the device know which nonvolatile data block is being updated.</returns>
    // ReSharper disable once TooManyDeclarations
    private BlockPlanningMetadata GetMetadataForBlockWithAtLeastOneDataParcel(bool differentialDfuParcelWritten, bool canUseDifferential, INonvolatileMemoryDataBlockAsset nvmDataBlock,
        DifferentialDfuNvmBlock differentialDfuAssetAvailableForThisBlock, ImageSegmentLogFileRecord segmentLogFileRecordIfPresent, DfuImageSegmentControlParcelRecord parcelLogFileRecord)
    {
        NvmParcelDataEncoding selectedEncodingMode;

        IReadOnlyList<byte> parcelDataContent;
        if (differentialDfuParcelWritten)
        {
            parcelDataContent = differentialDfuAssetAvailableForThisBlock.DifferentialDfuBitStream;
            selectedEncodingMode = NvmParcelDataEncoding.Differential;
        }
        else if (!ApplicationPackageImageParcelizer.TryGetNonvolatileDataAndCompressIfSupportedAndSavesBytes(nvmDataBlock, _parcelFactory, NonvolatileMemoryBlockCompressionAlgorithm.Common, out parcelDataContent))
        {
            parcelDataContent = canUseDifferential ? differentialDfuAssetAvailableForThisBlock.DifferentialDfuBitStream : nvmDataBlock.NonvolatileDataBytes;
            selectedEncodingMode = canUseDifferential ? NvmParcelDataEncoding.Differential : NvmParcelDataEncoding.None;
            _log.Info($"Target package NVM data block {nvmDataBlock.AssetPath} cannot use run-length compression, chosen NVM data processing mode: {selectedEncodingMode}");
        }
        else if (canUseDifferential)
        {
            // When both are available, the shorter payload wins. On equal lengths, compression is
            // chosen.
            if (differentialDfuAssetAvailableForThisBlock.DifferentialDfuBitStream.Count < parcelDataContent.Count)
            {
                selectedEncodingMode = NvmParcelDataEncoding.Differential;
                parcelDataContent = differentialDfuAssetAvailableForThisBlock.DifferentialDfuBitStream;
                _log.Info($"Target package NVM data block {nvmDataBlock.AssetPath} is more efficient to transfer using differential DFU compared to run-length compression.");
            }
            else
            {
                selectedEncodingMode = NvmParcelDataEncoding.Compressed;
                _log.Info($"Target package NVM data block {nvmDataBlock.AssetPath} is most efficient to transfer using run-length compression. Compressed length: {parcelDataContent.Count}, differential bitstream length (if any): {differentialDfuAssetAvailableForThisBlock?.DifferentialDfuBitStream?.Count}");
            }
        }
        else
        {
            selectedEncodingMode = NvmParcelDataEncoding.Compressed;
            _log.Info($"Target package NVM data block {nvmDataBlock.AssetPath} is most efficient to transfer using run-length compression. Compressed length: {parcelDataContent.Count}, differential bitstream length (if any): {differentialDfuAssetAvailableForThisBlock?.DifferentialDfuBitStream?.Count}");
        }

        // Fixup for previous resumption: Differential DFU bitstreams use the nonvolatile data to generate
        // the bitstream output. However, when the DFU needs to be resumed (e.g., DFU proc plugged out, etc.), then that original data is lost. 
        // However, differential DFU parcels are allowed to be transferred in blocks as small as 3 bytes (assuming 3 byte MINIMUM maximum parcel data length), and 
        // there are important 2 byte metadata elements in the differential dfu bitstreams. In the event that the first time DFU was interrupted
        // exactly on a bitstream boundary, then the DFU proc will need to recalculate the bitstream again in order to resume.
        var shouldRecalculate1stTimeDfuInterruptedOnDifferentialBitstreamBounds =
            selectedEncodingMode == NvmParcelDataEncoding.Differential && !differentialDfuParcelWritten;

        return new BlockPlanningMetadata(false, selectedEncodingMode, parcelDataContent, shouldRecalculate1stTimeDfuInterruptedOnDifferentialBitstreamBounds, segmentLogFileRecordIfPresent,
            parcelLogFileRecord, nvmDataBlock);
    }

    //Do not remove /// <returns>, needed for Visual Studio tooltip intellisense.
    /// <returns>Return data needed to append to the Control Parcel/Image Segment log file.</returns>
    private ContentParcelizerCreationResults CreateParcelizerFromBlockMetadata(BlockPlanningMetadata metadata, ParcelDataByteLength currentParcelDataMaxLength,
        int currentSequenceNumberOfPackageUnderConstruction, int nextSequenceNumberExpectedByDevice, IReadOnlyDictionary<int, ParcelDataByteLength> existingBookmarksIfPresent)
    {
        IContentParcelizer newParcelizer = default;

        var (
            useIncrementalBlockCopy, processingModeSelected, parcelDataContentIfNotBlockCopy,
            _, imageSegmentLogFileRecord, sourceUpdatePackageIndicesForImageSegment, nvmDataBlockForThisSegment
            ) = metadata;

        // Decide whether to use incremental DFU.
        if (useIncrementalBlockCopy)
        {
            newParcelizer = new BlockCopyParcelizer(nvmDataBlockForThisSegment, sourceUpdatePackageIndicesForImageSegment, _parcelFactory, _log);
        }
        // If bookmark support wasn't enabled in the <see cref="IDeviceFirmwareUpdateParcelFactory"/> for some reason,
        // keep things simple and predictable. Inform the DFU proc if that is the case, though.
        else if (!_supportBookmarks)
        {
            // Without bookmarks, every block uses the fixed preferred length, and the current
            // length is returned unchanged.
            newParcelizer = new ApplicationPackageImageParcelizer(nvmDataBlockForThisSegment, _parcelFactory,
                _preferredMaximumDataParcelLength, currentSequenceNumberOfPackageUnderConstruction,
                parcelDataContentIfNotBlockCopy, processingModeSelected);
        }
        // This alternative is a bit more complex. 
        else
        {
            IVariableLengthMaximumParcelLengthParcelizer newBookmarkAwareParcelizer;
            if (processingModeSelected == NvmParcelDataEncoding.Differential)
            {
                // A differential parcelizer reads the source address, which is set only when the
                // block matched its source checksum. Differential mode cannot be chosen without
                // that.
                newBookmarkAwareParcelizer = new DifferenceBitstreamParcelizer(nvmDataBlockForThisSegment,
                    sourceUpdatePackageIndicesForImageSegment.SourceAddress.Value, _parcelFactory,
                    _preferredMaximumDataParcelLength, currentParcelDataMaxLength, currentSequenceNumberOfPackageUnderConstruction, nextSequenceNumberExpectedByDevice, 
                    existingBookmarksIfPresent, parcelDataContentIfNotBlockCopy);
            }
            else
            {
                newBookmarkAwareParcelizer = new BookmarkAwareVariableLengthApplicationPackageParcelizer(nvmDataBlockForThisSegment, _parcelFactory, _preferredMaximumDataParcelLength,
                    currentParcelDataMaxLength, currentSequenceNumberOfPackageUnderConstruction, nextSequenceNumberExpectedByDevice, existingBookmarksIfPresent,
                    parcelDataContentIfNotBlockCopy, processingModeSelected);
            }
            // Bookmark-aware parcelizers can change the maximum parcel length partway through a
            // block. The length in use at the end is passed on to the next block.
            currentParcelDataMaxLength = newBookmarkAwareParcelizer.MostRecentMaximumParcelLengthUsedAtEndOfAsset;
            newParcelizer = newBookmarkAwareParcelizer;
        }

        return new ContentParcelizerCreationResults(newParcelizer, currentParcelDataMaxLength);
    }

    /// <summary>
    /// CanChangeOrder is true only for a differential block that has not started yet. Such blocks
    /// are placed after the other data blocks.
    /// </summary>
    private record BlockPlanningMetadata(
        bool UseIncrementalBlockCopy,
        NvmParcelDataEncoding ProcessingMode,
        IReadOnlyList<byte> ParcelDataContent,
        bool CanChangeOrder,
        ImageSegmentLogFileRecord ImageSegmentLogRecord,
        DfuImageSegmentControlParcelRecord ImageSegmentControlParcelLogRecord,
        INonvolatileMemoryDataBlockAsset DataBlockAsset);

    private record ContentParcelizerCreationResults(
        IContentParcelizer ContentParcelizer,
        ParcelDataByteLength ParcelDataLengthAtEndOfAsset);
}
