/*
 * Plain Exception subtype for a fitting that cannot be deserialized, with the three standard
 * constructors.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;

    public class UnableToDeserializeFittingException : Exception
    {
        public UnableToDeserializeFittingException()
            : base()
        {
        }

        public UnableToDeserializeFittingException(string message)
            : base(message)
        {
        }

        public UnableToDeserializeFittingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
