/*
 * Emergency-management event manager pairing an event code with an event for fall-plus alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementFallPlusAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmFallPlusAlertV1Notification> FallPlusAlertReceived;
    }
}
