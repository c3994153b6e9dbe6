/*
 * Manages one ENS group event, exposing its code and raising WakeupReceived with a typed
 * notification.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsWakeupEventManager : IEnsEventManager
    {
        ENSGroupEventCode EventCode { get; }

        event EventHandler<IEnsWakeupV1Notification> WakeupReceived;
    }
}
