/*
 * Emergency-management event manager pairing an event code with an event for partner fall-alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementPartnerFallAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmPartnerFallAlertV1Notification> PartnerFallAlertReceived;
    }
}
