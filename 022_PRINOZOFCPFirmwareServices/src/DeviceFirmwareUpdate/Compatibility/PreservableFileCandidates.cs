/*
 * Bit flags for files that may be kept across an update, so the values can be combined.
 */
using System;

namespace PRINOZO.FCP.FirmwareServices.DeviceFirmwareUpdate.Compatibility
{
    [Flags]
    public enum PreservableFileCandidates
    {
        None = 0,
        ContextFiles = 1 << 0,
        VoiceDataFile = 1 << 1,
        BondKeyFile = 1 << 2,
        BroadcastRecordsFile = 1 << 3,
        /// <summary>
        /// ~0 is all ones, shifting it left by 4 clears the low four bits, and inverting that
        /// leaves 0b1111, so All equals 15, the four flags together.
        /// </summary>
        All = ~(~0 << 4)
    }
}
