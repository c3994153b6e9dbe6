/*
 * Memory exception for a preset memory index outside the stated range. Message-only constructors
 * prefix a fixed base text through MessageAppend. The side-aware constructors that take a message
 * pass it unchanged.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;
    using ProFit.Framework.Components; /* FittingSide */

    public class MemoryIndexInvalidException : MemoryException
    {
        /// <summary>
        /// Used as the whole message by the parameterless and side-only constructors, and as the
        /// prefix for the message-only ones.
        /// </summary>
        private const string _baseMessage = "An invalid instrument preset memory index (0..3) has been detected.";

        public MemoryIndexInvalidException()
            : base(_baseMessage)
        {
        }

        public MemoryIndexInvalidException(string message)
            : base(CommunicationsException.MessageAppend(_baseMessage, message))
        {
        }

        public MemoryIndexInvalidException(string message, Exception inner)
            : base(CommunicationsException.MessageAppend(_baseMessage, message), inner)
        {
        }

        public MemoryIndexInvalidException(FittingSide side)
            : base(side, _baseMessage)
        {
        }

        public MemoryIndexInvalidException(FittingSide side, string message)
            : base(side, message)
        {
        }

        public MemoryIndexInvalidException(FittingSide side, string message, Exception inner)
            : base(side, message, inner)
        {
        }
    }
}
