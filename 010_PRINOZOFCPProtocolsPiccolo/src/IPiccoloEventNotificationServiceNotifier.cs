using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Interface for service that notifies the occurence of Event Notification Service events.
    /// </summary>
    public interface IPiccoloEventNotificationServiceNotifier
    {
        /// <summary>
        /// Event raised when an notification is received from the device.
        /// </summary>
        event EventHandler<IPiccoloEventNotification> PiccoloEventReceived;
    }
}
