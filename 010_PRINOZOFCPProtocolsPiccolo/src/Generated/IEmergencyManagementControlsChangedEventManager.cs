/*
 * Emergency-management event manager pairing an event code with an event for controls-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementControlsChangedEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmControlsChangedV1Notification> ControlsChangedReceived;
    }
}
