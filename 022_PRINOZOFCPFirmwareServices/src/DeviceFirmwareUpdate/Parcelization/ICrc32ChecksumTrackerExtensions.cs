/*
 * Feeds one DFU parcel into a CRC-32 checksum tracker: first its payload bytes, then its own
 * two-byte data checksum, so the running checksum covers both.
 */
using PRINOZO.Common.Extensions.System;
using PRINOZO.FCP.Protocols.Piccolo.Generated.Dfu;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Parcelization
{
    internal static class ICrc32ChecksumTrackerExtensions
    {
        public static int AppendParcelAndUpdateChecksum(
            this ICrc32ChecksumTracker checksumTracker,
            IDeviceFirmwareUpdateParcelData deviceFirmwareUpdateParcelData)
        {
            checksumTracker.AppendDataAndUpdateChecksum(
            data: deviceFirmwareUpdateParcelData.ParcelData);

            // High byte goes before low byte, so a checksum of 0x1234 is appended as 0x12, 0x34.
            // Swapping them changes the tracked checksum.
            var dataChecksumBytes = new byte[]
            {
                deviceFirmwareUpdateParcelData.DataChecksum.HighByte(),
                deviceFirmwareUpdateParcelData.DataChecksum.LowByte()
            };

            // The return value comes from this second append, after the checksum bytes, not from
            // the payload append alone.
            return checksumTracker.AppendDataAndUpdateChecksum(
            data: dataChecksumBytes);
        }
    }
}
