/*
 * Emergency-management event manager pairing an event code with an event for partner fall-plus
 * alert notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementPartnerFallPlusAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmPartnerFallPlusAlertV1Notification> PartnerFallPlusAlertReceived;
    }
}
