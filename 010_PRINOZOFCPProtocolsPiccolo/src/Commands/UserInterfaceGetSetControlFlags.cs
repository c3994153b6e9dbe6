/*
 * User interface control word: volume reset at bit 0, and two inhibit bits at bits 8 and 9 (values
 * 256 and 512).
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum UserInterfaceGetSetControlFlags : ushort
    {
        None = 0,
        ForceVolumeReset = 1 << 0,
        InhibitEarLevelUserInterface = 1 << (8 + 0),
        InhibitAncsAlerts = 1 << (8 + 1),
    }
}
