/*
 * Wraps another logger and rewrites every message to one fixed severity, ignoring the level the
 * caller passed. Level queries and changes go to the wrapped logger unchanged.
 */
using System;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Logging
{
	public class FixedSeverityLogger : Logger
	{
		private readonly LogLevel _constantLogLevel;
		private readonly Logger _wrappedLogger;

		public FixedSeverityLogger(Logger logger, LogLevel constantLogLevel)
		{
			_wrappedLogger = logger.ThrowIfNull(nameof(logger));
			_constantLogLevel = constantLogLevel;
		}

		public override void SetLogLevel(string category, LogLevel severity)
		{
			_wrappedLogger.SetLogLevel(category, severity);
		}

		public override void SetLogLevel(LogLevel severity)
		{
			_wrappedLogger.SetLogLevel(severity);
		}

		public override LogLevel GetLogLevel(string category)
		{
			return _wrappedLogger.GetLogLevel(category);
		}

		public override LogLevel GetLogLevel()
		{
			return _wrappedLogger.GetLogLevel();
		}

		public override void LogMessage(string category, LogLevel severity, string message, Exception exceptionToLog = null)
		{
			// The wrapped logger filters by the fixed level, so with a fixed Error even Trace
			// calls are kept wherever Error passes.
			_wrappedLogger.LogMessage(category, _constantLogLevel, message, exceptionToLog);
		}

		public override void LogMessage(string category, LogLevel severity, Func<string> delayedStringEvaluator)
		{
			_wrappedLogger.LogMessage(category, _constantLogLevel, delayedStringEvaluator);
		}
	}
}
