/*
 * Read-only record that ties a package id to two collections of image segment control parcel
 * records (incremental and NVM data) and to the bookmark frames for that package. The constructor
 * stores each reference exactly as it is passed, with no null checks.
 */
using System.Collections.Generic;

using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog
{
    public class AfsControlParcelLogRecord : IHasPackageId
    {
        public AfsControlParcelLogRecord(int packageId, IReadOnlyCollection<DfuImageSegmentControlParcelRecord> imageSegmentCopyRecords, IReadOnlyCollection<DfuImageSegmentControlParcelRecord> nvmDataImageSegmentRecords, IReadOnlyList<IAfsReadDfuPackageV1BookmarkFrame> bookmarks)
        {
            PackageId = packageId;
            // The imageSegmentCopyRecords argument is exposed as
            // IncrementalImageSegmentCopyRecords, and nvmDataImageSegmentRecords as
            // NvmDataImageSegmentCopyRecords.
            IncrementalImageSegmentCopyRecords = imageSegmentCopyRecords;
            NvmDataImageSegmentCopyRecords = nvmDataImageSegmentRecords;
            Bookmarks = bookmarks;
        }

        public int PackageId { get; }
        public IReadOnlyCollection<DfuImageSegmentControlParcelRecord> IncrementalImageSegmentCopyRecords { get; }
        public IReadOnlyCollection<DfuImageSegmentControlParcelRecord> NvmDataImageSegmentCopyRecords { get; }
        public IReadOnlyList<IAfsReadDfuPackageV1BookmarkFrame> Bookmarks { get; }
    }
}
