/*
 * Manages the IMU controls-changed event, exposing its event code and raising a typed
 * notification.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IImuControlsChangedEventManager : IEnsEventManager
    {
        IMUGroupEventCode EventCode { get; }

        event EventHandler<IImuControlsChangedV1Notification> ControlsChangedReceived;
    }
}
