/*
 * Defines the exception type for communication failures, which can record the fitting side
 * involved, a memory-specific subclass, and a helper that joins an optional detail onto a message.
 * Only the constructors that take a side set Side, and the message-only ones leave it at the
 * enum's default value.
 */
using System;
using PRINOZO.Common.ComponentFramework.Data;
using ProFit.Framework.Components;

namespace ProFit.Framework.Communications.Exceptions
{
    public class CommunicationsException : ApplicationException
    {
        /// <summary>
        /// Can also be set after construction through the Side property.
        /// </summary>
        private FittingSide _side;
        public FittingSide Side
        {
            get { return _side; }
            set { _side = value; }
        }
        public CommunicationsException() : base() { }
        public CommunicationsException(String message) : base(message) { }
        public CommunicationsException(String message, Exception inner) : base(message, inner) { }

        public CommunicationsException( FittingSide side, String message) : base(message) 
        {
            _side = side;
        }
        public CommunicationsException(FittingSide side, String message, Exception inner) : base(message, inner) 
        {
            _side = side;
        }

        /// <summary>
        /// Returns baseMessage unchanged when optionalMessage is null or empty, and otherwise
        /// appends it after two spaces: "Read failed" with "timeout" gives "Read failed  timeout".
        /// </summary>
        public static string MessageAppend(string baseMessage, string optionalMessage)
        {
            return baseMessage + ((optionalMessage == null || (optionalMessage.Length == 0)) ? "" : "  " + optionalMessage);
        }
    }

    /// <summary>
    /// Adds no members of its own and has no parameterless constructor, so it is always created
    /// with at least a message.
    /// </summary>
    public class MemoryException : CommunicationsException
    {
        public MemoryException(String message) : base(message) { }
        public MemoryException(String message, Exception inner) : base(message, inner) { }

        public MemoryException(FittingSide side, String message) : base(side, message) { }
        public MemoryException(FittingSide side, String message, Exception inner) : base(side, message, inner) { }
    }
}
