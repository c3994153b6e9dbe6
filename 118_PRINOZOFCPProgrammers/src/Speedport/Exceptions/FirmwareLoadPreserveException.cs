using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The programmer could not back up its current firmware before a commit.
    /// </summary>
    [Serializable]
    public class FirmwareLoadPreserveException : ProgrammerException
    {
        public FirmwareLoadPreserveException(string message) : base(message)
        {
        }

        protected FirmwareLoadPreserveException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
