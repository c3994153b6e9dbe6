namespace ProFit.Framework.Communications.Interfaces;

/// <summary>
/// Initializing is -1 so it sits below the real statuses, which count up from Legacy at 0.
/// </summary>
public enum AidDiscoveryStatus
{
    Initializing = -1,
    Legacy = 0,
    Unrecognized,
    Unsupported,
    Supported,
    AidPowerCycleRequiredByProgrammer,

    // 105 Toast: the discovery view models' names of another version (joined to the declared ones where the meaning matches)
    Uninitialized = Initializing,
    WirelessDiscovery = Initializing,
    Success = Supported,
    Complete = Supported,
    Discovered = Supported,
    Found = Supported,
    Incompatible = Unsupported,
    NonGNUnsupported = Unsupported,
    UpdateFitting = AidPowerCycleRequiredByProgrammer,
    WindowsBluetoothPowerCycleRequired = AidPowerCycleRequiredByProgrammer,
    // the toast's discovery in progress no discovery data holds; an aid the catalog does not know is not
    //  found; fittable and fully paired aids are the supported ones
    Searching = 5,
    Connecting = 6,
    NotFound = Unrecognized,
    FittedOrFittable = Supported,
    FullyPaired = Supported,

    // 042 StartFittingStateMachine: the remote discovery failures the state names: an unsupported configuration
    //  (firmware version) and an aid the catalog does not know
    RicVersionUnsupported = Unsupported,
    TestMode = Unrecognized,
}
