/*
 * Declares the battery status event manager, an IEnsEventManager that exposes its
 * SystemGroupEventCode and raises an event whose argument is an
 * ISysBatteryStatusChangedV1Notification.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;
using PRINOZO.Common.Definition.FirmwareStructures;
using PRINOZO.FCP.Programmers;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface ISystemBatteryStatusChangedEventManager : PRINOZO
        .FCP.Protocols.Piccolo.Generated.IEnsEventManager
    {
        SystemGroupEventCode EventCode { get; }

        event EventHandler<ISysBatteryStatusChangedV1Notification> BatteryStatusChangedReceived;
    }
}
