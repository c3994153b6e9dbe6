using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// A file the SDK needs does not exist.
    /// </summary>
    [Serializable]
    public class MissingFileException : ProgrammerException
    {
        public MissingFileException(string message) : base(message)
        {
        }

        protected MissingFileException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
