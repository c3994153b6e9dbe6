/*
 * An exception for a failed listing of attached programmers that always carries a message and the
 * underlying cause.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// Listing the attached SpeedPort programmers failed.
    /// </summary>
    [Serializable]
    public class ProgrammerDetectionException : ProgrammerException
    {
        public ProgrammerDetectionException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// The serialization constructor lets the [Serializable] exception be rebuilt during
        /// deserialization.
        /// </summary>
        protected ProgrammerDetectionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
