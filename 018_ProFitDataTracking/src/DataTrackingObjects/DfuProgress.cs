namespace ProFit.DataTracking.DataTrackingObjects;

/// <summary>
/// Stages of a device firmware update, with None before anything has started and Cancelled as its
/// own state.
/// </summary>
public enum DfuProgress
{
    None,
    CreatingInstances,
    ApplicationPackageTransfer,
    ParameterScriptTransfer,
    UpdateStarted,
    DeviceDiscovered,
    TargetImageConfirmed,
    Cancelled,

    // Checkpoints the firmware update tasks (111) and manager (065) record: the transfer and confirmation they mean,
    // the other steps after the last.
    TransferApplicationPackage = ApplicationPackageTransfer,
    Confirmed = TargetImageConfirmed,
    Initialization = 15,
    SwitchImage,
    DisconnectAndReconnect,
    WaitingForReconnect,
    CompletingFirmwareUpdateAfterSuccess,
    Failed_ToConfirm,
    Aborted_ToConfirm,
    Aborted_ToReset
}
