/*
 * Emergency-management event manager pairing an event code with an event for status-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementStatusChangedEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmStatusChangedV1Notification> StatusChangedReceived;
    }
}
