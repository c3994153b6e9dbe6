/*
 * Lets the first updater process receive arguments from later ones. Start launches a loop on a
 * background task that handles one client at a time. Each pass creates a pipe instance that only
 * the current Windows user may read and write, waits for a connection, reads one line, passes its
 * '|'-separated parts to CommandLineLogic and answers OK. StopAsync cancels the loop and waits for
 * it; Dispose only cancels and releases the token source, so callers stop first and dispose
 * afterwards.
 */
using ProFit.Framework.Components;

using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace ProFitUpdater.SystemTray;

public class NamedPipeServer : IDisposable
{
    private readonly string _pipeName;
    private readonly IBasicLog _logger;
    private CancellationTokenSource _cancellationTokenSource;
    private Task _serverTask;

    public NamedPipeServer(string pipeName)
    {
        _pipeName = pipeName;
        _logger = BasicLogManager.GetLogger("NamedPipeServer");
    }

    public void Start()
    {
        _cancellationTokenSource = new CancellationTokenSource();
        // The loop runs on the thread pool, so ProcessMessage and CommandLineLogic are called off
        // the UI thread.
        _serverTask = Task.Run(() => ListenForConnectionsAsync(_cancellationTokenSource.Token));
    }

    private async Task ListenForConnectionsAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                PipeSecurity pipeSecurity = new PipeSecurity();
                // Only the user running this process may read from and write to the pipe.
                using WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
                pipeSecurity.AddAccessRule(new PipeAccessRule(currentIdentity.User, PipeAccessRights.ReadWrite, AccessControlType.Allow));
                // A fresh pipe instance is created for every connection and disposed at the end of
                // the pass.
                NamedPipeServerStream pipeServer = NamedPipeServerStreamAcl.Create(
                       _pipeName,
                       PipeDirection.InOut,
                       NamedPipeServerStream.MaxAllowedServerInstances,
                       PipeTransmissionMode.Message,
                       PipeOptions.Asynchronous,
                       inBufferSize: 0,
                       outBufferSize: 0,
                       pipeSecurity,
                       HandleInheritability.None);

                using (pipeServer)
                {
                    // Wait for a client connection
                    _logger.Info("Named pipe server waiting for connection...");
                    // Cancellation ends this wait with OperationCanceledException, which breaks
                    // the loop.
                    await pipeServer.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                    _logger.Info("Client connected to named pipe.");

                    // Process message
                    using (StreamReader reader = new StreamReader(pipeServer, Encoding.UTF8, detectEncodingFromByteOrderMarks: true, bufferSize: -1, leaveOpen: true))
                    {
                        // The reader leaves the pipe open so the reply can still be written; an
                        // empty line or end of stream is not passed on.
                        string message = await reader.ReadLineAsync().ConfigureAwait(false);

                        if (!string.IsNullOrEmpty(message))
                        {
                            _logger.Info($"Received message: {message}");
                            ProcessMessage(message);
                        }
                    }

                    // Send acknowledgment
                    using (StreamWriter writer = new StreamWriter(pipeServer, Encoding.UTF8))
                    {
                        // Disposing this writer also closes the pipe stream.
                        await writer.WriteLineAsync("OK").ConfigureAwait(false);
                        await writer.FlushAsync().ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                // Other errors are logged, and the loop pauses a second before creating the next
                // instance. A cancel during that pause ends the method with
                // OperationCanceledException, which StopAsync catches.
                _logger.Error("Error in named pipe server", ex);
                await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
            }
        }

        _logger.Info("Named pipe server stopped.");
    }

    private void ProcessMessage(string message)
    {
        try
        {
            // Exceptions from handling the arguments, including those from the window code, are
            // logged here so they never reach the listening loop.
            string[] arguments = string.IsNullOrEmpty(message)
                ? Array.Empty<string>()
                : message.Split('|');

            CommandLineLogic.ProcessStartupArgsAndOpenAppropriateDialog(arguments);
        }
        catch (Exception ex)
        {
            _logger.Error("Error processing named pipe message", ex);
        }
    }

    public async Task StopAsync()
    {
        if (_cancellationTokenSource is not null)
        {
            await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);

            if (_serverTask is not null)
            {
                try
                {
                    await _serverTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Expected when cancelling
                }
            }
        }
    }

    public void Dispose()
    {
        _cancellationTokenSource?.Cancel();
        _cancellationTokenSource?.Dispose();
    }
}
