/*
 * Exposes the debug event code this manager handles and an event carrying debug status-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugStatusChangedEventManager : IEnsEventManager
    {
        DebugGroupEventCode EventCode { get; }

        event EventHandler<IDebugStatusChangedV1Notification> StatusChangedReceived;
    }
}
