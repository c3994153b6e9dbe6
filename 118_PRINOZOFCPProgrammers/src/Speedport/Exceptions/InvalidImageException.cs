/*
 * Programmer exception for an invalid image, with message, inner-exception and deserialization
 * constructors that each pass through to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    [Serializable]
    public class InvalidImageException : ProgrammerException
    {
        public InvalidImageException(string message) : base(message)
        {
        }

        public InvalidImageException(string message, Exception inner) : base(message, inner)
        {
        }

        protected InvalidImageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
