/*
 * Contract for a remote-fitting message channel: start listening and stop it asynchronously, send
 * an initiation message, and handle one given as a string or as RemoteFittingInitiationData, with
 * a startup flag.
 */
using System.Threading.Tasks;
using ProFit.Host.Common.RemoteFitting;

namespace ProFit.Host.Common.Interfaces
{
    public interface IRemoteFittingMessageManager
    {
        void StartListeningToMessages();

        Task StopListeningToMessagesAsync();

        Task SendRemoteFittingInitiationMessageAsync(string message);

        void HandleRemoteFittingInitiationMessage(string message, bool isStartup);

        void HandleRemoteFittingInitiationMessage(RemoteFittingInitiationData remoteFittingInitiationData, bool isStartup);
    }
}
