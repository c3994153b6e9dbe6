/*
 * Numbers exception codes with gaps: 0 to 2, 13, 15 and 16, then a run from 65 to 76. Codes 1 and
 * 2 have the same names and values as the Cm3 exception codes.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public enum EzairoCfxExceptionCodes
    {
        Undefined = 0,
        HardwareWatchdog = 1,
        Double = 2,
        UnsupportedSystemBootloader = 13,
        UnexpectedReset = 15,
        InterimWatchdog = 16,
        IpcFifoOverflow = 65,
        BackgroundLoopHeartbeatFailure = 66,
        Cm3HeartbeatFailure = 67,
        TimerHeartbeatFailure = 68,
        PageLoaderCrcError = 69,
        AigenCollision = 70,
        AppletCollision = 71,
        DctCollision = 72,
        InternalError = 73,
        AdcCalibrationCollision = 74,
        IpcHeartbeat = 75,
        DctHeartbeat = 76,
    }
}
