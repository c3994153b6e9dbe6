using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// An exception that represents errors directly related to the SpeedPortProgrammerSDK library.
    /// </summary>
    [Serializable]
    public class SpeedPortProgrammerSDKException : Exception
    {
        /// <inheritdoc />
        public SpeedPortProgrammerSDKException() : base($"{nameof(SpeedPortProgrammerSDKException)}")
        {
        }

        /// <summary>
        /// Constructs an instance of this exception with the specified error message.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SpeedPortProgrammerSDKException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructs an instance of this exception with the specified error message and inner exception.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="inner">The inner exception to wrap up.</param>
        public SpeedPortProgrammerSDKException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Constructs an instance of this exception from info gotten upon deserialization.
        /// </summary>
        /// <param name="info">Information pertaining to a serialized exception event.</param>
        /// <param name="context">Contextual information about the source or destination for a serialized exception event.</param>
        protected SpeedPortProgrammerSDKException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
