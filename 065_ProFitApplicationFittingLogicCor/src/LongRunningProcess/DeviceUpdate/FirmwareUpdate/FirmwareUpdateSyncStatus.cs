/*
 * The firmware update stages that both sides synchronize on, declared from not running through
 * reset, package download, image switch and confirmation to complete.
 */
namespace ProFit.Application.FittingLogicCore.LongRunningProcess.DeviceUpdate.FirmwareUpdate
{
    public enum FirmwareUpdateSyncStatus
    {
        NotRunning,
        GettingStatus,
        ResettingAid,
        ReadyToDownload,
        ReadyToConfirm,
        DownloadingPackages,
        WaitingToSwitchImage,
        RunningImageSwitch,
        WaitingToConfirmImage,
        RunningImageConfirmation,
        Complete
    }
}
