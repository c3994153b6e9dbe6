/*
 * User interface status in one byte; bits 0 to 4 each mark a state, combine by OR, and None means
 * no bit is set.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum UserInterfaceStatusFlags : byte
    {
        None = 0,
        IsReady = 1 << 0,
        FeatureExecutionInProgress = 1 << 1,
        IsIndicatorPlaying = 1 << 2,
        IsGmrSensorActive = 1 << 3,
        IsLocalUserInterfaceReady = 1 << 4,
    }
}
