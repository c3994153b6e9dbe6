/*
 * Device-group event manager pairing an event code with an event for services-reset notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceServicesResetEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevServicesResetV1Notification> ServicesResetReceived;
    }
}
