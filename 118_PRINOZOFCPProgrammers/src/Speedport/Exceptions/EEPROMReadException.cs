using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// Not all bytes were read from the programmer's EEPROM.
    /// </summary>
    [Serializable]
    public class EEPROMReadException : ProgrammerException
    {
        public EEPROMReadException(string message) : base(message)
        {
        }

        protected EEPROMReadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
