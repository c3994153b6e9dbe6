/*
 * Emergency-management event manager pairing an event code with an event for cancel-alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementCancelAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmCancelAlertV1Notification> CancelAlertReceived;
    }
}
