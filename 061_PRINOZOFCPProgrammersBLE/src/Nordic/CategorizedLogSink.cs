namespace PRINOZO.FCP.Programmers.BLE.Nordic
{
    #region Using Statements
    using System.Globalization;
    using PRINOZO.Common.Extensions.System;
    using PRINOZO.Common.Logging;
    using Serilog.Core;
    using Serilog.Events;
    #endregion

    /// <summary>Provides Nordic with logging mechanism to redirect logs</summary>
    internal class CategorizedLogSink : ILogEventSink
    {
        private readonly ICategorizedLogger _log;

        /// <summary>constructor of <see cref="CategorizedLogSink"/></summary>
        /// <param name="log">logging interface to log messages for eloquence</param>
        public CategorizedLogSink(ICategorizedLogger log)
        {
            this._log = log.ThrowIfNull(nameof(log));
        }

        /// <summary>
        ///     Emit is used to print logging messages emitted by nordic installer.
        ///     The messages are categorized and then logging interface will redirect
        ///     them based on the category the message belong to.
        /// </summary>
        /// <param name="logEvent">nordic logging event sent to eloquence for logging</param>
        public void Emit(LogEvent logEvent)
        {
            // A null event is dropped silently. Throwing from a sink would disturb the logging
            // pipeline that calls it.
            if (logEvent is null)
                return;

            // The Serilog level becomes this logger's level before the filter, so one threshold
            // decides what is kept.
            LogLevel logLevel = GetDormerex2LogLevelFromSerilogLevel(logEvent.Level);
            // The filter relies on LogLevel order: a level is dropped when its value is above the
            // configured one. For example, Debug is dropped when the logger is set to Information,
            // if Debug sorts above Information.
            if (logLevel > _log.GetLogLevel())
                return;

            // The message is rendered with the invariant culture, so numbers and dates in it do
            // not depend on the machine's locale.
            _log.LogMessage(logLevel, logEvent.RenderMessage(CultureInfo.InvariantCulture), logEvent.Exception);
        }

        public static Serilog.Events.LogEventLevel GetSerilogLevelFromDormerex2LogLevel(LogLevel dormerex2LogLevel)
        {
            // Unknown levels fall back to Information. The inverse method does the same, so the
            // six named levels round-trip: Trace to Verbose and back, Critical to Fatal and back.
            switch (dormerex2LogLevel)
            {
                case LogLevel.Trace:
                    return LogEventLevel.Verbose;
                case LogLevel.Debug:
                    return LogEventLevel.Debug;
                case LogLevel.Error:
                    return LogEventLevel.Error;
                case LogLevel.Warning:
                    return LogEventLevel.Warning;
                case LogLevel.Information:
                    return LogEventLevel.Information;
                case LogLevel.Critical:
                    return LogEventLevel.Fatal;
                default:
                    return LogEventLevel.Information;
            }
        }

        public static LogLevel GetDormerex2LogLevelFromSerilogLevel(LogEventLevel serilogLevel)
        {
            switch (serilogLevel)
            {
                case LogEventLevel.Verbose:
                    return LogLevel.Trace;
                case LogEventLevel.Debug:
                    return LogLevel.Debug;
                case LogEventLevel.Error:
                    return LogLevel.Error;
                case LogEventLevel.Warning:
                    return LogLevel.Warning;
                case LogEventLevel.Information:
                    return LogLevel.Information;
                case LogEventLevel.Fatal:
                    return LogLevel.Critical;
                default:
                    return LogLevel.Information;
            }
        }
    }
}
