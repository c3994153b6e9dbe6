/*
 * Defines the logging contract: per-category and default severity thresholds plus two LogMessage
 * forms that subclasses implement, with a shortcut method for each severity on top. Common returns
 * one shared DefaultLogger kept in a static field. BindCategory wraps this logger with a fixed
 * category for callers that log by severity alone.
 */
using System;
using System.Reflection;

using PRINOZO.Common.Extensions.System;

// use the alias saves a lot of code duplication
// ReSharper disable once RedundantNameQualifier
using static PRINOZO.Common.Extensions.System.ThreadSafe;

namespace PRINOZO.Common.Logging
{
	public abstract class Logger
	{
		private static DefaultLogger _common;

		public static DefaultLogger Common() => LazyInit(ref _common, () => new DefaultLogger());

		public abstract void SetLogLevel(string category, LogLevel severity);
		public abstract void SetLogLevel(LogLevel severity);
		public abstract LogLevel GetLogLevel(string category);
		public abstract LogLevel GetLogLevel();

		public abstract void LogMessage(string category, LogLevel severity, string message, Exception exceptionToLog = null);

		public abstract void LogMessage(string category, LogLevel severity, Func<string> delayedStringEvaluator);

		public void Fatal(string category, string message, Exception exceptionToLog = null)
		{
			LogMessage(category, LogLevel.Fatal, message, exceptionToLog);
		}

		public void Error(string category, string message, Exception exceptionToLog = null)
		{
			LogMessage(category, LogLevel.Error, message, exceptionToLog);
		}

		public void Warn(string category, string message, Exception exceptionToLog = null)
		{
			LogMessage(category, LogLevel.Warning, message, exceptionToLog);
		}

		public void Info(string category, string message, Exception exceptionToLog = null)
		{
			LogMessage(category, LogLevel.Info, message, exceptionToLog);
		}

		public void Debug(string category, string message, Exception exceptionToLog = null)
		{
			LogMessage(category, LogLevel.Debug, message, exceptionToLog);
		}

		public void Trace(string category, string message, Exception exceptionToLog = null)
		{
			LogMessage(category, LogLevel.Trace, message, exceptionToLog);
		}

		public ICategorizedLogger BindCategory(string category)
		{
			return new CategorySpecificLogger(this, category);
		}

		public ICategorizedLogger BindCategory(Type callerType)
		{
			// The category is the type's namespace, not its name, so all types in one namespace
			// share a threshold; a type with no namespace passes null.
			return BindCategory(callerType.Namespace);
		}

		public ICategorizedLogger BindCategory(object caller)
		{
			// The runtime type is used, so an instance of a derived type takes the derived type's
			// namespace.
			return BindCategory(caller.GetType());
		}

		public ICategorizedLogger BindCategory()
		{
			// GetCallingAssembly is evaluated here, so the category is the name of the assembly
			// whose code called this overload.
			return BindCategory(Assembly.GetCallingAssembly().GetName().Name);
		}
	}
}
