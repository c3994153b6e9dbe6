/*
 * Exception for failures connecting to a device, derived from ProgrammerException, with the usual
 * message, inner-exception and serialization constructors.
 */
namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DeviceConnectionException : ProgrammerException
    {
        public DeviceConnectionException()
        {
        }

        public DeviceConnectionException(string message)
            : base(message)
        {
        }

        public DeviceConnectionException(string message, Exception inner) 
            : base(message, inner)
        {
        }

        /// <summary>
        /// Called when a serialized instance is rebuilt; the base restores its state.
        /// </summary>
        protected DeviceConnectionException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }
}
