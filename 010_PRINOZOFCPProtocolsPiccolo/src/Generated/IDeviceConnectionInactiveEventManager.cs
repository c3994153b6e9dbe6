/*
 * Pairs a device-group event code with an event for connection-inactive notifications; subscribing
 * and unsubscribing come from the base manager.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDeviceConnectionInactiveEventManager : IEnsEventManager
    {
        DeviceGroupEventCode EventCode { get; }
        event EventHandler<IDevConnectionInactiveV1Notification> ConnectionInactiveReceived;
    }
}
