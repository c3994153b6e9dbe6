/*
 * Adds an error type and an error message to a typed remote programming message.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Enums;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface IFittingMessageBase : ITypedMessage
    {
        FittingErrorType ErrorType { get; set; }
        string ErrorMessage { get; set; }
    }
}
