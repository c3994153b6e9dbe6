/*
 * Exceptions that carry a numeric error code alongside the message.
 * PatientBaseSessionTimeoutException derives from PatientBaseDataException, so a handler for the
 * general type also receives timeouts unless a handler for the subtype comes first.
 */
using System;
using System.Runtime.Serialization;

namespace ProFit.OfficeSystem.PatientBase.Data
{
    public class PatientBaseDataException : Exception
    {
        /// <summary>
        /// Error code set by the two- and three-argument constructors; it stays 0 when the
        /// parameterless constructor is used.
        /// </summary>
        public int Number { get; set; }

        public PatientBaseDataException()
        { }

        public PatientBaseDataException(int number, string message) : base(message)
        {
            Number = number;
        }

        public PatientBaseDataException(int number, string message, Exception innerException) : base(message, innerException)
        {
            Number = number;
        }

        protected PatientBaseDataException(SerializationInfo info, StreamingContext context) { }
    }

    /// <summary>
    /// This exception is thrown when a session is timed out
    /// </summary>
    public class PatientBaseSessionTimeoutException: PatientBaseDataException
    {
        public PatientBaseSessionTimeoutException()
        { }

        public PatientBaseSessionTimeoutException(int number, string message) : base(number, message)
        {  }

        public PatientBaseSessionTimeoutException(int number, string message, Exception innerException) : base(number, message, innerException)
        {  }

        protected PatientBaseSessionTimeoutException(SerializationInfo info, StreamingContext context) { }
    }
}
