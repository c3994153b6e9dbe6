using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     An exception which occurs when a Piccolo request to a device times out.
    /// </summary>
    public class PiccoloRequestTimeoutException : TimeoutException
    {
        /// <summary>
        ///     The Piccolo protocol service the request was for and that timed out.
        /// </summary>
        public PiccoloServiceType RequestService { get; }

        /// <summary>
        ///     The <see cref="TimeSpan"/> duration that timed out.
        /// </summary>
        public TimeSpan TimeoutDuration { get; }

        /// <summary>
        ///     Constructs a new instance of this class.
        /// </summary>
        public PiccoloRequestTimeoutException(PiccoloServiceType timedOutService, TimeSpan timeoutDuration)
            :
                this($"A Piccolo request on service {timedOutService} timed out after {timeoutDuration.TotalMilliseconds} milliseconds.", timedOutService, timeoutDuration, null)
        { }

        /// <summary>
        ///     Constructs a new instance of this class.
        /// </summary>
        public PiccoloRequestTimeoutException(string message, PiccoloServiceType timedOutService, TimeSpan timeoutDuration)
            :
                this(message, timedOutService, timeoutDuration, null)
        { }

        /// <summary>
        ///     Constructs a new instance of this class.
        /// </summary>
        public PiccoloRequestTimeoutException(string message, PiccoloServiceType timedOutService, TimeSpan timeoutDuration, Exception innerException)
            :
                base(message, innerException)
        {
            // The timeout value is passed in by the caller and is also built into the default
            // message text.
            TimeoutDuration = timeoutDuration;
            RequestService = timedOutService;
        }

        /// <summary>
        ///     Constructs a new instance of this class using deserialized serialization infomation.
        /// </summary>
        protected PiccoloRequestTimeoutException(SerializationInfo info, StreamingContext context)
            :
                base(info, context)
        { }
    }
}
