/*
 * Manages the IMU status-changed event, exposing its event code and a typed notification.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuStatusChangedEventManager : IEnsEventManager
    {
        IMUGroupEventCode EventCode { get; }

        event EventHandler<IImuStatusChangedV1Notification> StatusChangedReceived;
    }
}
