/*
 * An event manager for multimodal status-changed notifications: it exposes its group event code
 * and raises StatusChangedReceived with typed notifications.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMultimodalStatusChangedEventManager : IEnsEventManager
    {
        MultimodalGroupEventCode EventCode { get; }
        event EventHandler<IMmStatusChangedV1Notification> StatusChangedReceived;
    }
}
