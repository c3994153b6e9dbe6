using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The bytes read back from the programmer's EEPROM differ from those written.
    /// </summary>
    [Serializable]
    public class EEPROMCompareException : ProgrammerException
    {
        public EEPROMCompareException(string message) : base(message)
        {
        }

        protected EEPROMCompareException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
