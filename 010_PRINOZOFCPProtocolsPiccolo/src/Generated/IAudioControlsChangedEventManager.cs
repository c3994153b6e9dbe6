/*
 * Exposes the audio event code this manager handles and an event carrying audio controls-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudioControlsChangedEventManager : IEnsEventManager
    {
        AudioGroupEventCode EventCode { get; }

        event EventHandler<IAudControlsChangedV1Notification> ControlsChangedReceived;
    }
}
