using System;

namespace PRINOZO.Common.Logging
{
	/// <summary>
	/// A logger bound to one category of its parent logger; the severity shortcuts are in
	/// <see cref="ExtendCategorizedLogger"/>.
	/// </summary>
	public interface ICategorizedLogger
	{
		string Category { get; }

		Logger ParentLogger { get; }

		void LogMessage(LogLevel level, string message, Exception exceptionToLog = null);

		void LogMessage(LogLevel level, Func<string> delayedStringEvaluator);
	}
}
