/*
 * Firmware-update event manager pairing a DFU-group event code with an event for controls-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDfuControlsChangedEventManager : IEnsEventManager
    {
        DFUGroupEventCode EventCode { get; }
        event EventHandler<IDfuControlsChangedV1Notification> ControlsChangedReceived;
    }
}
