/*
 * Wraps another logger and prefixes every category it passes down, so this wrapper's categories
 * form their own entries in the wrapped logger's thresholds and output. The default-level calls
 * pass through without a prefix and so affect all of the wrapped logger's categories.
 */
using System;

using PRINOZO.Common.Extensions.System;

namespace PRINOZO.Common.Logging
{
	public class PrefixedCategoryLogger : Logger
	{
		private readonly string _categoryPrefix;
		private readonly Logger _wrappedLogger;

		public PrefixedCategoryLogger(Logger logger, string categoryPrefix)
		{
			_wrappedLogger = logger.ThrowIfNull(nameof(logger));
			_categoryPrefix = categoryPrefix.ThrowIfNull(nameof(categoryPrefix));
		}

		public override void SetLogLevel(string category, LogLevel severity)
		{
			category = GetCategoryWithPrefix(category);
			_wrappedLogger.SetLogLevel(category, severity);
		}

		public override void SetLogLevel(LogLevel severity)
		{
			_wrappedLogger.SetLogLevel(severity);
		}

		public override LogLevel GetLogLevel(string category)
		{
			category = GetCategoryWithPrefix(category);
			return _wrappedLogger.GetLogLevel(category);
		}

		public override LogLevel GetLogLevel()
		{
			return _wrappedLogger.GetLogLevel();
		}

		public override void LogMessage(string category, LogLevel severity, string message, Exception exceptionToLog = null)
		{
			category = GetCategoryWithPrefix(category);
			_wrappedLogger.LogMessage(category, severity, message, exceptionToLog);
		}

		public override void LogMessage(string category, LogLevel severity, Func<string> delayedStringEvaluator)
		{
			category = GetCategoryWithPrefix(category);
			_wrappedLogger.LogMessage(category, severity, delayedStringEvaluator);
		}

		private string GetCategoryWithPrefix(string category)
		{
			// With prefix "Net" and category "Http" this gives "Net - Http". Nested wrappers put
			// the inner prefix first: an outer "A" over an inner "B" turns "C" into "B - A - C".
			return _categoryPrefix + " - " + category;
		}
	}
}
