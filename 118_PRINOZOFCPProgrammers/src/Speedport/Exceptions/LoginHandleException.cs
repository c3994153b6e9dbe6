using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.Speedport.Exceptions
{
    /// <summary>
    /// No programmer is logged in under the given login handle.
    /// </summary>
    [Serializable]
    public class LoginHandleException : ProgrammerException
    {
        public LoginHandleException(string message, uint loginHandle) : base(message)
        {
            LoginHandle = loginHandle;
        }

        protected LoginHandleException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public uint LoginHandle { get; }
    }
}
