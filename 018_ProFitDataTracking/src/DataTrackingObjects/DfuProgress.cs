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
    Cancelled
}
