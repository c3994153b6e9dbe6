/*
 * Decides whether this process is the first updater instance and sets up the channel between
 * instances. The constructor takes a named system mutex. If the mutex was newly created here, this
 * process is the first: it starts the pipe server and handles its own arguments. Otherwise it
 * sends its arguments to the first instance over the pipe. StopNamedPipeServerAsync undoes the
 * first-instance setup on exit.
 */
using ProFit.Framework.Components;

using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ProFitUpdater.SystemTray;

public class SingleInstanceManager
{
    private const string PipeName = "ProFitUpdater.SystemTray.Pipe";
    private readonly IBasicLog _logger;
    private Mutex _mutex;
    private bool _isOnlyInstance;

    private NamedPipeServer _namedPipeServer;

    /// <summary>
    /// Rejects an App whose window manager does not exist yet, because argument handling reaches
    /// the windows through it.
    /// </summary>
    public SingleInstanceManager(App ProFitUpdaterApp)
    {
        _logger = BasicLogManager.GetLogger("SingleInstanceManager");

        if (ProFitUpdaterApp is null)
        {
            throw new ArgumentNullException("ProFitUpdater.SystemTray.App cannot be null.");
        }
        else if (ProFitUpdaterApp.GetWindowManager is null)
        {
            throw new ArgumentNullException("ProFitUpdater.SystemTray.App cannot have a null WindowManager.");
        }

        // Requesting initial ownership and reading createdNew in the same call means only the
        // process that created the mutex treats itself as the only instance.
        _mutex = new Mutex(true, @"Zenrovio.ProFitUpdater.SystemTray.0", out _isOnlyInstance);
    }

    public async Task<bool> EnforceSingleInstanceAsync(string[] startupArguments)
    {
        if (_isOnlyInstance)
        {
            _logger.Info($"This is the first instance of ProFitUpdater.SystemTray.exe.");

            if (startupArguments is not null && startupArguments.Length > 0)
            {
                _logger.Info($"Arguments: {string.Join(' ', startupArguments)}");
            }

            // Start the named pipe server in a background task
            try
            {
                _namedPipeServer = new NamedPipeServer(PipeName);
                _namedPipeServer.Start();
                _logger.Info("Named pipe server started successfully.");
            }
            catch (Exception ex)
            {
                _logger.Error("Error initializing named pipe server", ex);
                // Without a pipe server later instances could not reach this one, so the process
                // exits with code 1.
                Environment.Exit(1);
            }

            CommandLineLogic.ProcessStartupArgsAndOpenAppropriateDialog(startupArguments);
        }
        else
        {
            _logger.Info("Updater is already running. Sending argument list to the other instance.");

            if (startupArguments is not null && startupArguments.Length > 0)
            {
                _logger.Info($"Arguments: {string.Join(' ', startupArguments)}");
            }

            // Send message via named pipe
            try
            {
                NamedPipeClient pipeClient = new NamedPipeClient(PipeName);
                if (!await pipeClient.SendMessageAsync(startupArguments).ConfigureAwait(false))
                {
                    _logger.Warn("Failed to send message to primary instance. The message may not have been delivered.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error sending arguments", ex);
            }

            // A second instance always returns false, whether or not delivery succeeded, so the
            // caller exits it.
            return false;
        }

        return _isOnlyInstance;
    }

    public async Task StopNamedPipeServerAsync()
    {
        if (_namedPipeServer is not null)
        {
            // The listening loop is awaited before its token source is disposed.
            await _namedPipeServer.StopAsync().ConfigureAwait(false);
            _namedPipeServer.Dispose();
        }

        if (_mutex is not null)
        {
            try
            {
                // Errors while releasing or disposing the mutex are logged, not thrown, so
                // shutdown continues.
                _mutex.ReleaseMutex();
                _mutex.Dispose();
            }
            catch (Exception ex)
            {
                _logger.Error("Error releasing mutex", ex);
            }
        }
    }
}
