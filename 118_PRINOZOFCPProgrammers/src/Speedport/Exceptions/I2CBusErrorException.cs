using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// Another bus master contended for the I2C bus.
    /// </summary>
    [Serializable]
    public class I2CBusErrorException : I2CException
    {
        public I2CBusErrorException(string message) : base(message)
        {
        }

        protected I2CBusErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
