/*
 * Creates fitting messages that carry only a message type and optional error data.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Interfaces;

namespace ProFit.RemoteProgramming.Serialization.Messages.Factories
{
    public class BasicFittingMessageFactory : IBasicFittingMessageFactory
    {
        /// <summary>
        /// Given only a message type, the error type is None and the error message is null.
        /// </summary>
        public IFittingMessageBase CreateBasicFittingMessageWithNoCustomData(IMessageType messageType, FittingErrorType errorType = FittingErrorType.None, string errorMessage = null)
        {
            return new FittingMessageBase(messageType, errorType, errorMessage);
        }
    }
}
