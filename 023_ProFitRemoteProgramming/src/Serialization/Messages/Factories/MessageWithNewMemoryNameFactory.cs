/*
 * Creates fitting messages that carry a new memory name along with the message type and optional
 * error data.
 */
using ProFit.RemoteProgramming.Interfaces;
using ProFit.RemoteProgramming.Enums;
using PRINOZO.FCP.Programmers.RemoteProgramming;

namespace ProFit.RemoteProgramming.Serialization.Messages.Factories
{
    public class MessageWithNewMemoryNameFactory : IMessageWithNewMemoryNameFactory
    {
        /// <summary>
        /// The error type defaults to None and the message to null; the name is passed through
        /// unchanged.
        /// </summary>
        public IMessageWithNewMemoryName CreateMessageWithNewMemoryName(IMessageType messageType, string newMemoryName, FittingErrorType errorType = FittingErrorType.None, string errorMessage = null)
        {
            return new MessageWithNewMemoryName(messageType, newMemoryName, errorType, errorMessage);
        }
    }
}
