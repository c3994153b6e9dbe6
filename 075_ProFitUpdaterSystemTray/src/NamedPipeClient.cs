/*
 * Lets a second process hand its arguments to the running updater. It connects to the named pipe
 * on the local machine, writes the arguments as one line and waits for one line back. The result
 * only says whether this exchange completed; every failure is logged and returned as false rather
 * than thrown.
 */
using ProFit.Framework.Components;

using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ProFitUpdater.SystemTray;

public class NamedPipeClient(string pipeName)
{
    private const int ConnectionTimeoutMs = 5000;

    private readonly IBasicLog _logger = BasicLogManager.GetLogger("NamedPipeClient");

    public async Task<bool> SendMessageAsync(string[] arguments)
    {
        try
        {
            using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(
                ".",
                pipeName,
                PipeDirection.InOut,
                PipeOptions.Asynchronous))
            {
                // Connect to the server
                _logger.Info("Connecting to named pipe server...");
                // ConnectAsync throws TimeoutException when no server accepts within 5000 ms, and
                // the first catch turns that into false.
                await pipeClient.ConnectAsync(ConnectionTimeoutMs).ConfigureAwait(false);

                if (!pipeClient.IsConnected)
                {
                    _logger.Error("Failed to connect to named pipe server.");
                    return false;
                }

                _logger.Info("Connected to named pipe server.");

                // Send the message
                string message = arguments is not null && arguments.Length > 0
                    ? string.Join("|", arguments)
                    : string.Empty;

                // Arguments are joined with '|', so an argument containing '|' reaches the server
                // as two, and no arguments send an empty line. leaveOpen keeps the pipe usable for
                // reading the reply after this writer is disposed.
                using (StreamWriter writer = new StreamWriter(pipeClient, Encoding.UTF8, leaveOpen: true))
                {
                    await writer.WriteLineAsync(message).ConfigureAwait(false);
                    await writer.FlushAsync().ConfigureAwait(false);
                }

                // Wait for response
                using (StreamReader reader = new StreamReader(pipeClient, Encoding.UTF8))
                {
                    // Any reply counts as success; its text is only logged.
                    string response = await reader.ReadLineAsync().ConfigureAwait(false);
                    _logger.Info($"Received response: {response}");
                }

                return true;
            }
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
