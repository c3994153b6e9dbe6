using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The programmer firmware file lacks an entry the SDK needs.
    /// </summary>
    [Serializable]
    public class MissingEntryException : ProgrammerException
    {
        public MissingEntryException(string message) : base(message)
        {
        }

        public MissingEntryException(string message, Exception inner) : base(message, inner)
        {
        }

        protected MissingEntryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
