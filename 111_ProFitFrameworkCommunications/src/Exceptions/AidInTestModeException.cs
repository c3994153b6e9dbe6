/*
 * Communications exception for an aid in test mode, with message and message-plus-inner
 * constructors.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;

    public class AidInTestModeException : CommunicationsException
    {
        public AidInTestModeException(string message)
            : base(message)
        {
        }

        public AidInTestModeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
