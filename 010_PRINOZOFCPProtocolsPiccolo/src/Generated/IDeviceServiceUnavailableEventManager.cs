/*
 * Device-group event manager pairing an event code with an event for service-unavailable
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceServiceUnavailableEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevServiceUnavailableV1Notification> ServiceUnavailableReceived;
    }
}
