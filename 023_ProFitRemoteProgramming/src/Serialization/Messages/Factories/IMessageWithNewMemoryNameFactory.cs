/*
 * Declares a factory contract for messages that carry a new memory name together with the message
 * type and optional error details.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming.Serialization.Messages.Factories
{
    public interface IMessageWithNewMemoryNameFactory
    {
        /// <summary>
        /// Omitted error arguments default to FittingErrorType.None and a null message.
        /// </summary>
        IMessageWithNewMemoryName CreateMessageWithNewMemoryName(IMessageType messageType, string newMemoryName,
            FittingErrorType errorType = FittingErrorType.None, string errorMessage = null);
    }
}
