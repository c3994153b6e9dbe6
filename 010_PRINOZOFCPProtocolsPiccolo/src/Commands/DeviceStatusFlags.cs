using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// One bit per state, so several can be set together; None (0) means no bits are set, so test
    /// individual bits with HasFlag or a mask.
    /// </summary>
    [Flags]
    public enum DeviceStatusFlags : ushort
    {
        /// <summary>
        /// No flags.
        /// </summary>
        None = 0x0000,

        /// <summary>
        /// Initialization Complete.
        /// </summary>
        InitializationComplete = 0x0001,

        /// <summary>
        /// Programming Mode.
        /// </summary>
        ProgrammingMode = 0x0002,

        /// <summary>
        /// Non volatile memory write error.
        /// </summary>
        NonVolatileMemoryWriteError = 0x0004,

        /// <summary>
        /// Exception.
        /// </summary>
        Exception = 0x0008,

        /// <summary>
        /// Force reinit.
        /// </summary>
        ForceReinit = 0x0010,

        /// <summary>
        /// Force exiting the programming mode.
        /// </summary>
        ForceExitProgrammingMode = 0x0020
    }
}
