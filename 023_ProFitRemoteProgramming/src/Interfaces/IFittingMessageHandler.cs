/*
 * Sends typed messages, either waiting up to a timeout for a reply of type T or without waiting.
 * It also sends the end-fitting message and signals when the remote side ends the fitting.
 */
using PRINOZO.FCP.Programmers.RemoteProgramming;
using ProFit.RemoteProgramming.Enums;
using ProFit.RemoteProgramming.Serialization.Messages;

namespace ProFit.RemoteProgramming.Interfaces
{
    public interface IFittingMessageHandler : IDisposable
    {
        event EventHandler RemoteEndFittingReceived;
        Task<T> SendMessageAndWaitForResponseAsync<T>(TimeSpan timeout, ITypedMessage messageToSend) where T : ITypedMessage;
        Task SendMessageWithoutResponseAsync(ITypedMessage messageToSend);
        Task SendEndFittingMessageAsync();
    }
}
