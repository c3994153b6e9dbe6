/*
 * An event manager for multimodal controls-changed notifications that exposes its event code and
 * raises ControlsChangedReceived with IMmControlsChangedV1Notification payloads.
 */
using System;
using PRINOZO.FCP.Protocols.Piccolo.Commands;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IMultimodalControlsChangedEventManager : IEnsEventManager
    {
        MultimodalGroupEventCode EventCode { get; }
        event EventHandler<IMmControlsChangedV1Notification> ControlsChangedReceived;
    }
}
