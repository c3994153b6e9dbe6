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

    // 105 Toast: the discovery view models' names of another version (joined to the declared ones where the meaning matches; the rest take the next numbers)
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
    Searching = 5,
    Connecting = 6,
    NotFound = 7,
    FittedOrFittable = 8,
    FullyPaired = 9,

    // 042 StartFittingStateMachine: the remote discovery failures the state names (next numbers)
    RicVersionUnsupported = 10,
    TestMode = 11,
}
