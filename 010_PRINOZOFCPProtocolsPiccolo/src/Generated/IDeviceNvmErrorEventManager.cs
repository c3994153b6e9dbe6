/*
 * Device-group event manager raising an event for NVM-error notifications under one event code.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceNvmErrorEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevNvmErrorV1Notification> NvmErrorReceived;
    }
}
