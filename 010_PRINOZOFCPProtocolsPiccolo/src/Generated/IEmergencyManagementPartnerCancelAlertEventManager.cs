/*
 * Emergency-management event manager pairing an event code with an event for partner cancel-alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementPartnerCancelAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmPartnerCancelAlertV1Notification> PartnerCancelAlertReceived;
    }
}
