using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// The two flags sit in different bytes: Inhibit is the high byte (0x0100) and Force the low
    /// byte (0x0001).
    /// </summary>
    [Flags]
    public enum DebugControlFlags : ushort
    {
        /// <summary>
        /// Inhibit : 1 - Allowing the User Initiated Factory Tests.
        /// </summary>
        InhibitFlags = 0x0100,

        /// <summary>
        /// Force : 1 - Forces the User Initiated Factory Tests To Be Left In NFMI.
        /// </summary>
        ForceFlags = 0x0001,
    }
}
