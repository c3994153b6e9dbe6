/*
 * An NFMI status-changed event manager that exposes its NFMIGroupEventCode and raises
 * StatusChangedReceived with INfmiStatusChangedV1Notification payloads.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiStatusChangedEventManager : IEnsEventManager
    {
        NFMIGroupEventCode EventCode { get; }
        event EventHandler<INfmiStatusChangedV1Notification> StatusChangedReceived;
    }
}
