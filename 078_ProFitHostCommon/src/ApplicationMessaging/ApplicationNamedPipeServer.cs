/*
 * Hosts a background loop that serves a named pipe one client at a time. Each pass creates a fresh
 * pipe instance limited to the current Windows user, waits for a connection and reads a single
 * UTF-8 line. It splits that line on '|', passes the parts to the handler, answers "OK" and
 * disposes the instance. Start launches the loop on the thread pool, StopAsync cancels its token
 * and awaits it, and Dispose then cancels and releases the token source.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PRINOZO.Common.Extensions.System;
using ProFit.Framework.Components;
using ProFit.Host.Common.Interfaces;

namespace ProFit.Host.Common.ApplicationMessaging
{
    public class ApplicationNamedPipeServer : IDisposable
    {
        private readonly string _pipeName;
        private readonly IApplicationMessageHandler _applicationMessageHandler;
        private readonly IBasicLog _logger;

        /// <summary>
        /// Created in Start and cancelled by StopAsync or Dispose; its token ends both the wait for
        /// a client and the read.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Non-null while the loop runs; Start throws if it is set, and StopAsync clears it after
        /// the loop ends.
        /// </summary>
        private Task _serverTask;

        public ApplicationNamedPipeServer(
            string pipeName,
            IApplicationMessageHandler applicationMessageHandler)
        {
            _pipeName = pipeName.ThrowIfNullOrEmpty(nameof(pipeName));
            _applicationMessageHandler =
                applicationMessageHandler.ThrowIfNull(nameof(applicationMessageHandler));
            _logger = BasicLogManager.GetLogger("ApplicationNamedPipeServer");
        }

        public void Start()
        {
            if (_serverTask != null)
            {
                throw new InvalidOperationException("The named pipe server is already running.");
            }

            _cancellationTokenSource = new CancellationTokenSource();
            _serverTask = Task.Run(
                () => ListenForConnectionsAsync(_cancellationTokenSource.Token));

            _logger.Info($"Named pipe server started on pipe: {_pipeName}");
        }

        private async Task ListenForConnectionsAsync(CancellationToken cancellationToken)
        {
            // Each pass handles exactly one connection, so a new pipe instance is created every
            // time round.
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Only the user running this process may read and write, so another user's
                    // process cannot deliver messages.
                    var pipeSecurity = new PipeSecurity();
                    using var currentIdentity = WindowsIdentity.GetCurrent();
                    pipeSecurity.AddAccessRule(new PipeAccessRule(
                        currentIdentity.User,
                        PipeAccessRights.ReadWrite,
                        System.Security.AccessControl.AccessControlType.Allow));

                    // MaxAllowedServerInstances lets this name be opened again while an earlier
                    // instance still exists.
                    var pipeServer = NamedPipeServerStreamAcl.Create(
                        pipeName: _pipeName,
                        direction: PipeDirection.InOut,
                        maxNumberOfServerInstances: NamedPipeServerStream.MaxAllowedServerInstances,
                        transmissionMode: PipeTransmissionMode.Message,
                        options: PipeOptions.Asynchronous,
                        inBufferSize: 0,
                        outBufferSize: 0,
                        pipeSecurity: pipeSecurity);

                    using (pipeServer)
                    {
                        _logger.Info("Named pipe server waiting for connection...");

                        // Cancelling the token here throws OperationCanceledException, which ends
                        // the loop through the break below.
                        await pipeServer.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);

                        _logger.Info("Client connected to named pipe.");

                        using (var reader = new StreamReader(pipeServer, Encoding.UTF8, leaveOpen: true))
                        {
                            var message = await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false);

                            // An empty or missing line skips the handler, but the client still
                            // receives the "OK" reply.
                            if (!string.IsNullOrEmpty(message))
                            {
                                _logger.Info($"Received message: {message}");
                                ProcessMessage(message);
                            }
                        }

                        // The reply is written after processing, so the client's wait for it also
                        // covers the handler's run.
                        using (var writer = new StreamWriter(pipeServer, Encoding.UTF8, leaveOpen: true))
                        {
                            await writer.WriteLineAsync("OK").ConfigureAwait(false);
                            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _logger.Error("Error in named pipe server", ex);
                    // Pauses a second before the next instance is created, so a repeating failure
                    // does not spin the loop.
                    await Task.Delay(1000, cancellationToken).ConfigureAwait(false);
                }
            }

            _logger.Info("Named pipe server stopped.");
        }

        private void ProcessMessage(string message)
        {
            try
            {
                // For example "open|file.x" becomes ["open", "file.x"]; a handler exception is
                // logged and does not stop the server.
                var messages = string.IsNullOrEmpty(message)
                    ? []
                    : message.Split('|');

                _applicationMessageHandler.HandleMessages(messages);
            }
            catch (Exception ex)
            {
                _logger.Error("Error processing named pipe message", ex);
            }
        }

        public async Task StopAsync()
        {
            if (_cancellationTokenSource != null)
            {
                // Awaiting the loop lets the current connection finish or cancel before the caller
                // disposes anything.
                await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);

                if (_serverTask != null)
                {
                    try
                    {
                        await _serverTask.ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }

                _serverTask = null;
            }

            _logger.Info("Named pipe server stop requested.");
        }

        public void Dispose()
        {
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
        }
    }
}
