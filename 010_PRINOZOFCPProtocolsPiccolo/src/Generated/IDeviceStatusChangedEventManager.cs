/*
 * Device-group event manager pairing an event code with an event for status-changed notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceStatusChangedEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevStatusChangedV1Notification> StatusChangedReceived;
    }
}
