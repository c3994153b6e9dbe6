namespace ProFit.Application.TechnicalToolbox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using PRINOZO.Common.Logging;

using Zenrovio.Shared.Framework.MVVM;
using Shared.Framework.MVVM;

/// <summary>
/// Logger window view model
/// </summary>
/// <seealso cref="Zenrovio.Shared.Framework.MVVM.ViewModelBase" />
/// <seealso cref="PRINOZO.Common.Logging.ILogConsumer" />
public class LoggerViewModel : ViewModelBase, ILogConsumer
{
    #region Fields
    /// <summary>
    /// The selected logging level
    /// </summary>
    private LogLevel _selectedLogLevel;

    /// <summary>
    /// Synchronizes access to log entries
    /// </summary>
    private readonly object _loggerLock = new();

    /// <summary>
    /// The clear log command
    /// </summary>
    private ICommand _clearLogCommand;

    /// <summary>
    /// The copy selected log entries to clipboard command
    /// </summary>
    private ICommand _copySelectedLogEntriesToClipboardCommand;

    /// <summary>
    /// The log dispatcher
    /// </summary>
    private LogDispatcher _logDispatcher;

    /// <summary>
    /// List of pending log entries
    /// </summary>
    private readonly List<LogEntryViewModel> _pendingLogEntries = new List<LogEntryViewModel>();

    /// <summary>
    /// The time of the last log update
    /// </summary>
    private DateTime _lastLogUpdateTime = DateTime.MinValue;

    /// <summary>
    /// The maximum number of pending log entries to store before dispatching an actual view-model to the UI
    /// </summary>
    private const int MaxPendingLogEntries = 20;

    /// <summary>
    /// Flushes entries still pending after a quiet period
    /// </summary>
    private System.Threading.Timer _flushTimer;
    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="LoggerViewModel"/> class.
    /// </summary>
    public LoggerViewModel()
    {
        this.LogEntries = [];
        // Lets log entries be added from non-UI threads while WPF binds to the collection, as long
        // as every change holds the same lock.
        BindingOperations.EnableCollectionSynchronization(this.LogEntries, _loggerLock);

        // Log levels
        this.LogLevels = Enum.GetValues(typeof(LogLevel)).OfType<LogLevel>();

        // Starts from the logger's current level so the selector shows the level already in
        // effect.
        _selectedLogLevel = (Logger.Common()).GetLogLevel();

        _flushTimer = new System.Threading.Timer(this.FlushPendingLogEntries, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

        // Listen for appended or updated log entries
        _logDispatcher = LogDispatcher.Start(this.ThrowLogException, this);
    }

    /// <summary>
    /// Throws the exception for main thread reporting by LogDispatcher.
    /// </summary>
    private void ThrowLogException(Exception exception)
    {
        // Rethrows the exception so that it is raised wherever LogDispatcher invokes this
        // callback.
        throw exception;
    }
    #endregion
    #region Properties

    /// <summary>
    /// Gets the log entries.
    /// </summary>
    public ObservableCollectionEx<LogEntryViewModel> LogEntries { get; }

    /// <summary>
    /// Gets the log levels.
    /// </summary>
    public IEnumerable<LogLevel> LogLevels { get; }

    /// <summary>
    /// Gets or sets the selected logging level.
    /// </summary>
    public LogLevel SelectedLogLevel
    {
        get
        {
            return _selectedLogLevel;
        }
        set
        {
            // The logger is updated only when the value actually changes.
            if (this.SetProperty(ref _selectedLogLevel, value))
            {
                (Logger.Common()).SetLogLevel(this.SelectedLogLevel);
            }
        }
    }
    #endregion
    #region Commands

    /// <summary>
    /// Gets the command to clear logged entries.
    /// </summary>
    public ICommand ClearLogCommand
    {
        get
        {
            if (_clearLogCommand == null)
            {
                _clearLogCommand = new DelegateCommand(parameter =>
                {
                    // Clearing takes the same lock as ProcessLogEntry so it cannot interleave with
                    // a batch being added.
                    lock (_loggerLock)
                    {
                        this.LogEntries.Clear();
                    }
                });
            }

            return _clearLogCommand;
        }
    }

    /// <summary>
    /// Gets the command to copy selected log entries to clipboard.
    /// </summary>
    public ICommand CopySelectedLogEntriesToClipboardCommand
    {
        get
        {
            if (_copySelectedLogEntriesToClipboardCommand == null)
            {
                _copySelectedLogEntriesToClipboardCommand = new DelegateCommand(parameter =>
                {
                    this.CopySelectedLogEntriesToClipboard();
                });
            }

            return _copySelectedLogEntriesToClipboardCommand;
        }
    }
    #endregion
    #region Private Methods

    /// <summary>
    /// Processes a log entry.
    /// </summary>
    /// <param name="logEntry">The log entry.</param>
    public void ProcessLogEntry(LogEntry logEntry)
    {
        lock (_loggerLock)
        {
            // The time is read inside the lock so that flush times stay in order across threads.
            DateTime currentLogTime = DateTime.Now;
            _pendingLogEntries.Add(new LogEntryViewModel(logEntry));
            // Entries are moved to the view in batches: a flush happens once 20 are pending or
            // more than 250 ms have passed since the last flush. With the time starting at
            // MinValue, the first entry always flushes at once. Entries still pending are flushed
            // by a timer after a quiet period of 250 ms.
            if (_pendingLogEntries.Count >= MaxPendingLogEntries || currentLogTime.Subtract(_lastLogUpdateTime).TotalMilliseconds > 250)
            {
                this.LogEntries.AddRange(_pendingLogEntries);
                _pendingLogEntries.Clear();
                _lastLogUpdateTime = currentLogTime;
            }
            else
            {
                _flushTimer?.Change(250, System.Threading.Timeout.Infinite);
            }
        }
    }

    /// <summary>
    /// Moves any pending log entries to the view.
    /// </summary>
    private void FlushPendingLogEntries(object state)
    {
        lock (_loggerLock)
        {
            if (_pendingLogEntries.Count > 0)
            {
                this.LogEntries.AddRange(_pendingLogEntries);
                _pendingLogEntries.Clear();
                _lastLogUpdateTime = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Copies the selected log entries to clipboard
    /// </summary>
    private void CopySelectedLogEntriesToClipboard()
    {
        StringBuilder builder = new StringBuilder();

        lock (_loggerLock)
        {
            // Only the selected entries are copied, one line each. If none are selected, an empty
            // string is placed on the clipboard.
            foreach (var entry in this.LogEntries.Where(entry => entry.IsSelected))
            {
                // The timestamp uses a 12-hour format with an AM/PM marker, and HH together with
                // tt shows a 24-hour hour next to the marker.
                builder.AppendFormat(CultureInfo.CurrentCulture, "{0,-8}[{1:MM/dd/yyyy HH:mm:ss.fff tt}] - ({2}) {3}", entry.Severity, entry.UtcTimeStamp, entry.Category, entry.Message).AppendLine();
            }
        }

        Clipboard.SetText(builder.ToString());
    }

    /// <inheritdoc />
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Unsubscribes before the view model goes away so that the dispatcher no longer calls
            // into a disposed instance.
            _logDispatcher?.RemoveSubscriber(this);
            _logDispatcher = null;
            lock (_loggerLock)
            {
                _flushTimer?.Dispose();
                _flushTimer = null;
            }
        }

        base.Dispose(disposing);
    }
    #endregion
}
