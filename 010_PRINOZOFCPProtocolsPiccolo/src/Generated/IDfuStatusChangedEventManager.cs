/*
 * Firmware-update status event manager with two events under one event code, one for V1 and one
 * for V1a status-changed notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuStatusChangedEventManager : IEnsEventManager
    {
        DFUGroupEventCode EventCode { get; }
        event EventHandler<IDfuStatusChangedV1Notification> StatusChangedReceived;
        event EventHandler<IDfuStatusChangedV1aNotification> StatusChangedV1aReceived;
    }
}
