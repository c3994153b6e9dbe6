using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// A failure of the SpeedPort programmer SDK; it is a programmer failure like any other.
    /// </summary>
    [Serializable]
    public class ProgrammerException : PRINOZO.FCP.Programmers.ProgrammerException
    {
        public ProgrammerException(string message) : base(message)
        {
        }

        public ProgrammerException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ProgrammerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
