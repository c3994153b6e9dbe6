/*
 * Works out which image segments already on a device can be reused by an incremental firmware
 * update, in two checksum tiers. The first call reads the device's image segment logfile once and
 * caches the records and the paged memory attributes built from the package assets. The first tier
 * matches each device record to a package asset by memory target and incremental identifier,
 * compares their checksums and paging, and turns each match into a control parcel record. The
 * second tier takes those records, has the device hash each source block, and keeps only the
 * records whose live hash still equals the logfile checksum.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
    public class DetermineImageSegmentsToCopy : IDetermineImageSegmentsToCopy, IHasPackageId
    {
        private readonly IAfsReadImageSegmentLogV1Command _readImageSegmentLogFileCommand;
        private readonly IDfuHashNvmBlockV1Command _checksumCommandFactory;
        private readonly IPiccoloCommandProcessor _commandProcessor;
        private readonly IUpdatePathPagedMemoryAttributesFactory _pagedMemoryAttributesFactory;
        /// <summary>
        /// Built on the first read from the assets passed at that time; later calls reuse it even
        /// if they pass a different dictionary.
        /// </summary>
        private IUpdatePathPagedMemoryAttributes _pagedMemoryAttributes = null;
        private readonly IHasPackageFormatVersion _packageFormatVersion; 
        private readonly ICategorizedLogger _log;

        /// <summary>
        /// Null means the logfile has not been read yet, and an empty collection means it was read
        /// but is unusable; once set, it is returned for every later call whatever the argument.
        /// </summary>
        private IReadOnlyCollection<ImageSegmentLogFileRecord> _imageSegmentLogFileRecords = null;

        public int PackageId { get; }

        public DetermineImageSegmentsToCopy(int packageId,
            IAfsReadImageSegmentLogV1Command readImageSegmentLogFileCommand,
            IDfuHashNvmBlockV1Command checksumCommandFactory,
            IPiccoloCommandProcessor commandProcessor,
            IUpdatePathPagedMemoryAttributesFactory pagedMemoryAttributesFactory,
            IHasPackageFormatVersion packageFormatVersion,
            ICategorizedLogger log)
        {
            _readImageSegmentLogFileCommand = readImageSegmentLogFileCommand.ThrowIfNull(nameof(readImageSegmentLogFileCommand));
            _checksumCommandFactory = checksumCommandFactory.ThrowIfNull(nameof(checksumCommandFactory));
            _commandProcessor = commandProcessor.ThrowIfNull(nameof(_commandProcessor));
            _pagedMemoryAttributesFactory = pagedMemoryAttributesFactory.ThrowIfNull(nameof(pagedMemoryAttributesFactory));
            PackageId = packageId;
            _packageFormatVersion = packageFormatVersion.ThrowIfNull(nameof(packageFormatVersion));
            // A null logger is allowed and is replaced by the common logger bound to this class's
            // name as its category.
            _log = log ?? Logger.Common().BindCategory(nameof(DetermineImageSegmentsToCopy));
        }

        public async Task<IReadOnlyCollection<ImageSegmentLogFileRecord>> ReadImageSegmentLogFileFromDeviceAsync(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> nonvolatileAssetsPerTargetMemoryId)
        {
            // The cache is checked before the argument, so once records are cached, even a null
            // dictionary returns them without throwing.
            if (!(_imageSegmentLogFileRecords is null))
            {
                return _imageSegmentLogFileRecords; // already read from device
            }

            nonvolatileAssetsPerTargetMemoryId
                .ThrowIfNull(nameof(nonvolatileAssetsPerTargetMemoryId));

            // Parse the version of each image segment logfile entry, fixing up the reported versions here
            // in order to properly correlate the device layout with the package layout.
            if (_pagedMemoryAttributes is null)
            {
                _pagedMemoryAttributes = _pagedMemoryAttributesFactory.GetPagedMemoryAttributes(nonvolatileAssetsPerTargetMemoryId);
            }

            IAfsReadImageSegmentLogV1BaseResponse response = null;
            try
            {
                // Only the major-version exception is caught here; any other failure propagates
                // and leaves the cache null, so a later call tries the device again.
                response = await _readImageSegmentLogFileCommand.ReadImageSegmentLogAsync(index: 0, numRecords: 0)
                    .ConfigureAwait(false);
            }
            catch (AfsReadImageSegmentMajorVersionException ex)
            {
                _log.Error($"The AFS major version of the image segment logfile {ex.Major} is not compatible with this version of PRINOZO. Incremental DFU will not be supported.", ex);
                _imageSegmentLogFileRecords = Array.Empty<ImageSegmentLogFileRecord>();
                return _imageSegmentLogFileRecords;
            }

            // A missing or empty frame list is cached as an empty result, so the first tier then
            // finds no matches and nothing is copied incrementally.
            if (response.Frames is null || !response.Frames.Any())
            {
                _log.Info("No image segment logfile frames were available.");
                _imageSegmentLogFileRecords = Array.Empty<ImageSegmentLogFileRecord>();
                return _imageSegmentLogFileRecords;
            }

            var imageSegmentLogFileRecords = new List<ImageSegmentLogFileRecord>(response.Frames.Count);

            foreach (IAfsReadImageSegmentLogV1Frame eachResponseFrame in response.Frames)
            {
                // Every frame is looked up as legacy format 1.0 with the source-logfile flag, so
                // the attributes are null unless wear leveling is on, source fixups apply and the
                // frame id is one of the listed wear-leveled file ids, in which case the 16-byte
                // header, 512-byte page attributes are returned.
                var pagedMemoryAttributes = _pagedMemoryAttributes.GetWearLeveledMemoryPageAttributes(
                    UpdatePathPagedMemoryAttributes.LegacyImageSegmentRecordFormatVersion,
                    eachResponseFrame.Id, areValuesFromSourceDeviceImageSegmentLogFile: true);
                imageSegmentLogFileRecords.Add(new ImageSegmentLogFileRecord((int)eachResponseFrame.Id, eachResponseFrame.Address,
                    (int)eachResponseFrame.Size, (int)eachResponseFrame.Hash, eachResponseFrame.SpaceId, pagedMemoryAttributes));
            }
            _imageSegmentLogFileRecords = imageSegmentLogFileRecords;
            return _imageSegmentLogFileRecords;
        }

        /// <summary>
        /// Run a compare between Device and Package Nonvolatile memory
        /// </summary>
        /// <remarks>
        /// If source Device image segment logfile is missing or was not in an understood format, this will return no results.
        /// </remarks>
        /// <param name="nonvolatileAssetsPerTargetMemoryId"></param>
        /// <returns></returns>
        public async Task<IReadOnlyCollection<DfuImageSegmentControlParcelRecord>>
            PerformFirstTierImageSegmentChecksumAsync(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> nonvolatileAssetsPerTargetMemoryId)
        {
            // Unlike the read method, this checks the argument first, so a null dictionary throws
            // even when records are already cached.
            nonvolatileAssetsPerTargetMemoryId.ThrowIfNull(nameof(nonvolatileAssetsPerTargetMemoryId));

            var readSegmentsFromDevice = await ReadImageSegmentLogFileFromDeviceAsync(nonvolatileAssetsPerTargetMemoryId)
                .ConfigureAwait(false);

            // build of Dictionary of target_memory_id -> { segment_id -> package segment }
            var dfuFileSections = new Dictionary<MemoryTargetIdsV1, Dictionary<int, INonvolatileMemoryDataBlockAsset>>(nonvolatileAssetsPerTargetMemoryId.Count);

            foreach (var eachAppFirmwareCollection in nonvolatileAssetsPerTargetMemoryId)
            {
                // Only assets with an incremental identifier are indexed; ToDictionary throws if
                // two assets in the same memory target share an identifier.
                dfuFileSections[eachAppFirmwareCollection.Key] = eachAppFirmwareCollection.Value
                    .Where(x => x.IncrementalDfuAssetIdentifier.HasValue)
                    .ToDictionary(x => x.IncrementalDfuAssetIdentifier.Value);
            }

            // Search through all segments on device, and create a checksum task for each match in device and package structure.
            var segmentsToBeVerified = new List<DfuImageSegmentControlParcelRecord>(readSegmentsFromDevice.Count);
            foreach (var eachImageSegment in readSegmentsFromDevice)
            {
                // A device record qualifies only if its memory space exists in the package, the
                // package has an asset with the same id there, and the checksum and paging check
                // passes; for example, device id 5 in space X with checksum C matches package
                // asset 5 in X only when that asset also records C.
                if (dfuFileSections.TryGetValue(eachImageSegment.TargetMemorySpace, out var segmentsToCheck)
                    && segmentsToCheck.TryGetValue(eachImageSegment.Id, out var imageSegment)
                    && GetShouldChecksumNonvolatileDataReferencedByImageSegmentLogfileRecord(eachImageSegment, imageSegment))
                {
                    // Adding to this list indicates tier one checksum validation passed. 
                    segmentsToBeVerified.Add(DfuImageSegmentControlParcelRecord.CreateFromImageSegmentLogFileRecord(PackageId,
                        eachImageSegment.TargetMemorySpace,
                        imageSegment.TargetAddress,
                        eachImageSegment.Length,
                        eachImageSegment.Address,
                        imageSegment.NonvolatileDataChecksum,
                        eachImageSegment.IncrementalDfuChecksum,
                        ControlParcelNvmCopyMode.Incremental));
                }
            }

            // The result can be empty when the logfile was unavailable, incompatible or had no
            // matching segments.
            return segmentsToBeVerified;
        }

        /// <summary>
        /// Determines whether a CRC calculation should be performed over a dedicated section of nonvolatile memory on the sender device.
        /// </summary>
        /// <param name="imageSegmentFromSourceDevice"></param>
        /// <param name="imageSegmentFromTargetDevice"></param>
        /// <returns></returns>
        private bool GetShouldChecksumNonvolatileDataReferencedByImageSegmentLogfileRecord(ImageSegmentLogFileRecord imageSegmentFromSourceDevice, INonvolatileMemoryDataBlockAsset imageSegmentFromTargetDevice)
        {
            // Returns true only when the package format supports incremental DFU, both checksums
            // are equal, the paging attributes are compatible, and either the package asset has no
            // paging attributes or the format also supports reinitializing wear leveling on the
            // target partition.
            if (_packageFormatVersion.GetIsIncrementalDfuSupported())
            {
                if (imageSegmentFromSourceDevice.IncrementalDfuChecksum == imageSegmentFromTargetDevice.IncrementalDfuChecksum.Value
                    && imageSegmentFromSourceDevice.PagedMemoryAttributes.GetArePagedMemoryAttributesCompatible(imageSegmentFromTargetDevice.PagedMemoryAttributes))
                {
                    // If there are page attributes, firmware support has to exist to reinitialize the page attributes.
                    return imageSegmentFromTargetDevice.PagedMemoryAttributes is null
                    || (imageSegmentFromTargetDevice.PagedMemoryAttributes != null
                    && _packageFormatVersion.GetIsInitializingTargetPartitionWearLevelingSupported());
                }
            }
            return false;
        }

        public async Task<IReadOnlyCollection<DfuImageSegmentControlParcelRecord>>
            PerformSecondTierImageSegmentChecksumAsync(IReadOnlyCollection<DfuImageSegmentControlParcelRecord> imageSegmentsFromTierOneChecksum)
        {
            imageSegmentsFromTierOneChecksum.ThrowIfNull(nameof(imageSegmentsFromTierOneChecksum));
            // An empty input returns at once, without sending any command to the device.
            if (imageSegmentsFromTierOneChecksum.Count == 0)
            {
                return Array.Empty<DfuImageSegmentControlParcelRecord>();
            }

            var segmentIdsToReturn = new List<DfuImageSegmentControlParcelRecord>(imageSegmentsFromTierOneChecksum.Count);

            // Wrap each record in a Control Parcel for checksum scheduling.
            var commandsToExecute = imageSegmentsFromTierOneChecksum.Select(x =>
                _checksumCommandFactory.CreateCommand((DfuNvmBlockTargetIdsV1)x.TargetMemoryId,
                x.NonvolatileBlockLength.ToMobileCompliantUInt(),
                x.SourceAddress.Value)).ToList<IPiccoloCommand<uint>>();

            // One hash command per tier-one record, built from its memory target, block length and
            // source address, is sent in a single batch.
            var checksumResults = await _commandProcessor.ExecuteCommandsOfSameResponseTypeAsync(commandsToExecute).ConfigureAwait(false);
            for (int i = 0; i < checksumResults.Count; ++i)
            {
                // Result i is paired with record i by position, so this relies on the results
                // coming back in command order; a record is kept only when the device's current
                // hash, cast to int, equals the checksum from the logfile, and mismatches are
                // dropped without logging.
                if ((int)checksumResults[i] == imageSegmentsFromTierOneChecksum.ElementAt(i).IncrementalDfuChecksum)
                {
                    segmentIdsToReturn.Add(imageSegmentsFromTierOneChecksum.ElementAt(i));
                }
            }

            // Ignore any checksums that failed and did not match

            return segmentIdsToReturn;
        }
    }
}
