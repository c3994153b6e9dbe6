/*
 * Radio control word: two disable bits in the high byte (bits 8 and 9), and power-off at bit 0.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum RadioControlFlags : ushort
    {
        None = 0,
        DisableWirelessOperation = 1 << (8 + 0),
        DisableScatternet = 1 << (8 + 1),
        RadioPowerOff = 1 << 0,
    }
}
