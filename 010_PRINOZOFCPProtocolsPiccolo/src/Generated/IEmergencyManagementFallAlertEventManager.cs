/*
 * Emergency-management event manager pairing an event code with an event for fall-alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementFallAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmFallAlertV1Notification> FallAlertReceived;
    }
}
