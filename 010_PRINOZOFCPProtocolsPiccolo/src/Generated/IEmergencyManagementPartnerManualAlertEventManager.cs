/*
 * Emergency-management event manager pairing an event code with an event for partner manual-alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementPartnerManualAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmPartnerManualAlertV1Notification> PartnerManualAlertReceived;
    }
}
