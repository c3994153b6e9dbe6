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
}
