/*
 * Emergency-management event manager pairing an event code with an event for manual-alert
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementManualAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmManualAlertV1Notification> ManualAlertReceived;
    }
}
