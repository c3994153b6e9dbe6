/*
 * Firmware-update event manager pairing a DFU-group event code with an event for request-completed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuRequestCompletedEventManager : IEnsEventManager
    {
        DFUGroupEventCode EventCode { get; }
        event EventHandler<IDfuRequestCompletedV1Notification> RequestCompletedReceived;
    }
}
