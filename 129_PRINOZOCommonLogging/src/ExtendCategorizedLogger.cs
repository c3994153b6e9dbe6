/*
 * Adds severity-named shortcuts to ICategorizedLogger, each mapping onto one of its two LogMessage
 * calls with a fixed level. Every level offers the same four forms: a message with an exception, a
 * plain message, a composite format with arguments, and a delayed message builder. Debug adds
 * forms for one number or an array of numbers. Format strings are expanded with the invariant
 * culture before the call, so that cost is paid even when the level filters the message out; the
 * delayed form avoids it.
 */
using System;
using System.Globalization;
using System.Linq;

namespace PRINOZO.Common.Logging
{
	public static class ExtendCategorizedLogger
	{
		public static void Debug(this ICategorizedLogger logger, string message, Exception exceptionToLog)
		{
			logger.LogMessage(LogLevel.Debug, message, exceptionToLog);
		}

		public static void Debug(this ICategorizedLogger logger, string message)
		{
			// The exception argument stays at its default of null, so no exception text is
			// appended.
			logger.LogMessage(LogLevel.Debug, message);
		}

		public static void Debug(this ICategorizedLogger logger, string format, params object[] args)
		{
			// string.Format throws FormatException when the format refers to more arguments than
			// are passed, e.g. "{1}" with a single argument.
			Debug(logger, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Debug(this ICategorizedLogger logger, Func<string> delayedStringEvaluator)
		{
			logger.LogMessage(LogLevel.Debug, delayedStringEvaluator);
		}

		/// <summary>
		/// A single numeric argument binds here rather than to the params overload, so
		/// Debug(logger, "n={0}", 5) logs "n={0}" followed by a line "5.000".
		/// </summary>
		public static void Debug(this ICategorizedLogger logger, string message, double data)
		{
			// "f3" keeps three decimals with a '.' separator, so 3.14159 becomes "3.142".
			Debug(logger, message + Environment.NewLine + data.ToString("f3", CultureInfo.InvariantCulture));
		}

		public static void Debug(this ICategorizedLogger logger, string message, double[] data)
		{
			// Elements are formatted the same way and joined with ", ", so {1, 2.5} gives "1.000,
			// 2.500"; a null array throws inside Select.
			logger.LogMessage(LogLevel.Debug, message + Environment.NewLine + string.Join(", ", data.Select(x => x.ToString("f3", CultureInfo.InvariantCulture))));
		}

		public static void Fatal(this ICategorizedLogger logger, string message, Exception exceptionToLog)
		{
			logger.LogMessage(LogLevel.Fatal, message, exceptionToLog);
		}

		public static void Fatal(this ICategorizedLogger logger, string message)
		{
			logger.LogMessage(LogLevel.Fatal, message);
		}

		public static void Fatal(this ICategorizedLogger logger, string format, params object[] args)
		{
			Fatal(logger, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Fatal(this ICategorizedLogger logger, Func<string> delayedStringEvaluator)
		{
			// Fatal entries are the ones ConsoleLogConsumer shows as white text on red.
			logger.LogMessage(LogLevel.Fatal, delayedStringEvaluator);
		}

		public static void Error(this ICategorizedLogger logger, string message, Exception exceptionToLog)
		{
			logger.LogMessage(LogLevel.Error, message, exceptionToLog);
		}

		public static void Error(this ICategorizedLogger logger, string message)
		{
			logger.LogMessage(LogLevel.Error, message);
		}

		public static void Error(this ICategorizedLogger logger, string format, params object[] args)
		{
			Error(logger, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Error(this ICategorizedLogger logger, Func<string> delayedStringEvaluator)
		{
			logger.LogMessage(LogLevel.Error, delayedStringEvaluator);
		}

		public static void Warn(this ICategorizedLogger logger, string message, Exception exceptionToLog)
		{
			logger.LogMessage(LogLevel.Warning, message, exceptionToLog);
		}

		public static void Warn(this ICategorizedLogger logger, string message)
		{
			logger.LogMessage(LogLevel.Warning, message);
		}

		public static void Warn(this ICategorizedLogger logger, string format, params object[] args)
		{
			Warn(logger, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Warn(this ICategorizedLogger logger, Func<string> delayedStringEvaluator)
		{
			logger.LogMessage(LogLevel.Warning, delayedStringEvaluator);
		}

		public static void Info(this ICategorizedLogger logger, string message, Exception exceptionToLog)
		{
			logger.LogMessage(LogLevel.Info, message, exceptionToLog);
		}

		public static void Info(this ICategorizedLogger logger, string message)
		{
			logger.LogMessage(LogLevel.Info, message);
		}

		public static void Info(this ICategorizedLogger logger, string format, params object[] args)
		{
			Info(logger, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Info(this ICategorizedLogger logger, Func<string> delayedStringEvaluator)
		{
			logger.LogMessage(LogLevel.Info, delayedStringEvaluator);
		}

		public static void Trace(this ICategorizedLogger logger, string message, Exception exceptionToLog)
		{
			logger.LogMessage(LogLevel.Trace, message, exceptionToLog);
		}

		public static void Trace(this ICategorizedLogger logger, string message)
		{
			logger.LogMessage(LogLevel.Trace, message);
		}

		public static void Trace(this ICategorizedLogger logger, string format, params object[] args)
		{
			Trace(logger, string.Format(CultureInfo.InvariantCulture, format, args));
		}

		public static void Trace(this ICategorizedLogger logger, Func<string> delayedStringEvaluator)
		{
			logger.LogMessage(LogLevel.Trace, delayedStringEvaluator);
		}

		/// <summary>
		/// Returns the parent's effective level for this logger's category; DefaultLogger falls
		/// back to its default level for a category it doesn't know.
		/// </summary>
		public static LogLevel GetLogLevel(this ICategorizedLogger logger)
		{
			return logger.ParentLogger.GetLogLevel(logger.Category);
		}
	}
}
