/*
 * Communications exception for an aid not ready to be fitted. Message-taking constructors pass
 * through MessageAppend with an empty prefix.
 */
namespace ProFit.Framework.Communications.Exceptions
{
    using System;

    public class AidNotReadyToBeFitException : CommunicationsException
    {
        /// <summary>
        /// Passes an empty message directly, without MessageAppend.
        /// </summary>
        public AidNotReadyToBeFitException()
            : base(String.Empty)
        {
        }

        public AidNotReadyToBeFitException(string message)
            : base(MessageAppend(String.Empty, message))
        {
        }

        public AidNotReadyToBeFitException(string message, Exception inner)
            : base(MessageAppend(String.Empty, message), inner)
        {
        }
    }
}
