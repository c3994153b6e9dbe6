/*
 * Exposes the debug event code this manager handles and an event carrying debug controls-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IDebugControlsChangedEventManager : IEnsEventManager
    {
        DebugGroupEventCode EventCode { get; }

        event EventHandler<IDebugControlsChangedV1Notification> ControlsChangedReceived;
    }
}
