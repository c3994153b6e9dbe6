using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// An I2C transfer between the programmer and a hearing aid failed.
    /// </summary>
    [Serializable]
    public class I2CException : SpeedPortProgrammerSDKException
    {
        public I2CException(string message) : base(message)
        {
        }

        protected I2CException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
