namespace PRINOZO.FCP.FirmwareServices.FirmwareUpdate
{
    /// <summary>
    /// The stages of a firmware update that the update steps report.
    /// </summary>
    public enum FirmwareUpdateProgress
    {
        BackingUpDevice,
        StopDevice,
        UpdatingFirmware,
        UpdatingRadioFirmware,
        RecoveryBluetoothFlashUpdate,
        ApplyingUpdateSelectorAndBluetoothImage,
        ApplyingNewFirmware,
        FinalFlashUpdate,
        Rebooting,
        Reconnecting,
        PostProcessing,
        BackupDeleted,
        ListenManualSequence
    }
}
