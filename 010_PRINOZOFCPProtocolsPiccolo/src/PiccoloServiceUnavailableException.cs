using System;

using PRINOZO.FCP.Protocols.Piccolo.Generated;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     An exception which occurs when a Piccolo service on a device became unavailable
    /// </summary>
    public class PiccoloServiceUnavailableException : Exception
    {
        /// <summary>
        ///     The notification representing the event which caused the unavailability of a Piccolo service.
        /// </summary>
        public IDevServiceUnavailableV1Notification Notification { get; }

        /// <summary>
        ///     Constructs a new instance of this <see cref="PiccoloServiceUnavailableException"/>.
        /// </summary>
        /// <param name="notification">
        ///     The notification received from the device indicating a Piccolo service is unavailable.
        /// </param>
        public PiccoloServiceUnavailableException(IDevServiceUnavailableV1Notification notification)
            :
                base(FormattableString.Invariant($"A ServiceUnavailable Piccolo ENS event occurred. {notification}"))
        {
            // The notification's string form has already been embedded in the message; the object
            // itself is kept here for callers to inspect.
            Notification = notification;
        }
    }
}
