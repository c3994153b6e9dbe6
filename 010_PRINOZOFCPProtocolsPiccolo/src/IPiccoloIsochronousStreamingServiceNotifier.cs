using System;
using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    /// Interface for service that notifies the isochronous stream responses.
    /// </summary>
    public interface IPiccoloIsochronousStreamingServiceNotifier
    {
        /// <summary>
        /// Event raised when an isochornous stream is received from the device.
        /// </summary>
        event EventHandler<IIssBaseStreamV1Notification> IsochronousStreamResponseReceived;
    }
}
