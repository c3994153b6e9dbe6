/*
 * Binds one category to a parent logger so that callers log by severity alone. Every call forwards
 * to the parent with the stored category, and the parent does any filtering.
 */
using System;

namespace PRINOZO.Common.Logging
{
	public class CategorySpecificLogger : ICategorizedLogger
	{
		public string Category { get; }

		internal CategorySpecificLogger(Logger logger, string category)
		{
			ParentLogger = logger;
			Category = category;
		}

		public Logger ParentLogger { get; }


		public void LogMessage(LogLevel level, string message, Exception exceptionToLog = null)
		{
			ParentLogger.LogMessage(Category,level, message, exceptionToLog);
		}

		public void LogMessage(LogLevel level, Func<string> delayedStringEvaluator)
		{
			ParentLogger.LogMessage(Category, level, delayedStringEvaluator);
		}
	}
}
