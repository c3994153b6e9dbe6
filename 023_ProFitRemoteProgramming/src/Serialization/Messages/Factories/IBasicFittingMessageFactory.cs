/*
 * Declares a factory contract that builds a fitting message from a message type alone, with no
 * custom data attached.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming.Serialization.Messages.Factories
{
    public interface IBasicFittingMessageFactory
    {
        /// <summary>
        /// Callers that omit them get FittingErrorType.None and a null error message.
        /// </summary>
        IFittingMessageBase CreateBasicFittingMessageWithNoCustomData(IMessageType messageType,
            FittingErrorType errorType = FittingErrorType.None, string errorMessage = null);
    }
}
