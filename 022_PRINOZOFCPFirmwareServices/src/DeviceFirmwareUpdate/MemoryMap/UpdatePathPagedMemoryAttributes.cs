using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap
{
    /// <summary>
    /// Describes memory attributes relevant to a DFU protocol data unit, composed of the update package source and target attributes.
    /// </summary>
    public sealed class UpdatePathPagedMemoryAttributes : IUpdatePathPagedMemoryAttributes
    {
        /// <summary>
        /// The first entry in the set of wear-leveled file ids that get the version fixup.
        /// </summary>
        private const int DnnModelWeightsFileId = 17_485;

        private readonly bool _useEarlyNyquistFirmwareSegmentVersionFixupsForSourceVersion;
        private readonly bool _useEarlyNyquistFirmwareSegmentVersionFixupsForTargetVersion;
        /// <summary>
        /// Stays null when neither fixup flag is set, so the lookup further down must tolerate
        /// null.
        /// </summary>
        private readonly List<uint> _imageSegmentLogFilesToReportADifferentVersionForOnThisDevice;
        private readonly bool _wearLevelingSupportedOnThisFirmwarePlatform;

        /// <summary>
        /// One instance is shared by every caller and every record, so it must never be mutated.
        /// </summary>
        private static PagedMemoryAttributes _sixteenBytePageHeadersAndFiveTwelveBytePages 
            = new PagedMemoryAttributes(pageSizeInBytes: 512, pageHeaderStructureSizeInBytes: 16);
        public static readonly Version LegacyImageSegmentRecordFormatVersion = new Version(1, 0);
        public static readonly Version SixteenBytePageHeaderAndFiveTwelveBytePageVersion = new Version(2, 0);
        /// <summary>
        /// Only logfile entries whose incremental id appears here, and which the update package
        /// also contains, get their version corrected.
        /// </summary>
        private static readonly IReadOnlyCollection<int> _earlyNyquistFirmwareWearLeveledFileIds = new[] { DnnModelWeightsFileId, 22_084 };
        public UpdatePathPagedMemoryAttributes(bool wearLevelingSupportedOnThisFirmwarePlatform,
            bool useEarlyNyquistFixupsForSourceVersion,
            bool useEarlyNyquistFixupsForTargetVersion,
            IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> updatePackageAssets)
        {
            updatePackageAssets.ThrowIfNull(nameof(updatePackageAssets));
            _useEarlyNyquistFirmwareSegmentVersionFixupsForSourceVersion = useEarlyNyquistFixupsForSourceVersion;
            _useEarlyNyquistFirmwareSegmentVersionFixupsForTargetVersion = useEarlyNyquistFixupsForTargetVersion;
            _wearLevelingSupportedOnThisFirmwarePlatform = wearLevelingSupportedOnThisFirmwarePlatform;

            // Some or all the wear-leveled assets have a bogus version recorded in the Nyquist image segment logfile due to FW defect. 
            // In order to extract the correct wear-leveled segment information from the logfile, manually apply the correct version to logfile
            // entries associated with wear-leveled segments that were known to have the wrong version recorded.
            if (_useEarlyNyquistFirmwareSegmentVersionFixupsForSourceVersion || _useEarlyNyquistFirmwareSegmentVersionFixupsForTargetVersion)
            {
                // Holds every matching asset from every memory target, so an id that appears under
                // two targets is added twice; the later Contains check is not affected by
                // duplicates.
                var logFilesToReportAlientImageSegmentLogFileFormatVersionOn = new List<uint>(2);

                foreach (var updatePackageAssetCollection in updatePackageAssets)
                {
                    logFilesToReportAlientImageSegmentLogFileFormatVersionOn
                        .AddRange(updatePackageAssetCollection.Value
                        .Where(x => _earlyNyquistFirmwareWearLeveledFileIds.Any(y => x.IncrementalDfuAssetIdentifier.HasValue && x.IncrementalDfuAssetIdentifier.Value == y))
                        .Select(x => x.IncrementalDfuAssetIdentifier.Value.ToMobileCompliantUInt()));
                }

                _imageSegmentLogFilesToReportADifferentVersionForOnThisDevice = logFilesToReportAlientImageSegmentLogFileFormatVersionOn;
            }
        }

        /// <summary>
        /// Returns null when no paging applies, when version is null, or when the platform has no
        /// wear leveling. Throws for any version other than 1.0 or 2.0.
        /// </summary>
        public PagedMemoryAttributes GetWearLeveledMemoryPageAttributes(Version version, uint incrementalId, bool areValuesFromSourceDeviceImageSegmentLogFile)
        {
            // First determine if we need to fixup the version
            if (version is null || !_wearLevelingSupportedOnThisFirmwarePlatform)
            {
                return null;
            }
            else if ((((areValuesFromSourceDeviceImageSegmentLogFile && _useEarlyNyquistFirmwareSegmentVersionFixupsForSourceVersion) ||
                        (!areValuesFromSourceDeviceImageSegmentLogFile && _useEarlyNyquistFirmwareSegmentVersionFixupsForTargetVersion))
                        && version.Equals(LegacyImageSegmentRecordFormatVersion))
                        && 
                        (_imageSegmentLogFilesToReportADifferentVersionForOnThisDevice?.Contains(incrementalId) ?? false))
            {
                return _sixteenBytePageHeadersAndFiveTwelveBytePages;
            }

            // This is reached without any fixup, so a genuine 1.0 stays unpaged and 2.0 is always
            // paged.
            switch (version)
            {
                case Version x when x.Equals(LegacyImageSegmentRecordFormatVersion):
                {
                    // Legacy image segment logfile format didn't indicate paging, so don't supply any paging attributes.
                    return null;
                }
                case Version x when x.Equals(SixteenBytePageHeaderAndFiveTwelveBytePageVersion):
                {
                    return _sixteenBytePageHeadersAndFiveTwelveBytePages;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(version), $"The provided image segment logfile format version {version} is not supported for determining paging attributes.");
                }
            }
        }
    }
}
