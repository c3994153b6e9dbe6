using System;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Interface for service that notifies the occurence of Multimodal Notification signals.
    /// </summary>
    public interface IPiccoloMultimodalServiceNotifier
    {
        /// <summary>
        /// Event raised when an notification signal is received from the device.
        /// </summary>
        event EventHandler<IMultimodalNotification> MultimodalNotificationReceived;
    }
}
