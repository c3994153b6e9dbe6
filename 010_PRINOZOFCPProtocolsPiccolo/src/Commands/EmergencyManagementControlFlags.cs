using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands
{
    /// <summary>
    /// The only defined bit is in the high byte (0x0100); the low byte has no meaning here.
    /// </summary>
    [Flags]
    public enum EmergencyManagementControlFlags : ushort
    {
        /// <summary>
        /// Disable EM operation.
        /// </summary>
        DisableEmOperation = 0x0100,
    }
}
