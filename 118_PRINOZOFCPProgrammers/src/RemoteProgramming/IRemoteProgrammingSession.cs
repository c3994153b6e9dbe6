using System;
using System.Threading.Tasks;

namespace PRINOZO.FCP.Programmers.RemoteProgramming
{
    /// <summary>
    /// The message channel of a remote programming session.
    /// </summary>
    public interface IRemoteProgrammingSession
    {
        event EventHandler<MessageReceivedEventArgs> MessageReceived;

        event EventHandler SessionClosed;

        Task SendMessageAsync(IMessageType messageType, string messageData);
    }
}
