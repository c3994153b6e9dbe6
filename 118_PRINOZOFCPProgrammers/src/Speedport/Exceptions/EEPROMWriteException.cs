using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// Not all bytes were written to the programmer's EEPROM.
    /// </summary>
    [Serializable]
    public class EEPROMWriteException : ProgrammerException
    {
        public EEPROMWriteException(string message) : base(message)
        {
        }

        protected EEPROMWriteException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
