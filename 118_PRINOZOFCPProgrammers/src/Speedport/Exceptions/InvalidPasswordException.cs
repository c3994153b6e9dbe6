using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The password for setting the programmer's serial number was wrong.
    /// </summary>
    [Serializable]
    public class InvalidPasswordException : ProgrammerException
    {
        public InvalidPasswordException(string message) : base(message)
        {
        }

        protected InvalidPasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
