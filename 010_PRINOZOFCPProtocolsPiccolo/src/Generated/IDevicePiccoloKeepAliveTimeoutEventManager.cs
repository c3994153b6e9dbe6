/*
 * Device-group event manager pairing an event code with an event for PiccoloKeepAliveTimeout
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDevicePiccoloKeepAliveTimeoutEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevPiccoloKeepAliveTimeoutV1Notification> PiccoloKeepAliveTimeoutReceived;
    }
}
