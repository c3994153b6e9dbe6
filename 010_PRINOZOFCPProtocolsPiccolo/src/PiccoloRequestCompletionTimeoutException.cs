using System;
using System.Collections.Generic;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     An exception which occurs when a Piccolo request to a device did not complete properly due to timing out.
    /// </summary>
    public sealed class PiccoloRequestCompletionTimeoutException : PiccoloRequestTimeoutException
    {
        /// <summary>
        ///     The incomplete response data bytes that have been received in response to the request from the device.
        /// </summary>
        public IReadOnlyList<byte> IncompleteResponseBytesReceived { get; }

        /// <summary>
        ///     Whether or not the most recent Piccolo packet received in response to the request was a keepalive packet.
        /// </summary>
        public bool WasMostRecentResponseAKeepalivePacket { get; }

        /// <summary>
        ///     Constructs a new instance of this class.
        /// </summary>
        public PiccoloRequestCompletionTimeoutException(bool wasMostRecentResponseAKeepalivePacket, IReadOnlyList<byte> partialResponseDataIfAvailableElseNull, PiccoloServiceType timedOutService, TimeSpan timeoutDuration, Exception innerException = null)
            :
                base($"A Piccolo request on service {timedOutService} did not receive a complete response after {timeoutDuration.TotalMilliseconds} milliseconds; request timed out. The device did send other packets in this time window.", timedOutService, timeoutDuration, innerException)
        {
            // This records whether the device was still sending keepalives, which tells a silent
            // device apart from one that is alive but never finished the response.
            WasMostRecentResponseAKeepalivePacket = wasMostRecentResponseAKeepalivePacket;
            // This may be null when no payload bytes have arrived yet.
            IncompleteResponseBytesReceived = partialResponseDataIfAvailableElseNull;
        }
    }
}
