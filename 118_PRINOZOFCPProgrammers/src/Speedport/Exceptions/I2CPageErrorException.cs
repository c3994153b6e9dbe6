using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// An I2C transfer went past the largest page.
    /// </summary>
    [Serializable]
    public class I2CPageErrorException : I2CException
    {
        public I2CPageErrorException(string message) : base(message)
        {
        }

        protected I2CPageErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
