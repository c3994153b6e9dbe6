/*
 * Runs a single-instance message channel over one fixed local named pipe. The receiving process
 * starts a pipe server that hands incoming arguments to a handler, and another process sends its
 * startup arguments to it through a client. StopListeningToMessagesAsync awaits the server's loop
 * before disposing it and clearing the field, which lets StartListeningToMessages be called again
 * afterwards.
 */
using System;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Host.Common.Interfaces;

namespace ProFit.Host.Common.ApplicationMessaging
{
    public class ApplicationMessageManager
    {
        private const string PipeName = "ProFit.Application.MessageManager";

        private ApplicationNamedPipeServer _namedPipeServer;

        public ApplicationMessageManager()
        {
        }

        public void StartListeningToMessages(IApplicationMessageHandler applicationMessageHandler)
        {
            applicationMessageHandler.ThrowIfNull(nameof(applicationMessageHandler));

            if (_namedPipeServer != null)
            {
                throw new InvalidOperationException("The server is already running.");
            }

            _namedPipeServer = new ApplicationNamedPipeServer(PipeName, applicationMessageHandler);
            _namedPipeServer.Start();
        }

        public async Task StopListeningToMessagesAsync()
        {
            if (_namedPipeServer != null)
            {
                await _namedPipeServer.StopAsync().ConfigureAwait(false);
                // Dispose comes after StopAsync because it disposes the cancellation source that
                // the stop uses.
                _namedPipeServer.Dispose();
                _namedPipeServer = null;
            }
        }

        public async Task SendStartupMessageAsync(string[] args)
        {
            var client = new ApplicationNamedPipeClient(PipeName);
            await client.SendMessageAsync(args).ConfigureAwait(false);
        }
    }
}
