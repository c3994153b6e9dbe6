using System.Collections.Generic;
using System.Threading.Tasks;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.AfsControlParcelLog;
using PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.MemoryMap;
using PRINOZO.FCP.Protocols.Piccolo.Generated;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Incremental
{
    /// <summary>
    /// Plans which image segments the device can keep and which must be sent, by reading the device
    /// segment log and comparing segment checksums.
    /// </summary>
    public interface IDetermineImageSegmentsToCopy
    {
        /// <summary>
        /// Reads the image segment log file records from the device.
        /// </summary>
        /// <returns>Control parcel records for each image segment read from the device</returns>
        Task<IReadOnlyCollection<ImageSegmentLogFileRecord>> ReadImageSegmentLogFileFromDeviceAsync(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> nonvolatileAssetsPerTargetMemoryId);

        /// <summary>
        /// Calculates the image segment checksums found on the device file system, as well as in the application Image and
        /// Returns a mapping of section ids, offsets, lengths, and digest that belong to the same image segment on the
        /// device file system and in the application image.
        /// </summary>
        Task<IReadOnlyCollection<DfuImageSegmentControlParcelRecord>> PerformFirstTierImageSegmentChecksumAsync(IReadOnlyDictionary<MemoryTargetIdsV1, INonvolatileMemoryAssetsCollection> nonvolatileAssetsPerTargetMemoryId);

        /// <summary>
        /// Optimizes potential update by trimming any image index entries whose addresses and digests match each other to
        /// ignore them during image application. A majority of target images will have a small to moderate number of
        /// image segments, with each segment optimized in turn. If the number of index entries reduces to zero, the two
        /// firmware image data are likely identical, so there is no need to transfer the target firmware.
        /// </summary>
        /// <param name="imageSegmentsFromTierOneChecksum">
        /// Two collections of segment IDs offset, length, and digest, representing a device file system image index and
        /// an application image index. These are output from <see cref="PerformFirstTierImageSegmentChecksumAsync"/>.
        /// </param>
        Task<IReadOnlyCollection<DfuImageSegmentControlParcelRecord>> PerformSecondTierImageSegmentChecksumAsync(
            IReadOnlyCollection<DfuImageSegmentControlParcelRecord> imageSegmentsFromTierOneChecksum);
    }
}
