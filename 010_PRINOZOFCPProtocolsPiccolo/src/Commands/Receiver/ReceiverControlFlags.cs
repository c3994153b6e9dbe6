using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver
{
    /// <summary>
    /// This enum contains all the possible receiver control flags defined in ECS-0001, refer to snippet of FCP.TMC.Device.ReceiverControlFlags.
    /// </summary>
    [Flags]
    public enum ReceiverControlFlags : ushort
    {
        /// <summary>
        /// Flag bits from ECS-0001; values are combined bitwise, so keep each new member a distinct
        /// single bit.
        /// </summary>
        None                            = 0x0000,
        EnableReceiverDetectionPolling  = 0x0001,
        InhibitKeywordCheck             = 0x0200
    }
}
