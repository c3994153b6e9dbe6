/*
 * Exception for an I2C read that took longer than allowed; it adds no data of its own to
 * I2CException.
 */
using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// An I2C read took longer than allowed.
    /// </summary>
    [Serializable]
    public class I2CReadTimeoutException : I2CException
    {
        public I2CReadTimeoutException(string message) : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor: the base type restores all stored state.
        /// </summary>
        protected I2CReadTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
