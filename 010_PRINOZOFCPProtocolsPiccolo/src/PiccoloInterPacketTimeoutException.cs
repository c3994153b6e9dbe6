using System;

namespace PRINOZO.FCP.Protocols.Piccolo {

    /// <summary>
    /// Indicates that a previous communication error indicating that an inter-packet timeout
    /// occurred, no response packets were received.
    /// </summary>
    public sealed class PiccoloInterPacketTimeoutException : PiccoloRequestTimeoutException {
        /// <summary>
        /// Initializes a new instance of <see cref="PiccoloInterPacketTimeoutException"/>.
        /// </summary>
        /// <param name="timedOutService">
        /// The Piccolo protocol service that timed out.
        /// </param>
        /// <param name="timeoutDuration">
        /// The length of time that timed out waiting for a response.
        /// </param>
        /// <param name="innerException">
        /// The exception that potentially caused this exception.
        /// </param>
        public PiccoloInterPacketTimeoutException(PiccoloServiceType timedOutService, TimeSpan timeoutDuration, Exception innerException = null) : base($"No response packets were received on Piccolo service {timedOutService} for {timeoutDuration.TotalMilliseconds} milliseconds; request timed out.", timedOutService, timeoutDuration, innerException) { }
    }
}
