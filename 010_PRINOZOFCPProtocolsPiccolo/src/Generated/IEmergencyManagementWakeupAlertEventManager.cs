/*
 * Emergency-management event manager whose single event, WakeupReceived, carries wakeup
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEmergencyManagementWakeupAlertEventManager : IEnsEventManager
    {
        EmergencyManagementGroupEventCode EventCode { get; }
        event EventHandler<IEmWakeupV1Notification> WakeupReceived;
    }
}
