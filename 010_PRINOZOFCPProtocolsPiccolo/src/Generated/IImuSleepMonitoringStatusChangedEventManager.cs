/*
 * Manages the IMU sleep-monitoring-status event, exposing its event code and a typed notification
 * event.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuSleepMonitoringStatusChangedEventManager : IEnsEventManager
    {
        IMUGroupEventCode EventCode { get; }

        event EventHandler<IImuSleepMonitoringStatusChangedV1Notification> SleepMonitoringStatusChangedReceived;
    }
}
