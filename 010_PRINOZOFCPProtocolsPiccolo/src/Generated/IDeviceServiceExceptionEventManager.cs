/*
 * Device-group event manager with two events under one event code: a plain service-exception
 * notification and a QpError variant.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceServiceExceptionEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevServiceExceptionV1Notification> ServiceExceptionReceived;
        event EventHandler<IDevServiceExceptionQpErrorV1Notification> ServiceExceptionQpErrorReceived;
    }
}
