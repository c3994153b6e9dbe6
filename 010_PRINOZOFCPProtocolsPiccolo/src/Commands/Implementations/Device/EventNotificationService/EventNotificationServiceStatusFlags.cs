/*
 * Defines a byte-sized flags enum with one named status bit, 0x01, beside None.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Commands.Implementations.Device.EventNotificationService
{
    [Flags]
    public enum EventNotificationServiceStatusFlags : byte
    {
        None = 0x00,
        IsEventNotificationServiceReady = 0x01
    }
}
