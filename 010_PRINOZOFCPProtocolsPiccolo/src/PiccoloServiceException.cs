using System;
using System.Globalization;

namespace PRINOZO.FCP.Protocols.Piccolo
{
    /// <summary>
    ///     An exception which occurs when a Piccolo service response on a Piccolo service indicates a failure occurred while servicing a request.
    ///     
    ///     Used to encapsulate an error which occurs when a request to a device for Piccolo protocol service could not be serviced.
    ///     This type of exception does not indicate a failure occurred sending or receiving the Piccolo request or response; the
    ///     request was sent, received, and responded to. The failure indicaded by this exception occurs while servicing a request and
    ///     is encapsulated alongside the service type which failed while processing the request and the response code which indicates
    ///     the type of failure which occurred.
    /// 
    ///     Most commonly, this occurs when a GET request is made for register locations or range of locations which is invalid or
    ///     otherwise cannot be serviced by the device. In this case, the service type will be
    ///     <see cref="PiccoloServiceType.Get"/> and the exception code will be
    ///     <see cref="PiccoloServiceExceptionCode.Bad_Address"/>.
    /// </summary>
    public class PiccoloServiceException : Exception
    {
        /// <summary>
        /// The placeholders are filled in with the invariant culture, so the message reads the same
        /// whatever the thread locale.
        /// </summary>
        private const string FormattableServiceExceptionString = "A Piccolo service exception occurred on a service. Service: {0}, Code: {1}";

        /// <summary>
        ///     The service type which returned an exception.
        /// </summary>
        public PiccoloServiceType Service { get; }

        /// <summary>
        ///     The service exception code which was responded to and caused this exception.
        /// </summary>
        public PiccoloServiceExceptionCode ExceptionCode { get; }

        /// <summary>
        ///     Constructs a new instance of this <see cref="PiccoloServiceException"/>.
        /// </summary>
        /// <param name="service">The service which returned the exception response.</param>
        /// <param name="exceptionCode">The exception code for the service exception response.</param>
        public PiccoloServiceException(PiccoloServiceType service, PiccoloServiceExceptionCode exceptionCode)
            :
                base(CreateFormattedExceptionString(service, exceptionCode))
        {
            // The service and code are kept as typed properties so that callers can branch on them
            // without parsing the message.
            Service = service;
            ExceptionCode = exceptionCode;
        }

        private static string CreateFormattedExceptionString(PiccoloServiceType service, PiccoloServiceExceptionCode exceptionCode)
        {
            // Enum values are formatted by their names, such as Get and Bad_Address.
            return string.Format(CultureInfo.InvariantCulture, FormattableServiceExceptionString, service, exceptionCode);
        }
    }
}
