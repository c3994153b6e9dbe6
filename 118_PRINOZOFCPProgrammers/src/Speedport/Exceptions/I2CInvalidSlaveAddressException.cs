using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The I2C slave address may not be used on the programmer.
    /// </summary>
    [Serializable]
    public class I2CInvalidSlaveAddressException : I2CException
    {
        public I2CInvalidSlaveAddressException(string message) : base(message)
        {
        }

        protected I2CInvalidSlaveAddressException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
