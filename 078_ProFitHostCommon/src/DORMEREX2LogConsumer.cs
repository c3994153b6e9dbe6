/*
 * Forwards log entries from the PRINOZO logging abstraction to one log4net logger. Each severity
 * maps to the log4net level of the same meaning, and an entry is written only when that level is
 * enabled. Every message is rendered as category and message text with invariant formatting.
 */
using PRINOZO.Common.Logging;
using log4net;
using System;
using System.Runtime.CompilerServices;

namespace ProFit.Host.Common;

/// <summary>
/// Class for consuming PRINOZO.Common.Log log entries and writes them to log4net<br/>
/// </summary>
public class DORMEREX2LogConsumer : ILogConsumer
{
    #region Constructors and Destructors
    /// <summary>
    /// Constructor to setup <see cref="Log"/>
    /// </summary>
    /// <param name="log">instance to use while logging</param>
    public DORMEREX2LogConsumer(ILog log)
    {
        this.Log = log;
    }

    #endregion Constructors and Destructors

    #region Public Properties

    /// <summary>
    /// Set once in the constructor and never replaced, so every entry goes to this single logger.
    /// </summary>
    private ILog Log { get; }

    #endregion Public Properties

    #region Public Methods and Operators

    /// <inheritdoc />
    public void ProcessLogEntry(LogEntry logEntry)
    {
        // Only these five severities are handled; any other LogLevel value matches no case and is
        // dropped without output.
        switch (logEntry.Severity)
        {
            case LogLevel.Fatal:
                // Checking the enabled flag first skips building the formatted string when log4net
                // would discard it anyway.
                if (this.Log.IsFatalEnabled)
                { this.Log.Fatal(FormatMessage(logEntry)); }
                break;
            case LogLevel.Error:
                if (this.Log.IsErrorEnabled)
                { this.Log.Error(FormatMessage(logEntry)); }
                break;
            case LogLevel.Warning:
                if (this.Log.IsWarnEnabled)
                { this.Log.Warn(FormatMessage(logEntry)); }
                break;
            case LogLevel.Info:
                if (this.Log.IsInfoEnabled)
                { this.Log.Info(FormatMessage(logEntry)); }
                break;
            case LogLevel.Debug:
                if (this.Log.IsDebugEnabled)
                { this.Log.Debug(FormatMessage(logEntry)); }
                break;
        }
    }

    private static string FormatMessage(LogEntry logEntry)
    {
        // Example: category "Net" and message "timeout" give "Net - timeout"; a null category or
        // message renders as empty text.
        return FormattableString.Invariant($"{logEntry.Category} - {logEntry.Message}");
    }

    #endregion Public Methods and Operators




}
