using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The programmer answered with data the SDK cannot read.
    /// </summary>
    [Serializable]
    public class InvalidDataException : ProgrammerException
    {
        public InvalidDataException(string message) : base(message)
        {
        }

        protected InvalidDataException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
