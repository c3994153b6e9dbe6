/*
 * Write counterpart of the read timeout: an I2CException subtype with nothing added beyond its
 * message.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// An I2C write took longer than allowed.
    /// </summary>
    [Serializable]
    public class I2CWriteTimeoutException : I2CException
    {
        public I2CWriteTimeoutException(string message) : base(message)
        {
        }

        /// <summary>
        /// Lets the serializer rebuild the exception, with the base type reading back the stored
        /// state.
        /// </summary>
        protected I2CWriteTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
