/*
 * NFMI control bits: inhibit is bit 8 in the high byte; the other two use bits 0 and 1.
 */
namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    using System;

    [Flags]
    public enum NfmiControlFlags : ushort
    {
        InhibitNfmiOperation = 1 << (8 + 0),
        RadioPowerDown = 1 << 0,
        ForceWiCrosTransmitStayAlive = 1 << 1,
    }
}
