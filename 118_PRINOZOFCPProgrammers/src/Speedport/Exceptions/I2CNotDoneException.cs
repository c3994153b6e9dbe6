using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// An I2C write was never signalled as complete.
    /// </summary>
    [Serializable]
    public class I2CNotDoneException : I2CException
    {
        public I2CNotDoneException(string message) : base(message)
        {
        }

        protected I2CNotDoneException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
