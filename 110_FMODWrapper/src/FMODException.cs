using System;
using System.Runtime.Serialization;

namespace FMODWrapper
{
    /// <summary>
    /// Exception class used by the FMODWrapper
    /// </summary>
    [Serializable]
    public class FMODException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FMODException"/> class.
        /// </summary>
        public FMODException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODException"/> class.
        /// </summary>
        /// <param name="message">Exception message</param>
        public FMODException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODException"/> class.
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Inner exception</param>
        public FMODException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FMODException"/> class.
        /// </summary>
        /// <param name="info">An object that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">An object that contains contextual information about the source or destination.</param>
        protected FMODException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
