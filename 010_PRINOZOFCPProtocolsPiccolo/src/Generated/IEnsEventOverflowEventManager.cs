/*
 * ENS-group event manager pairing an event code with an event for event-overflow notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IEnsEventOverflowEventManager : IEnsEventManager
    {
        ENSGroupEventCode EventCode { get; }
        event EventHandler<IEnsEventOverflowV1Notification> EventOverflowReceived;
    }
}
