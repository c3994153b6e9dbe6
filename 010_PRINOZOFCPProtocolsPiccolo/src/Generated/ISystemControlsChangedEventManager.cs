/*
 * Declares the controls changed event manager, an IEnsEventManager with its own
 * SystemGroupEventCode and an event whose argument is an ISysControlsChangedV1Notification.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISystemControlsChangedEventManager : PRINOZO
        .FCP.Protocols.Piccolo.Generated.IEnsEventManager
    {
        SystemGroupEventCode EventCode { get; }

        event EventHandler<ISysControlsChangedV1Notification> ControlsChangedReceived;
    }
}
