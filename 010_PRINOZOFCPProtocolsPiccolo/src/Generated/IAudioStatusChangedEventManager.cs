/*
 * Exposes the audio event code this manager handles and an event carrying audio status-changed
 * notifications.
 */
using System;

namespace PRINOZO.FCP.Protocols.Piccolo.Generated
{
    public interface IAudioStatusChangedEventManager : IEnsEventManager
    {
        AudioGroupEventCode EventCode { get; }

        event EventHandler<IAudStatusChangedV1Notification> StatusChangedReceived;
    }
}
