using System;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Protocols
{
    /// <summary>
    /// Represents checksum validation errors.
    /// </summary>
    [Serializable]
    public class ChecksumException : Exception
    {
        /// <summary>
        /// Initializes a checksum exception.
        /// </summary>
        /// <param name="msg">The exception message.</param>
        public ChecksumException(string msg)
            : base(msg) { }

        /// <summary>
        /// Initializes a checksum exception.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected ChecksumException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
