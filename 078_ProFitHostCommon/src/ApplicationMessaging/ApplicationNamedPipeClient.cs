/*
 * Sends one process's arguments to a named pipe server on the local machine and reports success as
 * a bool instead of throwing. The arguments are joined with '|' into one UTF-8 line, which is
 * written and flushed; then one reply line is read back and logged. Connect timeouts, IO failures
 * and any other exception are logged and yield false.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;

namespace ProFit.Host.Common.ApplicationMessaging
{
    public class ApplicationNamedPipeClient
    {
        /// <summary>
        /// Bounds how long ConnectAsync waits for a server instance; when it runs out, ConnectAsync
        /// throws TimeoutException, which is caught below.
        /// </summary>
        private const int ConnectionTimeoutMs = 5000;

        private readonly string _pipeName;
        private readonly IBasicLog _logger;

        public ApplicationNamedPipeClient(string pipeName)
        {
            _pipeName = pipeName.ThrowIfNullOrEmpty(nameof(pipeName));
            _logger = BasicLogManager.GetLogger("ApplicationNamedPipeClient");
        }

        public async Task<bool> SendMessageAsync(string[] arguments)
        {
            try
            {
                using var pipeClient = new NamedPipeClientStream(
                    serverName: ".",
                    pipeName: _pipeName,
                    direction: PipeDirection.InOut,
                    options: PipeOptions.Asynchronous);

                _logger.Info($"Connecting to named pipe: {_pipeName}");

                await pipeClient.ConnectAsync(ConnectionTimeoutMs).ConfigureAwait(false);

                if (!pipeClient.IsConnected)
                {
                    _logger.Error("Failed to connect to named pipe server.");
                    return false;
                }

                _logger.Info("Connected to named pipe server.");

                // Null or empty arguments send an empty line; for example ["open", "file.x"]
                // becomes "open|file.x".
                var message = arguments?.Length > 0 ? string.Join("|", arguments) : string.Empty;

                // leaveOpen keeps the pipe alive when the writer is disposed, so the reply can
                // still be read on the same connection.
                using (var writer = new StreamWriter(pipeClient, Encoding.UTF8, leaveOpen: true))
                {
                    await writer.WriteLineAsync(message).ConfigureAwait(false);
                    await writer.FlushAsync().ConfigureAwait(false);
                }

                using (var reader = new StreamReader(pipeClient, Encoding.UTF8, leaveOpen: true))
                {
                    // Waits until the server's reply line arrives; a pipe closed without a reply
                    // gives null.
                    var response = await reader.ReadLineAsync().ConfigureAwait(false);

                    _logger.Info($"Received response: {response}");
                }

                return true;
            }
            catch (TimeoutException ex)
            {
                _logger.Error("Timeout connecting to named pipe server", ex);
                return false;
            }
            catch (IOException ex)
            {
                _logger.Error("IO error communicating with named pipe server", ex);
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error("Error sending message via named pipe", ex);
                return false;
            }
        }
    }
}
