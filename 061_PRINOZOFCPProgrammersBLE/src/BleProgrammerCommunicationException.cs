using System;
using System.Linq;
using System.Runtime.Serialization;

namespace PRINOZO.FCP.Programmers.BLE {
    /// <summary>
    /// Serializable with the protected serialization constructor so the exception can cross
    /// serialization boundaries.
    /// </summary>
    [Serializable]
    public class BleProgrammerCommunicationException : Exception {
        /// <summary>
        /// Creates an <see cref="BleProgrammerCommunicationException"/> from
        /// the passed string message.
        /// </summary>
        /// <param name="msg">the message</param>
        public BleProgrammerCommunicationException(String msg)
            : base(msg) {
        }

        /// <summary>
        /// Used for serialization. Constructs from serialized info.
        /// </summary>
        /// <param name="serializationInfo">the serialization info</param>
        /// <param name="streamingContext">the streaming context</param>
        protected BleProgrammerCommunicationException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext) {
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public BleProgrammerCommunicationException() {
        }
    }
}
