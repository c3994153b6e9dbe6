using PRINOZO.Common.Definition.FirmwareStructures;

namespace ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate
{
    /// <summary>
    /// Firmware version checks used to decide how the update flow treats older devices.
    /// </summary>
    public static class FirmwareVersionExtensions
    {
        /// <summary>
        /// Figure out if NVM write errors can occur from not resetting the agent prior to the FPP being updated,
        /// and that we're not listenening for the agent-like message send by newer firmware.
        /// </summary>
        public static bool IsManualDfuAgentResetRequiredIfNvmWriteErrorDetected(this FirmwareVersion version)
        {
            // MS Fw version where ManualDfuAgentReset was added is 10.2.00.9.0 and the MS where we know whether the
            // Fw supports the ManualDfuAgentReset or not again is 10.2.00.12.0, which is being used in the
            // IsMsClassicWithOlderFirmware check. We're being overly cautious and checking against 10.2.00.10.0 instead
            // because it just means it takes ~17 more seconds to connect, as we'll wait the full sleep period instead
            // of listening for the MS Classic-like message we didn't earlier on.
            //
            // PP's MS Fw is lacking the manual agent reset in the 8.5.0.0.0 thru 8.5.0.1.0 range.
            return version.FirmwarePlatform == FirmwarePlatform.Mozart
                   && version < FirmwareVersion.Parse("10.2.0.10.0") ||
                   version.FirmwarePlatform == FirmwarePlatform.Lamarr
                   && version < FirmwareVersion.Parse("8.5.0.2.0");
        }
    }
}
