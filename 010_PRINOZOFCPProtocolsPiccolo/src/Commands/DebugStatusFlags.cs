using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// The debug status byte the device reports, kept as the set of bits it holds.
    /// </summary>
    [Flags]
    public enum DebugStatusFlags : byte
    {
    }
}
