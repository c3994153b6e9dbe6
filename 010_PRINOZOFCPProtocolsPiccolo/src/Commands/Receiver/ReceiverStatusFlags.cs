using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Receiver
{
    /// <summary>
    /// This enum contains all the possible receiver status flags defined in ECS-0001.
    /// </summary>
    [Flags]
    public enum ReceiverStatusFlags : byte
    {
        /// <summary>
        /// Byte-wide status bits; several can be set at once.
        /// </summary>
        None                        = 0b_00000000,
        ReceiverSubServiceReady     = 0b_00000001,
        /// <summary>
        /// Set when the receiver reports a non-volatile memory fault.
        /// </summary>
        ReceiverNonVolatileMemoryError
                                    = 0b_00000010,
        ReceiverDetected            = 0b_00000100
    }
}
