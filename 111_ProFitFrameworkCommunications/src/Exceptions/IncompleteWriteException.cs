/*
 * ApplicationException subtype with the three standard constructors: none, message, and message
 * with inner exception.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;

    public class IncompleteWriteException : ApplicationException
    {
        public IncompleteWriteException()
            : base()
        {
        }

        public IncompleteWriteException(string message)
            : base(message)
        {
        }

        public IncompleteWriteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }            
    }
}
