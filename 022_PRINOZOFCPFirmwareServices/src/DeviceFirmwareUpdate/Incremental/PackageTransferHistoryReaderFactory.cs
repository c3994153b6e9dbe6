/*
 * Creates package transfer history readers for one package. The constructor checks and stores the
 * package id, the collaborators and the transfer settings. Each CreatePackageTransferHistoryReader
 * call hands all of them, plus that call's nonvolatile assets map, to a new
 * PackageTransferHistoryReader. Fields are set only in the constructor, so every reader from one
 * factory shares the same collaborators and settings.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.Common.Logging;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using System.Collections.Generic;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
    public class PackageTransferHistoryReaderFactory : IPackageTransferHistoryReaderFactory, IHasPackageId
    {
        /// <summary>
        /// Stored as given, with no check, and forwarded to every reader created.
        /// </summary>
        public int PackageId { get; }

        private readonly IDetermineImageSegmentsToCopy _determineImageSegmentsToCopy;
        private readonly IReadAndParseDfuControlPackageLogFile _parcelLogFileReader;

        private readonly bool _supportsBookmarks;
        private readonly ParcelDataByteLength _maximumParcelDataByteLength;
        private readonly ICategorizedLogger _logger;

        public PackageTransferHistoryReaderFactory(
            int packageId,
            IDetermineImageSegmentsToCopy determineImageSegmentsToCopy,
            IReadAndParseDfuControlPackageLogFile parcelLogFileReader,
            bool supportsBookmarks,
            ParcelDataByteLength maximumParcelDataByteLength,
            ICategorizedLogger logger)
        {
            // The checks run here, so a bad argument surfaces when the factory is built, not when
            // a reader is built.
            _determineImageSegmentsToCopy = determineImageSegmentsToCopy.ThrowIfNull(nameof(determineImageSegmentsToCopy));
            _parcelLogFileReader = parcelLogFileReader.ThrowIfNull(nameof(parcelLogFileReader));
            _logger = logger.ThrowIfNull(nameof(logger));

            _supportsBookmarks = supportsBookmarks;
            _maximumParcelDataByteLength = maximumParcelDataByteLength.ThrowIfValueIsUndefined(nameof(maximumParcelDataByteLength));

            PackageId = packageId;
        }

        /// <summary>
        /// The assets map is not checked here and goes straight to the reader.
        /// </summary>
        public IPackageTransferHistoryReader CreatePackageTransferHistoryReader(
            IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> nonvolatileAssetsByTargetMemoryId)
        {
            // A fresh reader on each call; only the assets map differs between readers from this
            // factory.
            return new PackageTransferHistoryReader(
                PackageId,
                nonvolatileAssetsByTargetMemoryId,
                _determineImageSegmentsToCopy,
                _parcelLogFileReader,
                _supportsBookmarks,
                _maximumParcelDataByteLength,
                _logger);
        }
    }
}
