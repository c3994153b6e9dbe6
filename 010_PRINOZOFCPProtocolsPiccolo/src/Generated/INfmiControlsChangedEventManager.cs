/*
 * An NFMI controls-changed event manager that reports its NFMIGroupEventCode and raises
 * ControlsChangedReceived with INfmiControlsChangedV1Notification data.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface INfmiControlsChangedEventManager : IEnsEventManager
    {
        NFMIGroupEventCode EventCode { get; }
        event EventHandler<INfmiControlsChangedV1Notification> ControlsChangedReceived;
    }
}
