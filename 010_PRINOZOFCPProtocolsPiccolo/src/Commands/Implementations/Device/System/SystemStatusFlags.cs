/*
 * Defines eight status bits that fill a whole byte. Combined values OR together; for example,
 * IsSystemReady | LowPower is 0x09.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.System
{
    [Flags]
    public enum SystemStatusFlags : byte
    {
        None = 0x00,
        IsSystemReady = 0x01,
        IsSystemShutdown = 0x02,
        IsSystemInSafeMode = 0x04,
        LowPower = 0x08,
        DfuMode = 0x10,
        SecondPartition = 0x20,
        Authenticated = 0x40,
        WiredProgrammer = 0x80
    }
}
