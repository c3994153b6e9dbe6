/*
 * Exception for a device that has disconnected. It derives from DeviceConnectionException, so
 * handlers that catch that type or ProgrammerException also catch this one.
 */
namespace PRINOZO.FCP.Programmers
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class DeviceDisconnectedException : DeviceConnectionException
    {
        public DeviceDisconnectedException()
        {
        }

        public DeviceDisconnectedException(string message)
            : base(message)
        {
        }

        public DeviceDisconnectedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds a serialized instance through the base constructor chain.
        /// </summary>
        protected DeviceDisconnectedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
