using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The programmer's reply did not fit its request, or reported a failure result.
    /// </summary>
    [Serializable]
    public class ProgrammerCommunicationException : ProgrammerException
    {
        public ProgrammerCommunicationException(string message) : base(message)
        {
        }

        public ProgrammerCommunicationException(string message, int result) : base(message)
        {
            Result = result;
        }

        protected ProgrammerCommunicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The result code the programmer replied with.
        /// </summary>
        public int Result { get; }
    }
}
