using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The hearing aid did not acknowledge an I2C transfer.
    /// </summary>
    [Serializable]
    public class I2CNoAckException : I2CException
    {
        public I2CNoAckException(string message) : base(message)
        {
        }

        protected I2CNoAckException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
