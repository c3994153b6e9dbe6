/*
 * Declares an event manager that carries an event code and raises context-changed notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ILpiContextChangedEventManager : IEnsEventManager
    {
        LPIGroupEventCode EventCode { get; }

        event EventHandler<ILpiContextChangedV1Notification> ContextChangedReceived;
    }
}
