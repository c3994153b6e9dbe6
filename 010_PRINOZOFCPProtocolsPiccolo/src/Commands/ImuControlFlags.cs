/*
 * IMU control bits in a 16-bit word; all defined flags sit in the high byte, bits 8 to 10.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum ImuControlFlags : ushort
    {
        None = 0,
        DisableImuOperation = 1 << (8 + 0),
        PauseAutoSleep = 1 << (8 + 1),
        DisableAutoSleep = 1 << (8 + 2),
    }
}
