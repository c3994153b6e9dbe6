using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// The programmer has no firmware to roll back to.
    /// </summary>
    [Serializable]
    public class NoValidRollbackException : ProgrammerException
    {
        public NoValidRollbackException(string message) : base(message)
        {
        }

        protected NoValidRollbackException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
