/*
 * Immutable result of reading a device's DFU logs: a usability flag, bookmark length limits, raw
 * image segment log records and three asset-keyed maps of segment records grouped by origin.
 */
using System.Collections.Generic;
using PRINOZO.Common.Serialization.Parameters;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;



namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog
{
    /// <summary>
    /// Record equality compares each component with its own Equals, so the dictionaries and the
    /// collection match only as the same instances unless their concrete types override Equals.
    /// </summary>
    public record ControlParcelLogFileState(
        bool DeviceDfuLogsAreUsable,
        IReadOnlyDictionary<int, ParcelDataByteLength> BookmarkSequenceNumbersAndMaxDataLengths,
        IReadOnlyCollection<ImageSegmentLogFileRecord> SourceDeviceImageSegmentLogFileRecords,
        IReadOnlyDictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord> SourceDeviceImageSegmentsThatMatchTheirOriginalPackageChecksum,
        IReadOnlyDictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord> IncrementalDfuImageSegmentsFromAfsPackageLogFile,
        IReadOnlyDictionary<INonvolatileMemoryDataBlockAsset, DfuImageSegmentControlParcelRecord> NvmDataImageSegmentsFromAfsPackageLogFile)
    {
    }
}
